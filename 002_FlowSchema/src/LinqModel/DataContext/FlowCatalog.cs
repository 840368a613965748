/*
 * Maps one catalog row and its option and package child rows for LINQ to SQL, and raises change
 * notices so tracked edits and bound views stay current. The constructors build a catalog from
 * imported Control_ records or by copying another catalog, adding children through EntitySet
 * callbacks that point each child back at this catalog. Lazily built observable views (the package
 * list and option lists filtered by option-group label) cache their results in fields;
 * RefreshPackageList and RefreshFlowCatalogOptions null some of them and notify bindings so the
 * next read rebuilds them. Lookups, sorting, deletion, InitCatalogOptions and Select read the
 * FlowMasterDataContext property, which has to be set first. WritePRMData writes the packages and
 * their compositions to an XML file.
 */
namespace Flow.Schema.LinqModel.DataContext
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq;
    using System.Windows.Controls;
    using System.Xml;
    using Flow.Lib;

    /// <summary>
    /// Each instance is one row of the table LINQ to SQL maps from this class; the Column
    /// attributes below name its columns and the Association attributes its two child sets and its
    /// NordaTiaCatalog parent.
    /// </summary>
    [Table]
    public class FlowCatalog : INotifyPropertyChanging, INotifyPropertyChanged
    {
        
        /// <summary>
        /// Shared by every SendPropertyChanging call; its property name is empty, so listeners
        /// learn only that some property of this entity is about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
              
        /// <summary>
        /// Identity key filled by the database; it stays zero on a new entity until insert, when
        /// AutoSync.OnInsert copies the generated value back.
        /// </summary>
        private int _FlowCatalogID;
        
        /// <summary>
        /// Nullable in the database; OnLoaded gives a loaded row a new guid when this is null or
        /// Guid.Empty.
        /// </summary>
        private System.Nullable<System.Guid> _FlowCatalogGuid;
        
        private string _FlowCatalogDesc;
        
        private string _FlowCatalogCode;
        
        private decimal _TaxRate;
        
        /// <summary>
        /// Foreign key to NordaTiaCatalog; the NordaTiaCatalog setter writes this field directly to
        /// keep it equal to the parent's key.
        /// </summary>
        private System.Nullable<int> _NordaTiaCatalogID;
        
        /// <summary>
        /// Child options and packages whose FlowCatalogID equals this catalog's key; the
        /// constructor wires attach and detach callbacks that set or clear each child's
        /// FlowCatalog.
        /// </summary>
        private EntitySet<FlowCatalogOption> _FlowCatalogOptions;
        
        private EntitySet<ProductPackage> _ProductPackages;

        /// <summary>
        /// Deferred reference to the parent; its HasLoadedOrAssignedValue decides whether
        /// NordaTiaCatalogID may still be set directly.
        /// </summary>
        private EntityRef<NordaTiaCatalog> _NordaTiaCatalog;

        /// <summary>
        /// Cache for AssignedNordaTiaCatalog, which is found by scanning the data context's list
        /// rather than through the association.
        /// </summary>
        [NonSerialized]
        private NordaTiaCatalog _assignedNordaTiaCatalog;

        /// <summary>
        /// Backing collection for ProductPackageList, built on first read and set back to null by
        /// RefreshPackageList.
        /// </summary>
        private FlowObservableCollection<ProductPackage> _productPackageList;

        [NonSerialized]
        private List<NordaTiaOptionGroup> _optionGroupList;

        /// <summary>
        /// Backing caches for FlowCatalogOptionList and the label-filtered lists below; a null
        /// field means the next read builds a new collection.
        /// </summary>
        [NonSerialized]
        private FlowObservableCollection<FlowCatalogOption> _flowCatalogOptionList;

        [NonSerialized]
        private FlowObservableCollection<FlowCatalogOption> _flowCatalogImageOptionList;

        [NonSerialized]
        private FlowObservableCollection<FlowCatalogOption> _flowCatalogSubjectOrderOptionList;

        [NonSerialized]
        private FlowObservableCollection<FlowCatalogOption> _flowCatalogOrderOptionList;

        [NonSerialized]
        private FlowObservableCollection<FlowCatalogOption> _flowCatalogShippingOptionList;

        [NonSerialized]
        private FlowObservableCollection<FlowCatalogOption> _flowCatalogPackagingOptionList;

        /// <summary>
        /// Set from outside; the sorted list, lookups, deletion, Select, IsAssigned and
        /// InitCatalogOptions all read it, and several use it without checking for null.
        /// </summary>
        public FlowMasterDataContext FlowMasterDataContext { get; set; }

        /// <summary>
        /// An auto-property used as the backing value for AllowCatalogEditing; it has no Column
        /// attribute, so it is never saved.
        /// </summary>
        private bool _allowCatalogEditing { get; set; }

        /// <summary>
        /// The setter notifies both this property and CatalogEditingLocked, because the latter is
        /// derived from it and has no setter of its own to raise a notice.
        /// </summary>
        public bool AllowCatalogEditing
        {
            get
            {
                return _allowCatalogEditing;
            }
            set
            {
                _allowCatalogEditing = value;
                SendPropertyChanged("AllowCatalogEditing");
                SendPropertyChanged("CatalogEditingLocked");
            }
        }

        public bool CatalogEditingLocked
        {
            get
            {
                return !this.AllowCatalogEditing;
            }
        }

        /// <summary>
        /// Gives a loaded catalog a guid when it has none or Guid.Empty; the value goes through the
        /// property setter, so it raises the usual change notices.
        /// </summary>
        private void OnLoaded()
        {
            if (!this.FlowCatalogGuid.HasValue || this.FlowCatalogGuid.Value == Guid.Empty)
            {
                this.FlowCatalogGuid = Guid.NewGuid();
            }
        }

        private void OnCreated()
        {
        }

        /// <summary>
        /// Creates empty child sets wired to the attach and detach callbacks and an unloaded parent
        /// reference; the other constructors chain here first, so every child they add gets its
        /// back-reference set.
        /// </summary>
        public FlowCatalog()
        {
            this._FlowCatalogOptions = new EntitySet<FlowCatalogOption>(new Action<FlowCatalogOption>(this.attach_FlowCatalogOptions), new Action<FlowCatalogOption>(this.detach_FlowCatalogOptions));
            this._ProductPackages = new EntitySet<ProductPackage>(new Action<ProductPackage>(this.attach_ProductPackages), new Action<ProductPackage>(this.detach_ProductPackages));
            this._NordaTiaCatalog = default(EntityRef<NordaTiaCatalog>);
            this.OnCreated();
        }

        /// <summary>
        /// Keeps the selection across a rebuild: it reads CurrentItem, drops the cached list,
        /// notifies bindings, and the next read of ProductPackageList builds a fresh collection
        /// from ProductPackages and gets the same item set as current.
        /// </summary>
        public void RefreshPackageList()
        {
            // Read before the cache is cleared, since afterwards the old collection is no longer
            // reachable.
            var selected = this.ProductPackageList.CurrentItem;
            this._productPackageList = null;
            this.SendPropertyChanged("ProductPackageList");
            this.SendPropertyChanged("ProductPackageListSorted");
            this.ProductPackageList.CurrentItem = selected;
        }

        /// <summary>
        /// Primary key; IsDbGenerated keeps it out of inserts, and AutoSync.OnInsert writes the
        /// generated value back after SubmitChanges.
        /// </summary>
        [Column(Storage="_FlowCatalogID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int FlowCatalogID
        {
            get
            {
                return this._FlowCatalogID;
            }
            set
            {
                // Notices are raised only on a real change, so assigning the current value leaves
                // the entity unmarked.
                if ((this._FlowCatalogID != value))
                {
                    this.SendPropertyChanging();
                    this._FlowCatalogID = value;
                    this.SendPropertyChanged("FlowCatalogID");
                }
            }
        }
        
        [Column(Storage="_FlowCatalogGuid", DbType="UniqueIdentifier")]
        public System.Nullable<System.Guid> FlowCatalogGuid
        {
            get
            {
                return this._FlowCatalogGuid;
            }
            set
            {
                // The lifted != treats null and any guid as different, so going from null to a
                // guid counts as a change.
                if ((this._FlowCatalogGuid != value))
                {
                    this.SendPropertyChanging();
                    this._FlowCatalogGuid = value;
                    this.SendPropertyChanged("FlowCatalogGuid");
                }
            }
        }
        
        /// <summary>
        /// NOT NULL column; the setter accepts null, but such a row can't be stored.
        /// </summary>
        [Column(Storage="_FlowCatalogDesc", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
        public string FlowCatalogDesc
        {
            get
            {
                return this._FlowCatalogDesc;
            }
            set
            {
                if ((this._FlowCatalogDesc != value))
                {
                    this.SendPropertyChanging();
                    this._FlowCatalogDesc = value;
                    this.SendPropertyChanged("FlowCatalogDesc");
                }
            }
        }
        
        [Column(Storage="_FlowCatalogCode", DbType="NVarChar(16)")]
        public string FlowCatalogCode
        {
            get
            {
                return this._FlowCatalogCode;
            }
            set
            {
                if ((this._FlowCatalogCode != value))
                {
                    this.SendPropertyChanging();
                    this._FlowCatalogCode = value;
                    this.SendPropertyChanged("FlowCatalogCode");
                }
            }
        }
        
        /// <summary>
        /// Decimal(9,2): up to seven digits before the point and two after.
        /// </summary>
        [Column(Storage="_TaxRate", DbType="Decimal(9,2) NOT NULL")]
        public decimal TaxRate
        {
            get
            {
                return this._TaxRate;
            }
            set
            {
                if ((this._TaxRate != value))
                {
                    this.SendPropertyChanging();
                    this._TaxRate = value;
                    this.SendPropertyChanged("TaxRate");
                }
            }
        }
        
        [Column(Storage="_NordaTiaCatalogID", DbType="Int")]
        public System.Nullable<int> NordaTiaCatalogID
        {
            get
            {
                return this._NordaTiaCatalogID;
            }
            set
            {
                // The key can only be set directly while no NordaTiaCatalog entity has been
                // loaded or assigned. After that the two could disagree, so LINQ to SQL's
                // ForeignKeyReferenceAlreadyHasValueException is thrown, and the NordaTiaCatalog
                // property has to be used instead.
                if ((this._NordaTiaCatalogID != value))
                {
                    if (this._NordaTiaCatalog.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._NordaTiaCatalogID = value;
                    this.SendPropertyChanged("NordaTiaCatalogID");
                }
            }
        }

        public NordaTiaCatalog AssignedNordaTiaCatalog
        {
            get
            {
                // The first match is cached and never looked up again. A later change to
                // NordaTiaCatalogID is not reflected here. Without a data context, or when no
                // catalog matches, this returns null and the next read searches again.
                if (this._assignedNordaTiaCatalog == null && this.FlowMasterDataContext != null)
                {
                    foreach (var nordaTiaCatalog in this.FlowMasterDataContext.NordaTiaCatalogList)
                    {
                        // Compares an int with a nullable int; when NordaTiaCatalogID is null this
                        // is false for every catalog, so the result stays null.
                        if (nordaTiaCatalog.NordaTiaCatalogID == this.NordaTiaCatalogID)
                        {
                            this._assignedNordaTiaCatalog = nordaTiaCatalog;
                            break;
                        }
                    }
                }
                return this._assignedNordaTiaCatalog;
            }
        }

        /// <summary>
        /// Children match on FlowCatalogID; the setter copies the given items into the existing set
        /// with Assign, so the set built in the constructor, with its callbacks, stays in place.
        /// </summary>
        [Association(Name="FlowCatalog_FlowCatalogOption", Storage="_FlowCatalogOptions", ThisKey="FlowCatalogID", OtherKey="FlowCatalogID")]
        public EntitySet<FlowCatalogOption> FlowCatalogOptions
        {
            get
            {
                return this._FlowCatalogOptions;
            }
            set
            {
                this._FlowCatalogOptions.Assign(value);
            }
        }
        
        [Association(Name="FlowCatalog_ProductPackage", Storage="_ProductPackages", ThisKey="FlowCatalogID", OtherKey="FlowCatalogID")]
        public EntitySet<ProductPackage> ProductPackages
        {
            get
            {
                return this._ProductPackages;
            }
            set
            {
                this._ProductPackages.Assign(value);
            }
        }
        
        /// <summary>
        /// Parent side of the foreign key. The setter updates both ends: it unlinks this catalog
        /// from the old parent's FlowCatalogs, links it into the new one, and copies the parent's
        /// key into _NordaTiaCatalogID, or clears the key when the value is null.
        /// </summary>
        [Association(Name="NordaTiaCatalog_FlowCatalog", Storage="_NordaTiaCatalog", ThisKey="NordaTiaCatalogID", OtherKey="NordaTiaCatalogID", IsForeignKey=true)]
        public NordaTiaCatalog NordaTiaCatalog
        {
            get
            {
                return this._NordaTiaCatalog.Entity;
            }
            set
            {
                NordaTiaCatalog previousValue = this._NordaTiaCatalog.Entity;
                // Also runs when the reference was never loaded or assigned, so a first
                // assignment, even of null, records an assigned value and raises the notices.
                if (((previousValue != value) 
                            || (this._NordaTiaCatalog.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Cleared before Remove: if removing from the old parent's collection sets
                        // this property to null again, the nested call sees null as current and an
                        // assigned value, so it does nothing.
                        this._NordaTiaCatalog.Entity = null;
                        previousValue.FlowCatalogs.Remove(this);
                    }
                    this._NordaTiaCatalog.Entity = value;
                    if ((value != null))
                    {
                        value.FlowCatalogs.Add(this);
                        // The field is written rather than the NordaTiaCatalogID property, because
                        // that setter throws once the reference holds an assigned value.
                        this._NordaTiaCatalogID = value.NordaTiaCatalogID;
                    }
                    else
                    {
                        this._NordaTiaCatalogID = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("NordaTiaCatalog");
                }
            }
        }
        
        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Must fire before a field is written: LINQ to SQL's change tracker, when subscribed,
        /// records the entity's original values on this event.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Called by the FlowCatalogOptions set when an option is added; setting the option's
        /// FlowCatalog keeps the child's side of the association in step.
        /// </summary>
        private void attach_FlowCatalogOptions(FlowCatalogOption entity)
        {
            this.SendPropertyChanging();
            entity.FlowCatalog = this;
        }
        
        /// <summary>
        /// Called when an option is removed from the set; clearing its FlowCatalog detaches it from
        /// this catalog.
        /// </summary>
        private void detach_FlowCatalogOptions(FlowCatalogOption entity)
        {
            this.SendPropertyChanging();
            entity.FlowCatalog = null;
        }
        
        /// <summary>
        /// Same pattern as the option callbacks, for packages added to or removed from
        /// ProductPackages.
        /// </summary>
        private void attach_ProductPackages(ProductPackage entity)
        {
            this.SendPropertyChanging();
            entity.FlowCatalog = this;
        }
        
        private void detach_ProductPackages(ProductPackage entity)
        {
            this.SendPropertyChanging();
            entity.FlowCatalog = null;
        }

        /// <summary>
        /// Builds a new sorted list on every read according to the application's PackageSortOption,
        /// and returns null without a data context. Example: with "Package Map Number", packages
        /// mapped B, A, A come out A, A, B, and of the two A packages the one with IsALaCarte false
        /// comes first.
        /// </summary>
        public List<ProductPackage> ProductPackageListSorted
        {
            get
            {
                if (this.FlowMasterDataContext == null)
                    return null;

                if (this.FlowMasterDataContext.PreferenceManager.Application.PackageSortOption == "Package Sort Order")
                {
                    // Ties on SortOrder put non-a-la-carte packages (false) before a-la-carte ones
                    // (true).
                    return this.ProductPackageList.OrderBy(a => a.SortOrder).ThenBy(a => a.IsALaCarte).ToList();
                }
                if (this.FlowMasterDataContext.PreferenceManager.Application.PackageSortOption == "Package Create Time")
                {
                    // ProductPackageID is the identity key, so ascending order follows the order
                    // rows were given their keys.
                    return this.ProductPackageList.OrderBy(a => a.ProductPackageID).ToList();
                }
                if (this.FlowMasterDataContext.PreferenceManager.Application.PackageSortOption == "Package Label")
                {
                    return this.ProductPackageList.OrderBy(a => a.ProductPackageDesc).ToList();
                }
                if (this.FlowMasterDataContext.PreferenceManager.Application.PackageSortOption == "Package Map Number")
                {
                    return this.ProductPackageList.OrderBy(a => a.Map).ThenBy(a => a.IsALaCarte).ToList();
                }
                else
                {
                    // Any other option value, including null, sorts only by IsALaCarte, false
                    // first.
                    return this.ProductPackageList.OrderBy(a => a.IsALaCarte).ToList();
                }
            }
        }

        /// <summary>
        /// Built on first read from ProductPackages and reused until RefreshPackageList sets the
        /// field back to null.
        /// </summary>
        public FlowObservableCollection<ProductPackage> ProductPackageList
        {
            get
            {
                if (this._productPackageList == null)
                {
                    this._productPackageList = new FlowObservableCollection<ProductPackage>(ProductPackages);
                }

                return this._productPackageList;
            }
        }
        /// <summary>
        /// Taken from the data context's OptionGroupList on first read, so the context must be set
        /// by then; the cache is never cleared.
        /// </summary>
        public List<NordaTiaOptionGroup> OptionGroupList
        {
            get
            {
                if (this._optionGroupList == null)
                {
                    this._optionGroupList = FlowMasterDataContext.OptionGroupList;
                }
                return this._optionGroupList;
            }
        }

        /// <summary>
        /// Wraps every option of this catalog; built on first read and built again after
        /// RefreshFlowCatalogOptions.
        /// </summary>
        public FlowObservableCollection<FlowCatalogOption> FlowCatalogOptionList
        {
            get
            {

                if (this._flowCatalogOptionList == null && this._flowCatalogOptionList == null)
                {
                    this._flowCatalogOptionList = new FlowObservableCollection<FlowCatalogOption>(this.FlowCatalogOptions);
                }
                return this._flowCatalogOptionList;
            }
        }

        /// <summary>
        /// Built again on every read, unlike the other option lists. Keeps options whose group is
        /// labelled "Image Options" or flagged IsImageOption, minus those that apply to
        /// "Background"; then drops "BackgroundImage" options with no image file and keeps only the
        /// first option per label. Example: labels Sepia, Sepia, Blue give Sepia, Blue.
        /// </summary>
        public FlowObservableCollection<FlowCatalogOption> FlowCatalogImageOptionList
        {
            get
            {
                var _list = this.FlowCatalogOptions.Where(fco => (fco.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label == "Image Options" || fco.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.IsImageOption) && fco.NordaTiaCatalogOption.AppliesTo != "Background").ToList();
                // _finalBackgroundList gathers the options to remove from _list (missing files and
                // repeated labels); _backgroundListTracker holds the first option seen for each
                // label.
                var _finalBackgroundList = new List<FlowCatalogOption>();
                var _backgroundListTracker = new List<FlowCatalogOption>();
                foreach (FlowCatalogOption _option in _list)
                {
                    // Only options in the "BackgroundImage" group are checked on disk; for
                    // example, label Sky needs Sky.jpg in the BackgroundsDirectory preference
                    // folder.
                    if (_option.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label == "BackgroundImage")
                    {
                        // dont add non-existent background images to list
                        if (false == System.IO.File.Exists(System.IO.Path.Combine(this.FlowMasterDataContext.PreferenceManager.Edit.BackgroundsDirectory, _option.NordaTiaCatalogOption.Label + ".jpg")))
                        {
                            _finalBackgroundList.Add(_option);
                            // continue skips the duplicate check, so an option with a missing file
                            // never enters the tracker and can't cause a later option with the
                            // same label to be dropped.
                            continue;
                        }
                    }

                    // Check for Duplicates
                    if (_backgroundListTracker.Any(opo => opo.NordaTiaCatalogOption.Label == _option.NordaTiaCatalogOption.Label))
                    {
                        _finalBackgroundList.Add(_option);
                    }
                    else
                    {           
                        _backgroundListTracker.Add(_option);
                    }
                }

                // Removal waits until after the loop because _list can't be changed while it is
                // being enumerated.
                foreach (FlowCatalogOption _final in _finalBackgroundList)
                {
                    _list.Remove(_final);
                }
                
                this._flowCatalogImageOptionList = new FlowObservableCollection<FlowCatalogOption>(_list);
                return this._flowCatalogImageOptionList;
            }
        }
        /// <summary>
        /// Exact match on the group label "Subject Order Options"; built once, and
        /// RefreshFlowCatalogOptions does not clear it.
        /// </summary>
        public FlowObservableCollection<FlowCatalogOption> FlowCatalogSubjectOrderOptionList
        {
            get
            {

                if (this._flowCatalogSubjectOrderOptionList == null && this._flowCatalogSubjectOrderOptionList == null)
                {
                    this._flowCatalogSubjectOrderOptionList = new FlowObservableCollection<FlowCatalogOption>(this.FlowCatalogOptions.Where(fco => fco.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label == "Subject Order Options"));
                }
                return this._flowCatalogSubjectOrderOptionList;
            }
        }
        /// <summary>
        /// Exact match on "Order Options", so options in "Subject Order Options" are not included;
        /// RefreshFlowCatalogOptions clears this list.
        /// </summary>
        public FlowObservableCollection<FlowCatalogOption> FlowCatalogOrderOptionList
        {
            get
            {

                if (this._flowCatalogOrderOptionList == null && this._flowCatalogOrderOptionList == null)
                {
                    this._flowCatalogOrderOptionList = new FlowObservableCollection<FlowCatalogOption>(this.FlowCatalogOptions.Where(fco => fco.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label == "Order Options"));
                }
                return this._flowCatalogOrderOptionList;
            }
        }

        /// <summary>
        /// Case-insensitive substring test: any group label containing "ship", such as "Shipping"
        /// or "Membership", is included. Built once and not cleared by RefreshFlowCatalogOptions.
        /// </summary>
        public FlowObservableCollection<FlowCatalogOption> FlowCatalogShippingOptionList
        {
            get
            {

                if (this._flowCatalogShippingOptionList == null && this._flowCatalogShippingOptionList == null)
                {
                    this._flowCatalogShippingOptionList = new FlowObservableCollection<FlowCatalogOption>(this.FlowCatalogOptions.Where(fco => fco.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label.ToLower().Contains("ship")));
                }
                return this._flowCatalogShippingOptionList;
            }
        }

        /// <summary>
        /// Same substring test with "packaging"; "Gift Packaging" matches. Built once and not
        /// cleared by RefreshFlowCatalogOptions.
        /// </summary>
        public FlowObservableCollection<FlowCatalogOption> FlowCatalogPackagingOptionList
        {
            get
            {

                if (this._flowCatalogPackagingOptionList == null && this._flowCatalogPackagingOptionList == null)
                {
                    this._flowCatalogPackagingOptionList = new FlowObservableCollection<FlowCatalogOption>(this.FlowCatalogOptions.Where(fco => fco.NordaTiaCatalogOption.NordaTiaCatalogOptionGroup.Label.ToLower().Contains("packaging")));
                }
                return this._flowCatalogPackagingOptionList;
            }
        }
                
        #region accessors

        /// <summary>
        /// True when any project in the data context's FlowProjectList has this catalog's key;
        /// false without a data context. The list is scanned on every read.
        /// </summary>
        public bool IsAssigned
        {
            get
            {
                if (this.FlowMasterDataContext == null)
                {
                    return false;
                }
                return this.FlowMasterDataContext.FlowProjectList.Any(p => p.FlowCatalogID == this.FlowCatalogID);
            }
        }

        public bool IsUnassigned
        {
            get
            {
                return !this.IsAssigned;
            }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Create a new FlowCatalog entity
        /// </summary>
        public FlowCatalog(FlowProjectDataContext importProjectDataContext, Control_FlowCatalog sourceCatalog, NordaTiaCatalog sourceNordaTiaCatalog)
            : this()
        {
            // The imported catalog keeps the source guid, so it can be recognised as the same
            // catalog. Setting NordaTiaCatalogID here is allowed because no NordaTiaCatalog
            // entity has been assigned yet.
            this.FlowCatalogGuid = sourceCatalog.FlowCatalogGuid;
            // Description, code and tax rate are copied as they are; NordaTiaCatalogID comes from
            // the NordaTiaCatalog passed in, not from the source catalog.
            this.FlowCatalogDesc = sourceCatalog.FlowCatalogDesc;
            this.FlowCatalogCode = sourceCatalog.FlowCatalogCode;
            this.TaxRate = sourceCatalog.TaxRate;
            this.NordaTiaCatalogID = sourceNordaTiaCatalog.NordaTiaCatalogID;

            // Every Control_ProductPackage in the import context becomes a new package; adding it
            // to ProductPackages runs attach_ProductPackages, which points it at this catalog.
            foreach (var sourcePackage in importProjectDataContext.Control_ProductPackages)
            {
                var productPackage = new ProductPackage(importProjectDataContext, sourcePackage, sourceNordaTiaCatalog);                
                this.ProductPackages.Add(productPackage);
            }

            // Every imported option row is built against this catalog and the given
            // NordaTiaCatalog before the key test below decides whether it is kept.
            foreach (var sourceCatalogOption in importProjectDataContext.Control_FlowCatalogOptions)
            {
                var flowCatalogOption = new FlowCatalogOption(importProjectDataContext, sourceCatalogOption, sourceNordaTiaCatalog, this);
                // An option whose NordaTiaCatalogOptionID is not positive is skipped. The other
                // two constructors apply the same test.
                if (flowCatalogOption.NordaTiaCatalogOptionID > 0)
                {
                    this.FlowCatalogOptions.Add(flowCatalogOption);
                }
            }
        }


        /// <summary>
        /// Works like the import constructor, but takes the source rows as lists instead of from a
        /// data context; comps and LabelMap are handed on unchanged to each new ProductPackage.
        /// </summary>
        public FlowCatalog(Control_FlowCatalog sourceCatalog, NordaTiaCatalog sourceNordaTiaCatalog, List<Control_FlowCatalogOption> options = null, List<Control_ProductPackage> packages = null, List<Control_ProductPackageComposition> comps = null, Dictionary<string, string> LabelMap = null)
            : this()
        {
            this.FlowCatalogGuid = sourceCatalog.FlowCatalogGuid;
            this.FlowCatalogDesc = sourceCatalog.FlowCatalogDesc;
            this.FlowCatalogCode = sourceCatalog.FlowCatalogCode;
            this.TaxRate = sourceCatalog.TaxRate;
            this.NordaTiaCatalogID = sourceNordaTiaCatalog.NordaTiaCatalogID;

            // Options and packages default to null, and a null list is treated as empty.
            foreach (var sourcePackage in packages ?? new List<Control_ProductPackage>())
            {
                var productPackage = new ProductPackage(sourcePackage, sourceNordaTiaCatalog, comps, LabelMap);
                this.ProductPackages.Add(productPackage);
            }

            foreach (var sourceCatalogOption in options ?? new List<Control_FlowCatalogOption>())
            {
                var flowCatalogOption = new FlowCatalogOption(sourceCatalogOption, sourceNordaTiaCatalog, this);
                if (flowCatalogOption.NordaTiaCatalogOptionID > 0)
                {
                    this.FlowCatalogOptions.Add(flowCatalogOption);
                }
            }
        }


        /// <summary>
        /// Create a copy of an existing FlowCatalog entity.  A copy has a unique guid, so it can be distinguished from the original.
        /// </summary>
        public FlowCatalog(FlowCatalog sourceCatalog)
            : this()
        {
            this.FlowCatalogGuid = Guid.NewGuid();
            // The copy's description gets " (Copy)" appended; "Spring" becomes "Spring (Copy)".
            this.FlowCatalogDesc = sourceCatalog.FlowCatalogDesc + " (Copy)";
            this.FlowCatalogCode = sourceCatalog.FlowCatalogCode;
            this.TaxRate = sourceCatalog.TaxRate;
            // Only the key is copied, not the parent entity; setting it directly is allowed
            // because this new entity's reference is still unassigned.
            this.NordaTiaCatalogID = sourceCatalog.NordaTiaCatalogID;
            // Packages and options are rebuilt through their own copy constructors, and adding
            // them runs the attach callbacks that point them at this catalog.
            foreach (var sourcePackage in sourceCatalog.ProductPackages)
            {
                var productPackage = new ProductPackage(sourcePackage);
                this.ProductPackages.Add(productPackage);
            }
                
            foreach (var sourceCatalogOption in sourceCatalog.FlowCatalogOptions)
            {
                var flowCatalogOption = new FlowCatalogOption(sourceCatalogOption);
                if (flowCatalogOption.NordaTiaCatalogOptionID > 0)
                {
                    this.FlowCatalogOptions.Add(flowCatalogOption);
                }
            }
        }

        /// <summary>
        /// Makes this catalog the current item of the data context's FlowCatalogList, then clears
        /// the option caches so bound views reload; does nothing without a data context.
        /// </summary>
        public void Select()
        {
            if (this.FlowMasterDataContext != null)
            {
                this.FlowMasterDataContext.FlowCatalogList.CurrentItem = this;

                this.RefreshFlowCatalogOptions();
            }
        }

        /// <summary>
        /// Options are only queued for deletion here; each package goes through
        /// DeleteProductPackage, whose SubmitChanges also sends the queued option deletes. With no
        /// packages, the options stay queued until the next submit.
        /// </summary>
        public void PrepareDelete()
        {
            this.FlowMasterDataContext.FlowCatalogOptions.DeleteAllOnSubmit(this.FlowCatalogOptions);
            // Iterates over a ToList copy because DeleteProductPackage removes each package from
            // ProductPackageList during the loop.
            foreach (var productPackage in this.ProductPackageList.ToList())
            {
                this.DeleteProductPackage(productPackage);
            }
        }

        public void DeleteProductPackage(ProductPackage productPackage)
        {
            // Compositions are queued for deletion and cleared from the package's list before the
            // package itself, and the SubmitChanges below sends both.
            if (productPackage.ProductPackageCompositionList.HasItems)
            {
                this.FlowMasterDataContext.ProductPackageCompositions.DeleteAllOnSubmit(productPackage.ProductPackageCompositionList);
                productPackage.ProductPackageCompositionList.Clear();
            }
            // DeleteOnSubmit throws when the package isn't attached to the context; any exception
            // here is swallowed and the package is still removed from the list and a submit
            // follows.
            try
            {
                this.FlowMasterDataContext.ProductPackages.DeleteOnSubmit(productPackage);
            }
            catch
            {
            }
            this.ProductPackageList.Remove(productPackage);
            // Submits immediately, so every deleted package costs its own database round trip.
            this.FlowMasterDataContext.SubmitChanges();
        }

        #endregion

        #region IQ Data Accessors

        /// <summary>
        /// Reads .Value on both keys, so primaryKey must not be null; returns the first matching
        /// group, or null when none matches.
        /// </summary>
        internal NordaTiaOptionGroup GetNordaTiaOptionGroupByKey(int? primaryKey)
        {
            return this.FlowMasterDataContext.NordaTiaOptionGroups.FirstOrDefault(g => g.PrimaryKey.Value == primaryKey.Value);
        }

        /// <summary>
        /// Returns the first product with that key, or null when none matches.
        /// </summary>
        internal NordaTiaProduct GetNordaTiaProductByKey(int primaryKey)
        {
            return this.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(p => p.PrimaryKey == primaryKey);
        }

        /// <summary>
        /// Finds the package by guid in ProductPackageList; when it has a composition whose product
        /// key equals the order product's NordaTiaProductPk, the order product's Quantity is set to
        /// the composition's. Example: a composition with Quantity 2 sets it to 2. Otherwise
        /// nothing changes.
        /// </summary>
        internal void VerifyOrderProductQuantity(Guid guid, OrderProduct orderProduct)
        {
            ProductPackage productPackage = ProductPackageList.FirstOrDefault(p => p.ProductPackageGuid == guid);
            if (productPackage != null)
            {
                ProductPackageComposition prodPackageComp = productPackage.ProductPackageCompositionList.FirstOrDefault(c => c.NordaTiaProduct.PrimaryKey == orderProduct.NordaTiaProductPk);
                if (prodPackageComp != null)
                {
                    orderProduct.Quantity = prodPackageComp.Quantity;
                }
            }
        }

        /// <summary>
        /// For every option group of the given NordaTiaCatalog, creates a FlowCatalogOption for
        /// each catalog option this catalog lacks, links it to both sides, inserts and submits it,
        /// then clears the option caches.
        /// </summary>
        public void InitCatalogOptions(FlowMasterDataContext flowMasterDataContext, NordaTiaCatalog nordaTiaCatalog)
        {
            foreach (var icog in nordaTiaCatalog.CatalogOptionGroupList)
            {
                // Queries the data context's NordaTiaCatalogOptions for the options of this group.
                var options = System.Linq.Queryable.Where(flowMasterDataContext.NordaTiaCatalogOptions, op => op.NordaTiaCatalogOptionGroupID == icog.NordaTiaCatalogOptionGroupID);
                foreach (var ico in options)
                {
                    // An option counts as missing in one of two ways. In a PUD configuration it is
                    // missing when no catalog option has a Map equal to its ResourceURL. Otherwise
                    // it is missing when none refers to its NordaTiaCatalogOptionID. Only missing
                    // options are created, so running this again adds nothing.
                    if ((flowMasterDataContext.IsPUDConfiguration && System.Linq.Enumerable.Count(this.FlowCatalogOptions, o => o.Map == ico.ResourceURL) == 0) ||
                       (!flowMasterDataContext.IsPUDConfiguration && System.Linq.Enumerable.Count(this.FlowCatalogOptions, o => o.NordaTiaCatalogOptionID == ico.NordaTiaCatalogOptionID) == 0))
                    {
                        var fco = new FlowCatalogOption();
                        fco.NordaTiaCatalogOptionID = ico.NordaTiaCatalogOptionID;
                        // The new option's price is double the source option's price: 4.50 becomes
                        // 9.00.
                        fco.Price = ico.Price.Value * 2;
                        fco.Taxed = false;
                        fco.NordaTiaCatalogOption = ico;
                        // Both the key and the entity reference are set; FlowCatalogID is still
                        // zero here when this catalog hasn't been inserted yet.
                        fco.FlowCatalogID = this.FlowCatalogID;
                        fco.FlowCatalog = this;
                        // Map is filled only in a PUD configuration and only when ResourceURL has
                        // at most 16 characters; a 20-character URL gives an empty Map.
                        if (flowMasterDataContext.IsPUDConfiguration && ico.ResourceURL.Length <17)
                        {
                            fco.Map = ico.ResourceURL;
                        }
                        else
                        {
                            fco.Map = "";
                        }
                        // The guid is fresh, so the three Any checks below find no other option
                        // with it; they only stop the same object from being added twice.
                        fco.FlowCatalogOptionGuid = Guid.NewGuid();
                        fco.IQPrimaryKey = ico.PrimaryKey;
                        if (ico.FlowCatalogOptions.Any(f => f.FlowCatalogOptionGuid == fco.FlowCatalogOptionGuid) == false)
                        {
                            ico.FlowCatalogOptions.Add(fco);
                        }
                        if (this.FlowCatalogOptions.Any(f => f.FlowCatalogOptionGuid == fco.FlowCatalogOptionGuid) == false)
                        {
                            this.FlowCatalogOptions.Add(fco);
                        }
                        // Queryable.Any runs against the database table, so only options already
                        // submitted are found.
                        if (System.Linq.Queryable.Any(flowMasterDataContext.FlowCatalogOptions, f => f.FlowCatalogOptionGuid == fco.FlowCatalogOptionGuid) == false)
                        {
                            flowMasterDataContext.FlowCatalogOptions.InsertOnSubmit(fco);
                        }
                        // Submitting once per option saves each new option before the next is
                        // checked, so the PUD Map test sees it.
                        flowMasterDataContext.SubmitChanges();
                    }
                }
            }
            this.RefreshFlowCatalogOptions();
        }

        #endregion

        #region PRM database operations

        /// <summary>
        /// Clears only the image, order and full option-list caches and notifies bindings; the
        /// subject-order, shipping and packaging lists keep their cached contents.
        /// </summary>
        public void RefreshFlowCatalogOptions()
        {
            this._flowCatalogImageOptionList = null;
            this.SendPropertyChanged("FlowCatalogImageOptionList");

            this._flowCatalogOrderOptionList = null;
            this.SendPropertyChanged("FlowCatalogOrderOptionList");

            this._flowCatalogOptionList = null;
            this.SendPropertyChanged("FlowCatalogOptionList");

        }

        /// <summary>
        /// Write out database to .prm file in XML format
        /// </summary>
        public void WritePRMData(string prmFile, bool excludeRenderedLayouts = false)
        {
            // Builds a Programs root holding Business, Date, Time and one Program; the Program's
            // Code, Description and Tax fields are fixed (empty code and description, tax not
            // included, rate 0), and a Package element follows for each ProductPackage.
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDoc_node = xDoc.CreateXmlDeclaration("1.0", null, null);
            xDoc.AppendChild(xDoc_node);

            XmlElement progs = xDoc.CreateElement("Programs");
            xDoc.AppendChild(progs);

            XmlElement business = xDoc.CreateElement("Business");
            business.InnerText = "Flow Job";
            progs.AppendChild(business);

            XmlElement date = xDoc.CreateElement("Date");
            // Date and time come from DateTime.Now in the current culture's short formats, so the
            // text depends on machine settings.
            date.InnerText = DateTime.Now.ToShortDateString();
            progs.AppendChild(date);

            XmlElement time = xDoc.CreateElement("Time");
            time.InnerText = DateTime.Now.ToShortTimeString();
            progs.AppendChild(time);

            XmlElement program = xDoc.CreateElement("Program");

            XmlElement progCode = xDoc.CreateElement("Code");
            progCode.InnerText = "";
            program.AppendChild(progCode);

            XmlElement progDesc = xDoc.CreateElement("Description");
            progDesc.InnerText = "";
            program.AppendChild(progDesc);

            XmlElement tax = xDoc.CreateElement("Tax");
            XmlElement taxInclude = xDoc.CreateElement("Include");
            taxInclude.InnerText = "False";
            tax.AppendChild(taxInclude);
            XmlElement taxRate = xDoc.CreateElement("Rate");
            taxRate.InnerText = "0";
            tax.AppendChild(taxRate);
            program.AppendChild(tax);

            // Exceptions from the package loop are rethrown; because Save comes later, a failure
            // leaves no file written.
            try
            {
                foreach (var packageIn in this.ProductPackages)
                {
                    // Create package and add them to it
                    XmlElement package = xDoc.CreateElement("Package");

                    XmlElement packageCode = xDoc.CreateElement("Code");
                    packageCode.InnerText = "";
                    package.AppendChild(packageCode);

                    XmlElement packageDesc = xDoc.CreateElement("Description");
                    // Description and Title both carry ProductPackageDesc; a null description
                    // leaves both elements empty but still present.
                    if (packageIn.ProductPackageDesc != null)
                    {
                        packageDesc.InnerText = packageIn.ProductPackageDesc;
                    }
                    package.AppendChild(packageDesc);

                    // price of package
                    XmlElement price = xDoc.CreateElement("Price");
                    price.InnerText = packageIn.Price.ToString();
                    package.AppendChild(price);

                    // cost of package
                    XmlElement cost = xDoc.CreateElement("Cost");
                    cost.InnerText = packageIn.Cost.ToString();
                    package.AppendChild(cost);

                    XmlElement taxed = xDoc.CreateElement("Taxed");
                    if (packageIn.Taxed == true)
                    {
                        taxed.InnerText = "True";
                    }
                    else
                    {
                        taxed.InnerText = "False";
                    }
                    package.AppendChild(taxed);

                    XmlElement special = xDoc.CreateElement("Special");
                    special.InnerText = "";
                    package.AppendChild(special);

                    XmlElement map = xDoc.CreateElement("Map");
                    // An empty or null Map still emits an empty Map element.
                    if (!string.IsNullOrEmpty(packageIn.Map))
                    {
                        map.InnerText = packageIn.Map;
                    }
                    package.AppendChild(map);

                    XmlElement title = xDoc.CreateElement("Title");
                    if (packageIn.ProductPackageDesc != null)
                    {
                        title.InnerText = packageIn.ProductPackageDesc;
                    }
                    package.AppendChild(title);

                    XmlElement commission = xDoc.CreateElement("Commission");
                    commission.InnerText = "0";
                    package.AppendChild(commission);

                    // now for each product in the package (e.g. 4x6, 5x7 and so on)
                    foreach (var unitIn in packageIn.ProductPackageCompositionList)
                    {
                        // With excludeRenderedLayouts set, compositions flagged Renderlayout are
                        // left out; otherwise every composition becomes a Unit.
                        if (!excludeRenderedLayouts || !unitIn.Renderlayout)
                        {
                            XmlElement unit = xDoc.CreateElement("Unit");

                            XmlElement unitCode = xDoc.CreateElement("Code");
                            unitCode.InnerText = "";
                            unit.AppendChild(unitCode);

                            // "like 4x6 wallet 16 up"
                            XmlElement unitDesc = xDoc.CreateElement("Description");
                            // Description and Title both come from the product's Label, Map from
                            // the product and Quantity from the composition; null values leave
                            // empty elements.
                            if (unitIn.NordaTiaProduct.Label != null)
                            {
                                unitDesc.InnerText = unitIn.NordaTiaProduct.Label;
                            }
                            unit.AppendChild(unitDesc);

                            XmlElement unitTitle = xDoc.CreateElement("Title");
                            if (unitIn.NordaTiaProduct.Label != null)
                            {
                                unitTitle.InnerText = unitIn.NordaTiaProduct.Label;
                            }
                            unit.AppendChild(unitTitle);

                            XmlElement unitMap = xDoc.CreateElement("Map");
                            if (unitIn.NordaTiaProduct.Map != null)
                            {
                                unitMap.InnerText = unitIn.NordaTiaProduct.Map;
                            }
                            unit.AppendChild(unitMap);

                            XmlElement unitQty = xDoc.CreateElement("Quantity");
                            unitQty.InnerText = unitIn.Quantity.ToString();
                            unit.AppendChild(unitQty);

                            package.AppendChild(unit);
                        }
                    }

                    program.AppendChild(package);
                }
            }
            catch (Exception)
            {
                throw;
            }
            progs.AppendChild(program);
            // XmlDocument.Save writes the finished document to prmFile, replacing any existing
            // file.
            xDoc.Save(prmFile);
        }
        #endregion

        /// <summary>
        /// Returns the first package in ProductPackageList whose Map equals pmap or whose
        /// description equals packageName, ignoring case; within a package Map is tested first, and
        /// list order decides between packages. Returns null when nothing matches. Example: pmap
        /// "p1" matches a package mapped "P1".
        /// </summary>
        public ProductPackage GetProductPackage(string packageName, string pmap)
        {
            foreach (var packageIn in this.ProductPackageList)
            {
                // ToLower is called on Map and ProductPackageDesc without a null check, so each
                // package scanned before a match needs both set, and pmap and packageName must not
                // be null.
                if (packageIn.Map.ToLower() == pmap.ToLower())
                    return packageIn;
                if (packageIn.ProductPackageDesc.ToLower() == packageName.ToLower())
                {
                    return packageIn;
                }
            }
            return null;
        }
    }
}
