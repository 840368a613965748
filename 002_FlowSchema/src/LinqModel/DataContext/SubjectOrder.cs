/*
 * Holds one subject's order as a LINQ to SQL table entity and adds catalog-aware behaviour on top
 * of the mapped columns. Each column setter raises PropertyChanging before and PropertyChanged
 * after a real change, which lets the DataContext track edits and lets bound views refresh. The
 * EntitySet and EntityRef fields keep both sides of the order–package, order–option and
 * subject–order links in step through attach and detach callbacks. Cached lists, built on first
 * read, resolve each package or option against a catalog. OrderGrandTotal sums package,
 * order-option and image-option prices and stores the subtotal and tax as side effects. Other
 * methods add, remove and merge packages and options, and build product XML elements.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System;


namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// With no Name given, LINQ to SQL maps this class to a table named after the class itself.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class SubjectOrder : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance serves every PropertyChanging raise, so no object is allocated per
		/// change; handlers cannot tell from it which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Generated by the database; AutoSync.OnInsert copies the identity back into this field
		/// after the row is inserted.
		/// </summary>
		private int _SubjectOrderID;
		
		/// <summary>
		/// Foreign key to the subject; the Subject setter rewrites it directly so the key and the
		/// reference agree.
		/// </summary>
		private int _SubjectID;
		
		/// <summary>
		/// Compared against CheckoutPaymentMethodIDValues by PaidByCheck and PaidByCreditCard; null
		/// matches neither.
		/// </summary>
		private System.Nullable<int> _PaymentMethodID;
		
		private string _CreditCardTypeDesc;
		
		private string _CheckNo;
		
		/// <summary>
		/// BalanceDue reads null as zero.
		/// </summary>
		private System.Nullable<decimal> _PaymentAmount;
		
		private System.DateTime _ProductOrderDate;
		
		private bool _IsMarkedForDeletion;
		
		/// <summary>
		/// Tri-state column; Directshipment reads null as false, while the Directship == true and
		/// == false tests in this class treat null as neither.
		/// </summary>
		private System.Nullable<bool> _Directship;
		
		private string _ShippingName;
		
		private string _ShippingAddress;
		
		private string _ShippingCity;
		
		private string _ShippingZipCode;
		
		private string _ShippingState;
		
		/// <summary>
		/// Backing set for the order's packages; its attach and detach callbacks set each package's
		/// SubjectOrder back-reference.
		/// </summary>
		private EntitySet<OrderPackage> _OrderPackages;

		private EntitySet<OrderSubjectOrderOption> _OrderSubjectOrderOptions;
		
		/// <summary>
		/// Holds the parent subject. Until something is loaded or assigned, SubjectID may still be
		/// changed directly.
		/// </summary>
		private EntityRef<Subject> _Subject;

        /// <summary>
        /// Cache built on first read of OrderPackageList; setting it to null makes the next read
        /// rebuild it from OrderPackages.
        /// </summary>
        private FlowObservableCollection<OrderPackage> _orderPackageList = null;
        /// <summary>
        /// Cache of the packages that are not online orders and have no order history, built on
        /// first read of NewOrderPackageList.
        /// </summary>
        private FlowObservableCollection<OrderPackage> _newOrderPackageList = null;
        /// <summary>
        /// Cache of the options whose catalog option could be resolved; AddCatalogOption and
        /// RemoveCatalogOption null it so it is rebuilt.
        /// </summary>
        private FlowObservableCollection<OrderSubjectOrderOption> _orderSubjectOrderOptionList = null;
        /// <summary>
        /// Not mapped to a column; OrderGrandTotal recomputes and stores it on every read.
        /// </summary>
        private decimal _orderSubTotal;
        /// <summary>
        /// Not mapped; OrderGrandTotal stores the grand total minus the subtotal here on every
        /// read.
        /// </summary>
        private decimal _taxTotal;
        private Guid _subjectGuid;


        /// <summary>
        /// PaidByCheck and PaidByCreditCard have no setters, so they are announced here whenever
        /// the payment method they derive from changes.
        /// </summary>
        private void OnPaymentMethodIDChanged()
        {
            SendPropertyChanged("PaidByCheck");
            SendPropertyChanged("PaidByCreditCard");
        }


        /// <summary>
        /// BalanceDue depends on PaymentAmount, so a payment change must re-announce it for bound
        /// views to re-read.
        /// </summary>
        private void OnPaymentAmountChanged()
        {
            SendPropertyChanged("BalanceDue");
        }
		/// <summary>
		/// LINQ to SQL needs this parameterless constructor to materialize rows, and Clone and the
		/// catalog constructor use it as well. It wires the callbacks that keep the children's
		/// back-references in step with the sets.
		/// </summary>
		public SubjectOrder()
		{
			this._OrderPackages = new EntitySet<OrderPackage>(new Action<OrderPackage>(this.attach_OrderPackages), new Action<OrderPackage>(this.detach_OrderPackages));
			this._OrderSubjectOrderOptions = new EntitySet<OrderSubjectOrderOption>(new Action<OrderSubjectOrderOption>(this.attach_OrderSubjectOrderOptions), new Action<OrderSubjectOrderOption>(this.detach_OrderSubjectOrderOptions));
			// A default EntityRef reports no loaded or assigned value, so the first Subject
			// assignment passes the setter's guard even when it assigns null.
			this._Subject = default(EntityRef<Subject>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectOrderID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int SubjectOrderID
		{
			get
			{
				return this._SubjectOrderID;
			}
			set
			{
				// The equality guard skips events and change tracking for no-op assignments; every
				// column setter below follows the same changing-assign-changed pattern.
				if ((this._SubjectOrderID != value))
				{
					this.SendPropertyChanging();
					this._SubjectOrderID = value;
					this.SendPropertyChanged("SubjectOrderID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectID", DbType="Int NOT NULL")]
		public int SubjectID
		{
			get
			{
				return this._SubjectID;
			}
			set
			{
				if ((this._SubjectID != value))
				{
					// Once the Subject reference is loaded or assigned, the key may only change
					// through the Subject property; changing the raw ID here would split the key
					// from the reference, so LINQ to SQL throws instead.
					if (this._Subject.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SubjectID = value;
					this.SendPropertyChanged("SubjectID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PaymentMethodID", DbType="Int")]
		public System.Nullable<int> PaymentMethodID
		{
			get
			{
				return this._PaymentMethodID;
			}
			set
			{
				if ((this._PaymentMethodID != value))
				{
					this.SendPropertyChanging();
					this._PaymentMethodID = value;
					this.SendPropertyChanged("PaymentMethodID");
					// Raised after this property's own notification so that listeners re-reading
					// the payment flags already see the new ID.
					this.OnPaymentMethodIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreditCardTypeDesc", DbType="NVarChar(32)")]
		public string CreditCardTypeDesc
		{
			get
			{
				return this._CreditCardTypeDesc;
			}
			set
			{
				if ((this._CreditCardTypeDesc != value))
				{
					this.SendPropertyChanging();
					this._CreditCardTypeDesc = value;
					this.SendPropertyChanged("CreditCardTypeDesc");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CheckNo", DbType="NVarChar(16)")]
		public string CheckNo
		{
			get
			{
				return this._CheckNo;
			}
			set
			{
				if ((this._CheckNo != value))
				{
					this.SendPropertyChanging();
					this._CheckNo = value;
					this.SendPropertyChanged("CheckNo");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PaymentAmount", DbType="Decimal(9,2)")]
		public System.Nullable<decimal> PaymentAmount
		{
			get
			{
				return this._PaymentAmount;
			}
			set
			{
				if ((this._PaymentAmount != value))
				{
					this.SendPropertyChanging();
					this._PaymentAmount = value;
					this.SendPropertyChanged("PaymentAmount");
					// Keeps BalanceDue current for bound views after each payment change.
					this.OnPaymentAmountChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductOrderDate", DbType="DateTime NOT NULL")]
		public System.DateTime ProductOrderDate
		{
			get
			{
				return this._ProductOrderDate;
			}
			set
			{
				if ((this._ProductOrderDate != value))
				{
					this.SendPropertyChanging();
					this._ProductOrderDate = value;
					this.SendPropertyChanged("ProductOrderDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsMarkedForDeletion", DbType="Bit NOT NULL")]
		public bool IsMarkedForDeletion
		{
			get
			{
				return this._IsMarkedForDeletion;
			}
			set
			{
				if ((this._IsMarkedForDeletion != value))
				{
					this.SendPropertyChanging();
					this._IsMarkedForDeletion = value;
					this.SendPropertyChanged("IsMarkedForDeletion");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Directship", DbType="Bit")]
		public System.Nullable<bool> Directship
		{
			get
			{
				return this._Directship;
			}
			set
			{
				if ((this._Directship != value))
				{
					this.SendPropertyChanging();
					this._Directship = value;
					this.SendPropertyChanged("Directship");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingName", DbType="NVarChar(128)")]
		public string ShippingName
		{
			get
			{
				return this._ShippingName;
			}
			set
			{
				if ((this._ShippingName != value))
				{
					this.SendPropertyChanging();
					this._ShippingName = value;
					this.SendPropertyChanged("ShippingName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingAddress", DbType="NVarChar(128)")]
		public string ShippingAddress
		{
			get
			{
				return this._ShippingAddress;
			}
			set
			{
				if ((this._ShippingAddress != value))
				{
					this.SendPropertyChanging();
					this._ShippingAddress = value;
					this.SendPropertyChanged("ShippingAddress");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingCity", DbType="NVarChar(128)")]
		public string ShippingCity
		{
			get
			{
				return this._ShippingCity;
			}
			set
			{
				if ((this._ShippingCity != value))
				{
					this.SendPropertyChanging();
					this._ShippingCity = value;
					this.SendPropertyChanged("ShippingCity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingZipCode", DbType="NVarChar(12)")]
		public string ShippingZipCode
		{
			get
			{
				return this._ShippingZipCode;
			}
			set
			{
				if ((this._ShippingZipCode != value))
				{
					this.SendPropertyChanging();
					this._ShippingZipCode = value;
					this.SendPropertyChanged("ShippingZipCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingState", DbType="NVarChar(64)")]
		public string ShippingState
		{
			get
			{
				return this._ShippingState;
			}
			set
			{
				if ((this._ShippingState != value))
				{
					this.SendPropertyChanging();
					this._ShippingState = value;
					this.SendPropertyChanged("ShippingState");
				}
			}
		}
		
		/// <summary>
		/// Both keys are SubjectOrderID: each package row points back to this order's identity
		/// value.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SubjectOrder_OrderPackage", Storage="_OrderPackages", ThisKey="SubjectOrderID", OtherKey="SubjectOrderID")]
		public EntitySet<OrderPackage> OrderPackages
		{
			get
			{
				return this._OrderPackages;
			}
			set
			{
				// Assign replaces the contents of the existing set rather than the set object, so
				// the callbacks wired in the constructor remain in place.
				this._OrderPackages.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SubjectOrder_OrderSubjectOrderOption", Storage="_OrderSubjectOrderOptions", ThisKey="SubjectOrderID", OtherKey="SubjectOrderID")]
		public EntitySet<OrderSubjectOrderOption> OrderSubjectOrderOptions
		{
			get
			{
				return this._OrderSubjectOrderOptions;
			}
			set
			{
				this._OrderSubjectOrderOptions.Assign(value);
			}
		}
		
		/// <summary>
		/// IsForeignKey marks this side as the one that stores SubjectID.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Subject_SubjectOrder", Storage="_Subject", ThisKey="SubjectID", OtherKey="SubjectID", IsForeignKey=true)]
		public Subject Subject
		{
			get
			{
				return this._Subject.Entity;
			}
			set
			{
				Subject previousValue = this._Subject.Entity;
				// Runs when the target differs, or when nothing has been loaded or assigned yet,
				// so even a first assignment of null is recorded.
				if (((previousValue != value) 
							|| (this._Subject.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Entity is cleared before the old subject's collection drops this order,
						// so any null assignment coming back from that side finds no change and
						// stops there.
						this._Subject.Entity = null;
						previousValue.SubjectOrders.Remove(this);
					}
					this._Subject.Entity = value;
					if ((value != null))
					{
						// Adding to the new subject's collection keeps the reverse side
						// consistent; the key is then copied from it, so a subject with SubjectID
						// 12 leaves _SubjectID at 12.
						value.SubjectOrders.Add(this);
						this._SubjectID = value.SubjectID;
					}
					else
					{
						// Detaching from every subject resets the key to 0.
						this._SubjectID = default(int);
					}
					this.SendPropertyChanged("Subject");
				}
			}
		}

		
		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;

		
		/// <summary>
		/// Called before every mutation, including child attach and detach, so the change tracker
		/// records the original state of this order.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new args object carries each property name; nothing is raised when no handler is
		/// attached.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region Children

		/// <summary>
		/// EntitySet calls this when a package is added; setting the package's SubjectOrder links
		/// it to this order for the key and the reverse side.
		/// </summary>
		private void attach_OrderPackages(OrderPackage entity)
		{
			this.SendPropertyChanging();
			entity.SubjectOrder = this;
		}
		
		/// <summary>
		/// EntitySet calls this when a package is removed; the package's SubjectOrder is cleared.
		/// </summary>
		private void detach_OrderPackages(OrderPackage entity)
		{
			this.SendPropertyChanging();
			entity.SubjectOrder = null;
		}
		
		/// <summary>
		/// Same linking as for packages, applied to order options added to the set.
		/// </summary>
		private void attach_OrderSubjectOrderOptions(OrderSubjectOrderOption entity)
		{
			this.SendPropertyChanging();
			entity.SubjectOrder = this;
		}
		
		private void detach_OrderSubjectOrderOptions(OrderSubjectOrderOption entity)
		{
			this.SendPropertyChanging();
			entity.SubjectOrder = null;
		}

		#endregion

        /// <summary>
        /// Not mapped. Package resolution and tax rates come from this catalog; when it is null,
        /// the package lists skip resolution, and AddOrderPackage fills it from the product package
        /// it is given.
        /// </summary>
        internal FlowCatalog FlowCatalog { get; set; }

        /// <summary>
        /// On first read, wraps every row in OrderPackages. With a catalog present, each package is
        /// matched to a catalog package by guid first, then by description, and gets the catalog's
        /// tax rate. A package with no match in the catalog ends up with a null ProductPackage.
        /// </summary>
        public FlowObservableCollection<OrderPackage> OrderPackageList
        {
            get
            {
                if ( _orderPackageList == null)
                {
                    _orderPackageList = new FlowObservableCollection<OrderPackage>(OrderPackages);
                    if (FlowCatalog != null)
                    {
                        foreach (OrderPackage orderPackage in _orderPackageList)
                        {
                            ProductPackage productPackage = FlowCatalog.ProductPackageList.FirstOrDefault(pp => pp.ProductPackageGuid == orderPackage.ProductPackageGuid);
                            if (productPackage == null)
                            {
                                // Fallback by description: when a package's guid is missing from
                                // the catalog but a package with the same description exists, the
                                // package adopts that guid.
                                productPackage = FlowCatalog.ProductPackageList.FirstOrDefault(pp => pp.ProductPackageDesc == orderPackage.ProductPackageDesc);
                                if (productPackage != null)
                                {
                                    orderPackage.ProductPackageGuid = productPackage.ProductPackageGuid;
                                    // Persists the adopted guid at once through the subject's data
                                    // context, together with anything else pending there; Subject
                                    // must be set for this read.
                                    Subject.FlowProjectDataContext.SubmitChanges();
                                }
                            }
                            orderPackage.ProductPackage = productPackage;
                            orderPackage.TaxFactor = FlowCatalog.TaxRate;

                        }
                    }
                    // The handler is attached only to a freshly built list; a list passed in
                    // through the setter gets no handler.
                    _orderPackageList.CollectionChanged += OrderPackageList_CollectionChanged;
                }
                return _orderPackageList;
            }
            internal set
            {
                // Assigning null drops the cache so the next read rebuilds it, as
                // RemoveOrderPackage does. Any assignment raises OrderPackageList.
                _orderPackageList = value;
                SendPropertyChanged("OrderPackageList");
            }
        }

        /// <summary>
        /// Builds a separate list holding only non-online packages that have no order history. The
        /// list stays empty when FlowCatalog is null, even if such packages exist.
        /// </summary>
        public FlowObservableCollection<OrderPackage> NewOrderPackageList
        {
            get
            {
                if (_newOrderPackageList == null)
                {
                    _newOrderPackageList = new FlowObservableCollection<OrderPackage>();
                    if (FlowCatalog != null)
                    {
                        foreach (OrderPackage orderPackage in OrderPackages.Where(op => !op.IsOnlineOrder))
                        {
                            // A null history collection counts the same as an empty one, so the
                            // package is treated as new.
                            if (orderPackage.OrderHistories == null || orderPackage.OrderHistories.Count < 1)
                            {
                                ProductPackage productPackage = FlowCatalog.ProductPackageList.FirstOrDefault(pp => pp.ProductPackageGuid == orderPackage.ProductPackageGuid);
                                if (productPackage == null)
                                {
                                    productPackage = FlowCatalog.ProductPackageList.FirstOrDefault(pp => pp.ProductPackageDesc == orderPackage.ProductPackageDesc);
                                    if (productPackage != null)
                                    {
                                        orderPackage.ProductPackageGuid = productPackage.ProductPackageGuid;
                                        Subject.FlowProjectDataContext.SubmitChanges();
                                    }
                                }
                                // Resolution matches OrderPackageList: guid first, description
                                // second, with the catalog's tax rate applied.
                                orderPackage.ProductPackage = productPackage;
                                orderPackage.TaxFactor = FlowCatalog.TaxRate;
                                _newOrderPackageList.Add(orderPackage);
                            }
                        }
                    }
                    _newOrderPackageList.CollectionChanged += NewOrderPackageList_CollectionChanged;
                }
                return _newOrderPackageList;
            }
            internal set
            {
                _newOrderPackageList = value;
                SendPropertyChanged("NewOrderPackageList");
            }
        }

        /// <summary>
        /// Unlike the package lists, options are resolved through the subject's project catalog
        /// rather than the FlowCatalog property, so Subject and that whole chain must be non-null.
        /// </summary>
        public FlowObservableCollection<OrderSubjectOrderOption> OrderSubjectOrderOptionList
        {
            get
            {
                if (_orderSubjectOrderOptionList == null)
                {
                    _orderSubjectOrderOptionList = new FlowObservableCollection<OrderSubjectOrderOption>();
                    foreach (OrderSubjectOrderOption oio in OrderSubjectOrderOptions.OrderBy(si => si.SubjectOrderID))
                    {
                        // Only options that lack a catalog option are looked up; an option already
                        // holding one keeps it.
                        if (oio.FlowCatalogOption == null)
                        {
                            if (Subject.FlowProjectDataContext.FlowProject.FlowCatalog.FlowCatalogSubjectOrderOptionList.Any(fco => fco.FlowCatalogOptionGuid == oio.FlowCatalogOptionGuid))
                            {
                                oio.FlowCatalogOption = Subject.FlowProjectDataContext.FlowProject.FlowCatalog.FlowCatalogSubjectOrderOptionList.First(fco => fco.FlowCatalogOptionGuid == oio.FlowCatalogOptionGuid);
                            }
                        }
                        // Options whose guid matches nothing in the project catalog stay in
                        // OrderSubjectOrderOptions but are left out of this list.
                        if (oio.FlowCatalogOption != null)
                        {
                            _orderSubjectOrderOptionList.Add(oio);
                        }
                    }
                }
                return _orderSubjectOrderOptionList;
            }
        }

        private void OrderPackageList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        private void NewOrderPackageList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Not computed here; OrderGrandTotal overwrites it on every read, and each write raises
        /// OrderSubTotal.
        /// </summary>
        public decimal OrderSubTotal
        {
            get {
                return _orderSubTotal;
            }
            set {
                _orderSubTotal = value;
                SendPropertyChanged("OrderSubTotal");
            }
        }

        /// <summary>
        /// Package lines count price times Qty, while order options and image options count once
        /// each. Example: a package with Qty 2, ExpandedPrice 10 and TaxedExpandedPrice 10.80, plus
        /// one option at 5 taxed to 5.40, gives a grand total of 27.00, a subtotal of 25 and a
        /// TaxTotal of 2.00. Reading this property builds OrderPackageList if needed and raises
        /// several notifications.
        /// </summary>
        public decimal OrderGrandTotal
        {
            get
            {
                decimal grandTotal = OrderPackageList.Sum(op => op.TaxedExpandedPrice * op.Qty);
                // The subtotal is written through the property, so OrderSubTotal PropertyChanged
                // fires on this write and again on each later addition.
                OrderSubTotal = OrderPackageList.Sum(op => op.ExpandedPrice * op.Qty);
                if (OrderSubjectOrderOptions.Count > 0)
                {
                    grandTotal += OrderSubjectOrderOptions.Sum(oio => oio.TaxedExpandedPrice);
                    OrderSubTotal += OrderSubjectOrderOptions.Sum(oio => oio.ExpandedPrice);
                }
                if (Subject != null)
                {
                    // Image options on every image of the subject count toward the order, not only
                    // those tied to a package.
                    foreach (SubjectImage subjectImage in Subject.SubjectImages)
                    {
                        if (subjectImage.OrderImageOptions.Count > 0)
                        {
                            grandTotal += subjectImage.OrderImageOptions.Sum(oio => oio.TaxedExpandedPrice);
                            OrderSubTotal += subjectImage.OrderImageOptions.Sum(oio => oio.ExpandedPrice);
                        }
                    }
                }
                // Tax is never summed on its own; it is the gap between the taxed and untaxed
                // totals.
                TaxTotal = grandTotal - OrderSubTotal;
                return grandTotal;
            }
        }

        /// <summary>
        /// Shared NLog logger for the warnings and merge trace in this class.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Computes nothing itself; listeners that react to these notifications re-read
        /// OrderGrandTotal, which recalculates everything.
        /// </summary>
        public void ReCalculateGrandTotal()
        {
            SendPropertyChanged("OrderGrandTotal");
            SendPropertyChanged("BalanceDue");
        }

        /// <summary>
        /// Written by OrderGrandTotal as a side effect; assigning it directly is overwritten on the
        /// next total read.
        /// </summary>
        public decimal TaxTotal
        {
            get
            {
                return _taxTotal;
            }
            set
            {
                _taxTotal = value;
                SendPropertyChanged("TaxTotal");
            }
        }

        /// <summary>
        /// Example: a grand total of 27.00 with PaymentAmount 20 gives 7.00; a null payment gives
        /// 27.00. An overpayment yields a negative balance.
        /// </summary>
        public decimal BalanceDue
        {
            get
            {
                return OrderGrandTotal - (PaymentAmount.HasValue ? PaymentAmount.Value : 0);
            }
        }

        /// <summary>
        /// A lifted nullable comparison, so a null PaymentMethodID gives false.
        /// </summary>
        public bool PaidByCreditCard
        {
            get
            {
                return (PaymentMethodID == (int)CheckoutPaymentMethodIDValues.CreditCardNow);
            }
        }

        public bool PaidByCheck
        {
            get
            {
                return (PaymentMethodID == (int)CheckoutPaymentMethodIDValues.Check);
            }
        }

        /// <summary>
        /// Creates an unsaved order for a subject: the date is set to now and the payment starts at
        /// 0, so BalanceDue equals the grand total. SubjectID can be set directly because the
        /// Subject reference has not been assigned yet.
        /// </summary>
        public SubjectOrder(FlowCatalog flowCatalog, int subjectID):this()
        {
            FlowCatalog = flowCatalog;
            SubjectID = subjectID;
            ProductOrderDate = DateTime.Now;
            PaymentAmount = 0;
            // Reading the property builds the cached list and attaches its handler now; a new
            // order has no packages, so nothing is resolved.
            var orderPackages = OrderPackageList;
        }

        /// <summary>
        /// Non-nullable view of Directship for binding: null reads as false, and writes go through
        /// Directship, so notifications name Directship rather than Directshipment.
        /// </summary>
        public bool Directshipment
        {
            get
            {
                if (!Directship.HasValue)
                    return false;
                return Directship.Value;
            }
            set
            {
                Directship = value;
            }
        }

        /// <summary>
        /// Convenience overload: no image type and no image; AddOrderPackage may still replace
        /// these choices.
        /// </summary>
        internal void AddOrderPackage(ProductPackage productPackage)
        {
            AddOrderPackage(productPackage, "", null);
        }

        /// <summary>
        /// Image choice: with the AlwaysAssignPackageToPrimary preference set, the package uses
        /// "Primary" and no specific image. A subject with no images gets no image. When the
        /// primary image is suppressed, the first unsuppressed image is used with an empty image
        /// type. Otherwise the caller's values stand.
        /// </summary>
        internal OrderPackage AddOrderPackage(ProductPackage productPackage, string PackageImageType, SubjectImage subImage)
        {
            if (Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Capture.AlwaysAssignPackageToPrimary)
            {
                PackageImageType = "Primary";
                subImage = null;
            }
            else if (Subject.SubjectImages.Count == 0)
            {
                subImage = null;
            }
            else
            { // check primary image to ensure it is valid
                if (Subject.PrimaryImage != null && Subject.PrimaryImage.IsSuppressed == true)
                {
                    if (Subject.SubjectImages.Any(p => p.IsSuppressed == false))
                    {
                        subImage = Subject.SubjectImages.FirstOrDefault(si => !si.IsSuppressed);
                        if (subImage != null)
                        {
                            PackageImageType = "";
                        }
                    }
                }
            }

            // The package is built with this order before it is added to OrderPackages below.
            var orderPackage = new OrderPackage(productPackage, this, PackageImageType, subImage, null);
            try
            {
                // When the first node of the first product has an image with a green screen
                // background, every product in the package takes that background.
                if (((orderPackage.OrderProducts.Count > 0 && orderPackage.OrderProducts[0].OrderProductNodes[0].SubjectImage != null))
                   && ((orderPackage.OrderProducts[0].OrderProductNodes[0].SubjectImage.GreenScreenBackground != null)))
                {
                    foreach (OrderProduct op in orderPackage.OrderProducts)
                    {
                        op.GreenScreenBackground = orderPackage.OrderProducts[0].OrderProductNodes[0].SubjectImage.GreenScreenBackground;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in the green screen copy, such as a first product with no nodes, is
                // only logged, so the package is still added.
                logger.WarnException("Ignoring a caught exception while adding order package: ", e);
            }
            // For direct shipment, a new package copies the shipping details of the first
            // non-online package; if no such package exists, it keeps its own values.
            if (Directship == true)
            {
                var existingOrderPackage = OrderPackages.FirstOrDefault(op => !op.IsOnlineOrder);
                if (existingOrderPackage != null)
                {
                    orderPackage.ShipmentType = existingOrderPackage.ShipmentType;
                    orderPackage.ShippingFirstName = existingOrderPackage.ShippingFirstName;
                    orderPackage.ShippingAddress = existingOrderPackage.ShippingAddress;
                    orderPackage.ShippingCity = existingOrderPackage.ShippingCity;
                    orderPackage.ShippingState = existingOrderPackage.ShippingState;
                    orderPackage.ShippingZip = existingOrderPackage.ShippingZip;
                }
            }

            orderPackage.AddDate = DateTime.Now;
            // Adding to the set calls attach_OrderPackages. The cache is then dropped so the next
            // OrderPackageList read includes the new package.
            OrderPackages.Add(orderPackage);
            _orderPackageList = null;
            // The fallback catalog is needed because the next line reads its tax rate.
            if (FlowCatalog ==null)
            {
                FlowCatalog = productPackage.FlowCatalog;
            }
            orderPackage.TaxFactor = FlowCatalog.TaxRate;

            // Totals and the package set are re-announced so bound views pick up the new line.
            SendPropertyChanged("OrderGrandTotal");
            SendPropertyChanged("BalanceDue");
            SendPropertyChanged("OrderPackages");

            return orderPackage;
        }

        /// <summary>
        /// Raises the total and package notifications and drops the package cache, which the next
        /// OrderPackageList read rebuilds and re-resolves against the catalog.
        /// </summary>
        public void RefreshOrderDetails()
        {
            SendPropertyChanged("OrderGrandTotal");
            SendPropertyChanged("BalanceDue");
            SendPropertyChanged("OrderPackages");
            _orderPackageList = null;
        }

        /// <summary>
        /// The duplication is done by the package; this order only re-announces the totals that
        /// change.
        /// </summary>
        internal void DuplicateOrderPackage(OrderPackage orderPackage)
        {
            orderPackage.Duplicate();
            SendPropertyChanged("OrderGrandTotal");
            SendPropertyChanged("BalanceDue");
        }

        /// <summary>
        /// The order of steps matters. Pending changes are submitted first, then order history is
        /// removed and submitted, and only then are the products removed and the package queued for
        /// deletion. The package leaves the database through DeleteOnSubmit; this method does not
        /// call Remove on OrderPackages itself.
        /// </summary>
        internal void RemoveOrderPackage(OrderPackage orderPackage, FlowProjectDataContext flowProjectDataContext)
        {
            flowProjectDataContext.SubmitChanges();
            orderPackage.RemoveOrderHistory(flowProjectDataContext);
            flowProjectDataContext.SubmitChanges();
            orderPackage.RemovePackageProducts(flowProjectDataContext);
            flowProjectDataContext.OrderPackages.DeleteOnSubmit(orderPackage);
            // The cache is dropped only if it holds this package; assigning through the setter
            // also raises OrderPackageList.
            if (_orderPackageList != null && _orderPackageList.Contains(orderPackage))
            {
                OrderPackageList = null;
            }

            // Add DeletedOrderPackage
            if (!flowProjectDataContext.DeletedOrderPackages.Any(dop => dop.OrderPackageID == orderPackage.OrderPackageID &&
                                                                        dop.AddDate == orderPackage.AddDate))
            {
                // A deletion record is added unless the table already has one with the same
                // package ID and add date, so removing the same package again adds no duplicate.
                DeletedOrderPackage doP = new DeletedOrderPackage();
                doP.DeleteDate = DateTime.Now;
                doP.OrderPackageID = orderPackage.OrderPackageID;
                doP.AddDate = orderPackage.AddDate;
                flowProjectDataContext.DeletedOrderPackages.InsertOnSubmit(doP);
            }

            // One final submit persists the product removal, the package deletion and the deletion
            // record together.
            flowProjectDataContext.SubmitChanges();
            SendPropertyChanged("OrderGrandTotal");
            SendPropertyChanged("BalanceDue");
        }


        /// <summary>
        /// Each package in the cached list performs its own replacement; the list is built first if
        /// it has not been.
        /// </summary>
        internal void ReplaceUnassignedImage(SubjectImage deletionImage, SubjectImage replacementImage)
        {
            foreach (OrderPackage orderPackage in OrderPackageList)
            {
                orderPackage.ReplaceUnassignedImage(deletionImage, replacementImage);
            }
        }

        /// <summary>
        /// Builds exactly one Product element, with quantity 1, for a catalog product chosen by
        /// primary key. Image nodes get the default image name, and each option group with a key
        /// gets its default option. First throws if the product key is absent or a group has no
        /// default option.
        /// </summary>
        internal List<System.Xml.Linq.XElement> GetOrderXml(int productPrimaryKey, string defaultImageName, NordaTiaCatalog nordaTiaCatalog)
        {
            var xElements = new List<System.Xml.Linq.XElement>();

            var iqProduct = nordaTiaCatalog.ProductList.First(s => s.PrimaryKey == productPrimaryKey);

            var productElement = new System.Xml.Linq.XElement("Product");
            productElement.Add(new System.Xml.Linq.XAttribute("productFK", iqProduct.PrimaryKey));
            productElement.Add(new System.Xml.Linq.XAttribute("product-ref", iqProduct.ResourceURL));
            productElement.Add(new System.Xml.Linq.XAttribute("quantity", 1));

            foreach (var productNode in iqProduct.ProductNodeList)
            {
                // Nodes whose type text is "hidden" or "none" produce no Node element.
                if ((productNode.NodeType.ToString() != "hidden") && (productNode.NodeType.ToString() != "none"))
                {
                    productElement.Add(GetNodeXElement(productNode, defaultImageName));
                }
            }

            foreach (var optionGroup in iqProduct.NordaTiaOptionGroups.Where(o => o.PrimaryKey.HasValue))
            {
                var optionGroupElement = new System.Xml.Linq.XElement("Option");
                optionGroupElement.Add(new System.Xml.Linq.XAttribute("optionFK", optionGroup.PrimaryKey));
                optionGroupElement.Add(new System.Xml.Linq.XAttribute("option-group-ref", optionGroup.ResourceURL));
                // The option reference joins the group URL, "/option/" and the default option's
                // key: group URL G with default key 12 gives "G/option/12".
                optionGroupElement.Add(new System.Xml.Linq.XAttribute("option-ref", optionGroup.ResourceURL + "/option/" + optionGroup.NordaTiaOptions.First(o=>o.IsDefault==true).PrimaryKey));
                productElement.Add(optionGroupElement);
            }
            xElements.Add(productElement);

            return xElements;
        }

        /// <summary>
        /// Builds one Node element for a catalog product node. The node key is zero-padded to eight
        /// characters (42 becomes "00000042"), and type is the lower-cased enum name. Image and
        /// Text nodes carry zero crop and orientation values; other types carry empty strings.
        /// </summary>
        private System.Xml.Linq.XElement GetNodeXElement(NordaTiaProductNode orderProductNode,string defaultImageName)
        {
            var nodeElement = new System.Xml.Linq.XElement("Node");
            AddNewXAttribute(nodeElement, "nodeFK", orderProductNode.PrimaryKey.ToString().PadLeft(8, '0'));
            AddNewXAttribute(nodeElement, "node-ref", orderProductNode.ResourceURL);
            switch (orderProductNode.NodeType)
            {
                case NordaTiaProductNodeType.Image:
                    AddNewXAttribute(nodeElement, "imageFileName", defaultImageName);
                    AddNewXAttribute(nodeElement, "type", orderProductNode.NodeType.ToString().ToLower());
                    AddNewXAttribute(nodeElement, "title", "");
                    AddNewXAttribute(nodeElement, "imageSourcePath", "");
                    AddNewXAttribute(nodeElement, "cropX", 0);
                    AddNewXAttribute(nodeElement, "cropY", 0);
                    AddNewXAttribute(nodeElement, "cropWidth", 0);
                    AddNewXAttribute(nodeElement, "cropHeight", 0);
                    AddNewXAttribute(nodeElement, "orientation", 0);
                    break;
                case NordaTiaProductNodeType.Text:
                    AddNewXAttribute(nodeElement, "imageFileName", "");
                    AddNewXAttribute(nodeElement, "type", orderProductNode.NodeType.ToString().ToLower());
                    AddNewXAttribute(nodeElement, "title", "");
                    AddNewXAttribute(nodeElement, "imageSourcePath", "");
                    AddNewXAttribute(nodeElement, "cropX", 0);
                    AddNewXAttribute(nodeElement, "cropY", 0);
                    AddNewXAttribute(nodeElement, "cropWidth", 0);
                    AddNewXAttribute(nodeElement, "cropHeight", 0);
                    AddNewXAttribute(nodeElement, "orientation", 0);
                    break;
                default:
                    AddNewXAttribute(nodeElement, "imageFileName", "");
                    AddNewXAttribute(nodeElement, "type", orderProductNode.NodeType.ToString().ToLower());
                    AddNewXAttribute(nodeElement, "title", "");
                    AddNewXAttribute(nodeElement, "imageSourcePath", "");
                    AddNewXAttribute(nodeElement, "cropX", "");
                    AddNewXAttribute(nodeElement, "cropY", "");
                    AddNewXAttribute(nodeElement, "cropWidth", "");
                    AddNewXAttribute(nodeElement, "cropHeight", "");
                    AddNewXAttribute(nodeElement, "orientation", "");
                    break;
            }
            return nodeElement;
        }
        
        /// <summary>
        /// XAttribute rejects a null value, so null becomes an empty string here.
        /// </summary>
        private void AddNewXAttribute(System.Xml.Linq.XElement element, System.Xml.Linq.XName xName, object value)
        {
            element.Add(new System.Xml.Linq.XAttribute(xName, (value==null)?"":value));
        }

        /// <summary>
        /// Walks OrderPackageList in its own order and keeps only packages contained in
        /// applicableOrderPackages. Each product becomes one Product element with its nodes and
        /// keyed options; a product's missing resource URL is first looked up in the catalog by its
        /// NordaTia product key.
        /// </summary>
        internal List<System.Xml.Linq.XElement> GetOrderXml(List<OrderPackage> applicableOrderPackages, bool renderGreenScreen, bool useOriginalFileNames)
        {
            var xElements = new List<System.Xml.Linq.XElement>();
            foreach (OrderPackage op in OrderPackageList)
            {
                if (applicableOrderPackages.Contains(op))
                {
                    foreach (OrderProduct orderProduct in op.OrderProductList)
                    {
                        if (orderProduct.OrderProductResourceURL == null)
                        {
                            // When several catalog products share the key, the first one supplies
                            // the URL.
                            var iqProduct = FlowCatalog.NordaTiaCatalog.NordaTiaProducts.Where(iqp => iqp.PrimaryKey == orderProduct.NordaTiaProductPk);
                            if (iqProduct.Count() > 0)
                            {
                                orderProduct.UpdateResourceURL(iqProduct.First());
                            }
                        }
                        // Products with no resource URL, or whose resource URL contains
                        // "not found", are left out of the order.
                        if (orderProduct.OrderProductResourceURL != null && orderProduct.OrderProductResourceURL.Contains("not found") == false)
                        {
                            var productElement = new System.Xml.Linq.XElement("Product");
                            productElement.Add(new System.Xml.Linq.XAttribute("productFK", orderProduct.NordaTiaProductPkPadded));
                            productElement.Add(new System.Xml.Linq.XAttribute("product-ref", orderProduct.OrderProductResourceURL));
                            if ((orderProduct.Quantity.HasValue == false) )
                            {
                                // Quantity is read with .Value right after this call, so it throws
                                // if the quantity is still null afterwards.
                                FlowCatalog.VerifyOrderProductQuantity(op.ProductPackageGuid, orderProduct);
                            }

                            productElement.Add(new System.Xml.Linq.XAttribute("quantity", orderProduct.Quantity.Value));
                            foreach (var orderProductNode in orderProduct.OrderProductNodeList)
                            {
                                // Uses the stored node type text to skip "hidden" and "none"
                                // nodes, the same rule as for catalog products.
                                if ((orderProductNode.NordaTiaProductNodeTypeText != "hidden") && (orderProductNode.NordaTiaProductNodeTypeText != "none"))
                                {
                                    productElement.Add(orderProductNode.GetNodeXElement(renderGreenScreen, useOriginalFileNames));
                                }
                            }

                            // Options without a NordaTia key produce no Option element.
                            foreach (var orderProductOption in orderProduct.OrderProductOptionList.Where(o=>o.NordaTiaOptionPk.HasValue))
                            {
                                var orderProductOptionElement = new System.Xml.Linq.XElement("Option");
                                orderProductOptionElement.Add(new System.Xml.Linq.XAttribute("optionFK", orderProductOption.NordaTiaOptionPkPadded));
                                orderProductOptionElement.Add(new System.Xml.Linq.XAttribute("option-group-ref", orderProductOption.OptionGroupResourceURL));
                                orderProductOptionElement.Add(new System.Xml.Linq.XAttribute("option-ref", orderProductOption.OptionGroupResourceURL + "/option/" + orderProductOption.NordaTiaOptionPk));
                                productElement.Add(orderProductOptionElement);
                            }
                            xElements.Add(productElement);
                        }
                    }
                }
            }
            return xElements;
        }

        /// <summary>
        /// Every assignment, even one that repeats the same value, creates a new SubjectOrderGuid
        /// and stamps it on every package in OrderPackageList, building that list if needed.
        /// </summary>
        internal Guid SubjectGuid
        {
            get { return _subjectGuid; }
            set
            {
                _subjectGuid = value;
                SubjectOrderGuid = Guid.NewGuid();
                foreach (OrderPackage orderPackage in OrderPackageList)
                {
                    orderPackage.SubjectOrderGuid = SubjectOrderGuid;
                }
            }
        }

        /// <summary>
        /// Not mapped; it is only set through the SubjectGuid setter.
        /// </summary>
        internal Guid SubjectOrderGuid { get; private set; }

        /// <summary>
        /// Copies only the payment fields and the order date. Packages, options, shipping fields,
        /// subject and ID are left out, and the clone belongs to no data context.
        /// </summary>
        internal SubjectOrder Clone()
        {
            var clone = new SubjectOrder
            {
                PaymentMethodID = this.PaymentMethodID,
                CreditCardTypeDesc = this.CreditCardTypeDesc,
                CheckNo = this.CheckNo,
                PaymentAmount = this.PaymentAmount,
                ProductOrderDate = this.ProductOrderDate
            };
            return clone;
        }
        /// <summary>
        /// Runs only when the other subject has an order with at least one package; its payment and
        /// shipping header fields overwrite this order's. Options are matched by DateAdded, and
        /// unmatched ones are cloned in. Packages are matched by description plus add date. A newer
        /// source package updates the match and is skipped; any other package, matched or not,
        /// continues to the clone path below.
        /// </summary>
        internal void Merge(Subject subject, FlowCatalog flowCatalog, FlowProjectDataContext flowProjectDataContext)
        {
            logger.Info("Merging Order");
            if (subject.SubjectOrder != null && subject.SubjectOrder.OrderPackages.Count > 0)
            {
                this.PaymentMethodID = subject.SubjectOrder.PaymentMethodID;
                this.CreditCardTypeDesc = subject.SubjectOrder.CreditCardTypeDesc;
                this.CheckNo = subject.SubjectOrder.CheckNo;
                this.PaymentAmount = subject.SubjectOrder.PaymentAmount;
                this.ProductOrderDate = subject.SubjectOrder.ProductOrderDate;
                this.Directship = subject.SubjectOrder.Directship;
                this.ShippingAddress = subject.SubjectOrder.ShippingAddress;
                this.ShippingCity = subject.SubjectOrder.ShippingCity;
                this.ShippingName = subject.SubjectOrder.ShippingName;
                this.ShippingState = subject.SubjectOrder.ShippingState;
                this.ShippingZipCode = subject.SubjectOrder.ShippingZipCode;
                foreach (OrderSubjectOrderOption sourceOption in subject.SubjectOrder.OrderSubjectOrderOptions)
                {
                    // DateAdded alone identifies an option here, so two options added at the same
                    // instant count as one.
                    if (this.OrderSubjectOrderOptions != null && this.OrderSubjectOrderOptions.Any(op => op.DateAdded == sourceOption.DateAdded))
                    {
                        logger.Info("Merging Order Option - it matches");
                    }
                    else
                    {
                        logger.Info("Merging Order Option - no match was found, adding new");
                        var rootOption = sourceOption.Clone();
                        if (this.FlowCatalog != null)
                        {
                            this.FlowCatalog.FlowMasterDataContext = this.Subject.FlowProjectDataContext.FlowMasterDataContext;
                        }
                        logger.Info("Merging Order Option - diverging quid check");
                        if (flowCatalog != null && !flowCatalog.FlowCatalogOptions.Any(p => p.FlowCatalogOptionGuid == rootOption.FlowCatalogOptionGuid))
                        {
                            logger.Info("Merging Order Option - diverging quid check - YUP");
                            var tempOption = flowCatalog.FlowCatalogOptions.FirstOrDefault(p => p.FlowCatalogOptionGuid == rootOption.FlowCatalogOptionGuid);
                            if (tempOption != null)
                            {
                                rootOption.FlowCatalogOptionGuid = tempOption.FlowCatalogOptionGuid;
                            }
                        }
                        logger.Info("Merging Order Option - adding an OrderOption");
                        if (this.OrderSubjectOrderOptions != null && !this.OrderSubjectOrderOptions.Any(op => op.DateAdded == rootOption.DateAdded))
                        {
                            logger.Info("Merging Order Option - adding an OrderOption- YUP");
                            this.OrderSubjectOrderOptions.Add(rootOption);
                        }
                    }
                }
                // Processing in SubjectOrderID then OrderPackageID order makes packages earlier in
                // that order decide the direct-ship details adopted below.
                foreach (OrderPackage sourcePackage in subject.SubjectOrder.OrderPackages.OrderBy(sop => sop.SubjectOrderID).ThenBy(sop => sop.OrderPackageID))
                {
                    if (sourcePackage.SubjectOrderID == 25)
                    {
                        logger.Info("yoyo");
                    }

                    logger.Info("Merging Order - Source package = " + sourcePackage.ProductPackageDesc);
                    logger.Info("Merging Order - first lets see if this incoming package matches an existing one");
                    if (this.OrderPackages != null && this.OrderPackages.Any(op => ((op.ProductPackageDesc == sourcePackage.ProductPackageDesc) && (op.AddDate == sourcePackage.AddDate))))
                    {
                        logger.Info("Merging Order - it matches");
                        var baseOrder = this.OrderPackages.First(op => ((op.ProductPackageDesc == sourcePackage.ProductPackageDesc) && (op.AddDate == sourcePackage.AddDate)));
                        // A lifted comparison with a null ModifyDate yields false, so the first
                        // clause covers a base with no date. A base with no date and a dated
                        // source updates; when both are null nothing is updated; a base older than
                        // the source updates.
                        if ((baseOrder.ModifyDate == null && sourcePackage.ModifyDate != null) || (baseOrder.ModifyDate < sourcePackage.ModifyDate))
                        {
                            baseOrder.IQOrderDate = sourcePackage.IQOrderDate;
                            baseOrder.IQOrderID = sourcePackage.IQOrderID;
                            baseOrder.WebOrderID = sourcePackage.WebOrderID;
                            baseOrder.WebOrderDate = sourcePackage.WebOrderDate;
                            baseOrder.WebOrderAuthorizationToken = sourcePackage.WebOrderAuthorizationToken;
                            baseOrder.IsALaCarte = sourcePackage.IsALaCarte;
                            baseOrder.IsOnlineOrder = sourcePackage.IsOnlineOrder;
                            baseOrder.LabOrderDate = sourcePackage.LabOrderDate;
                            baseOrder.LabOrderID = sourcePackage.LabOrderID;
                            baseOrder.ModifyDate = sourcePackage.ModifyDate;
                            baseOrder.ShipmentType = sourcePackage.ShipmentType;
                            baseOrder.ShippingAddress = sourcePackage.ShippingAddress;
                            baseOrder.ShippingCity = sourcePackage.ShippingCity;
                            baseOrder.ShippingCountry = sourcePackage.ShippingCountry;
                            baseOrder.ShippingFirstName = sourcePackage.ShippingFirstName;
                            baseOrder.ShippingLastName = sourcePackage.ShippingLastName;
                            baseOrder.ShippingState = sourcePackage.ShippingState;
                            baseOrder.ShippingZip = sourcePackage.ShippingZip;
                            baseOrder.Notes = sourcePackage.Notes;
                            baseOrder.Units = sourcePackage.Units;
                            baseOrder.SubjectImageID = sourcePackage.SubjectImageID;
                            baseOrder.GreenScreenBackground = sourcePackage.GreenScreenBackground;
                            baseOrder.Qty = sourcePackage.Qty;
                            baseOrder.SYDEVEXExternalOrderID = sourcePackage.SYDEVEXExternalOrderID;
                            baseOrder.SYDEVEXOrderID = sourcePackage.SYDEVEXOrderID;
                            // Each updated package is submitted at once before the loop moves on.
                            flowProjectDataContext.SubmitChanges();
                            continue;
                        }
                    }

                    if (this.FlowCatalog != null)
                    {
                        // The catalog is pointed at the subject's master context; Subject must be
                        // non-null for this line.
                        this.FlowCatalog.FlowMasterDataContext = this.Subject.FlowProjectDataContext.FlowMasterDataContext;
                    }

                    logger.Info("Merging Order - no match was found, adding new");
                    var rootPackage = sourcePackage.Clone();

                    logger.Info("Merging Order - diverging quid check");
                    // When the target catalog lacks the cloned package's guid, the catalog package
                    // with the same description supplies it. Example: a source package "Basic"
                    // whose guid is unknown here adopts the guid of this catalog's "Basic"
                    // package.
                    if (flowCatalog != null && !flowCatalog.ProductPackages.Any(p => p.ProductPackageGuid == rootPackage.ProductPackageGuid))
                    {
                        logger.Info("Merging Order - diverging quid check - YUP");
                        var tempPackage = flowCatalog.ProductPackages.FirstOrDefault(p => p.ProductPackageDesc == rootPackage.ProductPackageDesc);
                        if (tempPackage != null)
                        {
                            rootPackage.ProductPackageGuid = tempPackage.ProductPackageGuid;
                        }
                    }
                    logger.Info("Merging Order - adding an OrderPackage");
                    // The clone is added only when no package with the same description and add
                    // date exists; a matched package that was not newer keeps its own fields.
                    if (this.OrderPackages != null && !this.OrderPackages.Any(op => ((op.ProductPackageDesc == rootPackage.ProductPackageDesc) && (op.AddDate == rootPackage.AddDate))))
                    {
                        logger.Info("Merging Order - adding an OrderPackage - YUP");
                        this.OrderPackages.Add(rootPackage);
                    }
                    else if (this.OrderPackages != null)
                    {
                        logger.Info("Merging Order - adding an OrderPackage - ELSE");
                        logger.Info("Merging Order - rootPackage: " + rootPackage.ProductPackageDesc + " - " + rootPackage.ProductPackageGuid.ToString());
                        // For a match that was not newer, only green screen backgrounds are
                        // copied, position by position, and only when the product counts are equal
                        // and the labels at a position agree.
                        var tempPackage = this.OrderPackages.First(op => op.AddDate == rootPackage.AddDate);
                        if (tempPackage == null || tempPackage.OrderProducts == null || tempPackage.OrderProducts.Count == 0)
                        {
                            logger.Info("Merging Order - adding an OrderPackage - cant find products");
                        }
                        if (tempPackage.OrderProducts.Count == rootPackage.OrderProducts.Count)
                        {
                            int i = 0;
                            foreach (var op in tempPackage.OrderProducts)
                            {
                                if(op.Label == rootPackage.OrderProducts[i].Label)
                                {
                                    op.GreenScreenBackground = rootPackage.OrderProducts[i].GreenScreenBackground;
                                }
                                i++;
                            }
                        }
                    }

                    if (rootPackage != null)
                    {
                        // Directship == false does not match null, so only an order explicitly not
                        // direct-shipped adopts the shipping details of an unlabbed "direct"
                        // package. The name joins the first and last name with a space.
                        if (!rootPackage.LabOrderID.HasValue && rootPackage.ShipmentType == "direct"
                            && this.Directship == false)
                        {
                            this.Directship = true;
                            this.ShippingAddress = rootPackage.ShippingAddress;
                            this.ShippingCity = rootPackage.ShippingCity;
                            this.ShippingName = rootPackage.ShippingFirstName + " " + rootPackage.ShippingLastName;
                            this.ShippingState = rootPackage.ShippingState;
                            this.ShippingZipCode = rootPackage.ShippingZip;
                        }
                    }
                }
                // Persists the header fields, the added options and packages, and any adopted
                // shipping details in one submit.
                flowProjectDataContext.SubmitChanges();
            }
        }


        /// <summary>
        /// Each catalog option is added at most once per order, checked by guid; a repeated call
        /// does nothing. The row is queued for insert but not submitted here, and the option cache
        /// is cleared and re-announced.
        /// </summary>
        internal void AddCatalogOption(FlowCatalogOption flowCatalogOption)
        {
            if (OrderSubjectOrderOptions.Count(oio => oio.FlowCatalogOptionGuid == flowCatalogOption.FlowCatalogOptionGuid) == 0)
            {
                var orderSubjectOrderOption = new OrderSubjectOrderOption(flowCatalogOption, this);
                orderSubjectOrderOption.TaxFactor = flowCatalogOption.FlowCatalog.TaxRate;
                orderSubjectOrderOption.FlowCatalogOption = flowCatalogOption;
                orderSubjectOrderOption.FlowCatalogOptionGuid = flowCatalogOption.FlowCatalogOptionGuid;
                orderSubjectOrderOption.DateAdded = DateTime.Now;
                OrderSubjectOrderOptions.Add(orderSubjectOrderOption);
                Subject.FlowProjectDataContext.OrderSubjectOrderOptions.InsertOnSubmit(orderSubjectOrderOption);
                _orderSubjectOrderOptionList = null;
                SendPropertyChanged("OrderSubjectOrderOptionList");
            }
        }

        /// <summary>
        /// Only options in this order's set are touched. Deletion goes through the subject's data
        /// context and is submitted at once; the option cache is then rebuilt on the next read.
        /// </summary>
        internal void RemoveCatalogOption(OrderSubjectOrderOption orderSubjectOrderOption)
        {
            if (OrderSubjectOrderOptions.Contains(orderSubjectOrderOption))
            {
                Subject.FlowProjectDataContext.OrderSubjectOrderOptions.DeleteOnSubmit(orderSubjectOrderOption);
                Subject.FlowProjectDataContext.SubmitChanges();
                _orderSubjectOrderOptionList = null;
                SendPropertyChanged("OrderSubjectOrderOptionList");
            }
        }


        /// <summary>
        /// Only re-announces the list; the cache is neither cleared nor rebuilt here.
        /// </summary>
        public void UpdateOrderPackages()
        {
            SendPropertyChanged("OrderPackageList");
        }
    }
}
