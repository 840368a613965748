/*
 * Maps an order line that ties a subject image to a catalog option, with lab and web order numbers
 * and dates, and adds unmapped pricing logic on top. Mapped setters follow the change-notification
 * pattern. The SubjectImage reference and its SubjectImageID key are kept consistent: once the
 * reference is loaded or assigned, the key can't be set directly. Assigning the reference rewrites
 * the key and moves this row between images' OrderImageOptions collections. FlowCatalogOption is
 * set in code, not loaded from the database, and drives the price, tax factor and display texts
 * that Clone carries over to a copy.
 */
namespace Flow.Schema.LinqModel.DataContext
{
    using Flow.Lib.Helpers;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.ComponentModel;

    [global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OrderImageOption : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared args with an empty property name, reused for every PropertyChanging raise.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _OrderImageOptionID;

        private System.Nullable<int> _SubjectImageID;

        private Nullable<Guid> _FlowCatalogOptionGuid;

        private string _ResourceURL;

        private System.Nullable<System.DateTime> _DateAdded;

        private System.Nullable<int> _LabOrderID;

        private System.Nullable<System.DateTime> _LabOrderDate;

        private System.Nullable<int> _WebOrderID;

        private System.Nullable<System.DateTime> _WebOrderDate;

        private EntityRef<SubjectImage> _SubjectImage;

        #region Extensibility Method Definitions
        partial void OnCreated();
        partial void OnOrderImageOptionIDChanging(int value);
        partial void OnOrderImageOptionIDChanged();
        partial void OnSubjectImageIDChanging(System.Nullable<int> value);
        partial void OnSubjectImageIDChanged();
        partial void OnFlowCatalogOptionGuidChanging(System.Nullable<System.Guid> value);
        partial void OnFlowCatalogOptionGuidChanged();
        partial void OnResourceURLChanging(string value);
        partial void OnResourceURLChanged();
        partial void OnDateAddedChanging(System.Nullable<System.DateTime> value);
        partial void OnDateAddedChanged();
        partial void OnLabOrderIDChanging(System.Nullable<int> value);
        partial void OnLabOrderIDChanged();
        partial void OnLabOrderDateChanging(System.Nullable<System.DateTime> value);
        partial void OnLabOrderDateChanged();
        partial void OnWebOrderIDChanging(System.Nullable<int> value);
        partial void OnWebOrderIDChanged();
        partial void OnWebOrderDateChanging(System.Nullable<System.DateTime> value);
        partial void OnWebOrderDateChanged();
        #endregion

        public OrderImageOption()
        {
            // The default reference is neither loaded nor assigned, which the SubjectImage setter
            // treats as needing a first assignment even when the value is null.
            this._SubjectImage = default(EntityRef<SubjectImage>);
            OnCreated();
        }

        /// <summary>
        /// Identity key generated by the database; AutoSync.OnInsert reads the new value back after
        /// an insert, so a new instance holds 0 until then.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OrderImageOptionID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int OrderImageOptionID
        {
            get
            {
                return this._OrderImageOptionID;
            }
            set
            {
                if ((this._OrderImageOptionID != value))
                {
                    this.OnOrderImageOptionIDChanging(value);
                    this.SendPropertyChanging();
                    this._OrderImageOptionID = value;
                    this.SendPropertyChanged("OrderImageOptionID");
                    this.OnOrderImageOptionIDChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SubjectImageID", DbType = "Int")]
        public System.Nullable<int> SubjectImageID
        {
            get
            {
                return this._SubjectImageID;
            }
            set
            {
                // The nullable comparison treats null and a value as different, so going from 5 to
                // null still counts as a change.
                if ((this._SubjectImageID != value))
                {
                    // Once the SubjectImage reference is loaded or assigned, the key may only
                    // change through that reference; setting a different ID here throws
                    // ForeignKeyReferenceAlreadyHasValueException.
                    if (this._SubjectImage.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnSubjectImageIDChanging(value);
                    this.SendPropertyChanging();
                    this._SubjectImageID = value;
                    this.SendPropertyChanged("SubjectImageID");
                    this.OnSubjectImageIDChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FlowCatalogOptionGuid", DbType = "UniqueIdentifier")]
        public System.Nullable<System.Guid> FlowCatalogOptionGuid
        {
            get
            {
                return this._FlowCatalogOptionGuid;
            }
            set
            {
                if ((this._FlowCatalogOptionGuid != value))
                {
                    this.OnFlowCatalogOptionGuidChanging(value);
                    this.SendPropertyChanging();
                    this._FlowCatalogOptionGuid = value;
                    this.SendPropertyChanged("FlowCatalogOptionGuid");
                    this.OnFlowCatalogOptionGuidChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ResourceURL", DbType = "NVarChar(256)")]
        public string ResourceURL
        {
            get
            {
                return this._ResourceURL;
            }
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DateAdded", DbType = "DateTime")]
        public System.Nullable<System.DateTime> DateAdded
        {
            get
            {
                return this._DateAdded;
            }
            set
            {
                if ((this._DateAdded != value))
                {
                    this.OnDateAddedChanging(value);
                    this.SendPropertyChanging();
                    this._DateAdded = value;
                    this.SendPropertyChanged("DateAdded");
                    this.OnDateAddedChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LabOrderID", DbType = "Int")]
        public System.Nullable<int> LabOrderID
        {
            get
            {
                return this._LabOrderID;
            }
            set
            {
                if ((this._LabOrderID != value))
                {
                    this.OnLabOrderIDChanging(value);
                    this.SendPropertyChanging();
                    this._LabOrderID = value;
                    this.SendPropertyChanged("LabOrderID");
                    this.OnLabOrderIDChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LabOrderDate", DbType = "DateTime")]
        public System.Nullable<System.DateTime> LabOrderDate
        {
            get
            {
                return this._LabOrderDate;
            }
            set
            {
                if ((this._LabOrderDate != value))
                {
                    this.OnLabOrderDateChanging(value);
                    this.SendPropertyChanging();
                    this._LabOrderDate = value;
                    this.SendPropertyChanged("LabOrderDate");
                    this.OnLabOrderDateChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_WebOrderID", DbType = "Int")]
        public System.Nullable<int> WebOrderID
        {
            get
            {
                return this._WebOrderID;
            }
            set
            {
                if ((this._WebOrderID != value))
                {
                    this.OnWebOrderIDChanging(value);
                    this.SendPropertyChanging();
                    this._WebOrderID = value;
                    this.SendPropertyChanged("WebOrderID");
                    this.OnWebOrderIDChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_WebOrderDate", DbType = "DateTime")]
        public System.Nullable<System.DateTime> WebOrderDate
        {
            get
            {
                return this._WebOrderDate;
            }
            set
            {
                if ((this._WebOrderDate != value))
                {
                    this.OnWebOrderDateChanging(value);
                    this.SendPropertyChanging();
                    this._WebOrderDate = value;
                    this.SendPropertyChanged("WebOrderDate");
                    this.OnWebOrderDateChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "SubjectImage_OrderImageOption", Storage = "_SubjectImage", ThisKey = "SubjectImageID", OtherKey = "SubjectImageID", IsForeignKey = true)]
        public SubjectImage SubjectImage
        {
            get
            {
                return this._SubjectImage.Entity;
            }
            set
            {
                SubjectImage previousValue = this._SubjectImage.Entity;
                // The body also runs when the value is unchanged but the reference was never
                // loaded or assigned, so a first assignment of null still marks it assigned and
                // clears the key.
                if (((previousValue != value)
                            || (this._SubjectImage.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Clearing the entity before Remove means that if the removal sets this
                        // property back to null, the setter finds previousValue and value both
                        // null with the reference already assigned, and does nothing.
                        this._SubjectImage.Entity = null;
                        previousValue.OrderImageOptions.Remove(this);
                    }
                    this._SubjectImage.Entity = value;
                    if ((value != null))
                    {
                        // Joining the new image's collection and copying its SubjectImageID keeps
                        // the key column matched to the reference; assigning null sets the key to
                        // null instead.
                        value.OrderImageOptions.Add(this);
                        this._SubjectImageID = value.SubjectImageID;
                    }
                    else
                    {
                        this._SubjectImageID = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("SubjectImage");
                }
            }
        }

        public event global::System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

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
        /// Has no column attribute, so it is neither persisted nor loaded; only code in this
        /// assembly can set it, and until it is set the price members return zero values.
        /// </summary>
        public FlowCatalogOption FlowCatalogOption
        {
            get;
            internal set;
        }

        /// <summary>
        /// True only when WebOrderID has a value above zero; null, 0 or negative IDs give false.
        /// </summary>
        public bool isOnlineOrder {
            get {
                if (this.WebOrderID != null
                    && WebOrderID > 0 ) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Holds the multiplier, such as 1.08, not the percentage; 0 means it has not been computed
        /// or set yet.
        /// </summary>
        private decimal _taxRate = 0m;
        internal decimal TaxFactor {
            get {
                // Computed lazily from the catalog's percentage: a TaxRate of 8.25 gives 1 + 8.25
                // / 100 = 1.0825, which is then cached. A 0% rate caches 1, which is non-zero, so
                // the lookup is not repeated. Without a FlowCatalogOption the getter returns 0.
                if (_taxRate == 0m && FlowCatalogOption != null)
                {
                    _taxRate = 1m + ( FlowCatalogOption.FlowCatalog.TaxRate / 100m ) ;
                }
                return _taxRate;
            }
            set {
                // The setter takes a percentage, not a factor: setting 5 stores 1.05.
                _taxRate = 1m + ( value / 100m );
            }
        }

        public decimal ExpandedPrice {
            get {
                // Untaxed price straight from the catalog option; 0 when none is attached.
                return FlowCatalogOption == null ? 0 : FlowCatalogOption.Price;
            }
        }

        public decimal TaxedExpandedPrice {
            get {
                // Taxed options multiply by TaxFactor, so Price 20 with a factor of 1.08 gives
                // 21.60; untaxed or missing options fall back to ExpandedPrice.
                return ( FlowCatalogOption == null || !FlowCatalogOption.Taxed ) ? ExpandedPrice : FlowCatalogOption.Price * TaxFactor;
            }
        }

        public string ExpandedPriceDisplayText {
            get {
                // Without an option the fixed text "$0.0" is returned instead of formatting zero.
                return FlowCatalogOption == null ? "$0.0" : FlowCatalogOption.Price.CurrencyFormat("$");
            }
        }

        public string TaxedExpandedPriceDisplayText {
            get {
                var n = TaxedExpandedPrice;
                return TaxedExpandedPrice.CurrencyFormat("$");
            }
        }

        public string TaxDisplayText {
            get {
                // Shows the factor minus one, so a factor of 1.08 renders as "(x 0.08) Tax".
                return "(x " + (TaxFactor  - 1 ) + ") Tax";
            }
        }

        /// <summary>
        /// Assigning SubjectImage first sets the key and marks the reference assigned; the
        /// following SubjectImageID assignment then passes the same value, so the equality check
        /// skips it instead of throwing. A null subjectImage fails when its SubjectImageID is read.
        /// </summary>
        public OrderImageOption( FlowCatalogOption flowCatalogOption, SubjectImage subjectImage ) : this() {
            this.FlowCatalogOption = flowCatalogOption;
            this.SubjectImage = subjectImage;
            SubjectImageID = subjectImage.SubjectImageID;
            // Requires the catalog option to have an NordaTiaCatalogOption, otherwise this
            // throws.
            ResourceURL = flowCatalogOption.NordaTiaCatalogOption.ResourceURL;
        }

        /// <summary>
        /// Reading TaxFactor may compute and cache the factor on this instance; it is written
        /// straight into the copy's _taxRate so the TaxFactor setter does not treat it as a
        /// percentage. The copy keeps the same OrderImageOptionID and gets none of the original's
        /// event subscribers.
        /// </summary>
        internal OrderImageOption Clone() {
            // SubjectImageID is set first, and SubjectImage only when an image is present, so an
            // unloaded reference does not clear the copied key. The copy also joins the
            // image's OrderImageOptions.
            OrderImageOption clone = new OrderImageOption() {
                DateAdded = DateAdded,
                LabOrderID = LabOrderID,
                LabOrderDate = LabOrderDate,
                FlowCatalogOption = FlowCatalogOption,
                FlowCatalogOptionGuid = FlowCatalogOptionGuid,
                OrderImageOptionID = OrderImageOptionID,
                ResourceURL = ResourceURL,
                SubjectImageID = SubjectImageID,
                _taxRate = TaxFactor,
                WebOrderDate = WebOrderDate,
                WebOrderID = WebOrderID
            };
            if (SubjectImage != null)
            {
                clone.SubjectImage = SubjectImage;
            }
            return clone;
        }
    }
}
#pragma warning restore 1591
