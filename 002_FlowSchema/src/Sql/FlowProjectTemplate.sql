-- The project template database (FlowProjectTemplate.sdf), which every new project database is a
-- copy of: one CREATE TABLE per table of FlowProjectDataContext, with the column types of the LINQ
-- to SQL mappings. The Subject table gets a column per subject field when a project is set up
-- from a project template.

CREATE TABLE [Subject] (
    [SubjectID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowProjectGuid] UniqueIdentifier,
    [SubjectGuid] UniqueIdentifier,
    [DateCreated] DateTime NOT NULL,
    [DateModified] DateTime,
    [FlagForMerge] Bit NOT NULL,
    [Ready] Bit NOT NULL,
    [Exclude] Bit NOT NULL,
    [SydevexSubjectID] NVarChar(128),
    [ReSydevex] Bit NOT NULL
);

CREATE TABLE [SubjectImage] (
    [SubjectImageID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectID] Int NOT NULL,
    [SubjectImageGuid] UniqueIdentifier,
    [FlowProjectGuid] UniqueIdentifier NOT NULL,
    [ImageFileName] NVarChar(256) NOT NULL,
    [ImageOriginalFileName] NVarChar(256) NOT NULL,
    [Red] Float NOT NULL,
    [Green] Float NOT NULL,
    [Blue] Float NOT NULL,
    [Sharpen] Float NOT NULL,
    [Density] Float NOT NULL,
    [Contrast] Float NOT NULL,
    [CropT] Float NOT NULL,
    [CropL] Float NOT NULL,
    [CropW] Float NOT NULL,
    [CropH] Float NOT NULL,
    [Orientation] Int NOT NULL,
    [DateAssigned] DateTime,
    [IsPrimary] Bit NOT NULL,
    [GreenScreenSettings] NText,
    [GreenScreenBackground] NVarChar(256),
    [GroupImageGuid] UniqueIdentifier,
    [ExistsInOnlineGallery] Bit NOT NULL,
    [DateModified] DateTime,
    [SourceComputer] NVarChar(256),
    [ImageFlagged] Bit,
    [RemoteImageServiceStatus] NVarChar(50),
    [RemoteImageService] Bit NOT NULL,
    [RotationAngle] Int NOT NULL,
    [SydevexSubjectImageID] NVarChar(128),
    [ReSydevex] Bit NOT NULL,
    [SortOrder] Int NOT NULL
);

CREATE TABLE [SubjectImageType] (
    [SubjectImageTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectImageID] Int NOT NULL,
    [ProjectImageTypeID] Int NOT NULL,
    [IsAssigned] Bit NOT NULL
);

CREATE TABLE [SubjectOrder] (
    [SubjectOrderID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectID] Int NOT NULL,
    [PaymentMethodID] Int,
    [CreditCardTypeDesc] NVarChar(32),
    [CheckNo] NVarChar(16),
    [PaymentAmount] Decimal(9,2),
    [ProductOrderDate] DateTime NOT NULL,
    [IsMarkedForDeletion] Bit NOT NULL,
    [Directship] Bit,
    [ShippingName] NVarChar(128),
    [ShippingAddress] NVarChar(128),
    [ShippingCity] NVarChar(128),
    [ShippingZipCode] NVarChar(12),
    [ShippingState] NVarChar(64)
);

CREATE TABLE [SubjectTicket] (
    [SubjectTicketID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [TicketID] NVarChar(50),
    [SubjectID] Int
);

CREATE TABLE [Group] (
    [GroupID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [GroupDesc] NVarChar(128),
    [Attribute1] NVarChar(128),
    [Attribute2] NVarChar(128),
    [Attribute3] NVarChar(128),
    [Attribute4] NVarChar(128),
    [Attribute5] NVarChar(128),
    [GroupGuid] UniqueIdentifier,
    [LastModifyDate] DateTime,
    [ApprovedBy] NVarChar(128),
    [ApprovedByDate] NVarChar(32),
    [IsApproved] Bit NOT NULL,
    [Line1] NVarChar(128),
    [Line2] NVarChar(128),
    [Line3] NVarChar(128)
);

CREATE TABLE [GroupImage] (
    [GroupImageID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [GroupImageGuid] UniqueIdentifier,
    [FlowProjectGuid] UniqueIdentifier,
    [ImageFileName] NVarChar(256),
    [ImageOriginalFileName] NVarChar(256),
    [CropT] Float,
    [CropL] Float,
    [CropW] Float,
    [CropH] Float,
    [Orientation] Int,
    [DateAssigned] DateTime,
    [GroupImageDesc] NVarChar(128),
    [SelectedFlag] NVarChar(256),
    [AssignedTo] NVarChar(256)
);

CREATE TABLE [GroupSubject] (
    [GroupSubjectID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [GroupGuid] UniqueIdentifier NOT NULL,
    [SubjectGuid] UniqueIdentifier NOT NULL,
    [LastModifyDate] DateTime
);

CREATE TABLE [GroupGroupImage] (
    [GroupGroupImageID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [GroupGuid] UniqueIdentifier NOT NULL,
    [GroupImageGuid] UniqueIdentifier NOT NULL,
    [LastModifyDate] DateTime
);

CREATE TABLE [ProjectSubjectField] (
    [ProjectSubjectFieldID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FieldDataTypeID] Int NOT NULL,
    [ProjectSubjectFieldDesc] NVarChar(64) NOT NULL,
    [ProjectSubjectFieldDisplayName] NVarChar(64) NOT NULL,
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

CREATE TABLE [ProjectImageType] (
    [ProjectImageTypeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [ProjectImageTypeDesc] NVarChar(128) NOT NULL,
    [IsExclusive] Bit NOT NULL,
    [MaxUses] Int NOT NULL
);

CREATE TABLE [ProjectSubjectType] (
    [ProjectSubjectTypeID] Int NOT NULL,
    [ProjectOrganizationalUnitTypeID] Int NOT NULL,
    [ProjectSubjectTypeDesc] NVarChar(128) NOT NULL,
    CONSTRAINT [PK_ProjectSubjectType] PRIMARY KEY ([ProjectSubjectTypeID])
);

CREATE TABLE [ProjectOrganizationalUnitType] (
    [ProjectOrganizationalUnitTypeID] Int NOT NULL,
    [ProjectOrganizationalUnitTypeDesc] NVarChar(128) NOT NULL,
    [ProjectOrganizationalUnitTypeParentID] Int,
    CONSTRAINT [PK_ProjectOrganizationalUnitType] PRIMARY KEY ([ProjectOrganizationalUnitTypeID])
);

CREATE TABLE [ProjectEventTrigger] (
    [ProjectEventTriggerID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [EventTriggerID] Int NOT NULL,
    [EventTriggerTypeID] Int NOT NULL,
    [Active] Bit NOT NULL
);

CREATE TABLE [ProjectGallery] (
    [ProjectGalleryID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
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
    [LastModifyDate] DateTime,
    [UserName] NVarChar(100),
    [Password] NVarChar(100),
    [DoNotUpdateExistingPricesheet] Bit NOT NULL
);

CREATE TABLE [OnlineGallery] (
    [OnlineGalleryID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowProjectGuid] UniqueIdentifier,
    [GalleryID] NVarChar(50),
    [GalleryCode] NVarChar(50),
    [GalleryURL] NVarChar(256),
    [GalleryName] NVarChar(256),
    [RetouchOptionID] NVarChar(50),
    [GalleryBackgroundList] NVarChar(4000),
    [ApplyCrops] Bit,
    [LastModifyDate] DateTime,
    [IncludeGroupImages] Bit NOT NULL,
    [ShippingOption] NVarChar(32),
    [ShippingFee] Int
);

CREATE TABLE [ImageDelivery] (
    [ImageDeliveryID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SydevexSubjectImageID] NVarChar(128),
    [SubjectImageGuid] NVarChar(128),
    [Email] NVarChar(128),
    [SentToSydevex] Bit NOT NULL,
    [SydevexSubjectID] NVarChar(128),
    [Phone] NVarChar(128),
    [AccessCode] NVarChar(128),
    [PackageSummary] NVarChar(128),
    [IsProof] Bit NOT NULL,
    [LayoutFile] NVarChar(256),
    [BGFile] NVarChar(256),
    [OrderProductID] Int
);

CREATE TABLE [OrderPackage] (
    [OrderPackageID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectOrderID] Int NOT NULL,
    [ProductPackageGuid] UniqueIdentifier NOT NULL,
    [ProductPackageDesc] NVarChar(128) NOT NULL,
    [AddDate] DateTime,
    [IsOnlineOrder] Bit NOT NULL,
    [IQOrderID] Int,
    [IQOrderDate] DateTime,
    [ShippingFirstName] NVarChar(128),
    [ShippingLastName] NVarChar(128),
    [ShippingAddress] NVarChar(128),
    [ShippingCity] NVarChar(128),
    [ShippingState] NVarChar(128),
    [ShippingZip] NVarChar(128),
    [ShippingCountry] NVarChar(128),
    [ShipmentType] NVarChar(128),
    [LabOrderID] Int,
    [LabOrderDate] DateTime,
    [ModifyDate] DateTime,
    [Notes] NVarChar(512),
    [WebOrderID] Int,
    [WebOrderDate] DateTime,
    [IsALaCarte] Bit NOT NULL,
    [WebOrderAuthorizationToken] NVarChar(128),
    [Units] NVarChar(1024),
    [SubjectImageID] Int,
    [GreenScreenBackground] NVarChar(256),
    [Qty] Int NOT NULL,
    [SYDEVEXOrderID] NVarChar(128),
    [SYDEVEXExternalOrderID] NVarChar(128)
);

CREATE TABLE [OrderProduct] (
    [OrderProductID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrderPackageID] Int NOT NULL,
    [NordaTiaProductPk] Int NOT NULL,
    [Quantity] Int,
    [GreenScreenBackground] NVarChar(256),
    [ResourceURL] NVarChar(256),
    [Label] NVarChar(50)
);

CREATE TABLE [OrderProductNode] (
    [OrderProductNodeID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrderProductID] Int NOT NULL,
    [SubjectImageID] Int,
    [NodeText] NVarChar(128),
    [NordaTiaProductNodePk] Int NOT NULL,
    [NordaTiaProductNodeType] Int NOT NULL,
    [CropT] Float NOT NULL,
    [CropL] Float NOT NULL,
    [CropW] Float NOT NULL,
    [CropH] Float NOT NULL
);

CREATE TABLE [OrderProductOption] (
    [OrderProductOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrderProductID] Int NOT NULL,
    [NordaTiaOptionGroupPk] Int,
    [NordaTiaOptionPk] Int,
    [Map] NVarChar(16),
    [OptionGroupLabel] NVarChar(128)
);

CREATE TABLE [OrderProductImage] (
    [OrderProductImageID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrderProductID] Int NOT NULL,
    [SubjectImageID] Int,
    [NordaTiaProductNodePk] Int
);

CREATE TABLE [OrderImageOption] (
    [OrderImageOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectImageID] Int,
    [FlowCatalogOptionGuid] UniqueIdentifier,
    [ResourceURL] NVarChar(256),
    [DateAdded] DateTime,
    [LabOrderID] Int,
    [LabOrderDate] DateTime,
    [WebOrderID] Int,
    [WebOrderDate] DateTime
);

CREATE TABLE [OrderSubjectOrderOption] (
    [OrderSubjectOrderOption] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectOrderID] Int,
    [FlowCatalogOptionGuid] UniqueIdentifier,
    [ResourceURL] NVarChar(256),
    [DateAdded] DateTime,
    [LabOrderID] Int,
    [LabOrderDate] DateTime
);

CREATE TABLE [OrderOrderOption] (
    [OrderOrderOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowCatalogOptionGuid] UniqueIdentifier NOT NULL,
    [ResourceURL] NVarChar(256) NOT NULL
);

CREATE TABLE [OrderShippingOption] (
    [OrderShippingOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowCatalogOptionGuid] UniqueIdentifier NOT NULL,
    [ResourceURL] NVarChar(256) NOT NULL
);

CREATE TABLE [OrderPackagingOption] (
    [OrderPackagingOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [FlowCatalogOptionGuid] UniqueIdentifier NOT NULL,
    [ResourceURL] NVarChar(256) NOT NULL
);

CREATE TABLE [OrderHistory] (
    [OrderHistoryID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrderPackageID] Int NOT NULL,
    [OrderSubmittedDate] DateTime NOT NULL,
    [OrderID] NVarChar(50)
);

CREATE TABLE [OrderHistoryMaster] (
    [OrderID] NVarChar(50) NOT NULL,
    [OrderSubmittedDate] DateTime NOT NULL,
    CONSTRAINT [PK_OrderHistoryMaster] PRIMARY KEY ([OrderID])
);

CREATE TABLE [OrderFormFieldLocal] (
    [FieldID] Int NOT NULL,
    [ConfigFileID] Int,
    [FieldName] NVarChar(128),
    [FieldType] Int,
    [FieldValue] NVarChar(2048),
    [IsRequired] Bit,
    [SortOrder] Int,
    [SelectedValue] NVarChar(1024),
    CONSTRAINT [PK_OrderFormFieldLocal] PRIMARY KEY ([FieldID])
);

CREATE TABLE [DeletedSubject] (
    [DeletedSubjectID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectGuid] UniqueIdentifier,
    [DeleteDate] DateTime,
    [SydevexSubjectID] NVarChar(128),
    [TicketCode] NVarChar(64)
);

CREATE TABLE [DeletedSubjectImage] (
    [DeletedSubjectImageID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectImageGuid] UniqueIdentifier,
    [DeleteDate] DateTime,
    [SydevexSubjectImageID] NVarChar(128),
    [RemovedFromSydevex] Bit NOT NULL,
    [SydevexSubjectID] NVarChar(128),
    [SubjectTicketCode] NVarChar(64),
    [FileName] NVarChar(128)
);

CREATE TABLE [DeletedSubjectOrderOption] (
    [DeletedSubjectOrderOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectGuid] UniqueIdentifier,
    [ResourceURL] NVarChar(256),
    [DeleteDate] DateTime
);

CREATE TABLE [DeletedOrderImageOption] (
    [DeletedOrderImageOptionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [SubjectImageGuid] UniqueIdentifier,
    [ResourceURL] NVarChar(256),
    [DeleteDate] DateTime
);

CREATE TABLE [DeletedOrderPackage] (
    [DeletedOrderPackageID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [OrderPackageID] Int NOT NULL,
    [AddDate] DateTime,
    [DeleteDate] DateTime
);

CREATE TABLE [control_FlowProject] (
    [FlowProjectID] Int NOT NULL,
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
    CONSTRAINT [PK_control_FlowProject] PRIMARY KEY ([FlowProjectGuid])
);

CREATE TABLE [control_Organization] (
    [OrganizationID] Int NOT NULL,
    [OrganizationGuid] UniqueIdentifier NOT NULL,
    [OrganizationTypeID] Int NOT NULL,
    [OrganizationName] NVarChar(128) NOT NULL,
    [OrganizationCity] NVarChar(128),
    [OrganizationStateCode] NChar(4),
    [OrganizationAddressLine1] NVarChar(128),
    [OrganizationAddressLine2] NVarChar(64),
    [OrganizationZipCode] NChar(10),
    [OrganizationContactName] NVarChar(64),
    [OrganizationContactPhone] NVarChar(32),
    [OrganizationContactEmail] NVarChar(64),
    [DateCreated] DateTime NOT NULL,
    [DateModified] DateTime,
    [LabCustomerID] NVarChar(50),
    [OrganizationShippingCity] NVarChar(128),
    [OrganizationShippingStateCode] NVarChar(2),
    [OrganizationShippingAddressLine1] NVarChar(128),
    [OrganizationShippingAddressLine2] NChar(64),
    [OrganizationShippingZipCode] NChar(10),
    CONSTRAINT [PK_control_Organization] PRIMARY KEY ([OrganizationGuid])
);

CREATE TABLE [control_User] (
    [UserGuid] UniqueIdentifier NOT NULL,
    [UserID] Int NOT NULL,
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
    CONSTRAINT [PK_control_User] PRIMARY KEY ([UserGuid])
);

CREATE TABLE [control_FlowCatalog] (
    [FlowCatalogGuid] UniqueIdentifier NOT NULL,
    [NordaTiaCatalogPk] Int NOT NULL,
    [FlowCatalogDesc] NVarChar(128) NOT NULL,
    [FlowCatalogCode] NVarChar(16),
    [TaxRate] Decimal(9,2) NOT NULL,
    CONSTRAINT [PK_control_FlowCatalog] PRIMARY KEY ([FlowCatalogGuid])
);

CREATE TABLE [control_FlowCatalogOption] (
    [FlowCatalogOptionGuid] UniqueIdentifier NOT NULL,
    [Price] Money NOT NULL,
    [Taxed] Bit NOT NULL,
    [Map] NVarChar(16) NOT NULL,
    [NordaTiaCatalogOptionPrimaryKey] Int NOT NULL,
    [IQPrimaryKey] Int,
    CONSTRAINT [PK_control_FlowCatalogOption] PRIMARY KEY ([FlowCatalogOptionGuid])
);

CREATE TABLE [control_ProductPackage] (
    [ProductPackageGuid] UniqueIdentifier NOT NULL,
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
    [IsAnyXPackage] Bit NOT NULL,
    [MaxProductsAllowed] Int NOT NULL,
    [IsALaCarte] Bit NOT NULL,
    [ImageURL] NVarChar(1024),
    [SortOrder] Int NOT NULL,
    CONSTRAINT [PK_control_ProductPackage] PRIMARY KEY ([ProductPackageGuid])
);

CREATE TABLE [control_ProductPackageComposition] (
    [ProductPackageCompositionID] Int NOT NULL,
    [ProductPackageGuid] UniqueIdentifier NOT NULL,
    [NordaTiaProductPk] Int NOT NULL,
    [Quantity] Int NOT NULL,
    [Layout] NVarChar(256),
    [SKU] NVarChar(128),
    [PLICID] NVarChar(256),
    [RipDest] NVarChar(128),
    CONSTRAINT [PK_control_ProductPackageComposition] PRIMARY KEY ([ProductPackageCompositionID])
);

CREATE TABLE [FlowProjectLocal] (
    [FlowProjectID] Int NOT NULL,
    [FlowProjectGuid] UniqueIdentifier NOT NULL,
    [FlowProjectTemplateID] Int,
    [OrganizationID] Int NOT NULL,
    [OwnerUserID] Int NOT NULL,
    [ImageSequenceID] Int NOT NULL,
    [FlowProjectTemplateGuid] UniqueIdentifier,
    [FlowProjectTemplateShortDescription] NVarChar(50),
    [OrganizationName] NVarChar(128),
    [OrganizationGuid] UniqueIdentifier,
    CONSTRAINT [PK_FlowProjectLocal] PRIMARY KEY ([FlowProjectID])
);

CREATE TABLE [FlowReportViewDef] (
    [FlowReportViewDefID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [Data] Image NOT NULL
);

CREATE TABLE [DbVersion] (
    [DbVersionID] Int NOT NULL IDENTITY (1,1) PRIMARY KEY,
    [DbVersionGuid] UniqueIdentifier NOT NULL,
    [DbVersionNumber] NVarChar(16) NOT NULL,
    [DbVersionDate] DateTime NOT NULL,
    [DbVersionInstallDate] DateTime,
    [DbVersionComments] NVarChar(512),
    [ChangeSet] NText
);
