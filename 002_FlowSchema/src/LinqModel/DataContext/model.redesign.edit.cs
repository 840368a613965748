/*
 * Maps a product row to a LINQ to SQL entity and builds products from catalog definitions given as
 * either an XML element or a JSON object. Every column setter follows the same steps: a partial
 * Changing hook, the PropertyChanging event, the field write, the PropertyChanged event, then a
 * partial Changed hook. The catalog and product-group references are kept in step with their
 * integer key columns. Pricing tiers exist twice: as an observable list and as serialized bytes in
 * the PricingTiers column. After the JSON constructor runs, processNodes and processOptionGroups
 * merge child definitions into lazily built observable lists, and a bracketed customer tag in
 * internalLabID decides which entries a given CustomerID receives.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Xml.Linq;
using Flow.Lib.Helpers;
using Flow.Lib.Helpers.NordaTia;
using System.Windows.Threading;
using NetServ.Net.Json;
using System.Text.RegularExpressions;
using Flow.Lib;

namespace Flow.Schema.LinqModel.DataContext
{
    [Table]
    public partial class NordaTiaProduct : System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty property name is passed on every PropertyChanging
        /// raise, so listeners learn only that some property is about to change, never which one.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _NordaTiaProductID;

        private int _NordaTiaCatalogID;

        private int _NordaTiaProductGroupID;

        private int _PrimaryKey;

        private string _Label;

        private double? _Width;

        private double? _Height;

        private string _Map;

        private decimal _Price;

        private string _PriceType;

        /// <summary>
        /// Holds the bytes written by NordaTiaPricingTier.Serialize. PricingTierList decodes them
        /// on first read when no list has been set yet.
        /// </summary>
        private System.Data.Linq.Binary _PricingTiers;

        private string _ResourceURL;

        private string _SKU;

        private System.Nullable<System.DateTime> _RetiredOn;

        private string _Type;

        private string _CatID;

        private EntitySet<NordaTiaOptionGroup> _NordaTiaOptionGroups;

        private EntitySet<NordaTiaProductNode> _NordaTiaProductNodes;

        private EntitySet<ProductPackageComposition> _ProductPackageCompositions;

        /// <summary>
        /// While this reference has not been loaded or assigned, the NordaTiaCatalogID setter may
        /// write the key directly. Afterwards that setter throws.
        /// </summary>
        private EntityRef<NordaTiaCatalog> _NordaTiaCatalog;

        private EntityRef<NordaTiaProductGroup> _NordaTiaProductGroup;

        /// <summary>
        /// The EntitySets get attach and detach callbacks so that adding a child sets its
        /// NordaTiaProduct and removing one clears it.
        /// </summary>
        public NordaTiaProduct()
        {
            this._NordaTiaOptionGroups = new EntitySet<NordaTiaOptionGroup>(new Action<NordaTiaOptionGroup>(this.attach_NordaTiaOptionGroups), new Action<NordaTiaOptionGroup>(this.detach_NordaTiaOptionGroups));
            this._NordaTiaProductNodes = new EntitySet<NordaTiaProductNode>(new Action<NordaTiaProductNode>(this.attach_NordaTiaProductNodes), new Action<NordaTiaProductNode>(this.detach_NordaTiaProductNodes));
            this._ProductPackageCompositions = new EntitySet<ProductPackageComposition>(new Action<ProductPackageComposition>(this.attach_ProductPackageCompositions), new Action<ProductPackageComposition>(this.detach_ProductPackageCompositions));
            // The default EntityRef values start with HasLoadedOrAssignedValue false, so the two
            // ID properties stay writable until a reference is assigned or loaded.
            this._NordaTiaCatalog = default(EntityRef<NordaTiaCatalog>);
            this._NordaTiaProductGroup = default(EntityRef<NordaTiaProductGroup>);
            // The OnCreated hook runs last, so an implementation can already use the three child
            // sets.
            OnCreated();
        }

        /// <summary>
        /// This is the database identity. It stays 0 on a new object, and AutoSync.OnInsert copies
        /// the generated value back after the row is inserted.
        /// </summary>
        [Column(Storage = "_NordaTiaProductID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int NordaTiaProductID
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._NordaTiaProductID;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                // The equality guard means that assigning the current value raises no events and
                // calls no hooks.
                if (this._NordaTiaProductID != value)
                {
                    this.OnNordaTiaProductIDChanging(value);
                    this.SendPropertyChanging();
                    this._NordaTiaProductID = value;
                    this.SendPropertyChanged("NordaTiaProductID");
                    this.OnNordaTiaProductIDChanged();
                }
            }
        }

        [Column(Storage = "_NordaTiaCatalogID", DbType = "Int NOT NULL")]
        public int NordaTiaCatalogID
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._NordaTiaCatalogID;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if (this._NordaTiaCatalogID != value)
                {
                    // Once the catalog reference is loaded or assigned, the key must be changed
                    // through the NordaTiaCatalog property. That keeps the ID and the referenced
                    // entity from disagreeing.
                    if (this._NordaTiaCatalog.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnNordaTiaCatalogIDChanging(value);
                    this.SendPropertyChanging();
                    this._NordaTiaCatalogID = value;
                    this.SendPropertyChanged("NordaTiaCatalogID");
                    this.OnNordaTiaCatalogIDChanged();
                }
            }
        }

        [Column(Storage = "_NordaTiaProductGroupID", DbType = "Int NOT NULL")]
        public int NordaTiaProductGroupID
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._NordaTiaProductGroupID;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if (this._NordaTiaProductGroupID != value)
                {
                    // Same rule as the catalog key: once the group reference is loaded or
                    // assigned, change it through NordaTiaProductGroup.
                    if (this._NordaTiaProductGroup.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnNordaTiaProductGroupIDChanging(value);
                    this.SendPropertyChanging();
                    this._NordaTiaProductGroupID = value;
                    this.SendPropertyChanged("NordaTiaProductGroupID");
                    this.OnNordaTiaProductGroupIDChanged();
                }
            }
        }

        /// <summary>
        /// PrimaryKey is a separate column from the NordaTiaProductID identity. The constructors
        /// fill it from the definition's id, and the merge methods match existing children by their
        /// own PrimaryKey.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_PrimaryKey", DbType = "Int NOT NULL")]
        public int PrimaryKey
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._PrimaryKey;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._PrimaryKey != value))
                {
                    this.OnPrimaryKeyChanging(value);
                    this.SendPropertyChanging();
                    this._PrimaryKey = value;
                    this.SendPropertyChanged("PrimaryKey");
                    this.OnPrimaryKeyChanged();
                }
            }
        }

        /// <summary>
        /// The column is NOT NULL with CanBeNull false, so Label must hold a string before changes
        /// are submitted. The JSON constructor also passes it to ExtractMapValue, which needs a
        /// non-null value.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Label", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Label
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._Label;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._Label != value))
                {
                    this.OnLabelChanging(value);
                    this.SendPropertyChanging();
                    this._Label = value;
                    this.SendPropertyChanged("Label");
                    this.OnLabelChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Width", DbType = "Float")]
        public double? Width
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._Width;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._Width != value))
                {
                    this.OnWidthChanging(value);
                    this.SendPropertyChanging();
                    this._Width = value;
                    this.SendPropertyChanged("Width");
                    this.OnWidthChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Height", DbType = "Float")]
        public double? Height
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._Height;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._Height != value))
                {
                    this.OnHeightChanging(value);
                    this.SendPropertyChanging();
                    this._Height = value;
                    this.SendPropertyChanged("Height");
                    this.OnHeightChanged();
                }
            }
        }

        /// <summary>
        /// The JSON constructor fills this from ExtractMapValue(Label), so it is either null or the
        /// two characters before a leading hyphen. The XML constructor leaves it unset.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Map", DbType = "NChar(16)")]
        public string Map
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._Map;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._Map != value))
                {
                    this.OnMapChanging(value);
                    this.SendPropertyChanging();
                    this._Map = value;
                    this.SendPropertyChanged("Map");
                    this.OnMapChanged();
                }
            }
        }

        /// <summary>
        /// The constructors copy this from the pricing tier whose MinQuantity is 1. When no such
        /// tier exists, Price keeps the decimal default of 0.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Price", DbType = "Decimal(9,2) NOT NULL")]
        public decimal Price
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._Price;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._Price != value))
                {
                    this.OnPriceChanging(value);
                    this.SendPropertyChanging();
                    this._Price = value;
                    this.SendPropertyChanged("Price");
                    this.OnPriceChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_PriceType", DbType = "NVarChar(32)")]
        public string PriceType
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._PriceType;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._PriceType != value))
                {
                    this.OnPriceTypeChanging(value);
                    this.SendPropertyChanging();
                    this._PriceType = value;
                    this.SendPropertyChanged("PriceType");
                    this.OnPriceTypeChanged();
                }
            }
        }

        /// <summary>
        /// UpdateCheck.Never leaves this column out of the optimistic concurrency comparison when
        /// an update is sent.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_PricingTiers", DbType = "Image", UpdateCheck = UpdateCheck.Never)]
        public System.Data.Linq.Binary PricingTiers
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._PricingTiers;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._PricingTiers != value))
                {
                    this.OnPricingTiersChanging(value);
                    this.SendPropertyChanging();
                    this._PricingTiers = value;
                    this.SendPropertyChanged("PricingTiers");
                    this.OnPricingTiersChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ResourceURL", DbType = "NVarChar(256)")]
        public string ResourceURL
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this._ResourceURL;
            }
            [global::System.Diagnostics.DebuggerNonUserCode]
            set
            {
                if ((this._ResourceURL != value))
                {
                    this.OnResourceURLChanging(value);
                    this.SendPropertyChanging();
                    this._ResourceURL = value;
                    this.SendPropertyChanged("ResourceURL");
                    this.OnResourceURLChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SKU", DbType = "NVarChar(50)")]
        public string SKU
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._SKU;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._SKU != value))
                {
                    this.OnSKUChanging(value);
                    this.SendPropertyChanging();
                    this._SKU = value;
                    this.SendPropertyChanged("SKU");
                    this.OnSKUChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_RetiredOn", DbType = "DateTime")]
        public System.Nullable<System.DateTime> RetiredOn
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._RetiredOn;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._RetiredOn != value))
                {
                    this.OnRetiredOnChanging(value);
                    this.SendPropertyChanging();
                    this._RetiredOn = value;
                    this.SendPropertyChanged("RetiredOn");
                    this.OnRetiredOnChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Type", DbType = "NVarChar(32)")]
        public string Type
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._Type;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._Type != value))
                {
                    this.OnTypeChanging(value);
                    this.SendPropertyChanging();
                    this._Type = value;
                    this.SendPropertyChanged("Type");
                    this.OnTypeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_CatID", DbType = "NVarChar(64)")]
        public string CatID
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._CatID;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                if ((this._CatID != value))
                {
                    this.OnCatIDChanging(value);
                    this.SendPropertyChanging();
                    this._CatID = value;
                    this.SendPropertyChanged("CatID");
                    this.OnCatIDChanged();
                }
            }
        }

        /// <summary>
        /// Assign replaces the contents of the existing EntitySet. The set instance is not swapped,
        /// so the attach and detach callbacks stay connected.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "NordaTiaProduct_NordaTiaOptionGroup", Storage = "_NordaTiaOptionGroups", ThisKey = "NordaTiaProductID", OtherKey = "NordaTiaProductID")]
        public EntitySet<NordaTiaOptionGroup> NordaTiaOptionGroups
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._NordaTiaOptionGroups;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                this._NordaTiaOptionGroups.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "NordaTiaProduct_NordaTiaProductNode", Storage = "_NordaTiaProductNodes", ThisKey = "NordaTiaProductID", OtherKey = "NordaTiaProductID")]
        public EntitySet<NordaTiaProductNode> NordaTiaProductNodes
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._NordaTiaProductNodes;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                this._NordaTiaProductNodes.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "NordaTiaProduct_ProductPackageComposition", Storage = "_ProductPackageCompositions", ThisKey = "NordaTiaProductID", OtherKey = "NordaTiaProductID")]
        public EntitySet<ProductPackageComposition> ProductPackageCompositions
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._ProductPackageCompositions;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                this._ProductPackageCompositions.Assign(value);
            }
        }

        /// <summary>
        /// IsForeignKey marks this product as the child side. NordaTiaCatalogID on this row points
        /// at the catalog's NordaTiaCatalogID.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "NordaTiaCatalog_NordaTiaProduct", Storage = "_NordaTiaCatalog", ThisKey = "NordaTiaCatalogID", OtherKey = "NordaTiaCatalogID", IsForeignKey = true)]
        public NordaTiaCatalog NordaTiaCatalog
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._NordaTiaCatalog.Entity;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                // The body runs when a different catalog is given, or when the reference was never
                // loaded or assigned. Because of the second case, even a first assignment of null
                // marks the reference as assigned.
                NordaTiaCatalog previousValue = this._NordaTiaCatalog.Entity;
                if (((previousValue != value)
                            || (this._NordaTiaCatalog.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old catalog's NordaTiaProducts list
                        // is changed, so this product no longer points at that catalog while the
                        // list is updated.
                        this._NordaTiaCatalog.Entity = null;
                        previousValue.NordaTiaProducts.Remove(this);
                    }
                    this._NordaTiaCatalog.Entity = value;
                    if ((value != null))
                    {
                        // The key is written to the backing field, not through NordaTiaCatalogID,
                        // because that setter would throw now that the reference is assigned.
                        // Example: a catalog with NordaTiaCatalogID 7 gives _NordaTiaCatalogID 7,
                        // and null resets it to 0. No NordaTiaCatalogID change event is raised.
                        value.NordaTiaProducts.Add(this);
                        this._NordaTiaCatalogID = value.NordaTiaCatalogID;
                    }
                    else
                    {
                        this._NordaTiaCatalogID = default(int);
                    }
                    this.SendPropertyChanged("NordaTiaCatalog");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "NordaTiaProductGroup_NordaTiaProduct", Storage = "_NordaTiaProductGroup", ThisKey = "NordaTiaProductGroupID", OtherKey = "NordaTiaProductGroupID", IsForeignKey = true)]
        public NordaTiaProductGroup NordaTiaProductGroup
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._NordaTiaProductGroup.Entity;
            }
            [global::System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                // The same steps as the NordaTiaCatalog setter: detach from the previous group's
                // NordaTiaProducts, attach to the new one, and copy its key into
                // _NordaTiaProductGroupID, or 0 for null.
                NordaTiaProductGroup previousValue = this._NordaTiaProductGroup.Entity;
                if (((previousValue != value)
                            || (this._NordaTiaProductGroup.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._NordaTiaProductGroup.Entity = null;
                        previousValue.NordaTiaProducts.Remove(this);
                    }
                    this._NordaTiaProductGroup.Entity = value;
                    if ((value != null))
                    {
                        value.NordaTiaProducts.Add(this);
                        this._NordaTiaProductGroupID = value.NordaTiaProductGroupID;
                    }
                    else
                    {
                        this._NordaTiaProductGroupID = default(int);
                    }
                    this.SendPropertyChanged("NordaTiaProductGroup");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Both raisers check for subscribers before invoking, so an entity nobody listens to
        /// raises nothing.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                // The association setters pass the navigation property name here, such as
                // "NordaTiaCatalog", and not the name of the key column they also change.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The EntitySet calls this when an option group is added. It points the child's
        /// NordaTiaProduct back at this product. The detach callback below sets it to null on
        /// removal.
        /// </summary>
        private void attach_NordaTiaOptionGroups(NordaTiaOptionGroup entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaProduct = this;
        }

        private void detach_NordaTiaOptionGroups(NordaTiaOptionGroup entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaProduct = null;
        }

        /// <summary>
        /// Keeps each node's NordaTiaProduct in step with membership in NordaTiaProductNodes, in
        /// the same way as the option group callbacks.
        /// </summary>
        private void attach_NordaTiaProductNodes(NordaTiaProductNode entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaProduct = this;
        }

        private void detach_NordaTiaProductNodes(NordaTiaProductNode entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaProduct = null;
        }
        /// <summary>
        /// Keeps each package composition's NordaTiaProduct in step with membership in
        /// ProductPackageCompositions.
        /// </summary>
        private void attach_ProductPackageCompositions(ProductPackageComposition entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaProduct = this;
        }

        private void detach_ProductPackageCompositions(ProductPackageComposition entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaProduct = null;
        }

        // Not mapped to SQL table
        public string catalogItemRef { get; set; }

        public int tempItemID { get; set; }

        /// <summary>
        /// True only when RetiredOn has a value strictly before the local current time. A
        /// retirement date later today or in the future still reads as false. Example: RetiredOn
        /// yesterday gives true, RetiredOn tomorrow gives false, and null gives false.
        /// </summary>
        public bool IsRetired
        {
            get
            {
                if ((RetiredOn != null) && RetiredOn < DateTime.Now)
                    return true;

                return false;
            }
        }

        private FlowObservableCollection<NordaTiaProductNode> _productNodeList;
        /// <summary>
        /// The XML constructor and processNodes add new nodes to this list, not to
        /// NordaTiaProductNodes.
        /// </summary>
        public FlowObservableCollection<NordaTiaProductNode> ProductNodeList
        {
            get
            {
                // The list is built once, on first read, from NordaTiaProductNodes. Later reads
                // return the same instance.
                if (this._productNodeList == null)
                {
                    this._productNodeList = new FlowObservableCollection<NordaTiaProductNode>(this.NordaTiaProductNodes);
                }

                return this._productNodeList;
            }
        }

        private FlowObservableCollection<NordaTiaOptionGroup> _optionGroupList;
        public FlowObservableCollection<NordaTiaOptionGroup> OptionGroupList
        {
            get
            {
                // If building the list throws, the exception is discarded and the getter returns
                // null. The next read tries again, because the field is still null.
                if (this._optionGroupList == null)
                {
                    try
                    {
                        this._optionGroupList = new FlowObservableCollection<NordaTiaOptionGroup>(this.NordaTiaOptionGroups);
                    }
                    catch (Exception)
                    {
                    }

                }

                return this._optionGroupList;
            }
        }

        private ObservableCollection<NordaTiaPricingTier> _pricingTierList;

        public ObservableCollection<NordaTiaPricingTier> PricingTierList
        {
            get
            {
                // The bytes are decoded only when no list exists yet and PricingTiers is non-null.
                // While PricingTiers is null, every read returns null.
                if (this._pricingTierList == null && this.PricingTiers != null)
                {
                    this._pricingTierList = new ObservableCollection<NordaTiaPricingTier>(NordaTiaPricingTier.Deserialize(this.PricingTiers.ToArray()));
                }

                return this._pricingTierList;
            }
            set
            {
                // The setter replaces only the in-memory list and leaves PricingTiers untouched.
                // The constructors set both, so the list and the stored bytes agree.
                this._pricingTierList = value;
            }
        }

        /// <summary>
        /// Builds a product from an XML definition. It links the product to parentGroup's catalog
        /// and to parentGroup, copies the listing fields, reads size and price attributes, adds
        /// itself to the group's ProductList, and then creates child nodes and option groups.
        /// parentGroup is dereferenced at once and must not be null.
        /// </summary>
        public NordaTiaProduct(XElement productDef, NordaTiaProductGroup parentGroup, string CustomerID) : this()
        {
            // The catalog is assigned before the group. Both go through the navigation setters,
            // which also write the two key fields.
            this.NordaTiaCatalog = parentGroup.NordaTiaCatalog;
            this.NordaTiaProductGroup = parentGroup;

            var readStrings = NordaTiaUtility.ReadCatalogListing(productDef);

            this.PrimaryKey = readStrings.PrimaryKey; 
            this.Label = readStrings.Label;
            this.ResourceURL = readStrings.ResourceURL;
            this.Type = readStrings.Type;
            this.SKU = readStrings.SKU;
            // The explicit XAttribute cast yields null when the attribute is missing, leaving
            // Width or Height null. A value that is present but not numeric throws
            // FormatException.
            this.Width = (double?)productDef.Attribute("w");
            this.Height = (double?)productDef.Attribute("h");

            // The string cast yields null when the price attribute is missing. Tiers are applied
            // only when GetPricingTierList returns a list.
            var pricingTiers = NordaTiaPricingTier.GetPricingTierList((string)productDef.Attribute("price"));

            if (pricingTiers != null)
            {
                // Example: tiers with minimum quantity 1 at 2.50 and 10 at 2.00 set Price to 2.50.
                // Without a tier at quantity 1, Price stays 0.
                var basicTier = pricingTiers.FirstOrDefault(t => t.MinQuantity == 1);
                if (basicTier != null)
                {
                    this.Price = basicTier.Price;
                }

                // Setting the list here means the first read of PricingTierList does not decode
                // the bytes written on the next line.
                this.PricingTierList = new ObservableCollection<NordaTiaPricingTier>(pricingTiers);

                this.PricingTiers = NordaTiaPricingTier.Serialize(pricingTiers);
            }

            this.PriceType = (string)productDef.Attribute("pricetype");

            // Ensure product is in parent group
            parentGroup.ProductList.Add(this);

            // Product Nodes ie Stage1
            foreach (XElement productNode in productDef.Elements("Node"))
            {
                // Each Node child becomes a NordaTiaProductNode built with this product. It is
                // added to ProductNodeList, which is created on this first access.
                this.ProductNodeList.Add(new NordaTiaProductNode(productNode, this));
            }

            // OptionGroups ie Settings1
            foreach (var optionGroupElement in productDef.Elements("OptionGroup"))
            {
                // The new option group is neither stored nor added to a list here. Only its
                // constructor receives this product.
                new NordaTiaOptionGroup(optionGroupElement, this);
            }
        }

        /// <summary>
        /// Builds a product from a JSON definition. A null definition, or an internalLabID whose
        /// bracketed tags do not name CustomerID, makes the constructor return early. The object
        /// then keeps only defaults: no catalog, no group, no label. Otherwise it fills the
        /// columns, Map, RetiredOn and the pricing tiers. Child nodes and option groups are merged
        /// afterwards by processNodes and processOptionGroups.
        /// </summary>
        public NordaTiaProduct(JsonObject productDef, NordaTiaProductGroup parentGroup, string CustomerID) : this()
        {
            if (productDef == null)
                return;

            if (productDef.ContainsKey("internalLabID") && productDef["internalLabID"].JsonTypeCode != JsonTypeCode.Null)
            {
                var value = ((JsonString)productDef["internalLabID"]).Value;
                bool responsibleCustomer = true;
                // A value with bracketed tags applies only to customers it names. Example:
                // "ABC[42][7]" with CustomerID "7" matches the second tag, and SKU becomes "ABC".
                // With CustomerID "9" no tag matches and the constructor returns. A value with no
                // "[" is used whole as the SKU for every customer.
                if (value.Contains("["))
                {
                    responsibleCustomer = false;
                    // The lazy group stops at the first closing bracket, so each tag is captured
                    // on its own.
                    string pattern = "\\[(.*?)\\]";
                    foreach (Match match in Regex.Matches(value, pattern))
                    {
                        if (match.Groups[1].Value == CustomerID)
                        {
                            responsibleCustomer = true;
                            value = value.Split('[')[0];
                        }
                    }
                }
                if (!responsibleCustomer)
                    return;

                this.SKU = value;
            }

            // The navigation properties are assigned rather than the ID columns. Their setters
            // also write _NordaTiaCatalogID and _NordaTiaProductGroupID. Setting either ID
            // property after this point throws ForeignKeyReferenceAlreadyHasValueException.
            this.NordaTiaCatalog = parentGroup.NordaTiaCatalog;
            this.NordaTiaProductGroup = parentGroup;

            // Each required field is read by casting the indexed value. A value of another JSON
            // type makes the cast throw InvalidCastException.
            this.PrimaryKey = Convert.ToInt32( ((JsonNumber)productDef["id"]).Value ); 
            this.Label = ((JsonString)productDef["name"]).Value;
            this.ResourceURL = ((JsonString)productDef["resource"]).Value;
            this.Type = ((JsonString)productDef["type"]).Value;

            // Width and height are set only when their keys exist. Otherwise they stay null.
            if (productDef.ContainsKey("width"))
            {
                this.Width = Convert.ToDouble(((JsonNumber)productDef["width"]).Value); 
            }
            if (productDef.ContainsKey("height"))
            {
                this.Height = Convert.ToDouble(((JsonNumber)productDef["height"]).Value);
            }

            // Example: a label "AB-Poster" gives Map "AB", and "Poster" gives null.
            this.Map = ExtractMapValue(this.Label);

            if (productDef.ContainsKey("retiredOn") && productDef["retiredOn"].JsonTypeCode != JsonTypeCode.Null)
            {
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot read.
                this.RetiredOn = DateTime.Parse(((JsonString)productDef["retiredOn"]).Value);

                // '00-Posenplaat met cutlines 1x', it has a retiredOn value for some reason...
                if (this.Map == "ddpose1" || this.Map == "ddposeall")
                {
                    this.RetiredOn = null;
                }
            }

            // The numeric price is turned into text and parsed by GetPricingTierList, as in the
            // XML constructor. A missing or non-numeric "price" value makes the cast throw.
            var pricingTiers = NordaTiaPricingTier.GetPricingTierList(((JsonNumber)productDef["price"]).Value.ToString());

            if (pricingTiers != null)
            {
                var basicTier = pricingTiers.FirstOrDefault(t => t.MinQuantity == 1);
                if (basicTier != null)
                {
                    this.Price = basicTier.Price;
                }

                this.PricingTierList = new ObservableCollection<NordaTiaPricingTier>(pricingTiers);

                this.PricingTiers = NordaTiaPricingTier.Serialize(pricingTiers);
            }
        }

        /// <summary>
        /// Merges the "nodes" array of a product definition into ProductNodeList and does nothing
        /// when the key is absent. A node whose id equals an existing node's PrimaryKey is updated
        /// in place on the calling thread. Any other node is created and added through the
        /// dispatcher.
        /// </summary>
        public void processNodes(JsonObject productDef, Dispatcher dispatcher)
        {
            if (!productDef.ContainsKey("nodes"))
                return;

            foreach (JsonObject productNode in (JsonArray)productDef["nodes"])
            {
                NordaTiaProductNode newNode = null;
                bool fetchModel = false;

                // The search is linear, so merging n incoming nodes into m existing ones compares
                // up to n times m keys.
                foreach (var testModel in this.ProductNodeList)
                {
                    if (testModel.PrimaryKey == Convert.ToInt32(((JsonNumber)productNode["id"]).Value))
                    {
                        fetchModel = true;
                        testModel.NordaTiaProduct = this;
                        testModel.PrimaryKey = Convert.ToInt32(((JsonNumber)productNode["id"]).Value);
                        testModel.Label = ((JsonString)productNode["name"]).Value;
                        testModel.ResourceURL = ((JsonString)productNode["resource"]).Value;

                        testModel.Width = Convert.ToDouble(((JsonNumber)productNode["width"]).Value);
                        testModel.Height = Convert.ToDouble(((JsonNumber)productNode["height"]).Value);
                        testModel.X = Convert.ToDouble(((JsonNumber)productNode["x"]).Value);
                        testModel.Y = Convert.ToDouble(((JsonNumber)productNode["y"]).Value);

                        // The type text maps to a number: "image" gives 1, "text" gives 2,
                        // "hidden" gives 3, and any other value gives 0.
                        switch (((JsonString)productNode["type"]).Value)
                        {
                            case "image": 
                                testModel.Type = 1; 
                                break;
                            case "text": 
                                testModel.Type = 2; 
                                break;
                            case "hidden": 
                                testModel.Type = 3; 
                                break;
                            default:
                                testModel.Type = 0; 
                                break;
                        }                            

                        newNode = testModel;
                        // Only the first node with a matching PrimaryKey is updated. Later nodes
                        // with the same key stay as they were.
                        break;
                    }
                }

                if (!fetchModel)
                {
                    newNode = new NordaTiaProductNode(productNode, this);
                    // Invoke blocks until the Add has run on the dispatcher's thread, so the next
                    // incoming node's search already sees this one.
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.ProductNodeList.Add(newNode); }));
                }
            }
        }

        /// <summary>
        /// Merges the "optionGroups" array into OptionGroupList, which must be present because the
        /// key is read without a check. Each group goes through the customer filter, then is
        /// updated in place or created and added through the dispatcher. Then its options are
        /// processed with the group's defaultOptionRef.
        /// </summary>
        public void processOptionGroups(JsonObject productDef, Dispatcher dispatcher, string CustomerID)
        {
            foreach (JsonObject optionGroupElement in (JsonArray)productDef["optionGroups"])
            {
                // The same bracketed-tag filter as the JSON constructor. Here a group whose tags
                // do not name CustomerID is skipped with continue, and the rest of the array is
                // still processed.
                if (optionGroupElement.ContainsKey("internalLabID") && optionGroupElement["internalLabID"].JsonTypeCode != JsonTypeCode.Null)
                {
                    var value = ((JsonString)optionGroupElement["internalLabID"]).Value;
                    bool responsibleCustomer = true;
                    if (value.Contains("["))
                    {
                        responsibleCustomer = false;
                        string pattern = "\\[(.*?)\\]";
                        foreach (Match match in Regex.Matches(value, pattern))
                        {
                            if (match.Groups[1].Value == CustomerID)
                            {
                                responsibleCustomer = true;
                                value = value.Split('[')[0];
                            }
                        }
                    }
                    if (!responsibleCustomer)
                        continue;

                }

                var defaultOptionRef = default(string);
                // The value is compared by reference with the JsonNull.Null instance. Any other
                // value is cast to JsonString, so a number there throws InvalidCastException.
                if ((object)optionGroupElement["defaultOptionRef"] != NetServ.Net.Json.JsonNull.Null)
                    defaultOptionRef = ((JsonString)optionGroupElement["defaultOptionRef"]).Value;
                else
                    defaultOptionRef = null;

                NordaTiaOptionGroup newOG = null;
                bool fetchModel = false;
                // Unlike the node search, this loop has no break. Every group with a matching
                // PrimaryKey is updated, and newOG ends up as the last one.
                foreach (var testModel in this.OptionGroupList)
                {
                    if (testModel.PrimaryKey == Convert.ToInt32(((JsonNumber)optionGroupElement["id"]).Value))
                    {
                        fetchModel = true;
                        testModel.Parent = this;
                        testModel.PrimaryKey = Convert.ToInt32(((JsonNumber)optionGroupElement["id"]).Value);
                        testModel.Label = ((JsonString)optionGroupElement["name"]).Value;
                        testModel.ResourceURL = ((JsonString)optionGroupElement["resource"]).Value;

                        // Only the exact text "required" sets IsMandatory. Any other value clears
                        // it.
                        if (((JsonString)optionGroupElement["requiredness"]).Value == "required")
                        {
                            testModel.IsMandatory = true;
                        }
                        else
                            testModel.IsMandatory = false;

                        newOG = testModel;
                    }
                }

                if (!fetchModel)
                {
                    // A group not seen before is also filtered on its first option's
                    // internalLabID. Example: a first option tagged "[42]" skips the group for
                    // CustomerID "7". An empty options array, or a first element that is not an
                    // object, gives null, and the group is created without this check.
                    var firstOption = ((JsonArray)optionGroupElement["options"]).FirstOrDefault() as JsonObject;

                    if (firstOption != null && firstOption.ContainsKey("internalLabID") && firstOption["internalLabID"].JsonTypeCode != JsonTypeCode.Null)
                    {
                        var value = ((JsonString)firstOption["internalLabID"]).Value;
                        bool responsibleCustomer = true;
                        if (value.Contains("["))
                        {
                            responsibleCustomer = false;
                            string pattern = "\\[(.*?)\\]";
                            foreach (Match match in Regex.Matches(value, pattern))
                            {
                                if (match.Groups[1].Value == CustomerID)
                                {
                                    responsibleCustomer = true;
                                    value = value.Split('[')[0];
                                }
                            }
                        }
                        if (!responsibleCustomer)
                            continue;
                    }

                    newOG = new NordaTiaOptionGroup(optionGroupElement, this);
                    // As with nodes, Invoke waits for the Add on the dispatcher's thread before
                    // the loop continues.
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { this.OptionGroupList.Add(newOG); }));
                }

                // Options are processed both for updated groups and for newly created ones.
                newOG.processOptions(optionGroupElement, defaultOptionRef);
            }
        }

        /// <summary>
        /// Returns the first two characters when the value starts with two word characters
        /// (letters, digits or underscore) followed by a hyphen, and null otherwise. Example:
        /// "X1-Card" gives "X1", and "XYZ-Card" gives null. A null value makes IsMatch throw
        /// ArgumentNullException.
        /// </summary>
        public static string ExtractMapValue(string value)
        {
            // A new Regex object is built on every call.
            var regexItem = new Regex("^\\w\\w-");

            if (regexItem.IsMatch(value))
            {
                return value.Substring(0, 2);
            }

            return null;
        }
    }

    partial class NordaTiaProduct
    {
        /// <summary>
        /// The constructor and the property setters call these partial hooks. When no other part of
        /// the class implements one, the language drops the call together with the evaluation of
        /// its argument.
        /// </summary>
        partial void OnCreated();
        partial void OnNordaTiaProductIDChanging(int value);
        partial void OnNordaTiaProductIDChanged();
        partial void OnNordaTiaCatalogIDChanging(int value);
        partial void OnNordaTiaCatalogIDChanged();
        partial void OnNordaTiaProductGroupIDChanging(int value);
        partial void OnNordaTiaProductGroupIDChanged();
        partial void OnPrimaryKeyChanging(int value);
        partial void OnPrimaryKeyChanged();
        partial void OnLabelChanging(string value);
        partial void OnLabelChanged();
        partial void OnWidthChanging(double? value);
        partial void OnWidthChanged();
        partial void OnHeightChanging(double? value);
        partial void OnHeightChanged();
        partial void OnMapChanging(string value);
        partial void OnMapChanged();
        partial void OnPriceChanging(decimal value);
        partial void OnPriceChanged();
        partial void OnPriceTypeChanging(string value);
        partial void OnPriceTypeChanged();
        partial void OnPricingTiersChanging(System.Data.Linq.Binary value);
        partial void OnPricingTiersChanged();
        partial void OnResourceURLChanging(string value);
        partial void OnResourceURLChanged();
        partial void OnSKUChanging(string value);
        partial void OnSKUChanged();
        partial void OnRetiredOnChanging(System.Nullable<System.DateTime> value);
        partial void OnRetiredOnChanged();
        partial void OnTypeChanging(string value);
        partial void OnTypeChanged();
        partial void OnCatIDChanging(string value);
        partial void OnCatIDChanged();
    }
}
