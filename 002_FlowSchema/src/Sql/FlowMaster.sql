-- The master database (FlowMaster.sdf): one CREATE TABLE per table of FlowMasterDataContext,
-- with the column types of the LINQ to SQL mappings. DatabaseInstaller runs the statements one by
-- one on a new database and then adds the lookup rows.

CREATE TABLE [EventTrigger] (
    [EventTriggerID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [EventTriggerTypeID] Int NOT NULL,
    [EventTriggerDesc] NVarChar(64) NOT NULL,
    [Active] Bit NOT NULL
);

CREATE TABLE [EventTriggerType] (
    [EventTriggerTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [EventTriggerTypeDesc] NVarChar(64) NOT NULL
);

CREATE TABLE [FieldDataType] (
    [FieldDataTypeID] Int NOT NULL,
    [DATA_TYPE] NVarChar(128) NOT NULL,
    [FieldDataTypeDesc] NVarChar(32) NOT NULL,
    CONSTRAINT [PK_FieldDataType] PRIMARY KEY ([FieldDataTypeID])
);

CREATE TABLE [FlowCatalog] (
    [FlowCatalogID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowCatalogGuid] UniqueIdentifier,
    [FlowCatalogDesc] NVarChar(128) NOT NULL,
    [FlowCatalogCode] NVarChar(16),
    [TaxRate] Decimal(9,2) NOT NULL,
    [NordaTiaCatalogID] Int
);

CREATE TABLE [FlowCatalogOption] (
    [FlowCatalogOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowCatalogID] Int NOT NULL,
    [NordaTiaCatalogOptionID] Int NOT NULL,
    [Price] Money NOT NULL,
    [Taxed] Bit NOT NULL,
    [Map] NVarChar(16) NOT NULL,
    [FlowCatalogOptionGuid] UniqueIdentifier,
    [IQPrimaryKey] Int
);

CREATE TABLE [FlowProject] (
    [FlowProjectID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowProjectGuid] UniqueIdentifier NOT NULL,
    [FlowProjectTemplateID] Int,
    [StudioID] Int,
    [OwnerUserID] Int NOT NULL,
    [OrganizationID] Int NOT NULL,
    [FlowProjectName] NVarChar(64) NOT NULL,
    [FlowProjectType] Int NOT NULL,
    [FlowProjectDesc] NVarChar(256),
    [NordaTiaCatalogPk] Int,
    [ImageFormatTypeID] Int NOT NULL,
    [ImageFormatSeparatorChar] NChar(2),
    [ImageFormatField1] NVarChar(64),
    [ImageFormatField2] NVarChar(64),
    [ImageFormatField3] NVarChar(64),
    [Comments] NVarChar(1024),
    [DateCreated] DateTime NOT NULL,
    [DateModified] DateTime,
    [FlowVersion] NVarChar(16),
    [FlowMasterDBVersion] NVarChar(16),
    [FlowProjectTemplateVersion] NVarChar(16),
    [FlowProjectTemplateGuid] UniqueIdentifier,
    [FlowProjectTemplateShortDescription] NVarChar(50),
    [IsGreenScreen] Bit,
    [ShippingMethod] Int,
    [DefaultGreenScreenBackground] NVarChar(256),
    [DueDate] DateTime,
    [PrincipalName] NVarChar(128),
    [ProjectType] NVarChar(128),
    [PayableTo] NVarChar(128),
    [GroupImageFlags] NVarChar(512),
    [SyncWithSydevex] Bit NOT NULL,
    [SydevexProjectID] NVarChar(128),
    [SydevexAlbumID] NVarChar(128),
    [FlowCatalogGuid] NVarChar(128),
    [CompletedPreCheck] Bit NOT NULL,
    [MaxImagesWithNoType] Int NOT NULL,
    [SalesTax] NVarChar(64),
    [SYDEVEXGalleryID] NVarChar(128),
    [OrganizationGuid] UniqueIdentifier,
    [OrganizationName] NVarChar(128),
    [FlowCatalogID] Int,
    [BarcodeScanInitSequence] NVarChar(64),
    [BarcodeScanTermSequence] NVarChar(64),
    [BarcodeScanValueLength] Int,
    [IsNetworkProject] Bit,
    [QueueForArchive] Bit NOT NULL,
    [SavedSubjectCount] Int,
    [SavedImageCount] Int,
    [UploadedImageCount] Int
);

CREATE TABLE [FlowProjectGallery] (
    [FlowProjectGalleryID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowProjectGuid] UniqueIdentifier,
    [EventID] NVarChar(50),
    [GalleryURL] NVarChar(256),
    [DirectShip] Bit,
    [GalleryName] NVarChar(256),
    [WelcomeImage] NVarChar(256),
    [WelcomeText] NVarChar(4000),
    [GalleryPassword] NVarChar(50),
    [OneImagePerPackage] Bit,
    [ShippingCost] Decimal(9,2),
    [HandlingCost] Decimal(9,5),
    [TaxRate] Decimal(9,5),
    [TaxShipping] Bit NOT NULL,
    [ShowBWSepia] Bit NOT NULL,
    [DisableFullControlCropping] Bit NOT NULL,
    [SwitchShippingDate] DateTime,
    [SwitchShipping] Bit NOT NULL,
    [PickupText] NVarChar(50),
    [WatermarkText] NVarChar(128),
    [WatermarkLocation] NVarChar(50),
    [PickupShip] Bit,
    [CustomerChoiceShip] Bit,
    [PricesheetID] NVarChar(50),
    [GalleryCode] NVarChar(50),
    [GalleryBackgroundList] NVarChar(4000),
    [YearbookSelection] Bit,
    [ApplyCrops] Bit,
    [YearbookPoses] Int NOT NULL,
    [EventDate] DateTime,
    [ExpirationDate] DateTime,
    [Keyword] NVarChar(50),
    [MinOrderAmount] Decimal(9,2),
    [ShippingLabel] NVarChar(50),
    [HandlingLabel] NVarChar(50),
    [HandlingRateType] NVarChar(50),
    [TaxLabel] NVarChar(50),
    [TaxAllOrders] Bit NOT NULL,
    [OrderThankyouMessage] NVarChar(4000),
    [DisableCropping] Bit NOT NULL,
    [DefaultShowImageName] Bit NOT NULL,
    [Theme] NVarChar(50),
    [Wallpaper] NVarChar(128),
    [DoNotUpdateExistingPricesheet] Bit NOT NULL
);

CREATE TABLE [FlowProjectType] (
    [FlowProjectTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowProjectTypeDesc] NVarChar(64) NOT NULL
);

CREATE TABLE [NordaTiaCatalog] (
    [NordaTiaCatalogID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [PrimaryKey] Int NOT NULL,
    [Label] NVarChar(128) NOT NULL,
    [ModifyDate] DateTime,
    [ResourceURL] NVarChar(256)
);

CREATE TABLE [NordaTiaCatalogOption] (
    [NordaTiaCatalogOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [NordaTiaCatalogOptionGroupID] Int NOT NULL,
    [Label] NVarChar(128),
    [Price] Decimal(9,2),
    [ResourceURL] NVarChar(256),
    [PrimaryKey] Int,
    [NordaTiaCatalogOptionGroupPk] Int,
    [IsDefault] Bit,
    [AppliesTo] NVarChar(50),
    [SKU] NVarChar(50)
);

CREATE TABLE [NordaTiaCatalogOptionGroup] (
    [NordaTiaCatalogOptionGroupID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [NordaTiaCatalogID] Int NOT NULL,
    [PrimaryKey] Int,
    [Label] NVarChar(128),
    [IsHidden] Bit,
    [IsMandatory] Bit,
    [IsMultiSelect] Bit,
    [Type] NVarChar(50),
    [ResourceURL] NVarChar(256),
    [IsImageOption] Bit NOT NULL
);

CREATE TABLE [NordaTiaOption] (
    [NordaTiaOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [NordaTiaOptionGroupID] Int NOT NULL,
    [Label] NVarChar(128),
    [PrimaryKey] Int,
    [NordaTiaOptionGroupPk] Int,
    [ResourceURL] NVarChar(256),
    [IsDefault] Bit
);

CREATE TABLE [NordaTiaOptionCommand] (
    [NordaTiaOptionCommandID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [NordaTiaOptionID] Int NOT NULL,
    [NordaTiaProductNodeID] Int,
    [JobText] NVarChar(128) NOT NULL,
    [PrimaryKey] Int NOT NULL,
    [HasBounds] Bit NOT NULL,
    [X] Decimal(9,4) NOT NULL,
    [Y] Decimal(9,4) NOT NULL,
    [Width] Decimal(9,4) NOT NULL,
    [Height] Decimal(9,4) NOT NULL,
    [ResourceURL] NVarChar(256)
);

CREATE TABLE [NordaTiaOptionGroup] (
    [NordaTiaOptionGroupID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [NordaTiaProductID] Int NOT NULL,
    [Label] NVarChar(128) NOT NULL,
    [PrimaryKey] Int,
    [IsMandatory] Bit NOT NULL,
    [ResourceURL] NVarChar(256),
    [RetiredOn] DateTime
);

CREATE TABLE [NordaTiaProduct] (
    [NordaTiaProductID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [NordaTiaCatalogID] Int NOT NULL,
    [NordaTiaProductGroupID] Int NOT NULL,
    [PrimaryKey] Int NOT NULL,
    [Label] NVarChar(128) NOT NULL,
    [Width] Float,
    [Height] Float,
    [Map] NChar(16),
    [Price] Decimal(9,2) NOT NULL,
    [PriceType] NVarChar(32),
    [PricingTiers] Image,
    [ResourceURL] NVarChar(256),
    [SKU] NVarChar(50),
    [RetiredOn] DateTime,
    [Type] NVarChar(32),
    [CatID] NVarChar(64)
);

CREATE TABLE [NordaTiaProductGroup] (
    [NordaTiaProductGroupID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [NordaTiaCatalogID] Int NOT NULL,
    [NordaTiaProductGroupParentID] Int,
    [PrimaryKey] Int NOT NULL,
    [Label] NVarChar(128) NOT NULL,
    [ResourceURL] NVarChar(256)
);

CREATE TABLE [NordaTiaProductNode] (
    [NordaTiaProductNodeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [NordaTiaProductID] Int NOT NULL,
    [PrimaryKey] Int NOT NULL,
    [Label] NVarChar(128),
    [Type] Int NOT NULL,
    [Width] Float,
    [Height] Float,
    [X] Float,
    [Y] Float,
    [ResourceURL] NVarChar(256)
);

CREATE TABLE [ImageType] (
    [ImageTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ImageTypeDesc] NVarChar(128) NOT NULL,
    [IsExclusive] Bit NOT NULL
);

CREATE TABLE [MasterDbVersion] (
    [DbVersionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [DbVersionGuid] UniqueIdentifier NOT NULL,
    [DbVersionNumber] NVarChar(16) NOT NULL,
    [DbVersionDate] DateTime NOT NULL,
    [DbVersionInstallDate] DateTime,
    [DbVersionComments] NVarChar(512),
    [ChangeSet] NText
);

CREATE TABLE [OrderFormFields] (
    [FieldID] Int NOT NULL,
    [ConfigFileID] Int,
    [FieldName] NVarChar(256),
    [FieldType] Int,
    [FieldValue] NVarChar(2048),
    [IsRequired] Bit,
    [SortOrder] Int,
    [ProjectTemplateID] Int,
    [ProjectTemplateName] NVarChar(128),
    CONSTRAINT [PK_OrderFormFields] PRIMARY KEY ([FieldID])
);

CREATE TABLE [OrderUploadHistory] (
    [OrderUploadHistoryID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [LabOrderId] NVarChar(100),
    [IQOrderId] NVarChar(100),
    [ProjectName] NVarChar(100),
    [ProjectGuid] NVarChar(100),
    [ComputerName] NVarChar(100),
    [FlowVersion] NVarChar(100),
    [IsImageMatchExport] Bit,
    [SubjectCount] Int,
    [ImageCount] Int,
    [PackageCount] Int,
    [CreateDate] DateTime,
    [UploadDate] DateTime,
    [IsRemoteImageServiceUpload] Bit NOT NULL,
    [IsImageUpload] Bit NOT NULL,
    [UploadType] NVarChar(64),
    [IsRedo] Bit NOT NULL,
    [Comments] NVarChar(1024)
);

CREATE TABLE [Organization] (
    [OrganizationID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrganizationGuid] UniqueIdentifier NOT NULL,
    [LabCustomerID] NVarChar(32),
    [OrganizationTypeID] Int NOT NULL,
    [OrganizationName] NVarChar(128) NOT NULL,
    [OrganizationCity] NVarChar(128),
    [OrganizationStateCode] NChar(4),
    [OrganizationAddressLine1] NVarChar(128),
    [OrganizationAddressLine2] NVarChar(64),
    [OrganizationZipCode] NChar(10),
    [OrganizationShippingCity] NVarChar(128),
    [OrganizationShippingStateCode] NVarChar(2),
    [OrganizationShippingAddressLine1] NVarChar(128),
    [OrganizationShippingAddressLine2] NChar(64),
    [OrganizationShippingZipCode] NChar(10),
    [OrganizationContactName] NVarChar(64),
    [OrganizationContactPhone] NVarChar(32),
    [OrganizationContactEmail] NVarChar(64),
    [DateCreated] DateTime NOT NULL,
    [DateModified] DateTime
);

CREATE TABLE [OrganizationalUnitType] (
    [OrganizationalUnitTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrganizationTypeID] Int NOT NULL,
    [OrganizationalUnitTypeDesc] NVarChar(128) NOT NULL
);

CREATE TABLE [OrganizationScope] (
    [OrganizationScopeID] Int NOT NULL,
    [OrganizationScopeName] NVarChar(16) NOT NULL,
    [OrganizationScopeDesc] NVarChar(128) NOT NULL,
    CONSTRAINT [PK_OrganizationScope] PRIMARY KEY ([OrganizationScopeID])
);

CREATE TABLE [OrganizationType] (
    [OrganizationTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrganizationScopeID] Int NOT NULL,
    [OrganizationTypeDesc] NVarChar(128) NOT NULL
);

CREATE TABLE [PaymentMethod] (
    [PaymentMethodID] Int NOT NULL,
    [PaymentMethodDesc] NVarChar(16) NOT NULL,
    CONSTRAINT [PK_PaymentMethod] PRIMARY KEY ([PaymentMethodID])
);

CREATE TABLE [SYDEVEXCatalog] (
    [SYDEVEXCatalogID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [Guid] UniqueIdentifier,
    [Name] NVarChar(50),
    [JSON] NText,
    [CreateDate] DateTime,
    [ModifiedDate] DateTime
);

CREATE TABLE [Preference] (
    [PreferenceID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [PreferenceContext] NVarChar(64) NOT NULL,
    [PreferenceGroup] NVarChar(64),
    [PreferenceDesc] NVarChar(64) NOT NULL,
    [PreferenceDisplayName] NVarChar(64) NOT NULL,
    [PreferenceDataType] Int NOT NULL,
    [Value] NVarChar(256)
);

CREATE TABLE [ProductPackage] (
    [ProductPackageID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ProductPackageGuid] UniqueIdentifier NOT NULL,
    [FlowCatalogID] Int NOT NULL,
    [ProductPackageDesc] NVarChar(128) NOT NULL,
    [ProductPackageTitle] NVarChar(16) NOT NULL,
    [ProductPackageCode] NVarChar(16) NOT NULL,
    [Price] Money NOT NULL,
    [Cost] Money NOT NULL,
    [Taxed] Bit NOT NULL,
    [Special] NVarChar(16),
    [Map] NVarChar(16) NOT NULL,
    [ShowInOnlinePricesheet] Bit NOT NULL,
    [DigitalDownload] NVarChar(50),
    [IsALaCarte] Bit NOT NULL,
    [ImageURL] NVarChar(1024),
    [IsAnyXPackage] Bit NOT NULL,
    [MaxProductsAllowed] Int NOT NULL,
    [SortOrder] Int NOT NULL
);

CREATE TABLE [ProductPackageComposition] (
    [ProductPackageCompositionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ProductPackageID] Int NOT NULL,
    [NordaTiaProductID] Int NOT NULL,
    [Quantity] Int NOT NULL,
    [Layout] NVarChar(256),
    [PLICID] NVarChar(256),
    [SKU] NVarChar(128),
    [RipDest] NVarChar(128)
);

CREATE TABLE [ProjectTemplate] (
    [ProjectTemplateID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrganizationTypeID] Int,
    [ProjectTemplateDesc] NVarChar(256) NOT NULL,
    [FlowCatalogID] Int,
    [ImageFormatTypeID] Int NOT NULL,
    [ImageFormatSeparatorChar] NChar(2),
    [ImageFormatField1] NVarChar(64),
    [ImageFormatField2] NVarChar(64),
    [ImageFormatField3] NVarChar(64),
    [SubjectLastNameIsSearchable] Bit NOT NULL,
    [SubjectFirstNameIsSearchable] Bit NOT NULL,
    [BarcodeScanInitSequence] NVarChar(4),
    [BarcodeScanTermSequence] NVarChar(4),
    [BarcodeScanValueLength] Int,
    [DateCreated] DateTime NOT NULL,
    [DateModified] DateTime,
    [ProjectTemplateGuid] UniqueIdentifier,
    [ShortDescription] NVarChar(50),
    [MaxImagesWithNoType] Int NOT NULL
);

CREATE TABLE [ProjectTemplateEventTrigger] (
    [ProjectTemplateEventTriggerID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ProjectTemplateID] Int NOT NULL,
    [EventTriggerID] Int NOT NULL,
    [EventTriggerTypeID] Int NOT NULL,
    [Active] Bit NOT NULL
);

CREATE TABLE [ProjectTemplateImageType] (
    [ProjectTemplateImageTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ProjectTemplateID] Int NOT NULL,
    [ProjectTemplateImageTypeDesc] NVarChar(128) NOT NULL,
    [IsExclusive] Bit NOT NULL,
    [MaxUses] Int NOT NULL
);

CREATE TABLE [ProjectTemplateOrganizationalUnitType] (
    [ProjectTemplateOrganizationalUnitTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ProjectTemplateID] Int NOT NULL,
    [ProjectTemplateOrganizationalUnitTypeDesc] NVarChar(128) NOT NULL,
    [ProjectTemplateOrganizationalUnitTypeParentID] Int
);

CREATE TABLE [ProjectTemplateSubjectField] (
    [ProjectTemplateSubjectFieldID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ProjectTemplateID] Int NOT NULL,
    [FieldDataTypeID] Int NOT NULL,
    [ProjectTemplateSubjectFieldDesc] NVarChar(64) NOT NULL,
    [ProjectTemplateSubjectFieldDisplayName] NVarChar(64) NOT NULL,
    [IsSystemField] Bit NOT NULL,
    [IsKeyField] Bit NOT NULL,
    [IsScanKeyField] Bit NOT NULL,
    [IsRequiredField] Bit NOT NULL,
    [IsProminentField] Bit NOT NULL,
    [IsSearchableField] Bit NOT NULL,
    [IsShownInEdit] Bit NOT NULL,
    [IsReadOnly] Bit NOT NULL,
    [FieldDataSize] Int NOT NULL
);

CREATE TABLE [ProjectTemplateSubjectType] (
    [ProjectTemplateSubjectTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ProjectTemplateID] Int NOT NULL,
    [ProjectTemplateOrganizationalUnitTypeID] Int NOT NULL,
    [ProjectTemplateSubjectTypeDesc] NVarChar(128) NOT NULL
);

CREATE TABLE [ProjectTemplateUnitScope] (
    [ProjectTemplateUnitScopeID] Int NOT NULL,
    [ProjectTemplateUnitScopeDesc] NVarChar(64) NOT NULL,
    CONSTRAINT [PK_ProjectTemplateUnitScope] PRIMARY KEY ([ProjectTemplateUnitScopeID])
);

CREATE TABLE [PulledIQOrder] (
    [PulledIQOrderID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [IQOrderID] Int,
    [IQOrderDate] DateTime,
    [FlowProjectGuid] UniqueIdentifier
);

CREATE TABLE [Serialization] (
    [SerializationID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SerializationKey] NVarChar(32) NOT NULL,
    [SerializationData] Image NOT NULL
);

CREATE TABLE [SubjectField] (
    [SubjectFieldID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FieldDataTypeID] Int NOT NULL,
    [SubjectFieldDesc] NVarChar(64) NOT NULL,
    [SubjectFieldDisplayName] NVarChar(64),
    [IsSystemField] Bit NOT NULL,
    [IsKeyField] Bit NOT NULL,
    [IsScanKeyField] Bit NOT NULL,
    [IsRequiredField] Bit NOT NULL,
    [IsProminentField] Bit NOT NULL,
    [IsSearchableField] Bit NOT NULL,
    [IsShownInEdit] Bit NOT NULL,
    [IsReadOnly] Bit NOT NULL,
    [FieldDataSize] Int NOT NULL
);

CREATE TABLE [SubjectType] (
    [SubjectTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrganizationTypeID] Int NOT NULL,
    [SubjectTypeDesc] NVarChar(64) NOT NULL
);

CREATE TABLE [UploadLog] (
    [UploadLogID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [UploadTypeID] Int NOT NULL,
    [UploadStateID] Int NOT NULL,
    [UploadComments] NVarChar(512),
    [UploadDate] DateTime NOT NULL
);

CREATE TABLE [UploadState] (
    [UploadStateID] Int NOT NULL,
    [UploadStateDesc] NVarChar(64) NOT NULL,
    CONSTRAINT [PK_UploadState] PRIMARY KEY ([UploadStateID])
);

CREATE TABLE [UploadType] (
    [UploadTypeID] Int NOT NULL,
    [UploadTypeDesc] NVarChar(64) NOT NULL,
    CONSTRAINT [PK_UploadType] PRIMARY KEY ([UploadTypeID])
);

CREATE TABLE [User] (
    [UserID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [UserFlags] Int NOT NULL,
    [UserLastName] NVarChar(128) NOT NULL,
    [UserFirstName] NVarChar(128) NOT NULL,
    [UserAddressLine1] NVarChar(256),
    [UserAddressLine2] NVarChar(128),
    [UserCity] NVarChar(256),
    [UserStateCode] NChar(4),
    [UserZipCode] NChar(10),
    [UserZipPlusFour] NChar(8),
    [UserPhone] NVarChar(64),
    [UserMobile] NVarChar(64),
    [UserEmail] NVarChar(128),
    [UserGuid] UniqueIdentifier NOT NULL
);

CREATE TABLE [UserFlag] (
    [UserFlagBit] Int NOT NULL,
    [UserFlagDesc] NVarChar(32) NOT NULL,
    CONSTRAINT [PK_UserFlag] PRIMARY KEY ([UserFlagBit])
);

CREATE TABLE [UserType] (
    [UserTypeID] Int NOT NULL,
    [UserTypeDesc] NVarChar(64) NOT NULL,
    CONSTRAINT [PK_UserType] PRIMARY KEY ([UserTypeID])
);
