/*
 * Maps one project template row through LINQ to SQL: each column property raises PropertyChanging
 * before it writes and PropertyChanged after, and five child EntitySets keep the children's
 * back-reference in step through attach and detach callbacks. On top of the mapped data it builds
 * lazily cached observable lists, a root organizational unit and display strings for binding.
 * FlowMasterDataContext is the shared state these helpers read. Assigning it, directly or through
 * the parameterized constructor, runs SynchEventTriggers. So the context must be set before the
 * event trigger list, the catalog lookup or subject field removal are used.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.Utility;
using PropertyGroupDescription = System.Windows.Data.PropertyGroupDescription;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
    public class ProjectTemplate: INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// One instance is reused for every PropertyChanging notification. Listeners therefore
        /// never learn which property is about to change, only that one is.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        /// <summary>
        /// Holds 0 until the database generates the identity and AutoSync copies it back on insert.
        /// IsNew depends on that.
        /// </summary>
        private int _ProjectTemplateID;
        private int? _OrganizationTypeID;
        private string _ProjectTemplateDesc;
        private int? _FlowCatalogID;
        private int _ImageFormatTypeID;
        private string _ImageFormatSeparatorChar;
        private string _ImageFormatField1;
        private string _ImageFormatField2;
        private string _ImageFormatField3;
        private bool _SubjectLastNameIsSearchable;
        private bool _SubjectFirstNameIsSearchable;
        private string _BarcodeScanInitSequence;
        private string _BarcodeScanTermSequence;
        private int? _BarcodeScanValueLength;
        private DateTime _DateCreated;
        private DateTime? _DateModified;
        private Guid? _ProjectTemplateGuid;
        private string _ShortDescription;
        private int _MaxImagesWithNoType;
        /// <summary>
        /// Created in the constructor with attach and detach callbacks, so the fields are never
        /// null once an instance exists.
        /// </summary>
        private EntitySet<ProjectTemplateEventTrigger> _ProjectTemplateEventTriggers;
        private EntitySet<ProjectTemplateImageType> _ProjectTemplateImageTypes;
        private EntitySet<ProjectTemplateOrganizationalUnitType> _ProjectTemplateOrganizationalUnitTypes;
        private EntitySet<ProjectTemplateSubjectField> _ProjectTemplateSubjectFields;
        private EntitySet<ProjectTemplateSubjectType> _ProjectTemplateSubjectTypes;
        #endregion

        #region Helper Collections
        /// <summary>
        /// Built on first read from the matching EntitySet and then cached. Revert clears the
        /// subject field and image type caches but not this one.
        /// </summary>
        private FlowObservableCollection<ProjectTemplateEventTrigger> _projectTemplateEventTriggerList;
        private FlowObservableCollection<ProjectTemplateSubjectField> _projectTemplateSubjectFieldList;

        private FlowObservableCollection<ProjectTemplateImageType> _projectTemplateImageTypeList;
        #endregion

        #region Helper Members
        /// <summary>
        /// Recomputed on each read of OrganizationalStructure while any unit types exist. If the
        /// set later becomes empty, the last computed root is still returned, or null if none was
        /// ever computed.
        /// </summary>
        private ProjectTemplateOrganizationalUnitType _organizationalStructure;
        private FlowMasterDataContext _flowMasterDataContext;
        private FlowCatalog _flowCatalog;
        #endregion

        #region PropertyChanged Extensions
        /// <summary>
        /// Each of these helpers raises the notification for a derived Display property, so a
        /// binding to the escaped or formatted text refreshes when the raw value changes.
        /// </summary>
        private void OnBarcodeScanInitSequenceChanged()
        {
            SendPropertyChanged("BarcodeScanInitSequenceDisplay");
        }

        private void OnBarcodeScanTermSequenceChanged()
        {
            SendPropertyChanged("BarcodeScanTermSequenceDisplay");
        }

        private void OnBarcodeScanValueLengthChanged()
        {
            SendPropertyChanged("BarcodeScanValueLengthDisplay");
        }

        #endregion

        /// <summary>
        /// The callbacks run when an entity is added to or removed from a set, which keeps each
        /// child's ProjectTemplate reference matching the set it sits in.
        /// </summary>
        public ProjectTemplate()
		{
			this._ProjectTemplateEventTriggers = new EntitySet<ProjectTemplateEventTrigger>(new Action<ProjectTemplateEventTrigger>(this.attach_ProjectTemplateEventTriggers), new Action<ProjectTemplateEventTrigger>(this.detach_ProjectTemplateEventTriggers));
			this._ProjectTemplateImageTypes = new EntitySet<ProjectTemplateImageType>(new Action<ProjectTemplateImageType>(this.attach_ProjectTemplateImageTypes), new Action<ProjectTemplateImageType>(this.detach_ProjectTemplateImageTypes));
			this._ProjectTemplateOrganizationalUnitTypes = new EntitySet<ProjectTemplateOrganizationalUnitType>(new Action<ProjectTemplateOrganizationalUnitType>(this.attach_ProjectTemplateOrganizationalUnitTypes), new Action<ProjectTemplateOrganizationalUnitType>(this.detach_ProjectTemplateOrganizationalUnitTypes));
			this._ProjectTemplateSubjectFields = new EntitySet<ProjectTemplateSubjectField>(new Action<ProjectTemplateSubjectField>(this.attach_ProjectTemplateSubjectFields), new Action<ProjectTemplateSubjectField>(this.detach_ProjectTemplateSubjectFields));
			this._ProjectTemplateSubjectTypes = new EntitySet<ProjectTemplateSubjectType>(new Action<ProjectTemplateSubjectType>(this.attach_ProjectTemplateSubjectTypes), new Action<ProjectTemplateSubjectType>(this.detach_ProjectTemplateSubjectTypes));
		}

		/// <summary>
		/// The database generates the key, and AutoSync.OnInsert reads it back after the insert is
		/// submitted, so code should not assign it for a new row.
		/// </summary>
		[Column(Storage="_ProjectTemplateID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ProjectTemplateID
		{
			get
			{
				return this._ProjectTemplateID;
			}
			set
			{
				// The equality check means an assignment of the same value raises no events and is
				// not recorded as a change. Every column setter below follows this pattern.
				if ((this._ProjectTemplateID != value))
				{
					// Raised before the write so the LINQ to SQL change tracker, which listens to
					// PropertyChanging, can record the original values first.
					this.SendPropertyChanging();
					this._ProjectTemplateID = value;
					this.SendPropertyChanged("ProjectTemplateID");
				}
			}
		}
		
		[Column(Storage="_OrganizationTypeID", DbType="Int")]
		public int? OrganizationTypeID
		{
			get
			{
				return this._OrganizationTypeID;
			}
			set
			{
				if ((this._OrganizationTypeID != value))
				{
					this.SendPropertyChanging();
					this._OrganizationTypeID = value;
					this.SendPropertyChanged("OrganizationTypeID");
				}
			}
		}
		
		/// <summary>
		/// The mapping declares the column non-nullable, but the setter accepts null. A null value
		/// is only rejected by the database when changes are submitted.
		/// </summary>
		[Column(Storage="_ProjectTemplateDesc", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string ProjectTemplateDesc
		{
			get
			{
				return this._ProjectTemplateDesc;
			}
			set
			{
				if ((this._ProjectTemplateDesc != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateDesc = value;
					this.SendPropertyChanged("ProjectTemplateDesc");
				}
			}
		}
		
		[Column(Storage="_FlowCatalogID", DbType="Int")]
		public int? FlowCatalogID
		{
			get
			{
				return this._FlowCatalogID;
			}
			set
			{
				if ((this._FlowCatalogID != value))
				{
					this.SendPropertyChanging();
					this._FlowCatalogID = value;
					this.SendPropertyChanged("FlowCatalogID");
				}
			}
		}
		
		[Column(Storage="_ImageFormatTypeID", DbType="Int NOT NULL")]
		public int ImageFormatTypeID
		{
			get
			{
				return this._ImageFormatTypeID;
			}
			set
			{
				if ((this._ImageFormatTypeID != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatTypeID = value;
					this.SendPropertyChanged("ImageFormatTypeID");
				}
			}
		}
		
		[Column(Storage="_ImageFormatSeparatorChar", DbType="NChar(2)")]
		public string ImageFormatSeparatorChar
		{
			get
			{
				return this._ImageFormatSeparatorChar;
			}
			set
			{
				if ((this._ImageFormatSeparatorChar != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatSeparatorChar = value;
					this.SendPropertyChanged("ImageFormatSeparatorChar");
				}
			}
		}
		
		[Column(Storage="_ImageFormatField1", DbType="NVarChar(64)")]
		public string ImageFormatField1
		{
			get
			{
				return this._ImageFormatField1;
			}
			set
			{
				if ((this._ImageFormatField1 != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatField1 = value;
					this.SendPropertyChanged("ImageFormatField1");
				}
			}
		}
		
		[Column(Storage="_ImageFormatField2", DbType="NVarChar(64)")]
		public string ImageFormatField2
		{
			get
			{
				return this._ImageFormatField2;
			}
			set
			{
				if ((this._ImageFormatField2 != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatField2 = value;
					this.SendPropertyChanged("ImageFormatField2");
				}
			}
		}
		
		[Column(Storage="_ImageFormatField3", DbType="NVarChar(64)")]
		public string ImageFormatField3
		{
			get
			{
				return this._ImageFormatField3;
			}
			set
			{
				if ((this._ImageFormatField3 != value))
				{
					this.SendPropertyChanging();
					this._ImageFormatField3 = value;
					this.SendPropertyChanged("ImageFormatField3");
				}
			}
		}
		
		[Column(Storage="_SubjectLastNameIsSearchable", DbType="Bit NOT NULL")]
		public bool SubjectLastNameIsSearchable
		{
			get
			{
				return this._SubjectLastNameIsSearchable;
			}
			set
			{
				if ((this._SubjectLastNameIsSearchable != value))
				{
					this.SendPropertyChanging();
					this._SubjectLastNameIsSearchable = value;
					this.SendPropertyChanged("SubjectLastNameIsSearchable");
				}
			}
		}
		
		[Column(Storage="_SubjectFirstNameIsSearchable", DbType="Bit NOT NULL")]
		public bool SubjectFirstNameIsSearchable
		{
			get
			{
				return this._SubjectFirstNameIsSearchable;
			}
			set
			{
				if ((this._SubjectFirstNameIsSearchable != value))
				{
					this.SendPropertyChanging();
					this._SubjectFirstNameIsSearchable = value;
					this.SendPropertyChanged("SubjectFirstNameIsSearchable");
				}
			}
		}
		
		/// <summary>
		/// Besides its own notification, this setter refreshes BarcodeScanInitSequenceDisplay,
		/// because that property derives from this value.
		/// </summary>
		[Column(Storage="_BarcodeScanInitSequence", DbType="NVarChar(4)")]
		public string BarcodeScanInitSequence
		{
			get
			{
				return this._BarcodeScanInitSequence;
			}
			set
			{
				if ((this._BarcodeScanInitSequence != value))
				{
					this.SendPropertyChanging();
					this._BarcodeScanInitSequence = value;
					this.SendPropertyChanged("BarcodeScanInitSequence");
					// Called after the raw property's notification, so listeners see the stored
					// value before the display notification arrives.
					this.OnBarcodeScanInitSequenceChanged();
				}
			}
		}

        [Column(Storage = "_BarcodeScanTermSequence", DbType = "NVarChar(4)")]
		public string BarcodeScanTermSequence
		{
			get
			{
				return this._BarcodeScanTermSequence;
			}
			set
			{
				if ((this._BarcodeScanTermSequence != value))
				{
					this.SendPropertyChanging();
					this._BarcodeScanTermSequence = value;
					this.SendPropertyChanged("BarcodeScanTermSequence");
					// Keeps BarcodeScanTermSequenceDisplay in step with the raw sequence.
					OnBarcodeScanTermSequenceChanged();
				}
			}
		}
		
		[Column(Storage="_BarcodeScanValueLength", DbType="Int")]
		public int? BarcodeScanValueLength
		{
			get
			{
				return this._BarcodeScanValueLength;
			}
			set
			{
				if ((this._BarcodeScanValueLength != value))
				{
					this.SendPropertyChanging();
					this._BarcodeScanValueLength = value;
					this.SendPropertyChanged("BarcodeScanValueLength");
					// Refreshes BarcodeScanValueLengthDisplay, whose text is built from this
					// number.
					this.OnBarcodeScanValueLengthChanged();
				}
			}
		}
		
		[Column(Storage="_DateCreated", DbType="DateTime NOT NULL")]
		public System.DateTime DateCreated
		{
			get
			{
				return this._DateCreated;
			}
			set
			{
				if ((this._DateCreated != value))
				{
					this.SendPropertyChanging();
					this._DateCreated = value;
					this.SendPropertyChanged("DateCreated");
				}
			}
		}
		
		[Column(Storage="_DateModified", DbType="DateTime")]
		public DateTime? DateModified
		{
			get
			{
				return this._DateModified;
			}
			set
			{
				if ((this._DateModified != value))
				{
					this.SendPropertyChanging();
					this._DateModified = value;
					this.SendPropertyChanged("DateModified");
				}
			}
		}
		
		[Column(Storage="_ProjectTemplateGuid", DbType="UniqueIdentifier")]
		public Guid? ProjectTemplateGuid
		{
			get
			{
				return this._ProjectTemplateGuid;
			}
			set
			{
				if ((this._ProjectTemplateGuid != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateGuid = value;
					this.SendPropertyChanged("ProjectTemplateGuid");
				}
			}
		}
		
		[Column(Storage="_ShortDescription", DbType="NVarChar(50)")]
		public string ShortDescription
		{
			get
			{
				return this._ShortDescription;
			}
			set
			{
				if ((this._ShortDescription != value))
				{
					this.SendPropertyChanging();
					this._ShortDescription = value;
					this.SendPropertyChanged("ShortDescription");
				}
			}
		}
		
		[Column(Storage="_MaxImagesWithNoType", DbType="Int NOT NULL")]
		public int MaxImagesWithNoType
		{
			get
			{
				return this._MaxImagesWithNoType;
			}
			set
			{
				if ((this._MaxImagesWithNoType != value))
				{
					this.SendPropertyChanging();
					this._MaxImagesWithNoType = value;
					this.SendPropertyChanged("MaxImagesWithNoType");
				}
			}
		}
		
		/// <summary>
		/// The setter calls Assign, which replaces the contents of the existing EntitySet instead
		/// of swapping the instance. The attach and detach callbacks wired in the constructor
		/// therefore stay in force. The other four associations work the same way.
		/// </summary>
		[Association(Name="ProjectTemplate_ProjectTemplateEventTrigger", Storage="_ProjectTemplateEventTriggers", ThisKey="ProjectTemplateID", OtherKey="ProjectTemplateID")]
		public EntitySet<ProjectTemplateEventTrigger> ProjectTemplateEventTriggers
		{
			get
			{
				return this._ProjectTemplateEventTriggers;
			}
			set
			{
				this._ProjectTemplateEventTriggers.Assign(value);
			}
		}
		
		[Association(Name="ProjectTemplate_ProjectTemplateImageType", Storage="_ProjectTemplateImageTypes", ThisKey="ProjectTemplateID", OtherKey="ProjectTemplateID")]
		public EntitySet<ProjectTemplateImageType> ProjectTemplateImageTypes
		{
			get
			{
				return this._ProjectTemplateImageTypes;
			}
			set
			{
				this._ProjectTemplateImageTypes.Assign(value);
			}
		}
		
		[Association(Name="ProjectTemplate_ProjectTemplateOrganizationalUnitType", Storage="_ProjectTemplateOrganizationalUnitTypes", ThisKey="ProjectTemplateID", OtherKey="ProjectTemplateID")]
		public EntitySet<ProjectTemplateOrganizationalUnitType> ProjectTemplateOrganizationalUnitTypes
		{
			get
			{
				return this._ProjectTemplateOrganizationalUnitTypes;
			}
			set
			{
				this._ProjectTemplateOrganizationalUnitTypes.Assign(value);
			}
		}
		
		[Association(Name="ProjectTemplate_ProjectTemplateSubjectField", Storage="_ProjectTemplateSubjectFields", ThisKey="ProjectTemplateID", OtherKey="ProjectTemplateID")]
		public EntitySet<ProjectTemplateSubjectField> ProjectTemplateSubjectFields
		{
			get
			{
				return this._ProjectTemplateSubjectFields;
			}
			set
			{
				this._ProjectTemplateSubjectFields.Assign(value);
			}
		}
		
		[Association(Name="ProjectTemplate_ProjectTemplateSubjectType", Storage="_ProjectTemplateSubjectTypes", ThisKey="ProjectTemplateID", OtherKey="ProjectTemplateID")]
		public EntitySet<ProjectTemplateSubjectType> ProjectTemplateSubjectTypes
		{
			get
			{
				return this._ProjectTemplateSubjectTypes;
			}
			set
			{
				this._ProjectTemplateSubjectTypes.Assign(value);
			}
		}
		
		#region INotifyPropertyChanging and INotifyPropertyChanged Members

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Every column setter and every attach or detach callback calls this before changing
        /// state.
        /// </summary>
        protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

        public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// Unlike the changing event, this builds fresh arguments carrying the property
				// name, so a binding can refresh only the affected property.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

	    /// <summary>
	    /// Called by the EntitySet when a trigger is added, and sets the trigger's parent reference
	    /// to this template. Each detach callback below clears that reference to null instead.
	    /// </summary>
	    private void attach_ProjectTemplateEventTriggers(ProjectTemplateEventTrigger entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = this;
		}
		
		private void detach_ProjectTemplateEventTriggers(ProjectTemplateEventTrigger entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = null;
		}
		
		private void attach_ProjectTemplateImageTypes(ProjectTemplateImageType entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = this;
		}
		
		private void detach_ProjectTemplateImageTypes(ProjectTemplateImageType entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = null;
		}
		
		private void attach_ProjectTemplateOrganizationalUnitTypes(ProjectTemplateOrganizationalUnitType entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = this;
		}
		
		private void detach_ProjectTemplateOrganizationalUnitTypes(ProjectTemplateOrganizationalUnitType entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = null;
		}
		
		private void attach_ProjectTemplateSubjectFields(ProjectTemplateSubjectField entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = this;
		}
		
		private void detach_ProjectTemplateSubjectFields(ProjectTemplateSubjectField entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = null;
		}
		
		private void attach_ProjectTemplateSubjectTypes(ProjectTemplateSubjectType entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = this;
		}
		
		private void detach_ProjectTemplateSubjectTypes(ProjectTemplateSubjectType entity)
		{
			this.SendPropertyChanging();
			entity.ProjectTemplate = null;
		}

        #region Event Trigger Helper Members

        /// <summary>
        /// On first read, wraps ProjectTemplateEventTriggers and gives each entry its EventTrigger
        /// and EventTriggerType, looked up by ID in FlowMasterDataContext, through SetParent. It
        /// therefore needs the context to be set already. Later reads return the cached list
        /// unchanged.
        /// </summary>
        public FlowObservableCollection<ProjectTemplateEventTrigger> ProjectTemplateEventTriggerList
        {
            get
            {
                if (this._projectTemplateEventTriggerList == null)
                {
                    this._projectTemplateEventTriggerList = new FlowObservableCollection<ProjectTemplateEventTrigger>(this.ProjectTemplateEventTriggers);

                    foreach (var projectTemplateEventTrigger in this._projectTemplateEventTriggerList)
                    {
                        var eventTrigger = (from et in this.FlowMasterDataContext.EventTriggers where et.EventTriggerID == projectTemplateEventTrigger.EventTriggerID select et).FirstOrDefault();
                        var eventTriggerType = (from ett in FlowMasterDataContext.EventTriggerTypes where ett.EventTriggerTypeID == eventTrigger.EventTriggerTypeID select ett).FirstOrDefault();
                        projectTemplateEventTrigger.SetParent(eventTriggerType, eventTrigger);
                    }
                }

                return this._projectTemplateEventTriggerList;
            }
        }

        /// <summary>
        /// Only raises a change notification, so bindings re-read the cached list. It does not
        /// rebuild the list or fetch new triggers.
        /// </summary>
        public void UpdateProjectTemplateTriggers()
        {
            SendPropertyChanged("ProjectTemplateEventTriggerList");
        }

        #endregion

        #region Subject Field Helper Members

        /// <summary>
        /// Built once from ProjectTemplateSubjectFields. A removal handler is attached, so taking a
        /// field out of this list also schedules its database delete.
        /// </summary>
        public FlowObservableCollection<ProjectTemplateSubjectField> ProjectTemplateSubjectFieldList
        {
            get
            {
                if (_projectTemplateSubjectFieldList == null)
                {
                    _projectTemplateSubjectFieldList = new FlowObservableCollection<ProjectTemplateSubjectField>(this.ProjectTemplateSubjectFields);
                    _projectTemplateSubjectFieldList.RemovingItem += ProjectTemplateSubjectFieldList_RemovingItem;
                }
                
                return this._projectTemplateSubjectFieldList;
            }
        }

        /// <summary>
        /// Contains checks the field against the context's table, so a field that is not found
        /// there is skipped rather than passed to DeleteOnSubmit. The delete only happens when the
        /// context submits changes.
        /// </summary>
        void ProjectTemplateSubjectFieldList_RemovingItem(object sender, Lib.Helpers.EventArgs<ProjectTemplateSubjectField> e)
        {
            if (FlowMasterDataContext.ProjectTemplateSubjectFields.Contains(e.Data)) {
                FlowMasterDataContext.ProjectTemplateSubjectFields.DeleteOnSubmit(e.Data);
            }
        }

        #endregion

        #region Image Option Helper Members

        /// <summary>
        /// Cached like the subject field list but with no removal handler, so removing an item here
        /// does not by itself schedule a database delete.
        /// </summary>
        public FlowObservableCollection<ProjectTemplateImageType> ProjectTemplateImageTypeList
        {
            get
            {
                if (_projectTemplateImageTypeList == null)
                {
                    _projectTemplateImageTypeList = new FlowObservableCollection<ProjectTemplateImageType>(this.ProjectTemplateImageTypes);
                }

                return this._projectTemplateImageTypeList;
            }
        }

        #endregion

        #region Organizational Unit Helper Members

        /// <summary>
        /// The root is the first unit type whose parent ID is null, and SetChildren receives the
        /// whole set so it can build the hierarchy under it. If the set is not empty but no entry
        /// has a null parent ID, First throws InvalidOperationException.
        /// </summary>
        public ProjectTemplateOrganizationalUnitType OrganizationalStructure
        {
            get
            {
                if (this.ProjectTemplateOrganizationalUnitTypes.Count > 0)
                {
                    this._organizationalStructure = (from ou in this.ProjectTemplateOrganizationalUnitTypes
                                                     where ou.ProjectTemplateOrganizationalUnitTypeParentID == null
                                                     select ou).First();
                    this._organizationalStructure.SetChildren(this.ProjectTemplateOrganizationalUnitTypes);
                }

                return this._organizationalStructure;
            }
        }

        #endregion

        #region Property Member Helpers

        /// <summary>
        /// The setter runs SynchEventTriggers on every assignment, even when the same context is
        /// assigned again. That step enumerates the context's EventTriggers, so the value must be
        /// non-null.
        /// </summary>
        public FlowMasterDataContext FlowMasterDataContext {
            get
            {
                return this._flowMasterDataContext;
                
            } set {
                this._flowMasterDataContext = value;
                SynchEventTriggers();
            }
        }

        /// <summary>
        /// True while the identity is still unassigned: a template built in memory reports 0 until
        /// its insert is submitted and the generated ID is synced back.
        /// </summary>
        public bool IsNew
        {
            get { return this.ProjectTemplateID == 0; }
        }

        /// <summary>
        /// The getter looks up the catalog by FlowCatalogID through the context field and caches
        /// it. A null result is not cached, so the next read queries again. SingleOrDefault throws
        /// if more than one catalog shares the ID. The setter reads FlowCatalogID from the new
        /// value, so that value must not be null.
        /// </summary>
        public FlowCatalog FlowCatalog
        {
            get
            {
                if (_flowCatalog == null)
                {
                    _flowCatalog = _flowMasterDataContext.FlowCatalogs.SingleOrDefault(c => c.FlowCatalogID == FlowCatalogID);
                }
                return _flowCatalog;
            }
            set
            {
                _flowCatalog = value;
                FlowCatalogID = _flowCatalog.FlowCatalogID;
            }
        }

        /// <summary>
        /// A null sequence stays null. Any other value is passed through the BarcodeEscape
        /// extension to get its display form.
        /// </summary>
        public string BarcodeScanInitSequenceDisplay
        {
            get { return BarcodeScanInitSequence == null ? null : BarcodeScanInitSequence.BarcodeEscape(); }
        }

        public string BarcodeScanValueLengthDisplay
        {
            get
            {
                // For example, a length of 12 yields "12-character alphanumeric value", and a null
                // length yields null.
                return BarcodeScanValueLength == null ? null : BarcodeScanValueLength + "-character alphanumeric value";
            }
        }

        public string BarcodeScanTermSequenceDisplay
        {
            get { return BarcodeScanTermSequence == null ? null : BarcodeScanTermSequence.BarcodeEscape(); }
        }
        #endregion

        #region Constructor with parameters

        /// <summary>
        /// Chaining to this() creates the EntitySets before the context is assigned. The sync that
        /// the assignment triggers reads ProjectTemplateEventTriggerList, which wraps one of those
        /// sets.
        /// </summary>
        public ProjectTemplate(FlowMasterDataContext flowMasterDataContext)
            : this()
        {
            FlowMasterDataContext = flowMasterDataContext;
        }

        #endregion

        #region Event Trigger Helper Methods

        /// <summary>
        /// Ensures that this project template object mirrors events and triggers at any given time
        /// </summary>
        void SynchEventTriggers()
        {
            // For each EventTrigger in the context, looks for a list entry with the same
            // EventTriggerID. If there is none, it converts the trigger by cast into a new
            // ProjectTemplateEventTrigger, queues it for insertion and adds it to the list. New
            // and existing entries then receive their trigger and trigger type through SetParent.
            foreach (var eventTrigger in FlowMasterDataContext.EventTriggers)
            {
                var eventTriggerType = (from ett in FlowMasterDataContext.EventTriggerTypes where ett.EventTriggerTypeID == eventTrigger.EventTriggerTypeID select ett).FirstOrDefault();
                // Reading ProjectTemplateEventTriggerList here builds the cached list on the first
                // pass, so entries already loaded for this template are matched and not inserted
                // twice.
                var projectTemplateEventTrigger = (from p in ProjectTemplateEventTriggerList where p.EventTriggerID == eventTrigger.EventTriggerID select p).FirstOrDefault();
                if (projectTemplateEventTrigger == null)
                {
                    projectTemplateEventTrigger = (ProjectTemplateEventTrigger)eventTrigger;
                    FlowMasterDataContext.ProjectTemplateEventTriggers.InsertOnSubmit(projectTemplateEventTrigger);
                    ProjectTemplateEventTriggerList.Add(projectTemplateEventTrigger);
                }
                projectTemplateEventTrigger.SetParent(eventTriggerType, eventTrigger);
            }
            // Groups the list's view by EventTriggerTypeDesc, so a bound control shows the
            // triggers grouped by type.
            this.ProjectTemplateEventTriggerList.View.GroupDescriptions.Add(new PropertyGroupDescription("EventTriggerTypeDesc"));
        }

        public ProjectTemplateEventTrigger GetEventTrigger(string eventTriggerDesc)
        {
            // Joins the template's trigger list with the context triggers whose description
            // matches exactly, by EventTriggerID. For example, if the matching trigger has ID 5,
            // the list entry with EventTriggerID 5 is returned. With no match the result is null.
            return this.ProjectTemplateEventTriggerList.Join(FlowMasterDataContext.EventTriggers.Where(e => e.EventTriggerDesc == eventTriggerDesc), p => p.EventTriggerID, e => e.EventTriggerID, (p, e) => p).FirstOrDefault();
        }

        #endregion

        #region Revert Methods

	    /// <summary>
	    /// Dropping the cached lists makes the next read rebuild them from the EntitySets. Column
	    /// values and the event trigger list are left as they are.
	    /// </summary>
	    public void Revert()
	    {
			_projectTemplateSubjectFieldList = null;
            _projectTemplateImageTypeList = null;
	    }

        #endregion

        #region Filename Format Options

	    public void ClearFilenameFormatFields()
	    {
	        // Resets to the single-field format and nulls the separator and all three fields.
	        // Because each setter compares before writing, only the values that actually change
	        // raise notifications.
	        this.ImageFormatTypeID = (int)FilenameFormatType.SingleField;
            this.ImageFormatSeparatorChar = null;
            this.ImageFormatField1 = null;
            this.ImageFormatField2 = null;
            this.ImageFormatField3 = null;
	    }

        #endregion
        #region Image Option Methods
        /// <summary>
        /// Tells bindings to re-read the cached image type list. The list itself is not rebuilt;
        /// call Revert first if it must be rebuilt from the EntitySet.
        /// </summary>
        public void UpdateImageOptions()
        {
            SendPropertyChanged("ProjectTemplateImageTypeList");
        }
        #endregion
    }
}
