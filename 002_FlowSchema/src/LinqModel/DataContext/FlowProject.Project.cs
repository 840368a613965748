using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Flow.Lib;
using NLog;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// The project as a whole: where its files are, its connection to its own database, its
	/// master-database neighbours (organization, studio, photographer, catalog) and its settings.
	/// </summary>
	public partial class FlowProject
	{
		static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Set for a project opened straight from a database file (a merge source): the file is its
		/// database and the file's folder its directory.
		/// </summary>
		private string _databaseFilePath;

		private string _connectionString;
		private string _connectionStringPath;

		#region Constructors

		public FlowProject()
		{
		}

		/// <summary>
		/// Opens a project database file that is not attached to the master database, such as
		/// the copy being merged into a project. Its identity comes from the file's
		/// control_FlowProject row, or from the file name.
		/// </summary>
		public FlowProject(string projectFilePath, FlowMasterDataContext flowMasterDataContext)
		{
			_databaseFilePath = projectFilePath;
			this.FlowMasterDataContext = flowMasterDataContext;
			new FlowProjectDataContext(this);

			Control_FlowProject controlRecord = this.FlowProjectDataContext.Control_FlowProjects.FirstOrDefault();
			if (controlRecord != null)
			{
				CopyFrom(controlRecord);
			}
			else
			{
				Guid guid;
				if (Guid.TryParse(Path.GetFileNameWithoutExtension(projectFilePath), out guid))
				{
					this.FlowProjectGuid = guid;
				}
				this.FlowProjectName = Path.GetFileNameWithoutExtension(projectFilePath);
			}
		}

		#endregion

		#region Conversions

		/// <summary>
		/// A project record built from the control_FlowProject row a project database carries; used
		/// when a project file is attached. The ID is left for the master database to assign.
		/// </summary>
		public static explicit operator FlowProject(Control_FlowProject source)
		{
			FlowProject flowProject = new FlowProject();
			flowProject.CopyFrom(source);
			return flowProject;
		}

		private void CopyFrom(Control_FlowProject source)
		{
			this.FlowProjectGuid = source.FlowProjectGuid;
			this.FlowProjectTemplateID = source.FlowProjectTemplateID;
			this.StudioID = source.StudioID;
			this.OwnerUserID = source.OwnerUserID;
			this.OrganizationID = source.OrganizationID;
			this.OrganizationGuid = source.OrganizationGuid;
			this.OrganizationName = source.OrganizationName;
			this.FlowProjectName = source.FlowProjectName;
			this.FlowProjectType = source.FlowProjectType;
			this.FlowProjectDesc = source.FlowProjectDesc;
			this.NordaTiaCatalogPk = source.NordaTiaCatalogPk;
			this.ImageFormatTypeID = source.ImageFormatTypeID;
			this.ImageFormatSeparatorChar = source.ImageFormatSeparatorChar;
			this.ImageFormatField1 = source.ImageFormatField1;
			this.ImageFormatField2 = source.ImageFormatField2;
			this.ImageFormatField3 = source.ImageFormatField3;
			this.Comments = source.Comments;
			this.DateCreated = source.DateCreated;
			this.DateModified = source.DateModified;
			this.FlowVersion = source.FlowVersion;
			this.FlowMasterDBVersion = source.FlowMasterDBVersion;
			this.FlowProjectTemplateVersion = source.FlowProjectTemplateVersion;
			this.FlowProjectTemplateGuid = source.FlowProjectTemplateGuid;
			this.FlowProjectTemplateShortDescription = source.FlowProjectTemplateShortDescription;
			this.IsGreenScreen = source.IsGreenScreen;
			this.ShippingMethod = source.ShippingMethod;
			this.DefaultGreenScreenBackground = source.DefaultGreenScreenBackground;
			this.DueDate = source.DueDate;
			this.PrincipalName = source.PrincipalName;
			this.ProjectType = source.ProjectType;
			this.PayableTo = source.PayableTo;
			this.GroupImageFlags = source.GroupImageFlags;
			this.SyncWithSydevex = source.SyncWithSydevex;
			this.SydevexProjectID = source.SydevexProjectID;
			this.SydevexAlbumID = source.SydevexAlbumID;
			this.FlowCatalogGuid = source.FlowCatalogGuid;
			this.CompletedPreCheck = source.CompletedPreCheck;
			this.MaxImagesWithNoType = source.MaxImagesWithNoType;
			this.SalesTax = source.SalesTax;
			this.SYDEVEXGalleryID = source.SYDEVEXGalleryID;
		}

		/// <summary>
		/// The control_FlowProject row this project writes into its own database.
		/// </summary>
		private Control_FlowProject ToControlRecord()
		{
			return new Control_FlowProject
			{
				FlowProjectID = this.FlowProjectID,
				FlowProjectGuid = this.FlowProjectGuid,
				FlowProjectTemplateID = this.FlowProjectTemplateID,
				StudioID = this.StudioID,
				OwnerUserID = this.OwnerUserID,
				OrganizationID = this.OrganizationID,
				OrganizationGuid = this.OrganizationGuid,
				OrganizationName = this.OrganizationName,
				FlowProjectName = this.FlowProjectName,
				FlowProjectType = this.FlowProjectType,
				FlowProjectDesc = this.FlowProjectDesc,
				NordaTiaCatalogPk = this.NordaTiaCatalogPk,
				ImageFormatTypeID = this.ImageFormatTypeID,
				ImageFormatSeparatorChar = this.ImageFormatSeparatorChar,
				ImageFormatField1 = this.ImageFormatField1,
				ImageFormatField2 = this.ImageFormatField2,
				ImageFormatField3 = this.ImageFormatField3,
				Comments = this.Comments,
				DateCreated = this.DateCreated,
				DateModified = this.DateModified,
				FlowVersion = this.FlowVersion,
				FlowMasterDBVersion = this.FlowMasterDBVersion,
				FlowProjectTemplateVersion = this.FlowProjectTemplateVersion,
				FlowProjectTemplateGuid = this.FlowProjectTemplateGuid,
				FlowProjectTemplateShortDescription = this.FlowProjectTemplateShortDescription,
				IsGreenScreen = this.IsGreenScreen,
				ShippingMethod = this.ShippingMethod,
				DefaultGreenScreenBackground = this.DefaultGreenScreenBackground,
				DueDate = this.DueDate,
				PrincipalName = this.PrincipalName,
				ProjectType = this.ProjectType,
				PayableTo = this.PayableTo,
				GroupImageFlags = this.GroupImageFlags,
				SyncWithSydevex = this.SyncWithSydevex,
				SydevexProjectID = this.SydevexProjectID,
				SydevexAlbumID = this.SydevexAlbumID,
				FlowCatalogGuid = this.FlowCatalogGuid,
				CompletedPreCheck = this.CompletedPreCheck,
				MaxImagesWithNoType = this.MaxImagesWithNoType,
				SalesTax = this.SalesTax,
				SYDEVEXGalleryID = this.SYDEVEXGalleryID
			};
		}

		#endregion

		#region State

		private FlowMasterDataContext _flowMasterDataContext;

		public FlowMasterDataContext FlowMasterDataContext
		{
			get { return _flowMasterDataContext; }
			set { _flowMasterDataContext = value; }
		}

		private FlowProjectDataContext _flowProjectDataContext;

		/// <summary>
		/// The context over the project's own database, set by Connect.
		/// </summary>
		public FlowProjectDataContext FlowProjectDataContext
		{
			get { return _flowProjectDataContext; }
			internal set
			{
				_flowProjectDataContext = value;
				ResetProjectLists();
				SendPropertyChanged("FlowProjectDataContext");
			}
		}

		/// <summary>
		/// A project the master database does not store yet.
		/// </summary>
		public bool IsNew
		{
			get { return this.FlowProjectID == 0; }
		}

		/// <summary>
		/// The dispatcher of the thread that loaded the project; background work hands UI changes
		/// to it.
		/// </summary>
		public Dispatcher MainDispatcher { get; set; }

		/// <summary>
		/// Progress of the current load, shown while subjects are read.
		/// </summary>
		public NotificationProgressInfo LoadingProgressInfo { get; set; }

		/// <summary>
		/// True while the project controller initializes subject data for search; exports and
		/// uploads wait for it.
		/// </summary>
		public bool initingSubjects;

		public bool ExportInProgress { get; set; }

		public bool ProblemImportingFlowCatalog { get; set; }

		public bool ProblemLoadingSubjectData { get; set; }

		/// <summary>
		/// The subject shown before the current one, whose remembered fields a new subject copies.
		/// </summary>
		public Subject LastSubjectViewed { get; set; }

		/// <summary>
		/// Set while the flow server merges into a temporary copy of the database; the project
		/// then works on that copy.
		/// </summary>
		public string MergeDatabasePath { get; set; }

		public string FullProjectDisplayName
		{
			get
			{
				return (this.OrganizationName == null) ? this.FlowProjectName : this.OrganizationName + " - " + this.FlowProjectName;
			}
		}

		/// <summary>
		/// The project name with the characters a file name cannot hold taken out.
		/// </summary>
		public string FileSafeProjectName
		{
			get
			{
				string name = this.FlowProjectName ?? this.FlowProjectGuid.ToString();
				return Regex.Replace(name, "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", "");
			}
		}

		public string ProjectTemplateDisplayName
		{
			get
			{
				if (!String.IsNullOrEmpty(this.FlowProjectTemplateShortDescription))
				{
					return this.FlowProjectTemplateShortDescription;
				}
				ProjectTemplate template = (this.FlowMasterDataContext == null || this.FlowProjectTemplateID == null) ? null
					: this.FlowMasterDataContext.ProjectTemplates.FirstOrDefault(t => t.ProjectTemplateID == this.FlowProjectTemplateID);
				return template == null ? null : template.ProjectTemplateDesc;
			}
		}

		/// <summary>
		/// Tells bindings to re-read a property of the project.
		/// </summary>
		public void RefreshPropertyBinding(string propertyName)
		{
			SendPropertyChanged(propertyName);
		}

		#endregion

		#region Files

		private string ProjectsRoot
		{
			get
			{
				return (this.IsNetworkProject == true)
					? this.FlowMasterDataContext.PreferenceManager.Application.NetworkProjectsDirectory
					: this.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory;
			}
		}

		/// <summary>
		/// The project folder: the projects directory (on the share for a network project) and the
		/// project's guid. It holds the database, the Image folder, Layouts and HotFolderArchive.
		/// </summary>
		public string DirPath
		{
			get
			{
				if (_databaseFilePath != null)
				{
					return Path.GetDirectoryName(_databaseFilePath);
				}
				return Path.Combine(ProjectsRoot, this.FlowProjectGuid.ToString());
			}
		}

		public string ImageDirPath
		{
			get { return Path.Combine(this.DirPath, "Image"); }
		}

		/// <summary>
		/// The project database in the project folder (on the share for a network project).
		/// </summary>
		public string DatabasePath
		{
			get
			{
				if (_databaseFilePath != null)
				{
					return _databaseFilePath;
				}
				return Path.Combine(this.DirPath, this.FlowProjectGuid.ToString() + ".sdf");
			}
		}

		/// <summary>
		/// The database the program works on: the project database itself, or for a network
		/// project its local copy in the projects directory.
		/// </summary>
		public string LocalDBPath
		{
			get
			{
				if (_databaseFilePath == null && this.IsNetworkProject == true)
				{
					return Path.Combine(this.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory, this.FlowProjectGuid.ToString() + ".sdf");
				}
				return this.DatabasePath;
			}
		}

		private string Passwords
		{
			get
			{
				return (this.FlowMasterDataContext == null) ? "" : this.FlowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
			}
		}

		/// <summary>
		/// Connects to the working database (the merge copy while one is set), with the first of
		/// the configured passwords that opens it.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				string path = this.MergeDatabasePath ?? this.LocalDBPath;
				if (_connectionString == null || _connectionStringPath != path)
				{
					_connectionString = FlowProjectDataContext.GetConnectionString(path, this.Passwords);
					_connectionStringPath = path;
				}
				return _connectionString;
			}
		}

		public string ConnectionStringReadOnly
		{
			get { return ReadOnly(this.ConnectionString); }
		}

		/// <summary>
		/// Reads the network project's database on the share rather than the local copy.
		/// </summary>
		public string NetworkConnectionStringReadOnly
		{
			get { return ReadOnly(FlowProjectDataContext.GetConnectionString(this.DatabasePath, this.Passwords)); }
		}

		private static string ReadOnly(string connectionString)
		{
			return connectionString.Replace("File Mode = 'Read Write'", "File Mode = read only");
		}

		#endregion

		#region Connecting and saving

		/// <summary>
		/// Opens the project's database under the given master context; returns the project.
		/// </summary>
		public FlowProject Connect(FlowMasterDataContext flowMasterDataContext)
		{
			this.FlowMasterDataContext = flowMasterDataContext;
			logger.Info("Connecting project '{0}' to {1}", this.FlowProjectName, this.MergeDatabasePath ?? this.LocalDBPath);
			new FlowProjectDataContext(this);
			return this;
		}

		public void Disconnect()
		{
			if (this.FlowProjectDataContext != null)
			{
				FlowProjectDataContext context = this.FlowProjectDataContext;
				this.FlowProjectDataContext = null;
				context.Connection.Close();
				context.Dispose();
			}
		}

		/// <summary>
		/// Stores the project's settings in the master database and its own database.
		/// </summary>
		public void Save()
		{
			this.DateModified = DateTime.Now;
			if (this.FlowMasterDataContext != null)
			{
				this.FlowMasterDataContext.SubmitChanges();
			}
			if (this.FlowProjectDataContext != null)
			{
				this.FlowProjectDataContext.SubmitChanges();
			}
		}

		/// <summary>
		/// Readies a new project record before the master database stores it.
		/// </summary>
		public void Initialize(FlowMasterDataContext flowMasterDataContext)
		{
			this.FlowMasterDataContext = flowMasterDataContext;
			if (this.FlowProjectGuid == Guid.Empty)
			{
				this.FlowProjectGuid = Guid.NewGuid();
			}
			if (this.DateCreated == DateTime.MinValue)
			{
				this.DateCreated = DateTime.Now;
			}
			if (String.IsNullOrEmpty(this.FlowProjectDesc))
			{
				this.FlowProjectDesc = this.FlowProjectName;
			}
			this.FlowVersion = FlowContext.GetFlowVersion();
			MasterDbVersion masterVersion = flowMasterDataContext.MasterDbVersions.OrderByDescending(v => v.DbVersionDate).FirstOrDefault();
			if (masterVersion != null)
			{
				this.FlowMasterDBVersion = masterVersion.DbVersionNumber;
			}
			if (this.ImageFormatTypeID == 0)
			{
				this.ImageFormatTypeID = ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL;
			}
		}

		#endregion

		#region Master database neighbours

		private FlowCatalog _flowCatalog;

		/// <summary>
		/// The project's product catalog in the master database.
		/// </summary>
		public FlowCatalog FlowCatalog
		{
			get
			{
				if (this.FlowMasterDataContext == null)
				{
					return _flowCatalog;
				}
				if (_flowCatalog == null || _flowCatalog.FlowCatalogID != this.FlowCatalogID)
				{
					_flowCatalog = this.FlowMasterDataContext.FlowCatalogList.FirstOrDefault(c => c.FlowCatalogID == this.FlowCatalogID);
					if (_flowCatalog == null && !String.IsNullOrEmpty(this.FlowCatalogGuid))
					{
						_flowCatalog = this.FlowMasterDataContext.FlowCatalogList.FirstOrDefault(c => c.FlowCatalogGuid.ToString() == this.FlowCatalogGuid);
					}
				}
				return _flowCatalog;
			}
			set
			{
				_flowCatalog = value;
				this.FlowCatalogID = (value == null) ? (int?)null : value.FlowCatalogID;
				this.FlowCatalogGuid = (value == null || value.FlowCatalogGuid == null) ? null : value.FlowCatalogGuid.ToString();
				SendPropertyChanged("FlowCatalog");
			}
		}

		public Organization Organization
		{
			get
			{
				if (this.FlowMasterDataContext == null)
				{
					return null;
				}
				Organization organization = this.FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationID == this.OrganizationID);
				if (organization == null && this.OrganizationGuid != null)
				{
					organization = this.FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationGuid == this.OrganizationGuid);
				}
				return organization;
			}
		}

		/// <summary>
		/// The studio (an organization of type 4) the project is photographed for.
		/// </summary>
		public Organization Studio
		{
			get
			{
				if (this.FlowMasterDataContext == null || this.StudioID == null)
				{
					return null;
				}
				return this.FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationID == this.StudioID);
			}
		}

		/// <summary>
		/// The lab's customer, which is the studio.
		/// </summary>
		public Organization Customer
		{
			get { return this.Studio; }
		}

		/// <summary>
		/// The photographer who owns the project.
		/// </summary>
		public User Photographer
		{
			get
			{
				if (this.FlowMasterDataContext == null)
				{
					return null;
				}
				return this.FlowMasterDataContext.Users.FirstOrDefault(u => u.UserID == this.OwnerUserID);
			}
		}

		/// <summary>
		/// Catalogs from a lab whose order system takes PUD orders.
		/// </summary>
		public bool isPUD
		{
			get { return this.FlowMasterDataContext != null && this.FlowMasterDataContext.IsPUDConfiguration; }
		}

		public bool isSYDEVEX
		{
			get { return this.FlowMasterDataContext != null && this.FlowMasterDataContext.IsSYDEVEXConfiguration; }
		}

		public bool isDp2
		{
			get { return this.FlowMasterDataContext != null && this.FlowMasterDataContext.IsDP2Configuration; }
		}

		#endregion

		#region Event triggers

		/// <summary>
		/// Whether the project's event trigger with this ID is switched on.
		/// </summary>
		public bool GetEventTriggerSetting(int eventTriggerID)
		{
			if (this.FlowProjectDataContext == null)
			{
				return false;
			}
			ProjectEventTrigger trigger = this.FlowProjectDataContext.ProjectEventTriggers.FirstOrDefault(t => t.EventTriggerID == eventTriggerID);
			return trigger != null && trigger.Active;
		}

		#endregion

		#region Image file names

		/// <summary>
		/// Names new images by the project's image file name format. Replaced when the format
		/// changes.
		/// </summary>
		public ImageFileNameFormatter _imageFileNameFormatter;

		public string GetFormattedImageFileName(Subject subject, string originalImageFileName)
		{
			if (_imageFileNameFormatter == null)
			{
				_imageFileNameFormatter = new ImageFileNameFormatter(this);
			}
			return _imageFileNameFormatter.GetFormattedImageFileName(subject, originalImageFileName);
		}

		/// <summary>
		/// Counts on the project's image sequence and returns it as five digits ("00042"). The
		/// caller submits the project context with the image that takes the number.
		/// </summary>
		public string GetNewImageSequenceID()
		{
			FlowProjectLocal record = this.FlowProjectDataContext.ProjectRecord;
			record.ImageSequenceID++;
			return record.ImageSequenceID.ToString("00000");
		}

		#endregion
	}
}
