using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// A project as the master database lists it (its FlowProject row): name, organization, studio,
	/// catalog, image file name format and the other settings the project's control_FlowProject row
	/// carries into its own database. The project logic lives in the other FlowProject files.
	/// </summary>
	[Table(Name = "FlowProject")]
	public partial class FlowProject : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Every PropertyChanging event in this class reuses this one instance. Its empty name says
		/// only that some column of this row is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _FlowProjectID;

		private Guid _FlowProjectGuid;

		private int? _FlowProjectTemplateID;

		private int? _StudioID;

		private int _OwnerUserID;

		private int _OrganizationID;

		private string _FlowProjectName;

		private int _FlowProjectType;

		private string _FlowProjectDesc;

		private int? _NordaTiaCatalogPk;

		private int _ImageFormatTypeID;

		private string _ImageFormatSeparatorChar;

		private string _ImageFormatField1;

		private string _ImageFormatField2;

		private string _ImageFormatField3;

		private string _Comments;

		private DateTime _DateCreated;

		private DateTime? _DateModified;

		private string _FlowVersion;

		private string _FlowMasterDBVersion;

		private string _FlowProjectTemplateVersion;

		private Guid? _FlowProjectTemplateGuid;

		private string _FlowProjectTemplateShortDescription;

		private bool? _IsGreenScreen;

		private int? _ShippingMethod;

		private string _DefaultGreenScreenBackground;

		private DateTime? _DueDate;

		private string _PrincipalName;

		private string _ProjectType;

		private string _PayableTo;

		private string _GroupImageFlags;

		private bool _SyncWithSydevex;

		private string _SydevexProjectID;

		private string _SydevexAlbumID;

		private string _FlowCatalogGuid;

		private bool _CompletedPreCheck;

		private int _MaxImagesWithNoType;

		private string _SalesTax;

		private string _SYDEVEXGalleryID;

		private Guid? _OrganizationGuid;

		private string _OrganizationName;

		private int? _FlowCatalogID;

		private string _BarcodeScanInitSequence;

		private string _BarcodeScanTermSequence;

		private int? _BarcodeScanValueLength;

		private bool? _IsNetworkProject;

		private bool _QueueForArchive;

		private int? _SavedSubjectCount;

		private int? _SavedImageCount;

		private int? _UploadedImageCount;

		/// <summary>
		/// The database generates this value. It is not sent on insert, and AutoSync reads the new
		/// identity back into the field after the insert.
		/// </summary>
		[Column(Storage = "_FlowProjectID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int FlowProjectID
		{
			get
			{
				return _FlowProjectID;
			}
			set
			{
				// Assigning the value already held raises no event, so the row is not marked as
				// changed.
				if (_FlowProjectID != value)
				{
					// PropertyChanging must go out before the field is written, and
					// PropertyChanged after. If the two were swapped, a listener copying the
					// original values would copy the new value instead.
					SendPropertyChanging();
					_FlowProjectID = value;
					SendPropertyChanged("FlowProjectID");
				}
			}
		}

		/// <summary>
		/// This column admits no null, unlike the nullable Guid columns below. The insert always
		/// writes whatever the field holds, so a new project needs its Guid assigned before it is
		/// submitted.
		/// </summary>
		[Column(Storage = "_FlowProjectGuid", DbType = "UniqueIdentifier NOT NULL")]
		public Guid FlowProjectGuid
		{
			get
			{
				return _FlowProjectGuid;
			}
			set
			{
				if (_FlowProjectGuid != value)
				{
					SendPropertyChanging();
					_FlowProjectGuid = value;
					SendPropertyChanged("FlowProjectGuid");
				}
			}
		}

		[Column(Storage = "_FlowProjectTemplateID", DbType = "Int")]
		public int? FlowProjectTemplateID
		{
			get
			{
				return _FlowProjectTemplateID;
			}
			set
			{
				int? old = _FlowProjectTemplateID;
				int? neu = value;
				// Nullable equality. For example, null to null raises no event, 3 to 3 raises no
				// event, and 3 to null or null to 3 raises both events. The single & evaluates
				// both sides, which is harmless here because neither side has an effect.
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_FlowProjectTemplateID = value;
					SendPropertyChanged("FlowProjectTemplateID");
				}
			}
		}

		[Column(Storage = "_StudioID", DbType = "Int")]
		public int? StudioID
		{
			get
			{
				return _StudioID;
			}
			set
			{
				int? old = _StudioID;
				int? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_StudioID = value;
					SendPropertyChanged("StudioID");
				}
			}
		}

		[Column(Storage = "_OwnerUserID", DbType = "Int NOT NULL")]
		public int OwnerUserID
		{
			get
			{
				return _OwnerUserID;
			}
			set
			{
				if (_OwnerUserID != value)
				{
					SendPropertyChanging();
					_OwnerUserID = value;
					SendPropertyChanged("OwnerUserID");
				}
			}
		}

		[Column(Storage = "_OrganizationID", DbType = "Int NOT NULL")]
		public int OrganizationID
		{
			get
			{
				return _OrganizationID;
			}
			set
			{
				if (_OrganizationID != value)
				{
					SendPropertyChanging();
					_OrganizationID = value;
					SendPropertyChanged("OrganizationID");
				}
			}
		}

		/// <summary>
		/// CanBeNull is false, so the mapping expects a name on every row. The 64-character limit
		/// is not checked here: a longer name is accepted by the setter and only fails when changes
		/// are submitted.
		/// </summary>
		[Column(Storage = "_FlowProjectName", DbType = "NVarChar(64) NOT NULL", CanBeNull = false)]
		public string FlowProjectName
		{
			get
			{
				return _FlowProjectName;
			}
			set
			{
				// The name is compared ordinally, so renaming a project to the same text in
				// different letter case counts as a change.
				if (string.CompareOrdinal(_FlowProjectName, value) != 0)
				{
					SendPropertyChanging();
					_FlowProjectName = value;
					SendPropertyChanged("FlowProjectName");
				}
			}
		}

		/// <summary>
		/// This int column is separate from the text column ProjectType, and nothing in this class
		/// keeps the two in step.
		/// </summary>
		[Column(Storage = "_FlowProjectType", DbType = "Int NOT NULL")]
		public int FlowProjectType
		{
			get
			{
				return _FlowProjectType;
			}
			set
			{
				if (_FlowProjectType != value)
				{
					SendPropertyChanging();
					_FlowProjectType = value;
					SendPropertyChanged("FlowProjectType");
				}
			}
		}

		[Column(Storage = "_FlowProjectDesc", DbType = "NVarChar(256)")]
		public string FlowProjectDesc
		{
			get
			{
				return _FlowProjectDesc;
			}
			set
			{
				if (string.CompareOrdinal(_FlowProjectDesc, value) != 0)
				{
					SendPropertyChanging();
					_FlowProjectDesc = value;
					SendPropertyChanged("FlowProjectDesc");
				}
			}
		}

		[Column(Storage = "_NordaTiaCatalogPk", DbType = "Int")]
		public int? NordaTiaCatalogPk
		{
			get
			{
				return _NordaTiaCatalogPk;
			}
			set
			{
				int? old = _NordaTiaCatalogPk;
				int? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_NordaTiaCatalogPk = value;
					SendPropertyChanged("NordaTiaCatalogPk");
				}
			}
		}

		[Column(Storage = "_ImageFormatTypeID", DbType = "Int NOT NULL")]
		public int ImageFormatTypeID
		{
			get
			{
				return _ImageFormatTypeID;
			}
			set
			{
				if (_ImageFormatTypeID != value)
				{
					SendPropertyChanging();
					_ImageFormatTypeID = value;
					SendPropertyChanged("ImageFormatTypeID");
				}
			}
		}

		/// <summary>
		/// NChar(2) is fixed width, and SQL Server pads shorter values with spaces. A one-character
		/// separator therefore reads back with a trailing space. Writing the bare character again
		/// then counts as a change under the ordinal compare.
		/// </summary>
		[Column(Storage = "_ImageFormatSeparatorChar", DbType = "NChar(2)")]
		public string ImageFormatSeparatorChar
		{
			get
			{
				return _ImageFormatSeparatorChar;
			}
			set
			{
				if (string.CompareOrdinal(_ImageFormatSeparatorChar, value) != 0)
				{
					SendPropertyChanging();
					_ImageFormatSeparatorChar = value;
					SendPropertyChanged("ImageFormatSeparatorChar");
				}
			}
		}

		[Column(Storage = "_ImageFormatField1", DbType = "NVarChar(64)")]
		public string ImageFormatField1
		{
			get
			{
				return _ImageFormatField1;
			}
			set
			{
				if (string.CompareOrdinal(_ImageFormatField1, value) != 0)
				{
					SendPropertyChanging();
					_ImageFormatField1 = value;
					SendPropertyChanged("ImageFormatField1");
				}
			}
		}

		[Column(Storage = "_ImageFormatField2", DbType = "NVarChar(64)")]
		public string ImageFormatField2
		{
			get
			{
				return _ImageFormatField2;
			}
			set
			{
				if (string.CompareOrdinal(_ImageFormatField2, value) != 0)
				{
					SendPropertyChanging();
					_ImageFormatField2 = value;
					SendPropertyChanged("ImageFormatField2");
				}
			}
		}

		[Column(Storage = "_ImageFormatField3", DbType = "NVarChar(64)")]
		public string ImageFormatField3
		{
			get
			{
				return _ImageFormatField3;
			}
			set
			{
				if (string.CompareOrdinal(_ImageFormatField3, value) != 0)
				{
					SendPropertyChanging();
					_ImageFormatField3 = value;
					SendPropertyChanged("ImageFormatField3");
				}
			}
		}

		[Column(Storage = "_Comments", DbType = "NVarChar(1024)")]
		public string Comments
		{
			get
			{
				return _Comments;
			}
			set
			{
				if (string.CompareOrdinal(_Comments, value) != 0)
				{
					SendPropertyChanging();
					_Comments = value;
					SendPropertyChanged("Comments");
				}
			}
		}

		/// <summary>
		/// The column accepts no null, and the field cannot hold one. An unset DateTime lies below
		/// the lowest value the SQL DateTime type accepts, so an insert fails unless this is set
		/// first.
		/// </summary>
		[Column(Storage = "_DateCreated", DbType = "DateTime NOT NULL")]
		public DateTime DateCreated
		{
			get
			{
				return _DateCreated;
			}
			set
			{
				// This compares to the tick. The SQL DateTime type stores only about one
				// three-hundredth of a second, so 10:00:00.001 comes back as 10:00:00.000. Setting
				// the first value again is then seen as a change.
				if (_DateCreated != value)
				{
					SendPropertyChanging();
					_DateCreated = value;
					SendPropertyChanged("DateCreated");
				}
			}
		}

		[Column(Storage = "_DateModified", DbType = "DateTime")]
		public DateTime? DateModified
		{
			get
			{
				return _DateModified;
			}
			set
			{
				DateTime? old = _DateModified;
				DateTime? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_DateModified = value;
					SendPropertyChanged("DateModified");
				}
			}
		}

		[Column(Storage = "_FlowVersion", DbType = "NVarChar(16)")]
		public string FlowVersion
		{
			get
			{
				return _FlowVersion;
			}
			set
			{
				if (string.CompareOrdinal(_FlowVersion, value) != 0)
				{
					SendPropertyChanging();
					_FlowVersion = value;
					SendPropertyChanged("FlowVersion");
				}
			}
		}

		[Column(Storage = "_FlowMasterDBVersion", DbType = "NVarChar(16)")]
		public string FlowMasterDBVersion
		{
			get
			{
				return _FlowMasterDBVersion;
			}
			set
			{
				if (string.CompareOrdinal(_FlowMasterDBVersion, value) != 0)
				{
					SendPropertyChanging();
					_FlowMasterDBVersion = value;
					SendPropertyChanged("FlowMasterDBVersion");
				}
			}
		}

		[Column(Storage = "_FlowProjectTemplateVersion", DbType = "NVarChar(16)")]
		public string FlowProjectTemplateVersion
		{
			get
			{
				return _FlowProjectTemplateVersion;
			}
			set
			{
				if (string.CompareOrdinal(_FlowProjectTemplateVersion, value) != 0)
				{
					SendPropertyChanging();
					_FlowProjectTemplateVersion = value;
					SendPropertyChanged("FlowProjectTemplateVersion");
				}
			}
		}

		[Column(Storage = "_FlowProjectTemplateGuid", DbType = "UniqueIdentifier")]
		public Guid? FlowProjectTemplateGuid
		{
			get
			{
				return _FlowProjectTemplateGuid;
			}
			set
			{
				Guid? old = _FlowProjectTemplateGuid;
				Guid? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_FlowProjectTemplateGuid = value;
					SendPropertyChanged("FlowProjectTemplateGuid");
				}
			}
		}

		[Column(Storage = "_FlowProjectTemplateShortDescription", DbType = "NVarChar(50)")]
		public string FlowProjectTemplateShortDescription
		{
			get
			{
				return _FlowProjectTemplateShortDescription;
			}
			set
			{
				if (string.CompareOrdinal(_FlowProjectTemplateShortDescription, value) != 0)
				{
					SendPropertyChanging();
					_FlowProjectTemplateShortDescription = value;
					SendPropertyChanged("FlowProjectTemplateShortDescription");
				}
			}
		}

		[Column(Storage = "_IsGreenScreen", DbType = "Bit")]
		public bool? IsGreenScreen
		{
			get
			{
				return _IsGreenScreen;
			}
			set
			{
				bool? old = _IsGreenScreen;
				bool? neu = value;
				// For a nullable bool, null is a third state distinct from false. Moving from null
				// to false raises both events.
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_IsGreenScreen = value;
					SendPropertyChanged("IsGreenScreen");
				}
			}
		}

		[Column(Storage = "_ShippingMethod", DbType = "Int")]
		public int? ShippingMethod
		{
			get
			{
				return _ShippingMethod;
			}
			set
			{
				int? old = _ShippingMethod;
				int? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_ShippingMethod = value;
					SendPropertyChanged("ShippingMethod");
				}
			}
		}

		[Column(Storage = "_DefaultGreenScreenBackground", DbType = "NVarChar(256)")]
		public string DefaultGreenScreenBackground
		{
			get
			{
				return _DefaultGreenScreenBackground;
			}
			set
			{
				if (string.CompareOrdinal(_DefaultGreenScreenBackground, value) != 0)
				{
					SendPropertyChanging();
					_DefaultGreenScreenBackground = value;
					SendPropertyChanged("DefaultGreenScreenBackground");
				}
			}
		}

		[Column(Storage = "_DueDate", DbType = "DateTime")]
		public DateTime? DueDate
		{
			get
			{
				return _DueDate;
			}
			set
			{
				DateTime? old = _DueDate;
				DateTime? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_DueDate = value;
					SendPropertyChanged("DueDate");
				}
			}
		}

		[Column(Storage = "_PrincipalName", DbType = "NVarChar(128)")]
		public string PrincipalName
		{
			get
			{
				return _PrincipalName;
			}
			set
			{
				if (string.CompareOrdinal(_PrincipalName, value) != 0)
				{
					SendPropertyChanging();
					_PrincipalName = value;
					SendPropertyChanged("PrincipalName");
				}
			}
		}

		[Column(Storage = "_ProjectType", DbType = "NVarChar(128)")]
		public string ProjectType
		{
			get
			{
				return _ProjectType;
			}
			set
			{
				if (string.CompareOrdinal(_ProjectType, value) != 0)
				{
					SendPropertyChanging();
					_ProjectType = value;
					SendPropertyChanged("ProjectType");
				}
			}
		}

		[Column(Storage = "_PayableTo", DbType = "NVarChar(128)")]
		public string PayableTo
		{
			get
			{
				return _PayableTo;
			}
			set
			{
				if (string.CompareOrdinal(_PayableTo, value) != 0)
				{
					SendPropertyChanging();
					_PayableTo = value;
					SendPropertyChanged("PayableTo");
				}
			}
		}

		[Column(Storage = "_GroupImageFlags", DbType = "NVarChar(512)")]
		public string GroupImageFlags
		{
			get
			{
				return _GroupImageFlags;
			}
			set
			{
				if (string.CompareOrdinal(_GroupImageFlags, value) != 0)
				{
					SendPropertyChanging();
					_GroupImageFlags = value;
					SendPropertyChanged("GroupImageFlags");
				}
			}
		}

		/// <summary>
		/// Bit NOT NULL maps to a plain bool, so a new row writes false unless the flag is set.
		/// </summary>
		[Column(Storage = "_SyncWithSydevex", DbType = "Bit NOT NULL")]
		public bool SyncWithSydevex
		{
			get
			{
				return _SyncWithSydevex;
			}
			set
			{
				if (_SyncWithSydevex != value)
				{
					SendPropertyChanging();
					_SyncWithSydevex = value;
					SendPropertyChanged("SyncWithSydevex");
				}
			}
		}

		[Column(Storage = "_SydevexProjectID", DbType = "NVarChar(128)")]
		public string SydevexProjectID
		{
			get
			{
				return _SydevexProjectID;
			}
			set
			{
				if (string.CompareOrdinal(_SydevexProjectID, value) != 0)
				{
					SendPropertyChanging();
					_SydevexProjectID = value;
					SendPropertyChanged("SydevexProjectID");
				}
			}
		}

		[Column(Storage = "_SydevexAlbumID", DbType = "NVarChar(128)")]
		public string SydevexAlbumID
		{
			get
			{
				return _SydevexAlbumID;
			}
			set
			{
				if (string.CompareOrdinal(_SydevexAlbumID, value) != 0)
				{
					SendPropertyChanging();
					_SydevexAlbumID = value;
					SendPropertyChanged("SydevexAlbumID");
				}
			}
		}

		/// <summary>
		/// This Guid is held as text rather than as UniqueIdentifier. Two spellings of the same
		/// Guid that differ only in letter case therefore count as a change.
		/// </summary>
		[Column(Storage = "_FlowCatalogGuid", DbType = "NVarChar(128)")]
		public string FlowCatalogGuid
		{
			get
			{
				return _FlowCatalogGuid;
			}
			set
			{
				if (string.CompareOrdinal(_FlowCatalogGuid, value) != 0)
				{
					SendPropertyChanging();
					_FlowCatalogGuid = value;
					SendPropertyChanged("FlowCatalogGuid");
				}
			}
		}

		[Column(Storage = "_CompletedPreCheck", DbType = "Bit NOT NULL")]
		public bool CompletedPreCheck
		{
			get
			{
				return _CompletedPreCheck;
			}
			set
			{
				if (_CompletedPreCheck != value)
				{
					SendPropertyChanging();
					_CompletedPreCheck = value;
					SendPropertyChanged("CompletedPreCheck");
				}
			}
		}

		[Column(Storage = "_MaxImagesWithNoType", DbType = "Int NOT NULL")]
		public int MaxImagesWithNoType
		{
			get
			{
				return _MaxImagesWithNoType;
			}
			set
			{
				if (_MaxImagesWithNoType != value)
				{
					SendPropertyChanging();
					_MaxImagesWithNoType = value;
					SendPropertyChanged("MaxImagesWithNoType");
				}
			}
		}

		[Column(Storage = "_SalesTax", DbType = "NVarChar(64)")]
		public string SalesTax
		{
			get
			{
				return _SalesTax;
			}
			set
			{
				if (string.CompareOrdinal(_SalesTax, value) != 0)
				{
					SendPropertyChanging();
					_SalesTax = value;
					SendPropertyChanged("SalesTax");
				}
			}
		}

		[Column(Storage = "_SYDEVEXGalleryID", DbType = "NVarChar(128)")]
		public string SYDEVEXGalleryID
		{
			get
			{
				return _SYDEVEXGalleryID;
			}
			set
			{
				if (string.CompareOrdinal(_SYDEVEXGalleryID, value) != 0)
				{
					SendPropertyChanging();
					_SYDEVEXGalleryID = value;
					SendPropertyChanged("SYDEVEXGalleryID");
				}
			}
		}

		[Column(Storage = "_OrganizationGuid", DbType = "UniqueIdentifier")]
		public Guid? OrganizationGuid
		{
			get
			{
				return _OrganizationGuid;
			}
			set
			{
				Guid? old = _OrganizationGuid;
				Guid? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_OrganizationGuid = value;
					SendPropertyChanged("OrganizationGuid");
				}
			}
		}

		[Column(Storage = "_OrganizationName", DbType = "NVarChar(128)")]
		public string OrganizationName
		{
			get
			{
				return _OrganizationName;
			}
			set
			{
				if (string.CompareOrdinal(_OrganizationName, value) != 0)
				{
					SendPropertyChanging();
					_OrganizationName = value;
					SendPropertyChanged("OrganizationName");
				}
			}
		}

		[Column(Storage = "_FlowCatalogID", DbType = "Int")]
		public int? FlowCatalogID
		{
			get
			{
				return _FlowCatalogID;
			}
			set
			{
				int? old = _FlowCatalogID;
				int? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_FlowCatalogID = value;
					SendPropertyChanged("FlowCatalogID");
				}
			}
		}

		[Column(Storage = "_BarcodeScanInitSequence", DbType = "NVarChar(64)")]
		public string BarcodeScanInitSequence
		{
			get
			{
				return _BarcodeScanInitSequence;
			}
			set
			{
				if (string.CompareOrdinal(_BarcodeScanInitSequence, value) != 0)
				{
					SendPropertyChanging();
					_BarcodeScanInitSequence = value;
					SendPropertyChanged("BarcodeScanInitSequence");
				}
			}
		}

		[Column(Storage = "_BarcodeScanTermSequence", DbType = "NVarChar(64)")]
		public string BarcodeScanTermSequence
		{
			get
			{
				return _BarcodeScanTermSequence;
			}
			set
			{
				if (string.CompareOrdinal(_BarcodeScanTermSequence, value) != 0)
				{
					SendPropertyChanging();
					_BarcodeScanTermSequence = value;
					SendPropertyChanged("BarcodeScanTermSequence");
				}
			}
		}

		/// <summary>
		/// Null means no length is recorded, which is distinct from 0. Moving between the two
		/// counts as a change.
		/// </summary>
		[Column(Storage = "_BarcodeScanValueLength", DbType = "Int")]
		public int? BarcodeScanValueLength
		{
			get
			{
				return _BarcodeScanValueLength;
			}
			set
			{
				int? old = _BarcodeScanValueLength;
				int? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_BarcodeScanValueLength = value;
					SendPropertyChanged("BarcodeScanValueLength");
				}
			}
		}

		[Column(Storage = "_IsNetworkProject", DbType = "Bit")]
		public bool? IsNetworkProject
		{
			get
			{
				return _IsNetworkProject;
			}
			set
			{
				bool? old = _IsNetworkProject;
				bool? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_IsNetworkProject = value;
					SendPropertyChanged("IsNetworkProject");
				}
			}
		}

		[Column(Storage = "_QueueForArchive", DbType = "Bit NOT NULL")]
		public bool QueueForArchive
		{
			get
			{
				return _QueueForArchive;
			}
			set
			{
				if (_QueueForArchive != value)
				{
					SendPropertyChanging();
					_QueueForArchive = value;
					SendPropertyChanged("QueueForArchive");
				}
			}
		}

		/// <summary>
		/// These counts are stored as given and are not computed from the project's rows here. Null
		/// and 0 are different values.
		/// </summary>
		[Column(Storage = "_SavedSubjectCount", DbType = "Int")]
		public int? SavedSubjectCount
		{
			get
			{
				return _SavedSubjectCount;
			}
			set
			{
				int? old = _SavedSubjectCount;
				int? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_SavedSubjectCount = value;
					SendPropertyChanged("SavedSubjectCount");
				}
			}
		}

		[Column(Storage = "_SavedImageCount", DbType = "Int")]
		public int? SavedImageCount
		{
			get
			{
				return _SavedImageCount;
			}
			set
			{
				int? old = _SavedImageCount;
				int? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_SavedImageCount = value;
					SendPropertyChanged("SavedImageCount");
				}
			}
		}

		[Column(Storage = "_UploadedImageCount", DbType = "Int")]
		public int? UploadedImageCount
		{
			get
			{
				return _UploadedImageCount;
			}
			set
			{
				int? old = _UploadedImageCount;
				int? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_UploadedImageCount = value;
					SendPropertyChanged("UploadedImageCount");
				}
			}
		}

		/// <summary>
		/// LINQ to SQL change tracking listens on this event to copy the row's original values
		/// before the first write. A setter that skipped SendPropertyChanging would leave that copy
		/// out of date.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				// The shared instance carries no property name, so a listener cannot tell from
				// these arguments which column is about to change.
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// A new arguments object is built on each call, naming the property that changed.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				// Handlers run synchronously on the thread that set the property, before the
				// setter returns.
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
