/*
 * Maps one row of a LINQ to SQL table that ties a product package to one product, carrying a
 * quantity and several text fields. Every mapped setter raises PropertyChanging before and
 * PropertyChanged after a real change, which lets change tracking and bound views follow edits.
 * The two association properties keep the foreign key IDs and the other side's
 * ProductPackageCompositions collections in step with the referenced entities. A quantity change
 * also raises ExpandedPriceUpdated, which the two-argument constructor wires to the owning
 * package. The ++ and -- operators change the quantity in place and submit it through the
 * catalog's data context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.CodeDom.Compiler;

namespace Flow.Schema.LinqModel.DataContext
{
    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class ProductPackageComposition : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One static instance serves every entity and every property, because PropertyChanging is
        /// raised without a property name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ProductPackageCompositionID;
        private int _ProductPackageID;
        private int _NordaTiaProductID;
        private int _Quantity;
        private string _Layout;
        private string _PLICID;
        private string _SKU;
        private string _RipDest;
        private EntityRef<NordaTiaProduct> _NordaTiaProduct;
        private EntityRef<ProductPackage> _ProductPackage;

        public ProductPackageComposition()
        {
            this._NordaTiaProduct = default(EntityRef<NordaTiaProduct>);
            this._ProductPackage = default(EntityRef<ProductPackage>);
        }

        /// <summary>
        /// The database generates this identity key, and AutoSync.OnInsert copies the generated
        /// value back into the entity after an insert.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductPackageCompositionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ProductPackageCompositionID
        {
            get
            {
                return this._ProductPackageCompositionID;
            }
            set
            {
                if ((this._ProductPackageCompositionID != value))
                {
                    this.SendPropertyChanging();
                    this._ProductPackageCompositionID = value;
                    this.SendPropertyChanged("ProductPackageCompositionID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductPackageID", DbType="Int NOT NULL")]
        public int ProductPackageID
        {
            get
            {
                return this._ProductPackageID;
            }
            set
            {
                if ((this._ProductPackageID != value))
                {
                    // While the package reference is loaded or assigned, the raw ID must not drift
                    // from it, so the ID can only change through ProductPackage, whose setter
                    // writes _ProductPackageID directly.
                    if (this._ProductPackage.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ProductPackageID = value;
                    this.SendPropertyChanged("ProductPackageID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaProductID", DbType="Int NOT NULL")]
        public int NordaTiaProductID
        {
            get
            {
                return this._NordaTiaProductID;
            }
            set
            {
                if ((this._NordaTiaProductID != value))
                {
                    // Same rule as ProductPackageID: once the product reference is loaded or
                    // assigned, change it through NordaTiaProduct.
                    if (this._NordaTiaProduct.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._NordaTiaProductID = value;
                    this.SendPropertyChanged("NordaTiaProductID");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Quantity", DbType="Int NOT NULL")]
        public int Quantity
        {
            get
            {
                return this._Quantity;
            }
            set
            {
                if ((this._Quantity != value))
                {
                    // OnQuantityChanged runs after PropertyChanged, so a handler of
                    // ExpandedPriceUpdated reads the new Quantity; for example, 2 to 3 at a price
                    // of 4.50 gives an ExpandedPrice of 13.50.
                    this.SendPropertyChanging();
                    this._Quantity = value;
                    this.SendPropertyChanged("Quantity");
                    this.OnQuantityChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Layout", DbType="NVarChar(256)")]
        public string Layout
        {
            get
            {
                return this._Layout;
            }
            set
            {
                if ((this._Layout != value))
                {
                    this.SendPropertyChanging();
                    this._Layout = value;
                    this.SendPropertyChanged("Layout");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PLICID", DbType="NVarChar(256)")]
        public string PLICID
        {
            get
            {
                return this._PLICID;
            }
            set
            {
                if ((this._PLICID != value))
                {
                    this.SendPropertyChanging();
                    this._PLICID = value;
                    this.SendPropertyChanged("PLICID");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SKU", DbType="NVarChar(128)")]
        public string SKU
        {
            get
            {
                return this._SKU;
            }
            set
            {
                if ((this._SKU != value))
                {
                    this.SendPropertyChanging();
                    this._SKU = value;
                    this.SendPropertyChanged("SKU");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RipDest", DbType="NVarChar(128)")]
        public string RipDest
        {
            get
            {
                return this._RipDest;
            }
            set
            {
                if ((this._RipDest != value))
                {
                    this.SendPropertyChanging();
                    this._RipDest = value;
                    this.SendPropertyChanged("RipDest");
                }
            }
        }

        /// <summary>
        /// IsForeignKey marks this side as the one holding NordaTiaProductID, which is why the
        /// setter below copies the product's ID into the local field.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaProduct_ProductPackageComposition", Storage="_NordaTiaProduct", ThisKey="NordaTiaProductID", OtherKey="NordaTiaProductID", IsForeignKey=true)]
        public NordaTiaProduct NordaTiaProduct
        {
            get
            {
                return this._NordaTiaProduct.Entity;
            }
            set
            {
                NordaTiaProduct previousValue = this._NordaTiaProduct.Entity;
                // The HasLoadedOrAssignedValue test lets a first assignment proceed even when the
                // value matches, including null, so the reference is marked as assigned.
                if (((previousValue != value) 
                            || (this._NordaTiaProduct.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old product's collection drops this
                        // entity, so the reference is already null while Remove runs.
                        this._NordaTiaProduct.Entity = null;
                        previousValue.ProductPackageCompositions.Remove(this);
                    }
                    this._NordaTiaProduct.Entity = value;
                    if ((value != null))
                    {
                        value.ProductPackageCompositions.Add(this);
                        // Writing the field rather than the NordaTiaProductID property skips that
                        // setter's exception and raises no separate change for the ID; assigning
                        // null leaves the ID at 0.
                        this._NordaTiaProductID = value.NordaTiaProductID;
                    }
                    else
                    {
                        this._NordaTiaProductID = default(int);
                    }
                    this.SendPropertyChanged("NordaTiaProduct");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProductPackage_ProductPackageComposition", Storage="_ProductPackage", ThisKey="ProductPackageID", OtherKey="ProductPackageID", IsForeignKey=true)]
        public ProductPackage ProductPackage
        {
            get
            {
                return this._ProductPackage.Entity;
            }
            set
            {
                ProductPackage previousValue = this._ProductPackage.Entity;
                // The same pattern as NordaTiaProduct applies: a change here also moves this
                // entity between the packages' ProductPackageCompositions collections and updates
                // _ProductPackageID.
                if (((previousValue != value) 
                            || (this._ProductPackage.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._ProductPackage.Entity = null;
                        previousValue.ProductPackageCompositions.Remove(this);
                    }
                    this._ProductPackage.Entity = value;
                    if ((value != null))
                    {
                        value.ProductPackageCompositions.Add(this);
                        this._ProductPackageID = value.ProductPackageID;
                    }
                    else
                    {
                        this._ProductPackageID = default(int);
                    }
                    this.SendPropertyChanged("ProductPackage");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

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

        public string DisplayLabel
        {
            get
            {
                // When a layout is set, the label is its file name without folder or extension.
                // For example, "layouts\Pose8x10.xml" becomes "Pose8x10". Otherwise the product
                // label is used, and NordaTiaProduct must then be non-null.
                if (Renderlayout)
                {
                    return Path.GetFileNameWithoutExtension(Layout);
                }
                else
                {
                    return this.NordaTiaProduct.Label;
                }
            }
        }

        /// <summary>
        /// DisplayLabel is computed and no setter announces it, so callers invoke this after
        /// changing Layout or the product to make bound views read it again.
        /// </summary>
        public void UpdateDisplayLabel()
        {
            this.SendPropertyChanged("DisplayLabel");
        }

        public decimal ExpandedPrice
        {
            get
            {
                // This is the unit price times the quantity, for example 4.50 * 3 = 13.50.
                // NordaTiaProduct must be non-null.
                return NordaTiaProduct.Price * Quantity;
            }
        }

        #region Desktop Definition

        public ProductPackageComposition(ProductPackage package, NordaTiaProduct product)
        {
            // The package is assigned first because it adds this entity to the package's
            // collection and because ProductPackage is read again below for the event
            // subscription; package and product must both be non-null.
            ProductPackage = package;
            NordaTiaProduct = product;
            Quantity = 1;
            Layout = "";
            // The constructor is the only place where the package's handler is subscribed at
            // creation, so each later quantity change reaches the package.
            ExpandedPriceUpdated += new EventHandler(ProductPackage.ProductPackageComposition_ExpandedPriceChanged);
            SKU = product.SKU;
            PLICID = product.ResourceURL;
            RipDest = "";
        }

        // Load Event fires when profile/package is first loaded
        private void OnLoaded()
        {
            ExpandedPriceUpdated += new EventHandler(ProductPackage.ProductPackageComposition_ExpandedPriceChanged);
        }

        // Fires whenever the quantity changes
        private void OnQuantityChanged()
        {
            // The event is created with an empty delegate, so it can be raised without a null
            // check; the handler receives null as its EventArgs.
            ExpandedPriceUpdated(this, null);
        }

        /// <summary>
        /// Use this to track ExpandedPrice changes
        /// 
        /// Used to recalculate taxes per product in a package
        /// </summary>
        public event EventHandler ExpandedPriceUpdated = delegate { };

        #endregion

        /// <summary>
        /// Only null, the empty string and the exact text "None" turn layout rendering off. The
        /// comparison is case-sensitive, so "none" still counts as a layout.
        /// </summary>
        public bool Renderlayout
        {
            get
            {
                if (string.IsNullOrEmpty(Layout) || Layout == "None")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The operator changes the instance it is given and returns that same object, so x++ and
        /// ++x both leave x pointing at the updated entity. It needs ProductPackage and its
        /// FlowCatalog to be non-null, and it does nothing without a data context.
        /// </summary>
        public static ProductPackageComposition operator ++(ProductPackageComposition composition)
        {
            if (composition.ProductPackage.FlowCatalog.FlowMasterDataContext != null)
            {
                composition.Quantity += 1;
                // SubmitChanges writes every pending change on that context, not only this
                // quantity.
                composition.ProductPackage.FlowCatalog.FlowMasterDataContext.SubmitChanges();
            }
            return composition;
        }

        public static ProductPackageComposition operator --(ProductPackageComposition composition)
        {
            if (composition.ProductPackage.FlowCatalog.FlowMasterDataContext != null)
            {
                composition.Quantity -= 1;
                // The submit happens only while the new quantity is above zero; for example, 1
                // becomes 0 and the change stays pending on the context without being written.
                if(composition.Quantity>0)
                    composition.ProductPackage.FlowCatalog.FlowMasterDataContext.SubmitChanges();
            }
            return composition;
        }

        bool _expandLayouts = false;
        /// <summary>
        /// Unlike the mapped properties, this has no column and is not stored, and the setter
        /// raises PropertyChanged even when the value is the same.
        /// </summary>
        public bool ExpandLayouts
        {
            get { return _expandLayouts; }
            set
            {
                _expandLayouts = value;
                SendPropertyChanged("ExpandLayouts");
            }
        }

        bool _expandRipDest = false;
        /// <summary>
        /// This is a second unstored view flag; it is independent of ExpandLayouts and is likewise
        /// announced on every set.
        /// </summary>
        public bool ExpandRipDest
        {
            get { return _expandRipDest; }
            set
            {
                _expandRipDest = value;
                SendPropertyChanged("ExpandRipDest");
            }
        }

        public bool IsDigitalProduct
        {
            get
            {
                // A match on either field is enough, and each comparison is exact and
                // case-sensitive against these four literals.
                if (SKU == "ddposeall" ||
                    SKU == "ddpose1" ||
                    PLICID == "Digital Download - 1 Pose" ||
                    PLICID == "Digital Download - All Poses")
                {
                    return true;
                }
                return false;
            }
        }
    }
}
