/*
 * Wraps the master SQL Server Compact database in a LINQ to SQL context and adds cached, bindable
 * views of its tables. Most list properties build an observable collection on first read and keep
 * it until a Refresh or Update method clears the field and raises PropertyChanged, so bound views
 * read it again. Preferences live as serialized data in one Serialization row and are read lazily
 * through PreferenceManager. AttachProject, ApplyControlTables and LoadControlCatalog copy a
 * project database's control organization, user and catalog rows into the master and write the
 * master-side IDs back. All writes pass through the locked SubmitChanges.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Media.Imaging;
using Flow.GreenScreen;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.Helpers.NordaTia;
using Flow.Lib.Preferences;
using NetServ.Net.Json;
using NLog;
using GreenScreenBackground = Flow.Schema.LinqModel.DataContext.FlowMaster.GreenScreenBackground;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// The Database attribute names the mapped database. The LINQ to SQL table properties in the
	/// Tables region give typed access to its rows.
	/// </summary>
	[Database(Name = "FlowMaster")]
	public class FlowMasterDataContext
		: System.Data.Linq.DataContext, INotifyPropertyChanged
	{
		#region Constructors
		/// <summary>
		/// Static fields, so the locks are shared by every instance in the process. Two contexts on
		/// different threads still submit one at a time.
		/// </summary>
		static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Held by SubmitChanges for the whole submit, including the three-second retry pause.
        /// </summary>
        static readonly object locker = new object();
        /// <summary>
        /// Held by ApplyControlTables only, so two control-table imports never interleave. It is
        /// separate from locker, and ApplyControlTables takes locker again on each SubmitChanges it
        /// makes.
        /// </summary>
        static readonly object locker2 = new object();

        public bool ShowOriginalFile;
        public bool ProcessImagesInBackground;

        public List<string> alltempProdIDs { get; set; }

        public string LoginID { get; set; }

        /// <summary>
        /// LoginID is an auto-property that raises no change event. Callers set it and then call
        /// this method so that bindings read the new value.
        /// </summary>
        public void UpdateLoginID()
        {
            SendPropertyChanged("LoginID");
        }

		/// <summary>
		/// Runs once per process before the first instance is built. The mapping source is read
		/// from the attributes one time and shared by the constructors that pass it. Setting
		/// DataDirectory lets connection strings that use that substitution resolve to the Flow
		/// config folder.
		/// </summary>
		static FlowMasterDataContext()
		{
			#region CodeSmith generated code
			mappingSource = new AttributeMappingSource ();
			AppDomain.CurrentDomain.SetData("DataDirectory", FlowContext.FlowConfigDirPath);
			#endregion
		}
		#region Allow random connection strings
		/// <summary>
		/// The parameterless form always loads the project templates and wires the change handlers.
		/// </summary>
		public FlowMasterDataContext ()
			: this(true)
		{
		}

		/// <summary>
		/// The file path comes from the "PathToFlowMaster" AppDomain data slot. That slot must hold
		/// a path before this constructor runs, or the data source is empty.
		/// </summary>
		public FlowMasterDataContext (bool initProjectTemplateList)
			: this(new SqlCeConnection("Data Source = " + AppDomain.CurrentDomain.GetData("PathToFlowMaster"))
		, initProjectTemplateList)
		{
		}

		/// <summary>
		/// Passing false skips the template query and the CollectionChanged wiring.
		/// GetDbVersionHistory does this when it opens an arbitrary database file.
		/// </summary>
		public FlowMasterDataContext (SqlCeConnection connectionString, bool initProjectTemplateList)
			: base((IDbConnection)connectionString)
		{
			if (initProjectTemplateList)
			{
				// Reading ProjectTemplateList here queries and caches the templates, then gives
				// each one a back-reference to this context.
				foreach (ProjectTemplate template in ProjectTemplateList)
				{
					template.FlowMasterDataContext = this;
				}

				// The dependent properties such as StudioProjectList and SchoolList are computed
				// on each read. These handlers re-announce them whenever the cached source
				// collection changes.
				FlowProjectList.CollectionChanged += (sender, e) =>
				{
					SendPropertyChanged("StudioProjectList");
					SendPropertyChanged("NoStudioProjectsAvailable");
				};

				OrgList.CollectionChanged += (sender, e) =>
				{
					SendPropertyChanged("OrgList");
					SendPropertyChanged("StudioList");
					SendPropertyChanged("SchoolList");
					SendPropertyChanged("StudioFilterList");
					SendPropertyChanged("SiteOrganizationList");
				};

				UserList.CollectionChanged += (sender, e) =>
				{
					SendPropertyChanged("UserList");
					SendPropertyChanged("PhotographerList");
				};

				StudioList.CollectionChanged += (sender, e) =>
				{
					SendPropertyChanged("StudioList");
					SendPropertyChanged("StudioFilterList");
				};
			}
		}

		/// <summary>
		/// Static cache shared by all instances. It is filled once from a temporary context and
		/// never cleared in this class.
		/// </summary>
		private static FlowObservableCollection<FieldDataType> _dataTypes = null;

		/// <summary>
		/// The temporary context uses the default constructor, so building this cache also loads
		/// the project templates before the context is closed and disposed.
		/// </summary>
		public static FlowObservableCollection<FieldDataType> DataTypes
		{
			get
			{
				if (_dataTypes == null)
				{
					FlowMasterDataContext sd = new FlowMasterDataContext();
					_dataTypes = new FlowObservableCollection<FieldDataType>(sd.FieldDataTypes);
					sd.Connection.Close();
					sd.Dispose();
				}
				return _dataTypes;
			}
		}

		private static FieldDataType _defaultDataType = null;

		/// <summary>
		/// Picks the first data type whose NativeType is string. First throws if no such row
		/// exists.
		/// </summary>
		public static FieldDataType DefaultDataType
		{
			get
			{
				if (_defaultDataType == null)
				{
					_defaultDataType = (from dt in DataTypes
										where dt.NativeType == typeof(string)
										select dt).First();
				}
				return _defaultDataType;
			}
		}



        /// <summary>
        /// Opens the given file directly with a 1024 MB size cap and no template loading. Wrapping
        /// the query in a List runs it before the context is disposed, so the result survives. Rows
        /// come back oldest first by DbVersionDate.
        /// </summary>
        public static List<MasterDbVersion> GetDbVersionHistory(string databaseFilePath)
        {
            List<MasterDbVersion> dbv;
            using (FlowMasterDataContext sd = new FlowMasterDataContext(new SqlCeConnection("Data Source=" + databaseFilePath + ";Max Database Size=1024;"), false))
            {
                dbv = new List<MasterDbVersion>(from mdb in sd.MasterDbVersions
                                                select mdb
                     			into v
                                orderby v.DbVersionDate
                                select v);

                sd.Connection.Close();
                sd.Dispose();
            }

            return dbv;
        }

		/// <summary>
		/// A path ending in ".paf" is read as an archive listing, and any other path as a
		/// directory. The first ".sdf" entry must have a GUID as its file-name root, or the Guid
		/// constructor throws FormatException. The result is null when no attached project has that
		/// GUID.
		/// </summary>
		public FlowProject GetExistingProject(string sourceFileName)
		{
			string[] filenames;
			if (sourceFileName.EndsWith(".paf"))
			{
				filenames = ZipUtility.GetArchiveFileList(sourceFileName);
			}
			else
			{
				filenames = System.IO.Directory.GetFiles(sourceFileName);
			}

			string sourceDbFile = filenames.FirstOrDefault(e => e.EndsWith(".sdf"));

			if (sourceDbFile == null)
			{
				throw new Exception("Invalid archive file; missing database entry.");
			}

			Guid projectGuid = new Guid(sourceDbFile.GetFileNameRoot());

			return FlowProjectList.FirstOrDefault(p => p.FlowProjectGuid == projectGuid);
		}

		/// <summary>
		/// Path.GetFileName returns null when no ".sdf" was found, which leads to the exception
		/// below. The name root must parse as a GUID.
		/// </summary>
		public FlowProject GetExistingProjectUncompressed(string sourceDirName)
		{
		    var filenames = System.IO.Directory.GetFiles(sourceDirName);

		    var sourceDbFile = filenames.FirstOrDefault(e => e.EndsWith(".sdf"));
            var justName = System.IO.Path.GetFileName(sourceDbFile);

            if (justName == null)
            {
                throw new Exception("Invalid archive directory; missing database entry.");
            }

            var projectGuid = new Guid(justName.GetFileNameRoot());

		    return FlowProjectList.FirstOrDefault(p => p.FlowProjectGuid == projectGuid);
		}

		/// <summary>
		/// This hides the base method rather than overriding it. A call made through a reference
		/// typed as the base DataContext skips the lock, the server flag and the retry.
		/// </summary>
		public void SubmitChanges()
        {
		   
                lock (locker)
                {
                    // On a server, any insert, update or delete of a package, package composition,
                    // catalog or catalog option sets ServerPorjectsNeedInitialized.
                    // SavePreferencesNoSubmit only changes the tracked Serialization row, so the
                    // flag is saved by the base submit just below, in the same transaction.
                    var cs = GetChangeSet();
                    if (PreferenceManager.Application.IsFlowServer)
                    {
                        foreach (var d in cs.Deletes)
                        {
                            if (d.GetType() == typeof(ProductPackage) || d.GetType() == typeof(ProductPackageComposition) || d.GetType() == typeof(FlowCatalog) || d.GetType() == typeof(FlowCatalogOption))
                            {
                                PreferenceManager.Application.ServerPorjectsNeedInitialized = true;
                                SavePreferencesNoSubmit();
                            }

                        }
                        foreach (var i in cs.Inserts)
                        {
                            if (i.GetType() == typeof(ProductPackage) || i.GetType() == typeof(ProductPackageComposition) || i.GetType() == typeof(FlowCatalog) || i.GetType() == typeof(FlowCatalogOption))
                            {
                                PreferenceManager.Application.ServerPorjectsNeedInitialized = true;
                                SavePreferencesNoSubmit();
                            }

                        }
                        foreach (var u in cs.Updates)
                        {
                            if (u.GetType() == typeof(ProductPackage) || u.GetType() == typeof(ProductPackageComposition) || u.GetType() == typeof(FlowCatalog) || u.GetType() == typeof(FlowCatalogOption))
                            {
                                PreferenceManager.Application.ServerPorjectsNeedInitialized = true;
                                SavePreferencesNoSubmit();
                            }

                        }
                    }
                    // One retry. After a failure the thread waits three seconds, resolves any
                    // change conflicts in favour of the in-memory values, and submits again. A
                    // second failure propagates to the caller.
                    try
                    {
                        base.SubmitChanges();
                    }
                    catch
                    {
                        // retry once after a pause, keeping the current values
                        System.Threading.Thread.Sleep(3000); //does wait 3 seconds, but happens in this thread, which is locked.
                        ChangeConflicts.ResolveAll(System.Data.Linq.RefreshMode.KeepCurrentValues);

                        base.SubmitChanges();
                    }
                }
          
		   
		}

	    /// <summary>
	    /// True for a catalog base URL containing "sydevex.io" (case-insensitive) or when
	    /// ForcePUDOrders is set. That flag makes both this and IsPUDConfiguration true.
	    /// </summary>
	    public bool IsSYDEVEXConfiguration
	    {
	        get
	        {
                // Throws if NordaTiaBaseUrl is null.
                if (PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl.ToLower().Contains("sydevex.io"))
                {
                    return true;
                }
                if (PreferenceManager.Application.ForcePUDOrders)
                {
                    return true;
                }
                return false;
	        }
	    }

        /// <summary>
        /// Uses the same lowercase test as IsSYDEVEXConfiguration. A base URL containing ".PUD" in
        /// any case counts, and ForcePUDOrders alone is also enough.
        /// </summary>
        public bool IsPUDConfiguration
        {
            get
            {
                if (PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl.ToLower().Contains(".pud"))
                {
                    return true;
                }
                if (PreferenceManager.Application.ForcePUDOrders)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Always the exact opposite of IsPUDConfiguration. A SYDEVEX URL without ".pud" and without
        /// the force flag counts as DP2.
        /// </summary>
        public bool IsDP2Configuration
        {
            get
            {
                return (!IsPUDConfiguration); // All non-PUD is DP2 for now
            }
        }

		#region GreenScreen Class Properties

		/// <summary>
		/// A null value means the backgrounds folder has not been scanned yet.
		/// </summary>
		private List<GreenScreenBackground> _greenScreenBackgrounds { get; set; }

        public List<GreenScreenBackground> GreenScreenBackgrounds
        {

            get
            {
                if (_greenScreenBackgrounds == null)
                {
                    initGreenScreenBackgroundList();
                }
                return _greenScreenBackgrounds;
            }
        }

	    /// <summary>
	    /// Scans the backgrounds folder and all its subfolders, first for JPEG and then for PNG
	    /// files. A path already held by an entry's FullPath is skipped. Directory.GetFiles throws
	    /// if the folder does not exist.
	    /// </summary>
	    public void initGreenScreenBackgroundList()
	    {
	        logger.Info("Initializing GS Backrounds list");
			_greenScreenBackgrounds = new List<GreenScreenBackground>();


			foreach (string filePath in System.IO.Directory.GetFiles(PreferenceManager.Edit.BackgroundsDirectory, "*.jpg", System.IO.SearchOption.AllDirectories))
			{
				if (!_greenScreenBackgrounds.Any(g => g.FullPath == filePath))
				{
					_greenScreenBackgrounds.Add(new GreenScreenBackground(filePath));
				}
			}

            foreach (string filePath in System.IO.Directory.GetFiles(PreferenceManager.Edit.BackgroundsDirectory, "*.png", System.IO.SearchOption.AllDirectories))
            {
                if (!_greenScreenBackgrounds.Any(g => g.FullPath == filePath))
                {
                    _greenScreenBackgrounds.Add(new GreenScreenBackground(filePath));
                }
            }
        }

        /// <summary>
        /// Rescans right away, not lazily, then tells bindings to re-read the list.
        /// </summary>
        public void GreenScreenBackgroundsRefresh()
        {
            _greenScreenBackgrounds = null;
            initGreenScreenBackgroundList();
            SendPropertyChanged("GreenScreenBackgrounds");
        }

        /// <summary>
        /// Wraps the background list as the only element of an outer list. Unlike
        /// GreenScreenBackgrounds, this property also rescans when the list exists but is empty.
        /// </summary>
        public List<List<GreenScreenBackground>> ListOfBackgroundLists
        {

            get
            {
                var _tmpListOfBackgroundLists = new List<List<GreenScreenBackground>>();
                if ((_greenScreenBackgrounds == null) || (_greenScreenBackgrounds.Count == 0))
                {
                    initGreenScreenBackgroundList();
                }
                _tmpListOfBackgroundLists.Add(GreenScreenBackgrounds);

                return _tmpListOfBackgroundLists;
            }
        }

	    #endregion

	    /// <summary>
		/// Provides a way for the system to reload the overlay image
		/// without making any database changes.
		/// </summary>
		public void UpdateOverlayImage()
		{
			_overlayImage = null;
			SendPropertyChanged("OverlayImage");
		}

		private BitmapImage _overlayImage = null;

		/// <summary>
		/// BitmapImage generated from the preferences selection of an overlay file.
		/// </summary>
		public BitmapImage OverlayImage
		{
			// With no overlay chosen in preferences, the first file in the overlays folder is
			// used, and an empty folder throws IndexOutOfRangeException. When the file is missing,
			// a BitmapImage that was never initialized is cached and returned until
			// UpdateOverlayImage clears it. DecodePixelHeight decodes the image at 300 pixels
			// high.
			get
			{
				if (_overlayImage == null)
				{
					string overlaysDirectory = PreferenceManager.Edit.OverlaysDirectory;
					string overlayFile = PreferenceManager.Edit.CurrentAdjustImageOverlay;

					if (overlayFile == null)
					{
						overlayFile = Directory.GetFiles(overlaysDirectory)[0];
					}
					else
					{
						overlayFile = Path.Combine(overlaysDirectory, overlayFile);
					}

					string overlay = overlayFile;

					_overlayImage = new BitmapImage();

					if (File.Exists(overlay))
					{
						_overlayImage.BeginInit();

						_overlayImage.UriSource = new Uri(overlay);
						_overlayImage.DecodePixelHeight = 300;

						_overlayImage.EndInit();
					}
				}

				return _overlayImage;
			}
		}

		#endregion
 
        /// <summary>
        /// Null until first read. It is also reset by RestorePreferences.
        /// </summary>
        private PreferenceManager _preferenceManager = null;

		/// <summary>
		/// PreferenceManager containing all preference settings for the Flow
		/// application.
		/// </summary>
		public PreferenceManager PreferenceManager
		{
			get
			{
				// _preferenceManager is assigned before SubmitChanges is called. SubmitChanges
				// reads PreferenceManager.Application, so on re-entry that read returns the new
				// instance instead of loading the preferences again.
				if (_preferenceManager == null)
				{
					Serialization ser = PreferencesSerialization;

                    // First run: defaults are serialized into a new "Preferences" row, which is
                    // inserted and saved at once.
                    if(ser == null)
                    {
                        _preferenceManager = new PreferenceManager();
						ser = new Serialization();
                        ser.SerializationKey = "Preferences";
                        ser.SerializationData = _preferenceManager.GetSerializationData();
                        this.Serializations.InsertOnSubmit(ser); 
						SubmitChanges();   // save prefs right away if they don't exist - for the first run
                    }
                    else
                    {
                        _preferenceManager = PreferenceManager.GetPreferenceManager(ser.SerializationData);
                        // Unreadable stored data falls back to defaults. Nothing in this branch
                        // writes them into the row. They are stored only when SavePreferences or
                        // SavePreferencesNoSubmit runs later.
                        if(_preferenceManager == null) //there was something wrong, recreate the prefs
                        {
                            _preferenceManager = new PreferenceManager();
							SubmitChanges();
						}
                    }
				}

				return _preferenceManager;
			}
		}

        /// <summary>
        /// Queried on every access. Returns null when no row has the "Preferences" key.
        /// </summary>
        private Serialization PreferencesSerialization
        {
            get
            {
                return Serializations.Where(s => s.SerializationKey == "Preferences").FirstOrDefault();
            }
        }

		/// <summary> 
		/// Provides a way to attempt to restore preferences after a method fails while using the PULL command
		/// </summary>
		public void RestorePreferences()
        {
            
            // Discards the in-memory preferences and reloads them from the stored row. A missing
            // row makes the property access throw NullReferenceException.
            _preferenceManager = PreferenceManager.GetPreferenceManager(PreferencesSerialization.SerializationData);
   			if (_preferenceManager == null)
            {
                _preferenceManager = new PreferenceManager();
                SubmitChanges();
            }
  			SendPropertyChanged("PreferenceManager");
            //set custom report fields.
            CustomReportFields = new ObservableCollection<FieldDetail>();
            CustomReportFields.Add(new FieldDetail("TicketCodeBarCode", -1));
            CustomReportFields.Add(new FieldDetail("SubjectImageCount", -1));
            CustomReportFields.Add(new FieldDetail("FormalFullName", -1));
            CustomReportFields.Add(new FieldDetail("ProjectOrganizationName", -1));
            CustomReportFields.Add(new FieldDetail("ProjectName", -1));
        }

		/// <summary>
		/// Builds the organization list eagerly, unlike RefreshUserList, which only clears its
		/// field so the next read rebuilds it.
		/// </summary>
		public void RefreshOrgList()
		{
			_orgList = new FlowObservableCollection<Organization>(Organizations);
			SendPropertyChanged("OrgList");
			SendPropertyChanged("StudioList");
			SendPropertyChanged("SchoolList");
			SendPropertyChanged("StudioFilterList");
			SendPropertyChanged("SiteOrganizationList");
		}

		public void RefreshUserList()
		{
			_userList = null;
			SendPropertyChanged("UserList");
			SendPropertyChanged("PhotographerList");
		}

		/// <summary>
		/// Serializes the current preferences into the tracked row, then submits.
		/// </summary>
		public void SavePreferences ()
		{
            SavePreferencesNoSubmit();
            SubmitChanges();
		}
		/// <summary>
		/// Changes only the tracked row. That lets SubmitChanges call this method inside its own
		/// lock without a nested submit. It throws if the Preferences row does not exist.
		/// </summary>
		public void SavePreferencesNoSubmit()
		{
			this.PreferencesSerialization.SerializationData = PreferenceManager.GetSerializationData();
		}

		#region Projects
		/// <summary>
		/// Adds new project to list and saves changes.
		/// </summary>
		public void SaveProject (FlowProject currentFlowProject, ProjectTemplate projectTemplate)
		{
			// Only a new project is initialized and given the template's image-format and barcode
			// settings. An existing project just has its pending changes submitted.
			if (currentFlowProject.IsNew)
			{
				currentFlowProject.Initialize(this);

				if (projectTemplate != null)
				{
					currentFlowProject.ImageFormatTypeID = projectTemplate.ImageFormatTypeID;
					currentFlowProject.ImageFormatSeparatorChar = projectTemplate.ImageFormatSeparatorChar;
					currentFlowProject.ImageFormatField1 = projectTemplate.ImageFormatField1;
					currentFlowProject.ImageFormatField2 = projectTemplate.ImageFormatField2;
					currentFlowProject.ImageFormatField3 = projectTemplate.ImageFormatField3;
					currentFlowProject.BarcodeScanInitSequence = projectTemplate.BarcodeScanInitSequence;
					currentFlowProject.BarcodeScanValueLength = projectTemplate.BarcodeScanValueLength;
					currentFlowProject.BarcodeScanTermSequence = projectTemplate.BarcodeScanTermSequence;
					
				}
				FlowProjectList.Add(currentFlowProject);
			}
			
			SubmitChanges();
		}

		public void Revert()
		{
			// Reloads every tracked entity from the database, dropping unsaved edits. Four lookup
			// caches and the project list are cleared so their next reads rebuild them. The
			// organization, user and catalog caches keep their current instances.
			Refresh(System.Data.Linq.RefreshMode.OverwriteCurrentValues);

		    _subjectFieldList = null;
			_organizationalUnitTypeList = null;
			_subjectTypeList = null;
			_imageTypeList = null;

            _flowProjectList = null;
		}

		/// <summary>
		/// Adds a project based on information input from the attachment form.
		/// </summary>
		public FlowProject AttachProject(string projectFilePath, bool isNetworkProject)
        {
            // Candidate passwords are FlowEncryptPassword split on ",,", with an empty password
            // tried last. For example, "a,,b" tries "a", then "b", then "". The first one that
            // opens the file wins. If none opens, the connection string built for the empty
            // password is kept.
            var password = "";
            var templist = new List<string>();
            var k = PreferenceManager.Application.FlowEncryptPassword;
            if (k == null) k = "";
            templist.AddRange(ExtensionUtility.Split(k, ",,"));
            templist.Add("");
            foreach (var p in templist)
            {
                try
                {
                    password = "Data Source=" + projectFilePath + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + p + ";";
                    using (var conn = new SqlCeConnection(password))
                    {
                        conn.Open();
                        conn.Close();
                    }
                    break;
                }
                catch
                {

                }
            }

            // Brings the project database schema up to date before a context is opened on it.
            DbVersionManager.SynchFlowProject(password, this);

			FlowProjectDataContext fdc = new FlowProjectDataContext(new SqlCeConnection(password), this);

			// The project's organization is its first control organization whose type is not 4. It
			// is matched to the master by GUID. If it is missing, the control row is cast to an
			// Organization and inserted, and the cached OrgList is dropped so the next read
			// rebuilds it.
			Control_Organization projectOrganizationRef = fdc.Control_Organizations.Where(o => o.OrganizationTypeID != 4).FirstOrDefault();
			Organization projectOrganization = null;
			if (projectOrganizationRef != null)
			{
			    projectOrganization = Organizations.FirstOrDefault(o => o.OrganizationGuid == projectOrganizationRef.OrganizationGuid);
				if (projectOrganization == null)
				{
					projectOrganization = (Organization)projectOrganizationRef;
					Organizations.InsertOnSubmit(projectOrganization);
					SubmitChanges();
					_orgList = null;
					SendPropertyChanged("OrgList");  

				}
			}
			else
			{
				//Problem.  Report and fall back on an activeOrg.
				logger.Warn("Importing project: no organization is set!");
				// With no organization in the project, one shared "unknown" organization of type 1
				// is used. It is created on the first such import and reused afterwards.
				projectOrganization = Organizations.Where(o => o.OrganizationName == "unknown").FirstOrDefault();

				if (projectOrganization == null)
				{
					projectOrganization = new Organization();
					projectOrganization.OrganizationTypeID = 1;
					projectOrganization.OrganizationName = "unknown";
					projectOrganization.DateCreated = DateTime.Now;
					projectOrganization.OrganizationGuid = Guid.NewGuid();
					Organizations.InsertOnSubmit(projectOrganization);
					SubmitChanges();
					_orgList = null;
					SendPropertyChanged("OrgList"); 
				}
			}

			// Studio matching order: same GUID, then the same non-empty LabCustomerID among type-4
			// organizations, then the same name among type-4 organizations. Only when all three
			// fail is the control row inserted as a new studio.
			Control_Organization projectStudioRef = fdc.Control_Organizations.Where(o => o.OrganizationTypeID == 4).FirstOrDefault();
			Organization projectStudio = null;
			if (projectStudioRef != null)
			{
				projectStudio = Organizations.FirstOrDefault(o => o.OrganizationGuid == projectStudioRef.OrganizationGuid);

			    if (projectStudio == null)
			    {
			        projectStudio = Organizations.FirstOrDefault(o => projectStudioRef.LabCustomerID != null && projectStudioRef.LabCustomerID.Length > 0 && o.LabCustomerID == projectStudioRef.LabCustomerID && o.OrganizationTypeID == 4);
			    }

			    if (projectStudio == null)
			    {
					projectStudio = Organizations.FirstOrDefault(o => o.OrganizationName == projectStudioRef.OrganizationName && o.OrganizationTypeID == 4);
				}

				if (projectStudio == null)
				{
					projectStudio = (Organization)projectStudioRef;
					Organizations.InsertOnSubmit(projectStudio);
					SubmitChanges();
					_orgList = null;
					SendPropertyChanged("OrgList"); 
				}
			}
			else
			{
				// Without a studio row in the project, the first type-4 organization in the master
				// is used, or null if there is none.
				projectStudio = Organizations.FirstOrDefault(o => o.OrganizationTypeID == 4);
			}



			// The user is matched by GUID and inserted when missing. A project with no user falls
			// back to the first master user.
			Control_User projectUserRef = fdc.Control_Users.FirstOrDefault();
			User projectUser = null;
			if (projectUserRef != null)
			{
				projectUser = Users.FirstOrDefault(u => u.UserGuid == projectUserRef.UserGuid);

				if (projectUser == null)
				{
					projectUser = (User)projectUserRef;
					Users.InsertOnSubmit(projectUser);
					SubmitChanges();
				}
			}
			else
			{
				logger.Warn("Importing project: no user is set!");
				projectUser = Users.FirstOrDefault();
			}

			Control_FlowProject masterRecord = fdc.Control_FlowProjects.FirstOrDefault();

			// A project without a control project row gets one built from its file name. The name
			// must be a GUID, which becomes the project GUID and also serves as its name and
			// description.
			if (masterRecord == null)
			{
				masterRecord = new Control_FlowProject
				{
					FlowProjectGuid = new Guid(Path.GetFileNameWithoutExtension(projectFilePath))
					,FlowProjectName = Path.GetFileNameWithoutExtension(projectFilePath)
					,FlowProjectDesc = Path.GetFileNameWithoutExtension(projectFilePath)
					,DateCreated = DateTime.Now
				};
			}

			// The master-side IDs resolved above are copied onto the control record before it is
			// cast, so the new FlowProject points at master rows.
			if (projectOrganization != null)
			{
				masterRecord.OrganizationID = projectOrganization.OrganizationID;
				masterRecord.OrganizationName = projectOrganization.OrganizationName;
				masterRecord.OrganizationGuid = projectOrganization.OrganizationGuid;
			}

			if (projectStudio != null)
			{
				masterRecord.StudioID = projectStudio.OrganizationID;
			}
			
			if (projectUser != null)
			{
				masterRecord.OwnerUserID = projectUser.UserID;
			}

			// The project must be added and submitted before FlowProjectID is read further down.
			FlowProject fp = (FlowProject)masterRecord;
			fp.FlowMasterDataContext = this;
			fp.IsNetworkProject = isNetworkProject;
            FlowProjectList.Add(fp);
		       
			SubmitChanges();
			if (!isNetworkProject)
			{
			    // Local projects get a second sync that uses the registered FlowProject. Network
			    // projects skip it.
			    DbVersionManager.SynchFlowProject(fp);
            }

            Control_FlowCatalog sourceCatalog = fdc.Control_FlowCatalogs.FirstOrDefault();

			FlowCatalog destCatalog = null;

				if (sourceCatalog != null)
				{
                    // A catalog already in the master with the same GUID is reused as it is.
                    // Otherwise a new one is built against the matching NordaTia catalog.
                    if (FlowCatalogList.Any(c => c.FlowCatalogGuid == sourceCatalog.FlowCatalogGuid ))
                    {
                        destCatalog = FlowCatalogList.First(c => c.FlowCatalogGuid == sourceCatalog.FlowCatalogGuid );
					}
					else
					{
						NordaTiaCatalog sourceNordaTiaCatalog = NordaTiaCatalogList.FirstOrDefault(c => c.PrimaryKey == sourceCatalog.NordaTiaCatalogPk);

						// A catalog pointing at an NordaTia catalog the master does not have is
						// rebound to the first local one, if any exist.
						if (sourceNordaTiaCatalog == null && NordaTiaCatalogList.Count > 0)
						{
								sourceNordaTiaCatalog = NordaTiaCatalogList.FirstOrDefault();
								sourceCatalog.NordaTiaCatalogPk = sourceNordaTiaCatalog.PrimaryKey;
						}


						if (sourceNordaTiaCatalog == null)
						{
							//Problem: projects have reference to catalog that does not exist.
							fp.ProblemImportingFlowCatalog = true;
						}
						else
						{
							destCatalog = new FlowCatalog(fdc, sourceCatalog, sourceNordaTiaCatalog);
							destCatalog.InitCatalogOptions(this, NordaTiaCatalogs.Where(c=>c.NordaTiaCatalogID == sourceNordaTiaCatalog.NordaTiaCatalogID).FirstOrDefault());
							destCatalog.RefreshFlowCatalogOptions();
							SubmitChanges();
							// The check runs against the table, not the cached list, so a catalog
							// that was already saved is not inserted twice.
							if (!FlowCatalogs.Any(f => f.FlowCatalogGuid == sourceCatalog.FlowCatalogGuid))
							{
								FlowCatalogs.InsertOnSubmit(destCatalog);
							}
							
							
							SubmitChanges();
						    _flowCatalogList = null;
						    SubmitChanges();
						    SendPropertyChanged("FlowCatalogList");
							SendPropertyChanged("FlowCatalogs");
						}
					}

					//create a new FlowProjectDataContext
					if (destCatalog != null && File.Exists(fp.DatabasePath))
					{
						// The project context is opened before FlowCatalog is set, and both
						// contexts are submitted so the link is stored in the project file and in
						// the master.
						FlowProjectDataContext fdc2 = new FlowProjectDataContext(fp);
						fp.FlowCatalog = destCatalog;
						fdc2.SubmitChanges();
						SubmitChanges();
					}
				}

		    //INSERT STUDIO NAME IF NEEDED
            if (projectOrganizationRef != null && projectOrganization != null)
		    {
                // The master-side IDs are written back into the project's own control rows, and
                // fdc.SubmitChanges stores them in the project file.
                projectOrganizationRef.OrganizationID = projectOrganization.OrganizationID;
                projectOrganizationRef.OrganizationName = projectOrganization.OrganizationName;
                projectOrganizationRef.OrganizationGuid = projectOrganization.OrganizationGuid;
		    }

            if (projectStudioRef != null && projectStudio != null)
            {
                projectStudioRef.OrganizationID = projectStudio.OrganizationID;
            }

		    if (projectUserRef != null)
		    {
                projectUserRef.UserID = projectUser.UserID;
		    }

            masterRecord.FlowProjectID = fp.FlowProjectID;
            fdc.SubmitChanges();

            return fp;
		}

		/// <summary>
		/// Does the same matching as AttachProject, but copies the control record onto an existing
		/// destProject instead of adding a new one. The static locker2 lets only one call run at a
		/// time across all instances.
		/// </summary>
		public void ApplyControlTables(string projectFilePath,  bool isNetworkProject, FlowProject destProject)
		{
		    logger.Info("about to lock locker2");
            lock (locker2)
			{

			    var password = "";
			    var templist = new List<string>();
			    var k = PreferenceManager.Application.FlowEncryptPassword;
			    logger.Info("connecting to DB");
			    templist.AddRange(ExtensionUtility.Split(k, ",,"));
			    templist.Add("");
			    foreach (var p in templist)
			    {
			        try
			        {
			            password = "Data Source=" + projectFilePath + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + p + ";";
			            using (var conn = new SqlCeConnection(password))
			            {
			                conn.Open();
			                conn.Close();
			            }
			            break;
			        }
			        catch
			        {
			        }
			    }
                DbVersionManager.SynchFlowProject(password, this);
                FlowProjectDataContext fdc = new FlowProjectDataContext(new SqlCeConnection(password), this);
                // A project file with no control project row is left untouched.
                if (fdc.Control_FlowProjects.Count() == 0)
                {
                    return;
                }
	            logger.Info("apply Orgs");
                
                Control_Organization projectOrganizationRef = fdc.Control_Organizations.FirstOrDefault(o => o.OrganizationTypeID != 4);
                Organization projectOrganization = null;
                if (projectOrganizationRef != null)
                {
                    projectOrganization = Organizations.FirstOrDefault(o => projectOrganizationRef != null && o.OrganizationGuid == projectOrganizationRef.OrganizationGuid);
                }
               if (projectOrganization == null && projectOrganizationRef != null)
                {
                    projectOrganization = (Organization)projectOrganizationRef;
                    Organizations.InsertOnSubmit(projectOrganization);
                    SubmitChanges();
                }

                logger.Info("apply Studio");
                
                Control_Organization projectStudioRef = fdc.Control_Organizations.FirstOrDefault(o => o.OrganizationTypeID == 4);
                Organization projectStudio = null;
                if (projectStudioRef != null)
                {
                    projectStudio = Organizations.FirstOrDefault(o => o.OrganizationGuid == projectStudioRef.OrganizationGuid);

                    if (projectStudio == null)
                    {
                        projectStudio = Organizations.FirstOrDefault(o => projectStudioRef.LabCustomerID != null && projectStudioRef.LabCustomerID.Length > 0 && o.LabCustomerID == projectStudioRef.LabCustomerID && o.OrganizationTypeID == 4);
                    }

                    if (projectStudio == null)
                    {
                        projectStudio = Organizations.FirstOrDefault(o => o.OrganizationName == projectStudioRef.OrganizationName && o.OrganizationTypeID == 4);
                    }

                    if (projectStudio == null)
                    {
                        projectStudio = (Organization)projectStudioRef;
                        Organizations.InsertOnSubmit(projectStudio);
                        SubmitChanges();
                    }
                }

                logger.Info("apply Users");
                // When the project has no control user, reading its UserGuid inside the query
                // throws. The catch leaves projectUser null, and no user is inserted.
                Control_User projectUserRef = fdc.Control_Users.FirstOrDefault();
                User projectUser = null;
                try
                {
                    logger.Info("apply Users 1");
                    projectUser = Users.FirstOrDefault(u => u.UserGuid == projectUserRef.UserGuid);
                }
                catch
                {
                    logger.Info("apply Users 1 catch");
                    projectUser = null;
                }
                if (projectUser == null && projectUserRef != null)
                {
                    try
                    {
                        logger.Info("apply Users 2");
                        projectUser = (User)projectUserRef;
                        Users.InsertOnSubmit(projectUser);
                        SubmitChanges();
                    }
                    catch
                    {
                        logger.Info("apply Users 2 catch"); 
                    }
                }

                logger.Info("apply MasterRecord");
                // This row exists because of the count check above, so masterRecord is not null
                // here.
                Control_FlowProject masterRecord = fdc.Control_FlowProjects.FirstOrDefault();

                if (projectOrganization != null)
                {
                    masterRecord.OrganizationID = projectOrganization.OrganizationID;
                    masterRecord.OrganizationName = projectOrganization.OrganizationName;
                    masterRecord.OrganizationGuid = projectOrganization.OrganizationGuid;
                }

                if (projectStudio != null)
                {
                    masterRecord.StudioID = projectStudio.OrganizationID;
                }

                if (projectUser != null)
                {
                    masterRecord.OwnerUserID = projectUser.UserID;
                }
		        // Copies each project field from the file's control record onto destProject, one
		        // field at a time. SydevexProjectID is the exception, handled below.
		        destProject.Comments = masterRecord.Comments;
		        destProject.DateCreated = masterRecord.DateCreated;
		        destProject.DateModified = masterRecord.DateModified;
		        destProject.DefaultGreenScreenBackground = masterRecord.DefaultGreenScreenBackground;
		        destProject.FlowMasterDBVersion = masterRecord.FlowMasterDBVersion;
		        destProject.FlowProjectDesc = masterRecord.FlowProjectDesc;
		        destProject.FlowProjectGuid = masterRecord.FlowProjectGuid;
		        destProject.FlowProjectName = masterRecord.FlowProjectName;
		        destProject.ImageFormatField1 = masterRecord.ImageFormatField1;
		        destProject.ImageFormatField2 = masterRecord.ImageFormatField2;
		        destProject.ImageFormatField3 = masterRecord.ImageFormatField3;
		        destProject.ImageFormatSeparatorChar = masterRecord.ImageFormatSeparatorChar;
		        destProject.IsGreenScreen = masterRecord.IsGreenScreen;
		        // Keeps an existing SydevexProjectID when the incoming one is empty. Otherwise the
		        // incoming value wins.
		        if (String.IsNullOrEmpty(destProject.SydevexProjectID) || !String.IsNullOrEmpty(masterRecord.SydevexProjectID))
		        {
                    destProject.SydevexProjectID = masterRecord.SydevexProjectID;
                }
		        destProject.SydevexAlbumID = masterRecord.SydevexAlbumID;
		        destProject.SyncWithSydevex = masterRecord.SyncWithSydevex;
		        destProject.OrganizationID = masterRecord.OrganizationID;
		        destProject.OrganizationName = masterRecord.OrganizationName;
		        destProject.OrganizationGuid = masterRecord.OrganizationGuid;
		        destProject.StudioID = masterRecord.StudioID;
		        destProject.OwnerUserID = masterRecord.OwnerUserID;
                destProject.FlowMasterDataContext = this;
			    destProject.IsNetworkProject = isNetworkProject;

				SubmitChanges();

				// Network projects skip the catalog load and the write-back of IDs. On a machine
				// where IsNotFlowMaster is false, the IDs are written back but no catalog is
				// loaded. Any exception in this block is logged and swallowed.
				if (!isNetworkProject)
				{
                    logger.Info("apply FlowCatalog"); 

                    try
                    {
                        logger.Info("apply FlowCatalog 1");
                        if (PreferenceManager.Application.IsNotFlowMaster)
                        {
                            LoadControlCatalog(fdc.Control_FlowCatalogs.FirstOrDefault(), destProject, fdc);
                        }
                        if (projectOrganizationRef != null && projectOrganization != null)
                        {
                            projectOrganizationRef.OrganizationID = projectOrganization.OrganizationID;
                            projectOrganizationRef.OrganizationName = projectOrganization.OrganizationName;
                            projectOrganizationRef.OrganizationGuid = projectOrganization.OrganizationGuid;
                        }
                        logger.Info("apply FlowCatalog 2");
                        if (projectStudioRef != null && projectStudio != null)
                        {
                            projectStudioRef.OrganizationID = projectStudio.OrganizationID;
                        }
                        logger.Info("apply FlowCatalog 3");
                        if (projectUser != null)
                        {
                            projectUserRef.UserID = projectUser.UserID;
                        }
                        logger.Info("apply FlowCatalog 4");
                        masterRecord.FlowProjectID =  destProject.FlowProjectID;
                    }
                    catch
                    {
                        logger.Info("apply FlowCatalog catch"); 
                    }
				}

                logger.Info("done with control tables");
                // The project context is submitted once at the end and then closed and disposed.
                fdc.SubmitChangesLocal();
            fdc.Connection.Close();
                fdc.Dispose();
			}
			
		}

		/// <summary>
		/// Replaces any master catalog with the same GUID by a fresh copy of the source catalog.
		/// The options, packages and comps lists are used only when no import context is given.
		/// </summary>
		public void LoadControlCatalog(Control_FlowCatalog sourceCatalog, FlowProject destProject,  FlowProjectDataContext importProjectDataContext, List<Control_FlowCatalogOption> options = null , List<Control_ProductPackage> packages = null , List<Control_ProductPackageComposition> comps = null)
        {

			FlowCatalog destCatalog = null;

            if (sourceCatalog != null)
            {
				// if the catalog already exists locally, remove it because we're loading
				// an existing project that may have had recent changes.
				
                if (FlowCatalogList.Any(c => c.FlowCatalogGuid == sourceCatalog.FlowCatalogGuid))
                {
                    logger.Info("Load Cat - A - Deleting cat - " + sourceCatalog.FlowCatalogGuid.ToString());
                    destCatalog = FlowCatalogList.First(c => c.FlowCatalogGuid == sourceCatalog.FlowCatalogGuid);
                    destCatalog.PrepareDelete();
                    FlowCatalogs.DeleteOnSubmit(destCatalog);
                    FlowCatalogList.Remove(destCatalog);
                    SubmitChanges();
                    destCatalog = null;
               }
               if (destCatalog == null)
                {
                    logger.Info("Load Cat - B");
                    NordaTiaCatalog sourceNordaTiaCatalog = NordaTiaCatalogList.FirstOrDefault(c => c.PrimaryKey == sourceCatalog.NordaTiaCatalogPk);

                    // A NordaTia key the master does not know is rebound to the first local
                    // NordaTia catalog, and the source catalog row is updated to match.
                    if (sourceNordaTiaCatalog == null && NordaTiaCatalogList.Count > 0)
                    {
                        logger.Info("Load Cat - C");
                        sourceNordaTiaCatalog = NordaTiaCatalogList.FirstOrDefault();
                        sourceCatalog.NordaTiaCatalogPk = sourceNordaTiaCatalog.PrimaryKey;


                    }

					// With no NordaTia catalog and no destProject, control falls to the else
					// branch. sourceNordaTiaCatalog is null there, so the assignment of
					// NordaTiaCatalogID throws.
					if (sourceNordaTiaCatalog == null && destProject != null)
					{
						logger.Info("Load Cat - D"); 
						//Problem: projects have reference to catalog that does not exist.
						destProject.ProblemImportingFlowCatalog = true;
					}
                    else
					{ 
						logger.Info("Load Cat - E");
                        // With an import context, the catalog is built from that project database.
                        // Without one, it is built from the supplied lists and a label map.
                        if (importProjectDataContext != null) 
						{
							logger.Info("Load Cat - F");
                            logger.Info("Loading Cat: " + sourceCatalog.FlowCatalogGuid.ToString());
                            logger.Info("Loading Cat: " + sourceCatalog.FlowCatalogDesc);
                            logger.Info("Loading Cat: " + sourceCatalog.FlowCatalogCode);
							
							destCatalog = new FlowCatalog(importProjectDataContext, sourceCatalog, sourceNordaTiaCatalog);

                        }
						else
						{
							logger.Info("Load Cat - G");
							// LabelMap.csv is used if present. Otherwise LabelMap_R.csv and then
							// LabelMap_T.csv are read, and _T replaces _R when both exist. Each
							// line is split on commas, with the first column as key and the second
							// as value; for example, "A,B" maps A to B. A duplicate key or a line
							// with no comma throws.
							Dictionary<string, string> _localLabelMapDict = new Dictionary<string, string>();
							string filePath = Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings", "LabelMap.csv");
	
							if (File.Exists(filePath))
								{
									_localLabelMapDict.Clear();
									_localLabelMapDict = File.ReadLines(filePath)
												.Select(line => line.Split(','))
												.ToDictionary(line => line[0], line => line[1]);
								}
                            else{
                                string filePathRetail = Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings", "LabelMap_R.csv");
                                if (File.Exists(filePathRetail))
                                    {
                                        _localLabelMapDict.Clear();
                                        _localLabelMapDict = File.ReadLines(filePathRetail)
                                            .Select(line => line.Split(','))
                                            .ToDictionary(line => line[0], line => line[1]);
                                    }
								string filePathTag = Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings", "LabelMap_T.csv");
                                if (File.Exists(filePathTag))
                                {
                                    _localLabelMapDict.Clear();
                                    _localLabelMapDict = File.ReadLines(filePathTag)
                                        .Select(line => line.Split(','))
                                        .ToDictionary(line => line[0], line => line[1]);
                                }
                            }
                            logger.Info("Load Cat - H");
                            logger.Info("Loading Cat: " + sourceCatalog.FlowCatalogGuid.ToString());
                            logger.Info("Loading Cat: " + sourceCatalog.FlowCatalogDesc);
                            logger.Info("Loading Cat: " + sourceCatalog.FlowCatalogCode);
							destCatalog = new FlowCatalog(sourceCatalog, sourceNordaTiaCatalog, options, packages, comps, _localLabelMapDict);
                            logger.Info(destCatalog.FlowCatalogGuid.ToString());
                        }
						logger.Info("Load Cat - I");

                        // Options are built from the NordaTia row that matches the catalog's
                        // current NordaTiaCatalogID. The catalog is then bound to the resolved
                        // NordaTia catalog and to this context.
                        destCatalog.InitCatalogOptions(this, NordaTiaCatalogs.Where(c=>c.NordaTiaCatalogID == destCatalog.NordaTiaCatalogID).FirstOrDefault());
						destCatalog.RefreshFlowCatalogOptions();
						destCatalog.NordaTiaCatalog = sourceNordaTiaCatalog;
						destCatalog.NordaTiaCatalogID = sourceNordaTiaCatalog.NordaTiaCatalogID;
						destCatalog.FlowMasterDataContext = this;
						SubmitChanges();
						// avoid a duplicate catalog after a move
						if (!FlowCatalogs.Any(c => c.FlowCatalogGuid == destCatalog.FlowCatalogGuid))
						{
							logger.Info("Load Cat - Inserting New Catalog");
							FlowCatalogs.InsertOnSubmit(destCatalog);
						}
						SubmitChanges();
						// Clearing the cache makes the next FlowCatalogList read rebuild it and
						// initialize the options of the new catalog.
						_flowCatalogList = null;
						SubmitChanges();
						logger.Info("Load Cat - J"); 
						SendPropertyChanged("FlowCatalogList");
						SendPropertyChanged("FlowCatalogs");
					}
				logger.Info("Load Cat - K");
                }
				logger.Info("Load Cat - L");

				// The catalog is linked to a project only when the project's database file exists
				// on disk.
				if (destCatalog != null && destProject != null && File.Exists(destProject.DatabasePath))
                {
					logger.Info("Load Cat - M"); 
					FlowProjectDataContext fdc = new FlowProjectDataContext(destProject);
					destProject.FlowCatalog = destCatalog;
					fdc.SubmitChangesLocal();
					SubmitChanges();
				}
				logger.Info("Load Cat - N");
            }


        }

		/// <summary>
		/// Removes project from list and saves changes.
		/// </summary>
		public void DetachProject(FlowProject flowProject)
		{
			// Removes only the master's entry. The filtered list is cleared so its next read
			// rebuilds it without this project.
			FlowProjectList.Remove(flowProject);
			SubmitChanges();

			_filteredFlowProjectList = null;
			SendPropertyChanged("FilteredFlowProjectList");
			SendPropertyChanged("StudioProjectList");
		}


		#endregion

		#region OnlineGallery

		private ObservableCollection<OnlineGallery> _onlineGalleryList = null;

		/// <summary>
		/// Starts empty, and this class only creates the collection.
		/// </summary>
		public ObservableCollection<OnlineGallery> OnlineGalleryList
		{
			get
			{

				if (_onlineGalleryList == null)
				{
					_onlineGalleryList = new ObservableCollection<OnlineGallery>();
				}
		      

				return _onlineGalleryList;
			}
		}

		#endregion

		private FlowObservableCollection<ProjectTemplate> _projectTemplateList = null;

		/// <summary>
		/// Provides list of ProjectTemplates in observable collection.
		/// </summary>
		public FlowObservableCollection<ProjectTemplate> ProjectTemplateList
		{
			get
			{
				if (_projectTemplateList == null)
				{
					// A snapshot of the templates table taken at first read. New templates show up
					// only after RefreshProjectTemplateList.
					_projectTemplateList = new FlowObservableCollection<ProjectTemplate>(ProjectTemplates);
              

				}

				return _projectTemplateList;
			}
		}

		/// <summary>
		/// Causes the system to reset the ProjectTemplateList backing field
		/// and send a property change for this property.  This can be done
		/// when a NEW project template is added or changes are done to an
		/// existing project template.
		/// </summary>
		public void RefreshProjectTemplateList()
		{
			_projectTemplateList = null;

			SendPropertyChanged("ProjectTemplateList");
		}


		#region Upload History List

		private List<OrderUploadHistory> _orderUploadHistoryNewList = null;

		public List<OrderUploadHistory> OrderUploadHistoryNewList
		{
			get
			{
				if (_orderUploadHistoryNewList == null)
				{
					// Holds uploads with no UploadDate. It is cached until
					// RefreshOrderUploadHistoryList and is not refreshed from the database first.
					_orderUploadHistoryNewList = new List<OrderUploadHistory>(from h in OrderUploadHistories where h.UploadDate==null select h);
				}

				return _orderUploadHistoryNewList;
			}
		}

		private List<OrderUploadHistory> _orderUploadHistoryList = null;

		public List<OrderUploadHistory> OrderUploadHistoryList
		{
			get
			{
				if (_orderUploadHistoryList == null)
				{
					// Reloads the history rows first. With KeepChanges, database values replace
					// only members that have no pending local edits.
					Refresh(System.Data.Linq.RefreshMode.KeepChanges,OrderUploadHistories);
					_orderUploadHistoryList = new List<OrderUploadHistory>((
						from h in OrderUploadHistories
						where h.ProjectName!=null && h.UploadDate!=null
						orderby h.UploadDate
						select h).AsEnumerable());
					// Reverse runs once on load, so every read is newest-first.
					_orderUploadHistoryList.Reverse();
				}

				return _orderUploadHistoryList;
			}
		}

		public bool OrderUploadHistoryListHasItems
		{
			get
			{
				// Reads the cached list, so the value changes only after
				// RefreshOrderUploadHistoryList. The getter never returns null.
				if (OrderUploadHistoryList == null || OrderUploadHistoryList.Count == 0)
				{
					return false ;
				}
				else
				{
					return true;
				}
			}
		}

		public bool OrderUploadHistoryListHasNoItems
		{
			get
			{
				if (OrderUploadHistoryList == null || OrderUploadHistoryList.Count == 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		private List<OrderUploadHistory> _orderUploadHistoryQueueList = null;

		public List<OrderUploadHistory> OrderUploadHistoryQueueList
		{
			get
			{
			    try
			    {
			        // Queried fresh on every read: rows with a project name and no upload date.
			        // Any query failure gives an empty list.
			        return new List<OrderUploadHistory>((
			                            from h in OrderUploadHistories
			                            where h.ProjectName != null && h.UploadDate == null
			                            select h).ToList());
			    }
			    catch
			    {

			    }
			    return  new  List<OrderUploadHistory>();
			}
		}

        public bool OrderUploadHistoryQueueListHasItems
        {
            get
            {
                // Each call runs the queue query twice, once for the null check and once for
                // Count.
                if (OrderUploadHistoryQueueList == null || OrderUploadHistoryQueueList.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool OrderUploadHistoryQueueListHasNoItems
        {
            get
            {
                if (OrderUploadHistoryQueueList == null || OrderUploadHistoryQueueList.Count == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        public void RefreshOrderUploadHistoryList()
		{
			// Clears the cached upload lists and raises change events for each list and each flag,
			// so every binding reads fresh data.
			_orderUploadHistoryList = null;
			_orderUploadHistoryNewList = null;
			_orderUploadHistoryQueueList = null;
			SendPropertyChanged("OrderUploadHistoryList");
			SendPropertyChanged("OrderUploadHistoryNewList");
			SendPropertyChanged("OrderUploadHistoryQueueList");
			SendPropertyChanged("OrderUploadHistoryListHasItems");
			SendPropertyChanged("OrderUploadHistoryListHasNoItems");
            SendPropertyChanged("OrderUploadHistoryQueueListHasItems");
            SendPropertyChanged("OrderUploadHistoryQueueListHasNoItems");
		}


		#endregion


		#region FlowProjects

		private FlowObservableCollection<FlowProject> _flowProjectList = null;

		public FlowObservableCollection<FlowProject> FlowProjectList
		{
			get
			{
				if (_flowProjectList == null)
				{
					// Cached once, and the constructor subscribes to this instance. Only Revert
					// clears it in this class.
					_flowProjectList = new FlowObservableCollection<FlowProject>(FlowProjects);
				}

				return _flowProjectList;
			}
		}


		List<FlowProject> _filteredFlowProjectList = null;
		public List<FlowProject> FilteredFlowProjectList
		{
			get
			{
				if (_filteredFlowProjectList == null)
				{
				   // Holds every project until a caller assigns a filtered list. Assigning it
				   // raises no event, and setting it to null brings back the full list on the next
				   // read.
				   _filteredFlowProjectList = new List<FlowProject>(FlowProjects);
				}
			    
               
				return _filteredFlowProjectList;
			}
			set
			{
				_filteredFlowProjectList = value;
			}
		}

		/// <summary>
		/// The group image flags in use: those of all projects (each keeps its own in
		/// GroupImageFlags), for picking a project's flags.
		/// </summary>
		public List<string> GroupImageFlagList
		{
			get
			{
				// Flattens every project's non-blank flags, then removes duplicates and sorts
				// them. For example, {"B","A"} and {"A","C"} give A, B, C.
				return FlowProjectList.SelectMany(p => p.SelectedGroupImageFlagsNoBlank).Distinct().OrderBy(f => f).ToList();
			}
		}
        #endregion

		#region OrderForm
		private FlowObservableCollection<OrderFormField> _orderFormFieldList = null;

		public FlowObservableCollection<OrderFormField> OrderFormFieldList
		{
			get
			{
				if (_orderFormFieldList == null)
				{
					_orderFormFieldList = new FlowObservableCollection<OrderFormField>(OrderFormFields);
				}

				return _orderFormFieldList;
			}
		}

		#endregion

		private Organization _selectedStudio = null;

		/// <summary>
		/// Provides preferences for Studio-based projects.
		/// </summary>
		public Organization SelectedStudio
		{
			get
			{
				// Defaults to the first studio. Assigning null only lasts until the next read,
				// which picks the first studio again whenever one exists.
				if (_selectedStudio == null)
				{
					_selectedStudio = StudioList.FirstOrDefault();
				}

				return _selectedStudio;
			}

			set
			{
				_selectedStudio = value;

				SendPropertyChanged("SelectedStudio");
				SendPropertyChanged("StudioProjectList");
				SendPropertyChanged("NoStudioProjectsAvailable");
			}
		}

		/// <summary>
		/// Provides a list of projects for the user and selected studio.
		/// </summary>
		public List<FlowProject> StudioProjectList
		{
			get
			{
				// When no studio exists, SelectedStudio is null and every project is listed.
				// Otherwise only projects whose StudioID matches are listed, sorted by
				// description.
				return new List<FlowProject>(from FlowProject p in FlowProjectList
											 where SelectedStudio == null || p.StudioID == SelectedStudio.OrganizationID
											 orderby p.FlowProjectDesc
											 select p);
			}
		}

		/// <summary>
		/// Provides True if the list is empty.
		/// </summary>
		public bool NoStudioProjectsAvailable
		{
			get
			{
				return (StudioProjectList.Count == 0);
			}
		}

		#region SubjectFields

		private FlowObservableCollection<SubjectField> _subjectFieldList = null;

		/// <summary>
		/// Provides an observable collection of SubjectFields.
		/// </summary>
		public FlowObservableCollection<SubjectField> SubjectFieldList
		{
			get
			{
				if (_subjectFieldList == null)
				{
					_subjectFieldList = new FlowObservableCollection<SubjectField>(SubjectFields);
				}

				return _subjectFieldList;
			}
		}

		public List<string> SubjectFieldDescs
		{
			get
			{
				// A new one-item list on each read.
				return new List<string> { 
				"TicketCode"
				};
			}
		}


		#endregion

		#region Users

		private FlowObservableCollection<User> _userList = null;

		/// <summary>
		/// Provides an FlowObservableCollection of Users.
		/// </summary>
		public FlowObservableCollection<User> UserList
		{
			get
			{
				if (_userList == null)
				{
					_userList = new FlowObservableCollection<User>(Users);
				}


				return _userList;
			}
		}

		/// <summary>
		/// Provides a collection of Photographers.
		/// </summary>
		public FlowObservableCollection<User> PhotographerList
		{
			get
			{
				// Built from the cached UserList on each read, sorted by last name.
				return new FlowObservableCollection<User>(from u in UserList
														  where	u.IsPhotographer
														  orderby u.UserLastName
														  select u);
			}
		}

		#endregion

		#region Organizations

        private FlowObservableCollection<Organization> _orgList = null;
        public FlowObservableCollection<Organization> OrgList
        {
            get
            {
                if (_orgList == null)
                {
                    _orgList = new FlowObservableCollection<Organization>(Organizations);
                }

                return _orgList;
            }
        }

        public FlowObservableCollection<Organization> GetOrganization(int orgId)
        {

            // Runs a fresh database query, not a read of OrgList.
            return new FlowObservableCollection<Organization>(from o in Organizations
                                                              where o.OrganizationID == orgId
                                                              select o);
        }

        private FlowObservableCollection<Organization> _siteOrganizationList;

        /// <summary>
        /// Provides an FlowObservableCollection of Organizations that are not a studio.
        /// </summary>
        public FlowObservableCollection<Organization> SiteOrganizationList
        {
            get
            {
                // Rebuilt on every read. The field only keeps the most recent result.
                _siteOrganizationList = new FlowObservableCollection<Organization>(from o in Organizations where o.OrganizationTypeID != 4 select o);

                return _siteOrganizationList;
            }
        }

		/// <summary>
		/// Provides an FlowObservableCollection of Organizations that are a studio.
		/// </summary>
		public FlowObservableCollection<Organization> StudioList
		{
			get
			{
				return new FlowObservableCollection<Organization>(from o in Organizations
																  where o.OrganizationTypeID == 4
																  select o);
			}
		}


		public IQueryable StudioFilterList
		{
			get
			{
				// A null entry is put first so a selector can offer "no studio". With studios A
				// and B the list is "[No studio selected]", then A, then B, each paired with its
				// Organization or null.
				var aa = StudioList.ToList();

				aa.Insert(0, null);

				return aa.Select(s => new { Name = s == null ? "[No studio selected]" : s.OrganizationName, Organization = s }).AsQueryable();
			}
		}

		#endregion

		#region OrganizationTypes
		private FlowObservableCollection<OrganizationType> _orgTypeList = null;

		/// <summary>
		/// Provides an FlowObservableCollection of OrganizationTypes.
		/// </summary>
		public FlowObservableCollection<OrganizationType> OrgTypeList
		{
			get
			{
				if (_orgTypeList == null)
				{
					_orgTypeList = new FlowObservableCollection<OrganizationType>(OrganizationTypes);
				}

				return _orgTypeList;
			}
		}
		#endregion

		#region OrganizationalUnitTypes

		private FlowObservableCollection<OrganizationalUnitType> _organizationalUnitTypeList = null;

		/// <summary>
		/// Provides an FlowObservableCollection of OrganizationalUnitTypes.
		/// </summary>
		public FlowObservableCollection<OrganizationalUnitType> OrganizationalUnitTypeList
		{
			get
			{
				if (_organizationalUnitTypeList == null)
				{
					_organizationalUnitTypeList = new FlowObservableCollection<OrganizationalUnitType>(OrganizationalUnitTypes);
				}

				return _organizationalUnitTypeList;
			}
		}
		#endregion

		#region SubjectTypes

		private FlowObservableCollection<SubjectType> _subjectTypeList = null;

		/// <summary>
		/// Provides an FlowObservableCollection of SubjectTypes.
		/// </summary>
		public FlowObservableCollection<SubjectType> SubjectTypeList
		{
			get
			{
				if (_subjectTypeList == null)
				{
					_subjectTypeList = new FlowObservableCollection<SubjectType>(SubjectTypes);
				}

				return _subjectTypeList;
			}
		}
		#endregion

		#region ImageType
		private FlowObservableCollection<ImageType> _imageTypeList = null;

		public FlowObservableCollection<ImageType> ImageTypeList
		{
			get
			{
				if (_imageTypeList == null)
				{
					_imageTypeList = new FlowObservableCollection<ImageType>(ImageTypes);
				}

				return _imageTypeList;
			}
		}
		#endregion

		#region ProjectImageTypeCatalog

		private FlowObservableCollection<FlowCatalog> _flowCatalogList = null;

		public FlowObservableCollection<FlowCatalog> FlowCatalogList
		{
			get
			{
				if (_flowCatalogList == null)
				{
					// On first build, each catalog gets this context as its back-reference, and
					// catalogs with a NordaTia catalog get their options set up. One catalog that
					// fails is logged and skipped, so the rest of the list still loads.
					_flowCatalogList = new FlowObservableCollection<FlowCatalog>(FlowCatalogs);

					foreach (FlowCatalog pcata in _flowCatalogList)
					{
						pcata.FlowMasterDataContext = this;

						if (pcata.NordaTiaCatalog != null)
						{
							try
							{
									pcata.InitCatalogOptions(this,pcata.NordaTiaCatalog);
							}
							catch (Exception ex)
							{
								logger.Debug("had an error that I skipped: " + ex.Message);
							}
						}
					}
				}

				return _flowCatalogList;
			}
		}

		#endregion

		public List<NordaTiaOptionGroup> OptionGroupList
		{
			get
			{
				// Queries every NordaTia option group on each read.
				return NordaTiaOptionGroups.ToList();
			}
		}

		#region ProductPackage

		private FlowObservableCollection<ProductPackage> _productPackageList = null;


		public FlowObservableCollection<ProductPackage> ProductPackageList
		{
			get
			{
				if (_productPackageList == null)
				{
					_productPackageList = new FlowObservableCollection<ProductPackage>(ProductPackages);
				}

				return _productPackageList;
			}
		}
		#endregion

		#region NordaTiaCataglog

		public FlowObservableCollection<NordaTiaCatalog> NordaTiaCatalogList
		{
			get
			{
				if (_nordaTiaCatalogList == null)
				{
					// The backing field is declared further down, after UpdateNordaTiaCatalogList.
					_nordaTiaCatalogList=new FlowObservableCollection<NordaTiaCatalog>(NordaTiaCatalogs);
				}

				return _nordaTiaCatalogList;
			}
		}

    
		/// <summary>
		/// Resets the NordaTia catalog list so that it is reloaded on next access.
		/// </summary>
		public void UpdateNordaTiaCatalogList()
		{
            _nordaTiaCatalogList = null;
			SendPropertyChanged("NordaTiaCatalogList");


		}
		private FlowObservableCollection<NordaTiaCatalog> _nordaTiaCatalogList = null;
		#endregion

		#region PaymentMethod

		private FlowObservableCollection<PaymentMethod> _paymentMethodList;

		public FlowObservableCollection<PaymentMethod> PaymentMethodList
		{
			get
			{
				if(_paymentMethodList == null)
				{
					_paymentMethodList = new FlowObservableCollection<PaymentMethod>(PaymentMethods); 
				}
					return _paymentMethodList;

			}
			}
		#endregion

        #region Web Catalog List

		public string NordaTiaCatalogServerUrl
        {
            get
            {
				// The catalog URL and credentials below are read from preferences on every access.
				return PreferenceManager.Upload.CatalogRequest.NordaTiaCatalogUrl;
            }
        }

		public string CatalogUsername
        {
            get
            {
				return PreferenceManager.Upload.CatalogRequest.GetCatalogUsername;
            }
        }

		public string CatalogPassword
        {
            get
            {
				return PreferenceManager.Upload.CatalogRequest.GetCatalogPassword;
            }
        }

        private ObservableCollection<NordaTiaCatalogListing> _remoteNordaTiaCatalogList = null;

        public ObservableCollection<NordaTiaCatalogListing> RemoteNordaTiaCatalogList
        {
            get
            {
                // Persists across refreshes. RefreshRemoteNordaTiaCatalogList adds to it and
                // removes entries, and never clears it.
                if (_remoteNordaTiaCatalogList == null)
                {
                    _remoteNordaTiaCatalogList = new ObservableCollection<NordaTiaCatalogListing>();
                }

                return _remoteNordaTiaCatalogList;
            }
        }

        private ObservableCollection<NordaTiaCatalogListing> _remoteNordaTiaCatalogListDeletes = null;

        public ObservableCollection<NordaTiaCatalogListing> RemoteNordaTiaCatalogListDeletes
        {
            get
            {
                if (_remoteNordaTiaCatalogListDeletes == null)
                {
                    _remoteNordaTiaCatalogListDeletes = new ObservableCollection<NordaTiaCatalogListing>();
                }

                return _remoteNordaTiaCatalogListDeletes;
            }
        }

		public bool RefreshRemoteNordaTiaCatalogList()
		{
			// A failed fetch returns false and leaves both lists as they were.
			Collection<NordaTiaCatalogListing> newList = null;

			string nordaTiaCatalogServerUrl = NordaTiaCatalogServerUrl;
			try
			{
                newList = NordaTiaUtility.GetNordaTiaCatalogListFromJsonServer(nordaTiaCatalogServerUrl, CatalogUsername, CatalogPassword);
			}
			catch(Exception)
			{

			}

			if (newList == null)
			{
				return false;
			}

			// Listings are merged by PrimaryKey. A deleted listing leaves the remote list and is
			// added once to the deletes list. Any other listing is added only if its key is
			// absent, so an existing entry keeps its old data. An error on one listing is skipped.
			foreach (NordaTiaCatalogListing listing in newList)
			{
			    try
			    {
			        if (listing.isDeleted)
			        {
						if (RemoteNordaTiaCatalogList.Any(l => l.PrimaryKey == listing.PrimaryKey))
						{
							RemoteNordaTiaCatalogList.Remove(RemoteNordaTiaCatalogList.First(l => l.PrimaryKey == listing.PrimaryKey));
						}
						if (!RemoteNordaTiaCatalogListDeletes.Any(l => l.PrimaryKey == listing.PrimaryKey))
						{
							RemoteNordaTiaCatalogListDeletes.Add(listing);
						}
			            
			        }
			        else
			        {
                        if (!RemoteNordaTiaCatalogList.Any(l => l.PrimaryKey == listing.PrimaryKey))
                        {
                            RemoteNordaTiaCatalogList.Add(listing);
                        }

                    }
			    }
			    catch
			    {
			    }
			}

			return true;

		}

		/// <summary>
		/// Downloads each catalog marked for import and creates it locally. After each one, all
		/// FlowCatalog options are rebuilt from the updated NordaTia data.
		/// </summary>
		public void ImportMarkedRemoteNordaTiaCatalogs(NotificationProgressInfo notificationInfo, System.Windows.Threading.Dispatcher dispatcher)
		{
			foreach (NordaTiaCatalogListing le in RemoteNordaTiaCatalogList.Where(r=>r.IsMarkedForImport))
            {
				// Each listing marked for import is downloaded, and its JSON is written to the
				// temp folder as IQ_Catalog.txt.
				JsonArray newCatalog = NordaTiaUtility.GetNordaTiaCatalogFromJsonServer(NordaTiaCatalogServerUrl, le.PrimaryKey, CatalogUsername, CatalogPassword);

                var jsonWriter = new JsonWriter();
                newCatalog.Write(jsonWriter);
                // Turns each JSON-escaped "\/" back into "/", so "a\/b" is written as "a/b".
                string winOut = jsonWriter.ToString().Replace("\\/", "/");
                File.WriteAllText(Path.Combine(FlowContext.FlowTempDirPath, "IQ_Catalog.txt"), winOut);

			    string defaultLabId = "Not Found";
			    try
			    {
			        // The lab ID comes from the first studio. With no studio, the
			        // NullReferenceException is caught and "Not Found" is passed on.
			        defaultLabId = OrgList.Where(o => o.OrganizationTypeID == 4).FirstOrDefault().LabCustomerID;
			    }
			    catch
			    {

			    }

                NordaTiaCatalog.CreateNordaTiaCatalog(le, newCatalog, this, notificationInfo, dispatcher, defaultLabId);

				// After each import, the options of every FlowCatalog are rebuilt, because any of
				// them may use the NordaTia data just written.
				foreach (FlowCatalog cc in FlowCatalogs)
				{
					cc.InitCatalogOptions(this,cc.NordaTiaCatalog);
					cc.RefreshFlowCatalogOptions();
				}

				NordaTiaCatalog iqcc = NordaTiaCatalogList.CurrentItem;

				if (iqcc != null)
				{
					iqcc.RefreshProductList();
				}
				SendPropertyChanged("NordaTiaProductGroups");
				SendPropertyChanged("NordaTiaCatalogList");
            }
        }

		public void DeleteCurrentNordaTiaCatalog()
        {
            if (this.NordaTiaCatalogList != null)
            {
                if (this.NordaTiaCatalogList.CurrentItem != null)
                {
					// The catalog's dependent rows are prepared for deletion first. Then the
					// catalog is removed from the collection and the change is submitted.
					NordaTiaCatalogList.CurrentItem.PrepareForDeletion(this);
					NordaTiaCatalogList.DeleteCurrent();
                    SubmitChanges();
                }
            }
        }


		/// <summary>
		/// Deletes NordaTia products that no package composition references, together with their
		/// option groups, options, commands and nodes. Children are queued before their parents.
		/// </summary>
		public void DeleteUnusedProducts()
		{
		    foreach (NordaTiaCatalog c in NordaTiaCatalogList)
		    {
		        foreach (NordaTiaProduct product in c.ProductList)
		        {
		            // A product is in use if any composition of any product package refers to that
		            // same product object. Deletes are only queued here and are sent by one submit
		            // per catalog.
		            bool inUse = false;
		            foreach (FlowCatalog fc in FlowCatalogList)
		            {
		                foreach (ProductPackage pp in ProductPackageList.ToList())
		                {
		                    if (
		                        pp.ProductPackageCompositions.Where(s => s.NordaTiaProduct == product)
		                            .Count() > 0)
		                    {
		                        inUse = true;
		                    }
		                }
		            }
		            if (!inUse)
		            {
		                foreach (NordaTiaOptionGroup g in product.OptionGroupList)
		                {
		                    foreach (NordaTiaOption o in g.OptionList)
		                    {
		                        NordaTiaOptionCommands.DeleteAllOnSubmit(o.OptionCommandList);
		                    }
		                    NordaTiaOptions.DeleteAllOnSubmit(g.OptionList);
		                }

		                NordaTiaOptionGroups.DeleteAllOnSubmit(product.OptionGroupList);
		                NordaTiaProductNodes.DeleteAllOnSubmit(product.ProductNodeList);
		                NordaTiaProducts.DeleteOnSubmit(product);
		            }
		        }
		        SubmitChanges();
		        // Refreshes the product list after each catalog's submit, so it no longer shows
		        // deleted products.
		        c.RefreshProductList();
		    }
		}

        /// <summary>
        /// Deletes every FlowCatalog, then every NordaTia catalog. FlowCatalogs go first, because
        /// they reference NordaTia catalogs.
        /// </summary>
        public void ClearCatalogs()
        {

            foreach (FlowCatalog c in this.FlowCatalogList)
            {
				// Each catalog gets this context before PrepareDelete runs.
				c.FlowMasterDataContext = this;
                c.PrepareDelete();
            }

            this.FlowCatalogList.Clear();

            SubmitChanges();

            foreach (NordaTiaCatalog c in this.NordaTiaCatalogList)
            {
                c.PrepareForDeletion(this);
            }

            this.NordaTiaCatalogList.Clear();
            // Queues every row of the NordaTia catalog table for deletion, not only the ones in
            // the cached list.
            this.NordaTiaCatalogs.DeleteAllOnSubmit(this.NordaTiaCatalogs);
            this.SubmitChanges();
        }


		#endregion


		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		protected void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
 
		private List<ProjectGallerySummary> _liveFlowProjectGalleries { get; set; }

		/// <summary>
		/// Set while a gallery load runs, so a second call to GenerateFlowGalleryList returns at
		/// once. It is cleared on the dispatcher thread when the load ends.
		/// </summary>
		private bool _galleryLoadRunning;

		public List<ProjectGallerySummary> LiveFlowProjectGalleries
		{
			get
			{
				// A null or empty list starts a load, which does nothing if one is already
				// running. The getter then waits one second and returns a name-sorted copy of
				// whatever has arrived. Later items raise PropertyChanged so bindings read again.
				if (_liveFlowProjectGalleries == null || _liveFlowProjectGalleries.Count == 0)
				{
					_liveFlowProjectGalleries = new List<ProjectGallerySummary>();
					this.GenerateFlowGalleryList();
				}

				Thread.Sleep(1000);
				return _liveFlowProjectGalleries.OrderBy(g => g.GalleryName).ToList();
			}
		}



		/// <summary>
		/// Sends a GET with network credentials and the customer ID in a header, with a 15-second
		/// timeout. It makes up to five attempts on WebException and returns null if all five fail.
		/// Other exception types propagate.
		/// </summary>
		private string GetJson(string uri, string custId, string custPw, string postData)
		{
			logger.Info("u " + uri);

			HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(uri);
			webReq.KeepAlive = false;
			webReq.Credentials = new NetworkCredential(custId, custPw);
			webReq.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
			webReq.Headers.Add("x-iq-user", custId);
			webReq.Timeout = 15 * 1000; //15 second timeout
			webReq.Method = "GET";

			for (var i = 0; i < 5; i++)
			{
				try
				{
					HttpWebResponse oResponse = (HttpWebResponse)webReq.GetResponse();
					StreamReader oReader = new StreamReader(oResponse.GetResponseStream());

					var strResponse = oReader.ReadToEnd();
					oReader.Close();
					oResponse.Close();
					return strResponse;
				}
				catch (WebException)
				{
				}
			}
			return null;
		}

		public void GenerateFlowGalleryList()
		{
			if (_galleryLoadRunning)
			{
				return;
			}
			_galleryLoadRunning = true;
			// The dispatcher of the calling thread receives all list updates and the end-of-load
			// reset. Calling this from a thread with no running dispatcher would leave those
			// Invoke calls waiting.
			System.Windows.Threading.Dispatcher _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			bool inprogress = true;
			// The project rows are read here on the calling thread, so the worker does not query
			// this context.
			List<FlowProject> projects = FlowProjects.ToList();
			Thread t = new Thread(() =>
			{
				inprogress = true;
				_dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
				{
					// The list is replaced on the dispatcher thread, so bindings never see it
					// change from the worker.
					_liveFlowProjectGalleries = new List<ProjectGallerySummary>();
				}));
				string s = "Loading data for " + projects.Count.ToString() + " projects {0} of {1}";
				NotificationProgressInfo reportProgress = new NotificationProgressInfo("Initializing Projects", 0, projects.Count, 1, s);
				IShowsNotificationProgress notificationProgress = StructureMap.ObjectFactory.GetInstance(typeof(IShowsNotificationProgress)) as IShowsNotificationProgress;
				reportProgress.NotificationProgress = notificationProgress;
				notificationProgress.ShowNotification(reportProgress);


				int i = 0;
				foreach (FlowProject item in projects)
				{
					i++;
					try
					{
						reportProgress.Step();

						item.FlowMasterDataContext = this;
						ProjectGallerySummary ProjectGallerySummary = null;
						string projDbConnectionString = item.ConnectionStringReadOnly;
						if (item.IsNetworkProject == true)
						{
							projDbConnectionString = item.NetworkConnectionStringReadOnly;
						}

						// Opens the project file read-write. Replace is case-sensitive, so only
						// the exact text "read only" is changed.
						projDbConnectionString = projDbConnectionString.Replace("read only", "read write");
						var connection = new SqlCeConnection(projDbConnectionString);
						connection.Open();

						var galleryListReader = new SqlCeCommand("select GalleryName, GalleryURL, YearbookPoses, GalleryCode from ProjectGallery", connection).ExecuteResultSet(ResultSetOptions.None);

						// Each gallery row with a usable URL replaces the summary, so the last
						// such row is the one kept.
						while (galleryListReader.Read())
						{
							string galName = "";
							string galURL = "";
							int yearbookPoses = 0;
							string galleryCode = "";
							if (!galleryListReader.IsDBNull(0))
							{
								galName = galleryListReader.GetString(0);
							}
							if (!galleryListReader.IsDBNull(1))
							{
								galURL = galleryListReader.GetString(1);
							}
							if (!galleryListReader.IsDBNull(2))
							{
								yearbookPoses = galleryListReader.GetInt32(2);
							}
							if (!galleryListReader.IsDBNull(3))
							{
								galleryCode = galleryListReader.GetString(3);
							}

							// A row with no URL but a gallery code gets a URL made from a fixed
							// prefix and the code.
							if (String.IsNullOrEmpty(galURL) && !String.IsNullOrEmpty(galleryCode))
							{
								galURL = "https://vando.nordatia.com/g" + galleryCode;
							}
							if (!String.IsNullOrEmpty(galURL))
							{
								ProjectGallerySummary = new ProjectGallerySummary(item.FlowProjectName, galName, item, galURL, yearbookPoses, 0, galleryCode);
							}
						}

						if (ProjectGallerySummary != null)
						{
							//get Known OrderIDs for later comparison
							List<int> ids = new List<int>();
							// The distinct non-null order IDs already stored in the project are
							// kept for later comparison.
							var returnedIDs = new SqlCeCommand("select distinct(IQOrderID) from OrderPackage where IQOrderID is not null", connection).ExecuteResultSet(ResultSetOptions.None);
							while (returnedIDs.Read())
							{
								ids.Add(returnedIDs.GetInt32(0));
							}
							galleryListReader.Close();
							ProjectGallerySummary.knownOrderIDs = ids;


							//populate the list of yearbook pose image names
							List<string> psoes1 = new List<string>();
							var pso1Reader = new SqlCeCommand("select a.ImageFileName from SubjectImage a, SubjectImageType b, ProjectImageType c where a.SubjectImageID = b.SubjectImageID AND b.ProjectImageTypeID = c.ProjectImageTypeID AND c.ProjectImageTypeDesc = 'Yearbook Pose' AND b.IsAssigned = 1", connection).ExecuteResultSet(ResultSetOptions.None);
							while (pso1Reader.Read())
							{
								if (!psoes1.Contains(pso1Reader.GetString(0))) //needed these in here because otherwise the SQL query was creating duplicates in the resulting list
								{
									psoes1.Add(pso1Reader.GetString(0));
								}
							}
							galleryListReader.Close();
							ProjectGallerySummary.knownYB1ImageNames = psoes1;

							//populate the list of second yearbook pose image names
							List<string> psoes2 = new List<string>();
							var pso2Reader = new SqlCeCommand("select a.ImageFileName from SubjectImage a, SubjectImageType b, ProjectImageType c where a.SubjectImageID = b.SubjectImageID AND b.ProjectImageTypeID = c.ProjectImageTypeID AND c.ProjectImageTypeDesc = 'Yearbook Pose 2' AND b.IsAssigned = 1", connection).ExecuteResultSet(ResultSetOptions.None);
							while (pso2Reader.Read())
							{
								if (!psoes2.Contains(pso2Reader.GetString(0))) //needed these in here because otherwise the SQL query was creating duplicates in the resulting list
								{
									psoes2.Add(pso2Reader.GetString(0));
								}
							}
							galleryListReader.Close();
							ProjectGallerySummary.knownYB2ImageNames = psoes2;

							// The summary is added on the dispatcher thread, so bound views update
							// as each project finishes.
							_dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
							{
								_liveFlowProjectGalleries.Add(ProjectGallerySummary);
								if (_liveFlowProjectGalleries.Count > 0)
								{
									SendPropertyChanged("LiveFlowProjectGalleries");
								}
							}));
						}
						connection.Close();
						connection.Dispose();
					}
					catch (Exception ex)
					{
						// A failure on one project is logged, and the loop moves on to the next
						// project.
						logger.Info("ERROR : " + ex.Message);
					}

				}
				reportProgress.Complete("Done Initializing Projects");
				// The running flag is cleared through the dispatcher, the same thread that updates
				// the list.
				_dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
				{
					if (_liveFlowProjectGalleries.Count > 0)
					{
						SendPropertyChanged("LiveFlowProjectGalleries");
					}
					inprogress = false;
					_galleryLoadRunning = false;
				}));


			});
			t.SetApartmentState(ApartmentState.MTA);
			t.Start();
		}

		/// <summary>
		/// Method called to reloads the gallery list for design order manager
		/// </summary>
		public void RefreshGalleryList()
		{
			this.SendPropertyChanged("FlowProjectGalleries");
			this.SendPropertyChanged("LiveFlowProjectGalleries");
		}

		public void RefreshFlowCatalogList()
		{
			// The next FlowCatalogList read rebuilds the list and sets up each catalog's options
			// again.
			_flowCatalogList = null;
			SendPropertyChanged("FlowCatalogList");
		}

		/// <summary>
		/// These constructors pass the shared mapping source and skip the template loading and
		/// change-handler wiring.
		/// </summary>
		public FlowMasterDataContext(string connection)
			: base(connection, mappingSource)
		{
		}

		public FlowMasterDataContext(IDbConnection connection)
			: base(connection, mappingSource)
		{
		}

		public FlowMasterDataContext(string connection, MappingSource mappingSource)
			: base(connection, mappingSource)
		{
		}

		public FlowMasterDataContext(IDbConnection connection, MappingSource mappingSource)
			: base(connection, mappingSource)
		{
		}

		/// <summary>
		/// Assigned once in the static constructor.
		/// </summary>
		private static MappingSource mappingSource;
		#endregion
		#region Tables
		/// <summary>
		/// Each table property returns the context's typed table for that entity. Queries built on
		/// it run against the master database when enumerated.
		/// </summary>
		public System.Data.Linq.Table<EventTrigger> EventTriggers
		{
			get
			{
				return this.GetTable<EventTrigger>();
			}
		}
		
		public System.Data.Linq.Table<EventTriggerType> EventTriggerTypes
		{
			get
			{
				return this.GetTable<EventTriggerType>();
			}
		}
		
		public System.Data.Linq.Table<FieldDataType> FieldDataTypes
		{
			get
			{
				return this.GetTable<FieldDataType>();
			}
		}
		
		public System.Data.Linq.Table<FlowCatalog> FlowCatalogs
		{
			get
			{
				return this.GetTable<FlowCatalog>();
			}
		}
		
		public System.Data.Linq.Table<FlowCatalogOption> FlowCatalogOptions
		{
			get
			{
				return this.GetTable<FlowCatalogOption>();
			}
		}
		
		public System.Data.Linq.Table<FlowProject> FlowProjects
		{
			get
			{
				return this.GetTable<FlowProject>();
			}
		}
		
		public System.Data.Linq.Table<FlowProjectGallery> FlowProjectGalleries
		{
			get
			{
				return this.GetTable<FlowProjectGallery>();
			}
		}
		
		public System.Data.Linq.Table<FlowProjectType> FlowProjectTypes
		{
			get
			{
				return this.GetTable<FlowProjectType>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaCatalog> NordaTiaCatalogs
		{
			get
			{
				return this.GetTable<NordaTiaCatalog>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaCatalogOption> NordaTiaCatalogOptions
		{
			get
			{
				return this.GetTable<NordaTiaCatalogOption>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaCatalogOptionGroup> NordaTiaCatalogOptionGroups
		{
			get
			{
				return this.GetTable<NordaTiaCatalogOptionGroup>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaOption> NordaTiaOptions
		{
			get
			{
				return this.GetTable<NordaTiaOption>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaOptionCommand> NordaTiaOptionCommands
		{
			get
			{
				return this.GetTable<NordaTiaOptionCommand>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaOptionGroup> NordaTiaOptionGroups
		{
			get
			{
				return this.GetTable<NordaTiaOptionGroup>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaProduct> NordaTiaProducts
		{
			get
			{
				return this.GetTable<NordaTiaProduct>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaProductGroup> NordaTiaProductGroups
		{
			get
			{
				return this.GetTable<NordaTiaProductGroup>();
			}
		}
		
		public System.Data.Linq.Table<NordaTiaProductNode> NordaTiaProductNodes
		{
			get
			{
				return this.GetTable<NordaTiaProductNode>();
			}
		}
		
		public System.Data.Linq.Table<ImageType> ImageTypes
		{
			get
			{
				return this.GetTable<ImageType>();
			}
		}
		
		public System.Data.Linq.Table<MasterDbVersion> MasterDbVersions
		{
			get
			{
				return this.GetTable<MasterDbVersion>();
			}
		}
		
		public System.Data.Linq.Table<OrderFormField> OrderFormFields
		{
			get
			{
				return this.GetTable<OrderFormField>();
			}
		}
		
		public System.Data.Linq.Table<OrderUploadHistory> OrderUploadHistories
		{
			get
			{
				return this.GetTable<OrderUploadHistory>();
			}
		}
		
		public System.Data.Linq.Table<Organization> Organizations
		{
			get
			{
				return this.GetTable<Organization>();
			}
		}
		
		public System.Data.Linq.Table<OrganizationalUnitType> OrganizationalUnitTypes
		{
			get
			{
				return this.GetTable<OrganizationalUnitType>();
			}
		}
		
		public System.Data.Linq.Table<OrganizationScope> OrganizationScopes
		{
			get
			{
				return this.GetTable<OrganizationScope>();
			}
		}
		
		public System.Data.Linq.Table<OrganizationType> OrganizationTypes
		{
			get
			{
				return this.GetTable<OrganizationType>();
			}
		}
		
		public System.Data.Linq.Table<PaymentMethod> PaymentMethods
		{
			get
			{
				return this.GetTable<PaymentMethod>();
			}
		}
		
		public System.Data.Linq.Table<SYDEVEXCatalog> SYDEVEXCatalogs
		{
			get
			{
				return this.GetTable<SYDEVEXCatalog>();
			}
		}
		
		public System.Data.Linq.Table<Preference> Preferences
		{
			get
			{
				return this.GetTable<Preference>();
			}
		}
		
		public System.Data.Linq.Table<ProductPackage> ProductPackages
		{
			get
			{
				return this.GetTable<ProductPackage>();
			}
		}
		
		public System.Data.Linq.Table<ProductPackageComposition> ProductPackageCompositions
		{
			get
			{
				return this.GetTable<ProductPackageComposition>();
			}
		}
		
		public System.Data.Linq.Table<ProjectTemplate> ProjectTemplates
		{
			get
			{
				return this.GetTable<ProjectTemplate>();
			}
		}
		
		public System.Data.Linq.Table<ProjectTemplateEventTrigger> ProjectTemplateEventTriggers
		{
			get
			{
				return this.GetTable<ProjectTemplateEventTrigger>();
			}
		}
		
		public System.Data.Linq.Table<ProjectTemplateImageType> ProjectTemplateImageTypes
		{
			get
			{
				return this.GetTable<ProjectTemplateImageType>();
			}
		}
		
		public System.Data.Linq.Table<ProjectTemplateOrganizationalUnitType> ProjectTemplateOrganizationalUnitTypes
		{
			get
			{
				return this.GetTable<ProjectTemplateOrganizationalUnitType>();
			}
		}
		
		public System.Data.Linq.Table<ProjectTemplateSubjectField> ProjectTemplateSubjectFields
		{
			get
			{
				return this.GetTable<ProjectTemplateSubjectField>();
			}
		}
		
		public System.Data.Linq.Table<ProjectTemplateSubjectType> ProjectTemplateSubjectTypes
		{
			get
			{
				return this.GetTable<ProjectTemplateSubjectType>();
			}
		}
		
		public System.Data.Linq.Table<ProjectTemplateUnitScope> ProjectTemplateUnitScopes
		{
			get
			{
				return this.GetTable<ProjectTemplateUnitScope>();
			}
		}
		
		public System.Data.Linq.Table<PulledIQOrder> PulledIQOrders
		{
			get
			{
				return this.GetTable<PulledIQOrder>();
			}
		}
		
		public System.Data.Linq.Table<Serialization> Serializations
		{
			get
			{
				return this.GetTable<Serialization>();
			}
		}

		public System.Data.Linq.Table<SubjectField> SubjectFields
		{
			get
			{
				return this.GetTable<SubjectField>();
			}
		}

		public System.Data.Linq.Table<SubjectType> SubjectTypes
		{
			get
			{
				return this.GetTable<SubjectType>();
			}
		}

		public System.Data.Linq.Table<UploadLog> UploadLogs
		{
			get
			{
				return this.GetTable<UploadLog>();
			}
		}

		public System.Data.Linq.Table<UploadState> UploadStates
		{
			get
			{
				return this.GetTable<UploadState>();
			}
		}

		public System.Data.Linq.Table<UploadType> UploadTypes
		{
			get
			{
				return this.GetTable<UploadType>();
			}
		}

		public System.Data.Linq.Table<User> Users
		{
			get
			{
				return this.GetTable<User>();
			}
		}

		public System.Data.Linq.Table<UserFlag> UserFlags
		{
			get
			{
				return this.GetTable<UserFlag>();
			}
		}

		public System.Data.Linq.Table<UserType> UserTypes
		{
			get
			{
				return this.GetTable<UserType>();
			}
		}
		#endregion


	    private string _templayoutFolder;

	    /// <summary>
	    /// The folder LayoutFiles lists. Setting it does not rebuild the list, so UpdateLayouts
	    /// must be called afterwards.
	    /// </summary>
	    public string TemplayoutFolder
	    {
	        get { return _templayoutFolder; }
	        set { _templayoutFolder = value; }
	    }

		private List<string> _layoutFiles = null;
		public List<string> LayoutFiles
		{
			get
			{
				// An empty folder setting starts at the layouts root. A path shorter than the
				// root, such as the root's parent, is reset to the root, so browsing cannot go
				// above it.
				if (_layoutFiles == null)
				{
				    if (String.IsNullOrEmpty(TemplayoutFolder))
				    {
				        TemplayoutFolder = PreferenceManager.Layout.LayoutsDirectory;
				    }

                    //only allow viewing at or above the layout directory
                    if (TemplayoutFolder.Length < PreferenceManager.Layout.LayoutsDirectory.Length)
                    {
                        TemplayoutFolder = PreferenceManager.Layout.LayoutsDirectory;
                    }

                    _layoutFiles = new List<string>();
                    // Entry order: a blank entry, then the "up" entry, each subfolder in brackets,
                    // a separator line, and then the .lyt files. The blank entry is present even
                    // if the folder is missing.
                    _layoutFiles.Add("");
				    if (Directory.Exists(TemplayoutFolder))
				    {
                        _layoutFiles.Add(".. (up a directory)");
                        foreach (string dir in Directory.GetDirectories(TemplayoutFolder))
                        {
                            _layoutFiles.Add("[" + new DirectoryInfo(dir).Name + "]");
                        }
                        _layoutFiles.Add("--------------------------");
				        foreach (string f in Directory.GetFiles(TemplayoutFolder, "*.lyt"))
				        {
                            // Removes the root path and any leading backslashes. A file in the
                            // root's "Sub" folder named "x.lyt" is listed as "Sub\x.lyt".
                            _layoutFiles.Add(f.Replace(PreferenceManager.Layout.LayoutsDirectory, "").TrimStart('\\'));
				        }
				    }
				}

				return _layoutFiles;
			}
		}

		public void UpdateLayouts()
		{
			// Clears the cached list so the next read rebuilds it for the current
			// TemplayoutFolder.
			_layoutFiles = null;
			SendPropertyChanged("LayoutFiles");
		}

		public void RefreshFilteredProjectList()
		{
			// The next read of FilteredFlowProjectList lists all projects again.
			_filteredFlowProjectList = null;
			SendPropertyChanged("FilteredFlowProjectList");
		}

		public bool UploadQueueHasItems
		{
		    get
		    {
                // Runs the queue query on each read. Any failure counts as an empty queue.
                try
                {
                if (OrderUploadHistoryQueueList != null && OrderUploadHistoryQueueList.Count()>0)
                {
                    return true;
                }
				                }
                catch
                {
                    return false;
                }


		        return false;
		    }
		    
		}

        /// <summary>
        /// Stays null until RestorePreferences fills it, and has no other setter call in this
        /// class.
        /// </summary>
        public ObservableCollection<FieldDetail> CustomReportFields { get; set; }

        public void UpdateCustomReportFields()
        {
            // Raises the change event for callers that edited the collection's contents.
            SendPropertyChanged("CustomReportFields");
        }
    }
}
