/*
 * Maps a product package row for LINQ to SQL and keeps it in step with its parent catalog and its
 * composition rows. Each property setter raises PropertyChanging before and PropertyChanged after
 * a real change; the data context uses these to track edits and bindings use them to refresh.
 * Three extra constructors build a package from an imported Control_ProductPackage or from another
 * package. Each first runs the parameterless constructor's defaults, then copies values and
 * resolves each source composition to a NordaTiaProduct. Editing helpers add, decrement or delete
 * compositions through the catalog's FlowMasterDataContext and recompute Cost as the sum of the
 * compositions' ExpandedPrice values.
 */
using Flow.Lib;
using Flow.Lib.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// With no Name given, LINQ to SQL maps this class to a table named after the class.
    /// </summary>
    [Table]
    public class ProductPackage : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// LINQ to SQL writes these backing fields directly through the Storage names in the Column
        /// attributes, so loading a row from the database bypasses the setters and raises no change
        /// events.
        /// </summary>
        private int _ProductPackageID;
        private Guid _ProductPackageGuid;
        private int _FlowCatalogID;
        private string _ProductPackageDesc;
        private string _ProductPackageTitle;
        private string _ProductPackageCode;
        private decimal _Price;
        private decimal _Cost;
        private bool _Taxed;
        private string _Special;
        private string _Map;
        private bool _ShowInOnlinePricesheet;
        private string _DigitalDownload;
        private bool _IsALaCarte;
        private string _ImageURL;
        private bool _IsAnyXPackage;
        private int _MaxProductsAllowed;
        private int _SortOrder;
        /// <summary>
        /// Created in the constructor with attach and detach callbacks, so each add or remove also
        /// sets or clears the child's back-reference to this package.
        /// </summary>
        private EntitySet<ProductPackageComposition> _ProductPackageCompositions;
        /// <summary>
        /// Its HasLoadedOrAssignedValue flag decides whether FlowCatalogID may still be set
        /// directly.
        /// </summary>
        private EntityRef<FlowCatalog> _FlowCatalog;

        /// <summary>
        /// Runs at the end of the parameterless constructor, which every other constructor chains
        /// to, so these are the defaults that the copying constructors then overwrite. A new
        /// instance always has an empty Guid at this point, so it always gets a fresh one. Title
        /// and Code become empty strings because their columns are NOT NULL.
        /// </summary>
        private void OnCreated()
        {
            if (ProductPackageGuid == Guid.Empty)
            ProductPackageGuid = Guid.NewGuid();
            if (ProductPackageTitle == null)
                ProductPackageTitle = "";
            if (ProductPackageCode == null)
                ProductPackageCode = "";
            SendPropertyChanged("ProductPackageDesc");
            SendPropertyChanged("IsValid");
            //Default any fields?
            Map = "";
            // Unlike the null-checked values above, these defaults are applied unconditionally;
            // DigitalDownload starts as "None", which DigitalDownloadMessage turns into an empty
            // message.
            ShowInOnlinePricesheet = true;
            DigitalDownload = "None";
        }

        /// <summary>
        /// Called from the ProductPackageDesc setter after that setter's own notification, because
        /// IsValid is computed from the description and has no setter to raise its own event.
        /// </summary>
        private void OnProductPackageDescChanged()
        {
            SendPropertyChanged("IsValid");
        }

        /// <summary>
        /// Every other constructor chains here through this(), so the composition set always exists
        /// and OnCreated always runs before any copied values are assigned.
        /// </summary>
        public ProductPackage()
        {
            this._ProductPackageCompositions = new EntitySet<ProductPackageComposition>(new Action<ProductPackageComposition>(this.attach_ProductPackageCompositions), new Action<ProductPackageComposition>(this.detach_ProductPackageCompositions));
            this._FlowCatalog = default(EntityRef<FlowCatalog>);
            OnCreated();
        }

        /// <summary>
        /// Identity key generated by the database; AutoSync.OnInsert copies the generated value
        /// back into this field after the insert, so a new unsaved package holds 0.
        /// </summary>
        [Column(Storage = "_ProductPackageID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ProductPackageID
        {
            get
            {
                return this._ProductPackageID;
            }
            set
            {
                if (this._ProductPackageID != value)
                {
                    this.SendPropertyChanging();
                    this._ProductPackageID = value;
                    this.SendPropertyChanged("ProductPackageID");
                }
            }
        }

        /// <summary>
        /// Separate from the numeric key: the import constructors copy it from the source package,
        /// while the copy constructor assigns a new one.
        /// </summary>
        [Column(Storage = "_ProductPackageGuid", DbType = "UniqueIdentifier NOT NULL")]
        public Guid ProductPackageGuid
        {
            get
            {
                return this._ProductPackageGuid;
            }
            set
            {
                if (this._ProductPackageGuid != value)
                {
                    this.SendPropertyChanging();
                    this._ProductPackageGuid = value;
                    this.SendPropertyChanged("ProductPackageGuid");
                }
            }
        }

        /// <summary>
        /// Foreign key to the parent catalog, kept in step with the reference by the FlowCatalog
        /// setter.
        /// </summary>
        [Column(Storage = "_FlowCatalogID", DbType = "Int NOT NULL")]
        public int FlowCatalogID
        {
            get
            {
                return this._FlowCatalogID;
            }
            set
            {
                if (this._FlowCatalogID != value)
                {
                    // Once the catalog reference is loaded or assigned, changing the key alone
                    // would make it disagree with the reference, so LINQ to SQL's exception is
                    // thrown. Change the catalog through the FlowCatalog property instead.
                    if (this._FlowCatalog.HasLoadedOrAssignedValue)
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    this.SendPropertyChanging();
                    this._FlowCatalogID = value;
                    this.SendPropertyChanged("FlowCatalogID");
                }
            }
        }

        /// <summary>
        /// NOT NULL and limited to 128 characters in the database; a null or empty description
        /// makes IsValid false.
        /// </summary>
        [Column(Storage = "_ProductPackageDesc", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string ProductPackageDesc
        {
            get
            {
                return this._ProductPackageDesc;
            }
            set
            {
                if (this._ProductPackageDesc != value)
                {
                    this.SendPropertyChanging();
                    this._ProductPackageDesc = value;
                    this.SendPropertyChanged("ProductPackageDesc");
                    this.OnProductPackageDescChanged();
                }
            }
        }

        /// <summary>
        /// Title and Code allow at most 16 characters in the database. OnCreated sets them to empty
        /// strings, so a new package doesn't hold null for these NOT NULL columns.
        /// </summary>
        [Column(Storage = "_ProductPackageTitle", DbType = "NVarChar(16) NOT NULL", CanBeNull = false)]
        public string ProductPackageTitle
        {
            get
            {
                return this._ProductPackageTitle;
            }
            set
            {
                if (this._ProductPackageTitle != value)
                {
                    this.SendPropertyChanging();
                    this._ProductPackageTitle = value;
                    this.SendPropertyChanged("ProductPackageTitle");
                }
            }
        }

        [Column(Storage = "_ProductPackageCode", DbType = "NVarChar(16) NOT NULL", CanBeNull = false)]
        public string ProductPackageCode
        {
            get
            {
                return this._ProductPackageCode;
            }
            set
            {
                if (this._ProductPackageCode != value)
                {
                    this.SendPropertyChanging();
                    this._ProductPackageCode = value;
                    this.SendPropertyChanged("ProductPackageCode");
                }
            }
        }

        [Column(Storage = "_Price", DbType = "Money NOT NULL")]
        public decimal Price
        {
            get
            {
                return this._Price;
            }
            set
            {
                if (this._Price != value)
                {
                    this.SendPropertyChanging();
                    this._Price = value;
                    this.SendPropertyChanged("Price");
                }
            }
        }

        /// <summary>
        /// Overwritten by UpdateCost whenever an item is added through AddItemToPackage or a
        /// composition reports an ExpandedPrice change.
        /// </summary>
        [Column(Storage = "_Cost", DbType = "Money NOT NULL")]
        public decimal Cost
        {
            get
            {
                return this._Cost;
            }
            set
            {
                if (this._Cost != value)
                {
                    this.SendPropertyChanging();
                    this._Cost = value;
                    this.SendPropertyChanged("Cost");
                }
            }
        }

        [Column(Storage = "_Taxed", DbType = "Bit NOT NULL")]
        public bool Taxed
        {
            get
            {
                return this._Taxed;
            }
            set
            {
                if (this._Taxed != value)
                {
                    this.SendPropertyChanging();
                    this._Taxed = value;
                    this.SendPropertyChanged("Taxed");
                }
            }
        }

        [Column(Storage = "_Special", DbType = "NVarChar(16)")]
        public string Special
        {
            get
            {
                return this._Special;
            }
            set
            {
                if (this._Special != value)
                {
                    this.SendPropertyChanging();
                    this._Special = value;
                    this.SendPropertyChanged("Special");
                }
            }
        }

        /// <summary>
        /// NOT NULL, which is why OnCreated starts it as an empty string.
        /// </summary>
        [Column(Storage = "_Map", DbType = "NVarChar(16) NOT NULL", CanBeNull = false)]
        public string Map
        {
            get
            {
                return this._Map;
            }
            set
            {
                if (this._Map != value)
                {
                    this.SendPropertyChanging();
                    this._Map = value;
                    this.SendPropertyChanged("Map");
                }
            }
        }

        [Column(Storage = "_ShowInOnlinePricesheet", DbType = "Bit NOT NULL")]
        public bool ShowInOnlinePricesheet
        {
            get
            {
                return this._ShowInOnlinePricesheet;
            }
            set
            {
                if (this._ShowInOnlinePricesheet != value)
                {
                    this.SendPropertyChanging();
                    this._ShowInOnlinePricesheet = value;
                    this.SendPropertyChanged("ShowInOnlinePricesheet");
                }
            }
        }

        /// <summary>
        /// May be null in the database; DigitalDownloadMessage checks for null before testing the
        /// value's leading characters.
        /// </summary>
        [Column(Storage = "_DigitalDownload", DbType = "NVarChar(50)")]
        public string DigitalDownload
        {
            get
            {
                return this._DigitalDownload;
            }
            set
            {
                if (this._DigitalDownload != value)
                {
                    this.SendPropertyChanging();
                    this._DigitalDownload = value;
                    this.SendPropertyChanged("DigitalDownload");
                }
            }
        }

        [Column(Storage = "_IsALaCarte", DbType = "Bit NOT NULL")]
        public bool IsALaCarte
        {
            get
            {
                return this._IsALaCarte;
            }
            set
            {
                if (this._IsALaCarte != value)
                {
                    this.SendPropertyChanging();
                    this._IsALaCarte = value;
                    this.SendPropertyChanged("IsALaCarte");
                }
            }
        }

        [Column(Storage = "_ImageURL", DbType = "NVarChar(1024)")]
        public string ImageURL
        {
            get
            {
                return this._ImageURL;
            }
            set
            {
                if (this._ImageURL != value)
                {
                    this.SendPropertyChanging();
                    this._ImageURL = value;
                    this.SendPropertyChanged("ImageURL");
                }
            }
        }

        [Column(Storage = "_IsAnyXPackage", DbType = "Bit NOT NULL")]
        public bool IsAnyXPackage
        {
            get
            {
                return this._IsAnyXPackage;
            }
            set
            {
                if (this._IsAnyXPackage != value)
                {
                    this.SendPropertyChanging();
                    this._IsAnyXPackage = value;
                    this.SendPropertyChanged("IsAnyXPackage");
                }
            }
        }

        [Column(Storage = "_MaxProductsAllowed", DbType = "Int NOT NULL")]
        public int MaxProductsAllowed
        {
            get
            {
                return this._MaxProductsAllowed;
            }
            set
            {
                if (this._MaxProductsAllowed != value)
                {
                    this.SendPropertyChanging();
                    this._MaxProductsAllowed = value;
                    this.SendPropertyChanged("MaxProductsAllowed");
                }
            }
        }

        [Column(Storage = "_SortOrder", DbType = "Int NOT NULL")]
        public int SortOrder
        {
            get
            {
                return this._SortOrder;
            }
            set
            {
                if (this._SortOrder != value)
                {
                    this.SendPropertyChanging();
                    this._SortOrder = value;
                    this.SendPropertyChanged("SortOrder");
                }
            }
        }

        /// <summary>
        /// One-to-many link from ProductPackageID to the child compositions. The setter replaces
        /// the set's contents through Assign and keeps the same EntitySet instance, so the attach
        /// and detach callbacks stay wired.
        /// </summary>
        [Association(Name = "ProductPackage_ProductPackageComposition", Storage = "_ProductPackageCompositions", ThisKey = "ProductPackageID", OtherKey = "ProductPackageID")]
        public EntitySet<ProductPackageComposition> ProductPackageCompositions
        {
            get
            {
                return this._ProductPackageCompositions;
            }
            set
            {
                this._ProductPackageCompositions.Assign(value);
            }
        }

        /// <summary>
        /// Keeps both sides of the association consistent. The setter takes this package out of the
        /// old catalog's ProductPackages, adds it to the new catalog's ProductPackages and copies
        /// the new catalog's key into the foreign key field.
        /// </summary>
        [Association(Name = "FlowCatalog_ProductPackage", Storage = "_FlowCatalog", ThisKey = "FlowCatalogID", OtherKey = "FlowCatalogID", IsForeignKey = true)]
        public FlowCatalog FlowCatalog
        {
            get
            {
                return this._FlowCatalog.Entity;
            }
            set
            {
                FlowCatalog previousValue = this._FlowCatalog.Entity;
                // The second test lets the first assignment through even when both values are
                // null, so an unloaded reference still gets marked as assigned.
                if (previousValue != value || !this._FlowCatalog.HasLoadedOrAssignedValue)
                {
                    this.SendPropertyChanging();
                    if (previousValue != null)
                    {
                        this._FlowCatalog.Entity = null;
                        previousValue.ProductPackages.Remove(this);
                    }
                    this._FlowCatalog.Entity = value;
                    if (value != null)
                    {
                        value.ProductPackages.Add(this);
                        // Writes the backing field directly because the FlowCatalogID setter would
                        // throw now that the reference holds an assigned value.
                        this._FlowCatalogID = value.FlowCatalogID;
                    }
                    else
                    {
                        // With no catalog, the key falls back to 0.
                        this._FlowCatalogID = default(int);
                    }
                    this.SendPropertyChanged("FlowCatalog");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// LINQ to SQL listens for PropertyChanging to snapshot the entity before its first edit,
        /// so every setter calls this before writing its field. The property name is left empty,
        /// and one shared args object is reused.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
                this.PropertyChanging(this, emptyChangingEventArgs);
        }

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Raised after the field changes. A new args object carries the property name, so
        /// listeners refresh only that property.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called by the EntitySet whenever a composition is added, including by the Add calls in
        /// the constructors below, so the child's ProductPackage points back here.
        /// </summary>
        private void attach_ProductPackageCompositions(ProductPackageComposition entity)
        {
            this.SendPropertyChanging();
            entity.ProductPackage = this;
        }

        /// <summary>
        /// Called when a composition leaves the set; clears the child's reference to this package.
        /// </summary>
        private void detach_ProductPackageCompositions(ProductPackageComposition entity)
        {
            this.SendPropertyChanging();
            entity.ProductPackage = null;
        }

        /// <summary>
        /// Both flags read Count on the composition set, which loads deferred rows when needed. An
        /// empty set gives HasProducts false and HasNoProducts true.
        /// </summary>
        public bool HasProducts
        {
            get
            {
                if (this._ProductPackageCompositions.Count > 0)
                    return true;
                return false;
            }
        }

        public bool HasNoProducts
        {
            get
            {
                if (this._ProductPackageCompositions.Count > 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Computed from IsALaCarte; the IsALaCarte setter raises a change only for IsALaCarte, not
        /// for this property.
        /// </summary>
        public bool IsNotALaCarte
        {
            get
            {
                return !IsALaCarte;
            }
        }

        /// <summary>
        /// Created on first access and kept afterwards, so every caller shares the same wrapper
        /// around ProductPackageCompositions.
        /// </summary>
        FlowObservableCollection<ProductPackageComposition> _productPackageCompositionList;

        /// <summary>
        /// AddItemToPackage, RemoveItemFromPackage, DeleteComposition and UpdateCost all work on
        /// this wrapper, not directly on the EntitySet.
        /// </summary>
        public FlowObservableCollection<ProductPackageComposition> ProductPackageCompositionList
        {
            get
            {
                if (_productPackageCompositionList == null)
                    _productPackageCompositionList = new FlowObservableCollection<ProductPackageComposition>(ProductPackageCompositions);
                return _productPackageCompositionList;
            }
        }

        /// <summary>
        /// Returns text only when DigitalDownload starts with one of the three listed prefixes. For
        /// example, a value beginning "1200" yields the sentence with that value inserted, while
        /// null or the default "None" yields an empty string.
        /// </summary>
        public string DigitalDownloadMessage
        {
            get
            {
                if (DigitalDownload != null && (DigitalDownload.StartsWith("400") || DigitalDownload.StartsWith("800") || DigitalDownload.StartsWith("1200")))
                    return "* This package includes a " + DigitalDownload + " digital download";
                return "";
            }
        }

        
        /// <summary>
        /// Imports a package from a project data context. Values are copied from sourcePackage,
        /// including its Guid. Then each Control_ProductPackageComposition with the same
        /// ProductPackageGuid is resolved to a product in sourceNordaTiaCatalog and added as a new
        /// composition. Rows whose product can't be resolved are skipped.
        /// </summary>
        public ProductPackage(FlowProjectDataContext importProjectDataContext, Control_ProductPackage sourcePackage, NordaTiaCatalog sourceNordaTiaCatalog) : this()
        {
            ProductPackageGuid = sourcePackage.ProductPackageGuid;
            ProductPackageDesc = sourcePackage.ProductPackageDesc;
            ProductPackageTitle = sourcePackage.ProductPackageTitle;
            ProductPackageCode = sourcePackage.ProductPackageCode;
            Price = sourcePackage.Price;
            Cost = sourcePackage.Cost;
            Taxed = sourcePackage.Taxed;
            Special = sourcePackage.Special;
            Map = sourcePackage.Map;
            ShowInOnlinePricesheet = sourcePackage.ShowInOnlinePricesheet;
            DigitalDownload = sourcePackage.DigitalDownload;
            IsAnyXPackage = sourcePackage.IsAnyXPackage;
            MaxProductsAllowed = sourcePackage.MaxProductsAllowed;
            IsALaCarte = sourcePackage.IsALaCarte;
            ImageURL = sourcePackage.ImageURL; //for legacy packages
            SortOrder = sourcePackage.SortOrder; //for legacy packages
            // Only rows whose ProductPackageGuid equals the source package's are taken, so rows
            // belonging to other packages in the same table are ignored.
            foreach (Control_ProductPackageComposition sourceComposition in importProjectDataContext.Control_ProductPackageCompositions.Where(c => c.ProductPackageGuid == sourcePackage.ProductPackageGuid))
            {
                // The first guess matches a catalog product by primary key.
                NordaTiaProduct nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p => p.PrimaryKey == sourceComposition.NordaTiaProductPk);
                //Check if 8*10 PUD type package (8*10 anyx for this case)
                if (nordaTiaProduct == null || (nordaTiaProduct.PrimaryKey != 89000100 && nordaTiaProduct.PrimaryKey != 89000101))
                {
                    //Try by SYDEVEX ID
                    if (sourceNordaTiaCatalog != null && !string.IsNullOrEmpty(sourceNordaTiaCatalog.ResourceURL) && sourceNordaTiaCatalog.ResourceURL.ToLower().Contains("sydevex") && !string.IsNullOrEmpty(sourceComposition.PLICID))
                    {
                        // This lookup runs even when the key match found a product other than the
                        // two fixed keys, so a matching ResourceURL replaces that product, and a
                        // miss sets it back to null.
                        nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p => p.ResourceURL == sourceComposition.PLICID);
                    }

                    //Try by *.PUD SYDEVEX ID
                    if (sourceNordaTiaCatalog != null && !string.IsNullOrEmpty(sourceNordaTiaCatalog.Label) && sourceNordaTiaCatalog.Label.ToLower().Contains(".pud") &&  sourceComposition.SKU != null)
                    {
                        // For catalogs whose Label contains ".pud", a trimmed Map-to-SKU match is
                        // used, and the PLICID branch below runs only when SKU is null. Either
                        // lookup overwrites the earlier result, so a failed match leaves null and
                        // the composition is skipped.
                        nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p => p.Map.Trim() == sourceComposition.SKU.Trim());
                    }else if(sourceNordaTiaCatalog != null && !string.IsNullOrEmpty(sourceNordaTiaCatalog.Label) && sourceNordaTiaCatalog.Label.ToLower().Contains(".pud") && sourceComposition.PLICID != null)
                    {
                        nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p => p.Map.Trim() == sourceComposition.PLICID.Trim());
                    }
                }

                //Manually add items in the composition
                if (nordaTiaProduct != null)
                {
                    // Quantity, Layout, PLICID, SKU and RipDest are copied from the source row;
                    // only the product link is set from the resolved catalog product's
                    // NordaTiaProductID.
                    ProductPackageComposition c = new ProductPackageComposition();
                    c.NordaTiaProductID = nordaTiaProduct.NordaTiaProductID;
                    c.Quantity = sourceComposition.Quantity;
                    c.Layout = sourceComposition.Layout;
                    c.PLICID = sourceComposition.PLICID;
                    c.SKU = sourceComposition.SKU;
                    c.RipDest = sourceComposition.RipDest;
                    ProductPackageCompositions.Add(c);
                }
            }
        }

        /// <summary>
        /// Imports from an in-memory list instead of a data context. When LabelMap is non-empty, it
        /// maps a source product key, written as a string, to the Label of the product to use
        /// instead.
        /// </summary>
        public ProductPackage(Control_ProductPackage sourcePackage, NordaTiaCatalog sourceNordaTiaCatalog, List<Control_ProductPackageComposition > comps = null, Dictionary<string, string> LabelMap= null ) : this()
        {
            
            ProductPackageGuid = sourcePackage.ProductPackageGuid;
            ProductPackageDesc = sourcePackage.ProductPackageDesc;
            ProductPackageTitle = sourcePackage.ProductPackageTitle;
            ProductPackageCode = sourcePackage.ProductPackageCode;
            Price = sourcePackage.Price;
            Cost = sourcePackage.Cost;
            Taxed = sourcePackage.Taxed;
            Special = sourcePackage.Special;
            Map = sourcePackage.Map;
            ShowInOnlinePricesheet = sourcePackage.ShowInOnlinePricesheet;
            DigitalDownload = sourcePackage.DigitalDownload;
            IsAnyXPackage = sourcePackage.IsAnyXPackage;
            MaxProductsAllowed = sourcePackage.MaxProductsAllowed;
            IsALaCarte = sourcePackage.IsALaCarte;
            ImageURL = sourcePackage.ImageURL; //for legacy packages
            SortOrder = sourcePackage.SortOrder; //for legacy packages
            // The ?? keeps the loop valid when comps is null; the result is a package with copied
            // values but no compositions.
            foreach (Control_ProductPackageComposition sourceComposition in (comps ?? new List<Control_ProductPackageComposition>()).Where(c => c.ProductPackageGuid == sourcePackage.ProductPackageGuid))
            {
                NordaTiaProduct nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p => p.PrimaryKey == sourceComposition.NordaTiaProductPk);

                // Example: with LabelMap {"123" → "A"}, a composition whose NordaTiaProductPk is
                // 123 takes the product labelled "A", even if key 123 already matched. If no
                // product has that label, the result is null. A key missing from the map keeps its
                // key match, or, if nothing matched, takes the product with key 89000102.
                if(LabelMap != null && LabelMap.Count >0)
                {
                   // Double Check Label
                    if(LabelMap.ContainsKey(sourceComposition.NordaTiaProductPk.ToString()))
                    {
                        nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p => p.Label == LabelMap[sourceComposition.NordaTiaProductPk.ToString()]);
                    }else if(nordaTiaProduct == null) {
                        nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p  => p.PrimaryKey == 89000102  );
                    }
                }
                //Check if 8*10 PUD type package (8*10 anyx for this case)
                if (nordaTiaProduct == null || (nordaTiaProduct.PrimaryKey != 89000100 && nordaTiaProduct.PrimaryKey != 89000101))
                {


                    // Unlike the first import constructor, the fallbacks here run only when
                    // nothing has been found yet, so a key or label match is never replaced.
                    if (nordaTiaProduct == null)
                    {
                        //Try by SYDEVEX ID
                        if (sourceNordaTiaCatalog != null && !string.IsNullOrEmpty(sourceNordaTiaCatalog.ResourceURL) && sourceNordaTiaCatalog.ResourceURL.ToLower().Contains("sydevex") && !string.IsNullOrEmpty(sourceComposition.PLICID))
                        {
                            nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p => p.ResourceURL == sourceComposition.PLICID);
                        }

                        //Try by *.PUD SYDEVEX ID
                        if (sourceNordaTiaCatalog != null && !string.IsNullOrEmpty(sourceNordaTiaCatalog.Label) && sourceNordaTiaCatalog.Label.ToLower().Contains(".pud") && sourceComposition.SKU != null)
                        {
                            // When both conditions hold, this SKU match overwrites the ResourceURL
                            // result, with null if the SKU isn't found. There is no PLICID-by-Map
                            // lookup in this constructor.
                            nordaTiaProduct = sourceNordaTiaCatalog.NordaTiaProducts.FirstOrDefault(p => p.Map.Trim() == sourceComposition.SKU.Trim());
                        }
                    }
                }

                //Manually add items in the composition
                if (nordaTiaProduct != null)
                {
                    ProductPackageComposition c = new ProductPackageComposition();
                    c.NordaTiaProductID = nordaTiaProduct.NordaTiaProductID;
                    c.Quantity = sourceComposition.Quantity;
                    c.Layout = sourceComposition.Layout;
                    c.PLICID = sourceComposition.PLICID;
                    c.SKU = sourceComposition.SKU;
                    c.RipDest = sourceComposition.RipDest;
                    ProductPackageCompositions.Add(c);
                }
            }


        }

        /// <summary>
        /// Copies a package under a new Guid, so the copy is a separate package. FlowCatalog isn't
        /// copied, so the new package belongs to no catalog until one is assigned.
        /// </summary>
        public ProductPackage(ProductPackage sourcePackage) : this()
        {
            ProductPackageGuid = Guid.NewGuid();
            ProductPackageDesc = sourcePackage.ProductPackageDesc;
            ProductPackageTitle = sourcePackage.ProductPackageTitle;
            ProductPackageCode = sourcePackage.ProductPackageCode;
            Price = sourcePackage.Price;
            Cost = sourcePackage.Cost;
            Taxed = sourcePackage.Taxed;
            Special = sourcePackage.Special;
            Map = sourcePackage.Map;
            ShowInOnlinePricesheet = sourcePackage.ShowInOnlinePricesheet;
            DigitalDownload = sourcePackage.DigitalDownload;
            IsAnyXPackage = sourcePackage.IsAnyXPackage;
            MaxProductsAllowed = sourcePackage.MaxProductsAllowed;
            IsALaCarte = sourcePackage.IsALaCarte;
            ImageURL = sourcePackage.ImageURL; //for legacy packages
            SortOrder = sourcePackage.SortOrder; //for legacy packages
            // Compositions whose NordaTiaProduct reference is null are left out of the copy.
            foreach (ProductPackageComposition sourceComposition in sourcePackage.ProductPackageCompositions)
            {
                NordaTiaProduct nordaTiaProduct = sourceComposition.NordaTiaProduct;

                //Manually add items in the composition
                if (nordaTiaProduct != null)
                {
                    ProductPackageComposition c = new ProductPackageComposition();
                    c.NordaTiaProductID = nordaTiaProduct.NordaTiaProductID;
                    c.Quantity = sourceComposition.Quantity;
                    c.Layout = sourceComposition.Layout;
                    // SYDEVEX ID and SKU are refreshed from the current catalog product rather than
                    // copied from the source composition.
                    c.PLICID = nordaTiaProduct.ResourceURL;
                    c.SKU = nordaTiaProduct.SKU;
                    c.RipDest = sourceComposition.RipDest;
                    ProductPackageCompositions.Add(c);
                }
            }
        }

        /// <summary>
        /// Listeners are told this changed whenever ProductPackageDesc changes, through
        /// OnProductPackageDescChanged.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(this.ProductPackageDesc);
            }
        }

        /// <summary>
        /// Makes this package the current item of its catalog's ProductPackageList; does nothing
        /// while the package has no catalog.
        /// </summary>
        public void Select()
        {
            if (FlowCatalog != null)
                FlowCatalog.ProductPackageList.CurrentItem = this;
        }

        /// <summary>
        /// Needs FlowCatalog to be set, since changes are submitted through its
        /// FlowMasterDataContext. The new composition is built from this package and the item,
        /// appended to the list wrapper and saved. Cost is then recomputed from every composition's
        /// ExpandedPrice.
        /// </summary>
        public void AddItemToPackage(NordaTiaProduct item)
        {
            ProductPackageComposition packageComposition = ProductPackageCompositionList.FirstOrDefault(c => c.NordaTiaProductID == item.NordaTiaProductID);

            packageComposition = new ProductPackageComposition(this, item);
            ProductPackageCompositionList.Add(packageComposition);

            FlowCatalog.FlowMasterDataContext.SubmitChanges();
            UpdateCost();
        }

        /// <summary>
        /// Lowers the matching composition's Quantity by one. Example: Quantity 2 becomes 1 and the
        /// composition stays; Quantity 1 becomes 0 and DeleteComposition removes it. An item with
        /// no composition in this package is ignored.
        /// </summary>
        public void RemoveItemFromPackage(NordaTiaProduct item)
        {
            ProductPackageComposition packageComposition = ProductPackageCompositionList.FirstOrDefault(c => c.NordaTiaProductID == item.NordaTiaProductID);

            if (packageComposition == null)
                return;

            // The decrement happens before the comparison, and only the deletion path calls
            // SubmitChanges.
            if (--packageComposition.Quantity == 0)
                DeleteComposition(packageComposition);
        }

        /// <summary>
        /// DeleteOnSubmit only marks the row for deletion. The row is then removed from the list
        /// wrapper, and SubmitChanges sends the delete to the database. Requires FlowCatalog to be
        /// set.
        /// </summary>
        public void DeleteComposition(ProductPackageComposition composition)
        {
            FlowCatalog.FlowMasterDataContext.ProductPackageCompositions.DeleteOnSubmit(composition);
            ProductPackageCompositionList.Remove(composition);
            FlowCatalog.FlowMasterDataContext.SubmitChanges();
        }

        /// <summary>
        /// Internal event handler, so only code in this assembly can subscribe it to a
        /// composition's price change.
        /// </summary>
        internal void ProductPackageComposition_ExpandedPriceChanged(object sender, EventArgs e)
        {
            UpdateCost();
        }
        /// <summary>
        /// Sums ExpandedPrice over every composition in the list wrapper, so an empty package gets
        /// a Cost of 0. The Cost setter raises events only when the total differs from the current
        /// value.
        /// </summary>
        private void UpdateCost()
        {
            Cost = ProductPackageCompositionList.Sum(c => c.ExpandedPrice);
        }
    }
}
