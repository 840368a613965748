namespace Flow.Schema.LinqModel.DataContext {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using Flow.Lib.Helpers;


	[Table()]
	public class OrderPackage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private int _OrderPackageID;

		private int _SubjectOrderID;

		private System.Guid _ProductPackageGuid;

		private string _ProductPackageDesc;

		private System.Nullable<System.DateTime> _AddDate;

		private bool _IsOnlineOrder;

		private System.Nullable<int> _IQOrderID;

		private System.Nullable<System.DateTime> _IQOrderDate;

		private string _ShippingFirstName;

		private string _ShippingLastName;

		private string _ShippingAddress;

		private string _ShippingCity;

		private string _ShippingState;

		private string _ShippingZip;

		private string _ShippingCountry;

		private string _ShipmentType;

		private System.Nullable<int> _LabOrderID;

		private System.Nullable<System.DateTime> _LabOrderDate;

		private System.Nullable<System.DateTime> _ModifyDate;

		private string _Notes;

		private System.Nullable<int> _WebOrderID;

		private System.Nullable<System.DateTime> _WebOrderDate;

		private bool _IsALaCarte;

		private string _WebOrderAuthorizationToken;

		private string _Units;

		private System.Nullable<int> _SubjectImageID;

		private string _GreenScreenBackground;

		private int _Qty;

		private string _SYDEVEXOrderID;

		private string _SYDEVEXExternalOrderID;

		private EntitySet<OrderHistory> _OrderHistories;

		private EntitySet<OrderProduct> _OrderProducts;

		private EntityRef<SubjectOrder> _SubjectOrder;

		public FlowObservableCollection<OrderProduct> _orderProductList;

		private decimal _taxRate;

		public OrderPackage()
		{
			this._OrderHistories = new EntitySet<OrderHistory>(new Action<OrderHistory>(this.attach_OrderHistories), new Action<OrderHistory>(this.detach_OrderHistories));
			this._OrderProducts = new EntitySet<OrderProduct>(new Action<OrderProduct>(this.attach_OrderProducts), new Action<OrderProduct>(this.detach_OrderProducts));
			this._SubjectOrder = default(EntityRef<SubjectOrder>);
		}

		[Column(Storage="_OrderPackageID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OrderPackageID
		{
			get
			{
				return this._OrderPackageID;
			}
			set
			{
				if ((this._OrderPackageID != value))
				{
					this.SendPropertyChanging();
					this._OrderPackageID = value;
					this.SendPropertyChanged("OrderPackageID");
				}
			}
		}

		[Column(Storage="_SubjectOrderID", DbType="Int NOT NULL")]
		public int SubjectOrderID
		{
			get
			{
				return this._SubjectOrderID;
			}
			set
			{
				if ((this._SubjectOrderID != value))
				{
					if (this._SubjectOrder.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SubjectOrderID = value;
					this.SendPropertyChanged("SubjectOrderID");
				}
			}
		}

		[Column(Storage="_ProductPackageGuid", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid ProductPackageGuid
		{
			get
			{
				return this._ProductPackageGuid;
			}
			set
			{
				if ((this._ProductPackageGuid != value))
				{
					this.SendPropertyChanging();
					this._ProductPackageGuid = value;
					this.SendPropertyChanged("ProductPackageGuid");
				}
			}
		}

		[Column(Storage="_ProductPackageDesc", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
		public string ProductPackageDesc
		{
			get
			{
				return this._ProductPackageDesc;
			}
			set
			{
				if ((this._ProductPackageDesc != value))
				{
					this.SendPropertyChanging();
					this._ProductPackageDesc = value;
					this.SendPropertyChanged("ProductPackageDesc");
				}
			}
		}

		[Column(Storage="_AddDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> AddDate
		{
			get
			{
				return this._AddDate;
			}
			set
			{
				if ((this._AddDate != value))
				{
					this.SendPropertyChanging();
					this._AddDate = value;
					this.SendPropertyChanged("AddDate");
				}
			}
		}

		[Column(Storage="_IsOnlineOrder", DbType="Bit NOT NULL")]
		public bool IsOnlineOrder
		{
			get
			{
				return this._IsOnlineOrder;
			}
			set
			{
				if ((this._IsOnlineOrder != value))
				{
					this.SendPropertyChanging();
					this._IsOnlineOrder = value;
					this.SendPropertyChanged("IsOnlineOrder");
				}
			}
		}

		[Column(Storage="_IQOrderID", DbType="Int")]
		public System.Nullable<int> IQOrderID
		{
			get
			{
				return this._IQOrderID;
			}
			set
			{
				if ((this._IQOrderID != value))
				{
					this.SendPropertyChanging();
					this._IQOrderID = value;
					this.SendPropertyChanged("IQOrderID");
				}
			}
		}

		[Column(Storage="_IQOrderDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> IQOrderDate
		{
			get
			{
				return this._IQOrderDate;
			}
			set
			{
				if ((this._IQOrderDate != value))
				{
					this.SendPropertyChanging();
					this._IQOrderDate = value;
					this.SendPropertyChanged("IQOrderDate");
				}
			}
		}

		[Column(Storage="_ShippingFirstName", DbType="NVarChar(128)")]
		public string ShippingFirstName
		{
			get
			{
				return this._ShippingFirstName;
			}
			set
			{
				if ((this._ShippingFirstName != value))
				{
					this.SendPropertyChanging();
					this._ShippingFirstName = value;
					this.SendPropertyChanged("ShippingFirstName");
				}
			}
		}

		[Column(Storage="_ShippingLastName", DbType="NVarChar(128)")]
		public string ShippingLastName
		{
			get
			{
				return this._ShippingLastName;
			}
			set
			{
				if ((this._ShippingLastName != value))
				{
					this.SendPropertyChanging();
					this._ShippingLastName = value;
					this.SendPropertyChanged("ShippingLastName");
				}
			}
		}

		[Column(Storage="_ShippingAddress", DbType="NVarChar(128)")]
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

		[Column(Storage="_ShippingCity", DbType="NVarChar(128)")]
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

		[Column(Storage="_ShippingState", DbType="NVarChar(128)")]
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

		[Column(Storage="_ShippingZip", DbType="NVarChar(128)")]
		public string ShippingZip
		{
			get
			{
				return this._ShippingZip;
			}
			set
			{
				if ((this._ShippingZip != value))
				{
					this.SendPropertyChanging();
					this._ShippingZip = value;
					this.SendPropertyChanged("ShippingZip");
				}
			}
		}

		[Column(Storage="_ShippingCountry", DbType="NVarChar(128)")]
		public string ShippingCountry
		{
			get
			{
				return this._ShippingCountry;
			}
			set
			{
				if ((this._ShippingCountry != value))
				{
					this.SendPropertyChanging();
					this._ShippingCountry = value;
					this.SendPropertyChanged("ShippingCountry");
				}
			}
		}

		[Column(Storage="_ShipmentType", DbType="NVarChar(128)")]
		public string ShipmentType
		{
			get
			{
				return this._ShipmentType;
			}
			set
			{
				if ((this._ShipmentType != value))
				{
					this.SendPropertyChanging();
					this._ShipmentType = value;
					this.SendPropertyChanged("ShipmentType");
				}
			}
		}

		[Column(Storage="_LabOrderID", DbType="Int")]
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
					this.SendPropertyChanging();
					this._LabOrderID = value;
					this.SendPropertyChanged("LabOrderID");
				}
			}
		}

		[Column(Storage="_LabOrderDate", DbType="DateTime")]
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
					this.SendPropertyChanging();
					this._LabOrderDate = value;
					this.SendPropertyChanged("LabOrderDate");
				}
			}
		}

		[Column(Storage="_ModifyDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> ModifyDate
		{
			get
			{
				return this._ModifyDate;
			}
			set
			{
				if ((this._ModifyDate != value))
				{
					this.SendPropertyChanging();
					this._ModifyDate = value;
					this.SendPropertyChanged("ModifyDate");
				}
			}
		}

		[Column(Storage="_Notes", DbType="NVarChar(512)")]
		public string Notes
		{
			get
			{
				return this._Notes;
			}
			set
			{
				if ((this._Notes != value))
				{
					this.SendPropertyChanging();
					this._Notes = value;
					this.SendPropertyChanged("Notes");
				}
			}
		}

		[Column(Storage="_WebOrderID", DbType="Int")]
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
					this.SendPropertyChanging();
					this._WebOrderID = value;
					this.SendPropertyChanged("WebOrderID");
				}
			}
		}

		[Column(Storage="_WebOrderDate", DbType="DateTime")]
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
					this.SendPropertyChanging();
					this._WebOrderDate = value;
					this.SendPropertyChanged("WebOrderDate");
				}
			}
		}

		[Column(Storage="_IsALaCarte", DbType="Bit NOT NULL")]
		public bool IsALaCarte
		{
			get
			{
				return this._IsALaCarte;
			}
			set
			{
				if ((this._IsALaCarte != value))
				{
					this.SendPropertyChanging();
					this._IsALaCarte = value;
					this.SendPropertyChanged("IsALaCarte");
				}
			}
		}

		[Column(Storage="_WebOrderAuthorizationToken", DbType="NVarChar(128)")]
		public string WebOrderAuthorizationToken
		{
			get
			{
				return this._WebOrderAuthorizationToken;
			}
			set
			{
				if ((this._WebOrderAuthorizationToken != value))
				{
					this.SendPropertyChanging();
					this._WebOrderAuthorizationToken = value;
					this.SendPropertyChanged("WebOrderAuthorizationToken");
				}
			}
		}

		[Column(Storage="_Units", DbType="NVarChar(1024)")]
		public string Units
		{
			get
			{
				return this._Units;
			}
			set
			{
				if ((this._Units != value))
				{
					this.SendPropertyChanging();
					this._Units = value;
					this.SendPropertyChanged("Units");
				}
			}
		}

		[Column(Storage="_SubjectImageID", DbType="Int")]
		public System.Nullable<int> SubjectImageID
		{
			get
			{
				return this._SubjectImageID;
			}
			set
			{
				if ((this._SubjectImageID != value))
				{
					this.SendPropertyChanging();
					this._SubjectImageID = value;
					this.SendPropertyChanged("SubjectImageID");
				}
			}
		}

		[Column(Storage="_GreenScreenBackground", DbType="NVarChar(256)")]
		public string GreenScreenBackground
		{
			get
			{
				return this._GreenScreenBackground;
			}
			set
			{
				if ((this._GreenScreenBackground != value))
				{
					this.SendPropertyChanging();
					this._GreenScreenBackground = value;
					this.SendPropertyChanged("GreenScreenBackground");
				}
			}
		}

		[Column(Storage="_Qty", DbType="Int NOT NULL")]
		public int Qty
		{
			get
			{
				return this._Qty;
			}
			set
			{
				if ((this._Qty != value))
				{
					this.SendPropertyChanging();
					this._Qty = value;
					this.SendPropertyChanged("Qty");
				}
			}
		}

		[Column(Storage="_SYDEVEXOrderID", DbType="NVarChar(128)")]
		public string SYDEVEXOrderID
		{
			get
			{
				return this._SYDEVEXOrderID;
			}
			set
			{
				if ((this._SYDEVEXOrderID != value))
				{
					this.SendPropertyChanging();
					this._SYDEVEXOrderID = value;
					this.SendPropertyChanged("SYDEVEXOrderID");
				}
			}
		}

		[Column(Storage="_SYDEVEXExternalOrderID", DbType="NVarChar(128)")]
		public string SYDEVEXExternalOrderID
		{
			get
			{
				return this._SYDEVEXExternalOrderID;
			}
			set
			{
				if ((this._SYDEVEXExternalOrderID != value))
				{
					this.SendPropertyChanging();
					this._SYDEVEXExternalOrderID = value;
					this.SendPropertyChanged("SYDEVEXExternalOrderID");
				}
			}
		}

		[Association(Name="OrderPackage_OrderHistory", Storage="_OrderHistories", ThisKey="OrderPackageID", OtherKey="OrderPackageID")]
		public EntitySet<OrderHistory> OrderHistories
		{
			get
			{
				return this._OrderHistories;
			}
			set
			{
				this._OrderHistories.Assign(value);
			}
		}

		[Association(Name="OrderPackage_OrderProduct", Storage="_OrderProducts", ThisKey="OrderPackageID", OtherKey="OrderPackageID")]
		public EntitySet<OrderProduct> OrderProducts
		{
			get
			{
				return this._OrderProducts;
			}
			set
			{
				this._OrderProducts.Assign(value);
			}
		}

		[Association(Name="SubjectOrder_OrderPackage", Storage="_SubjectOrder", ThisKey="SubjectOrderID", OtherKey="SubjectOrderID", IsForeignKey=true)]
		public SubjectOrder SubjectOrder
		{
			get
			{
				return this._SubjectOrder.Entity;
			}
			set
			{
				SubjectOrder previousValue = this._SubjectOrder.Entity;
				if (((previousValue != value)
							|| (this._SubjectOrder.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._SubjectOrder.Entity = null;
						previousValue.OrderPackages.Remove(this);
					}
					this._SubjectOrder.Entity = value;
					if ((value != null))
					{
						value.OrderPackages.Add(this);
						this._SubjectOrderID = value.SubjectOrderID;
					}
					else
					{
						this._SubjectOrderID = default(int);
					}
					this.SendPropertyChanged("SubjectOrder");
				}
			}
		}

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void attach_OrderHistories(OrderHistory entity)
        {
            this.SendPropertyChanging();
            entity.OrderPackage = this;
        }

        private void detach_OrderHistories(OrderHistory entity)
        {
            this.SendPropertyChanging();
            entity.OrderPackage = null;
        }

        private void attach_OrderProducts(OrderProduct entity)
        {
            this.SendPropertyChanging();
            entity.OrderPackage = this;
        }

        private void detach_OrderProducts(OrderProduct entity)
        {
            this.SendPropertyChanging();
            entity.OrderPackage = null;
        }

        public string AllShippingInfo
        {
            get
            {
                var val = ShippingFirstName + " " + ShippingLastName
                          + " / " + ShippingAddress + " "
                          + ShippingCity + ", " + ShippingState + " " + ShippingZip;
                if (val.Length < 15)
                {
                    val = ShipmentType;
                }
                return val;
            }

        }

        public bool ShipSeparately
        {
            get
            {
                if (this.IsOnlineOrder && this.ShipmentType == "direct")
                    return true;
                if (!this.IsOnlineOrder && this.ShipmentType == "direct" && this.SubjectOrder.Directship == true)
                    return true;
                if (this.SubjectOrder.OrderSubjectOrderOptions.Count > 0)
                    return true;
                return false;
            }
        }

        public bool IncludeInOrderChecked { get; set; }

        public SubjectImage SubjectImage
        {
            get
            {
                if (this.SubjectImageID.HasValue && this.SubjectOrder != null)
                    return this.SubjectOrder.Subject.FlowProjectDataContext.ImageList.FirstOrDefault(i => i.SubjectImageID == this.SubjectImageID);
                return null;
            }
        }

        public SubjectImage FirstImage
        {
            get
            {
                if (this.OrderProducts.Any()
                    && this.OrderProducts.First().OrderProductNodes.Any(node => node.SubjectImage != null))
                    return this.OrderProducts.First().OrderProductNodes.First(node => node.SubjectImage != null).SubjectImage;
                if (this.OrderProducts.Count >= 2 && this.OrderProducts[1].OrderProductNodes.Any(node => node.SubjectImage != null))
                    return this.OrderProducts[1].OrderProductNodes.First(node => node.SubjectImage != null).SubjectImage;
                if (this.OrderProducts.Count >= 3 && this.OrderProducts[2].OrderProductNodes.Any(node => node.SubjectImage != null))
                    return this.OrderProducts[2].OrderProductNodes.FirstOrDefault(node => node.SubjectImage != null).SubjectImage;
                if (this.SubjectImageID.HasValue && this.SubjectOrder != null)
                    return this.SubjectOrder.Subject.FlowProjectDataContext.ImageList.FirstOrDefault(i => i.SubjectImageID == this.SubjectImageID);
                return null;
            }
        }

        public void UpdateFirstImage()
        {
            SendPropertyChanged("FirstImage");
        }

        private ProductPackage _productPackage { get; set; }
        public ProductPackage ProductPackage
        {
            get
            {
                if (_productPackage == null)
                {
                    if (this.SubjectOrder != null && this.SubjectOrder.Subject.FlowProjectDataContext.FlowMasterDataContext.ProductPackages.Any(pp => pp.ProductPackageGuid == this.ProductPackageGuid))
                        _productPackage = this.SubjectOrder.Subject.FlowProjectDataContext.FlowMasterDataContext.ProductPackages.First(pp => pp.ProductPackageGuid == this.ProductPackageGuid);
                    else
                    {
                        if (this.SubjectOrder != null && this.SubjectOrder.Subject.FlowProjectDataContext.FlowProject.FlowCatalog != null &&
                            this.SubjectOrder.Subject.FlowProjectDataContext.FlowProject.FlowCatalog.ProductPackages.Count(pp => pp.ProductPackageDesc.ToLower() == this.ProductPackageDesc.ToLower()) == 1)
                            _productPackage =
                                this.SubjectOrder.Subject.FlowProjectDataContext.FlowProject.FlowCatalog.ProductPackages.First(
                                    pp => pp.ProductPackageDesc.ToLower() == this.ProductPackageDesc.ToLower());
                    }

                }
                return _productPackage;
            }
            internal set
            {
                _productPackage = value;
            }
        }

        public void DefaultBackgroundChanged()
        {
            SendPropertyChanged("DefaultBackgound");
        }

        public OrderProduct FirstOrderProductCopy
        {
            get
            {
                if (this.OrderProductList.Count > 0)
                {
                    OrderProduct p = this.OrderProductList.First().Clone();
                    p.TempOrderPackage = this;
                    return p;
                }
                return null;
            }
        }
        public Flow.Schema.LinqModel.DataContext.FlowMaster.GreenScreenBackground DefaultBackgound
        {
            get
            {
                if (this.OrderProducts.Count > 0)
                {
                    if (this.OrderProducts[0].GreenScreenBackground != null
                        && System.IO.File.Exists(this.OrderProducts[0].GreenScreenBackground))
                        return new Flow.Schema.LinqModel.DataContext.FlowMaster.GreenScreenBackground(
                            this.OrderProducts[0].GreenScreenBackground);
                }
                else if (this.GreenScreenBackground != null && System.IO.File.Exists(this.GreenScreenBackground))
                    return
                        new Flow.Schema.LinqModel.DataContext.FlowMaster.GreenScreenBackground(
                            this.GreenScreenBackground);
                if (this.SubjectOrder == null) return null;
                return this.SubjectOrder.Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackgroundObject;
            }
        }

        public string OrderHistoryText
        {
            get
            {
                string text = "Order History:";
                if (this.LabOrderID.HasValue)
                {
                    text += "\n" + this.LabOrderID.ToString() + " - " + this.LabOrderDate.Value.ToShortDateString() + " - " + this.ShipmentType;
                }
                else
                {
                    text = "NEW ORDER - " + this.ShipmentType;
                }
                return text;
            }
        }

        public FlowObservableCollection<OrderProduct> OrderProductList
        {
            get
            {
                _orderProductList = new FlowObservableCollection<OrderProduct>(OrderProducts);
                if (this.ProductPackage != null)
                {
                    foreach (OrderProduct orderProduct in _orderProductList)
                    {
                        var productPackageComposition =
                            this.ProductPackage.ProductPackageCompositionList.FirstOrDefault(
                                c => c.NordaTiaProduct.PrimaryKey == orderProduct.NordaTiaProductPk);
                        if (productPackageComposition == null)
                        {
                            var found =
                                this.ProductPackage.ProductPackageCompositionList.Where(
                                    c =>
                                    orderProduct.ProductPackageComposition != null &&
                                    c.SKU == orderProduct.ProductPackageComposition.SKU).ToList();
                            if (found != null && found.Count == 1)
                                productPackageComposition = found.FirstOrDefault();
                        }
                        if (productPackageComposition != null && orderProduct.ResourceURL != productPackageComposition.NordaTiaProduct.ResourceURL)
                            orderProduct.ResourceURL = productPackageComposition.NordaTiaProduct.ResourceURL;

                        if (productPackageComposition != null)
                        {
                            orderProduct.OrderProductLabel = productPackageComposition.NordaTiaProduct.Label;
                            orderProduct.OrderProductResourceURL = productPackageComposition.NordaTiaProduct.ResourceURL;
                        }
                        else
                        {
                            orderProduct.OrderProductLabel = "{Lab Product not found}";
                            orderProduct.OrderProductResourceURL = "{Lab Product RescourceURL not found}";
                        }
                    }
                }
                return _orderProductList;
            }
        }

        internal decimal TaxFactor
        {
            get
            {
                return _taxRate;
            }
            set
            {
                _taxRate = 1.0m + (value / 100);
            }
        }

        public decimal ExpandedPrice
        {
            get
            {
                var retValue = 0.00m;
                if (this.ProductPackage != null)
                    retValue += this.ProductPackage.Price;
                retValue += this.GreenScreenBackgroundPrice;
                return retValue;
            }
        }

        public decimal GreenScreenBackgroundPrice
        {
            get
            {
                var retValue = 0.00m;
                var bgNames = new List<string>();
                foreach (var op in this.OrderProducts)
                {
                    if (op.GreenScreenBackgroundObject != null && op.GreenScreenBackgroundObject.IsPremium && !bgNames.Contains(op.GreenScreenBackgroundObject.DisplayName))
                    {
                        bgNames.Add(op.GreenScreenBackgroundObject.DisplayName);
                        retValue += this.SubjectOrder.Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Edit.PremiumBackgroundPriceDecimal;
                    }
                }
                return retValue;
            }
        }

        public void ReCalculatePrice()
        {
            SendPropertyChanged("ExpandedPrice");
            SendPropertyChanged("ExpandedPriceDisplayText");
        }

        public decimal TaxedExpandedPrice
        {
            get
            {
                var retValue = 0.00m;
                if (this.ProductPackage != null && this.ProductPackage.Taxed == false)
                    retValue += this.ExpandedPrice;
                else
                    retValue += this.ExpandedPrice * this.TaxFactor;
                return retValue;
            }
        }

        public string ExpandedPriceDisplayText
        {
            get
            {
                var expandedPrice = 0.00m;
                if (this.ProductPackage != null)
                    expandedPrice += this.ProductPackage.Price;
                expandedPrice += this.GreenScreenBackgroundPrice;
                return 1 + " @ " + expandedPrice.CurrencyFormat("$");
            }
        }

        public string TaxDisplayText
        {
            get
            {
                return "(x " + (this.TaxFactor - 1).ToString() + ") Tax";
            }
        }

        public OrderPackage(ProductPackage productPackage, SubjectOrder subjectOrder) : this(productPackage, subjectOrder, "", null, null)
        {
        }

        public OrderPackage(ProductPackage productPackage, SubjectOrder subjectOrder, string PackageImageType, SubjectImage subImage, string background) : this()

		{
		    if (subImage != null)
		        this.SubjectImageID = subImage.SubjectImageID;
		    this.ProductPackage = productPackage;
		    this.ProductPackageGuid = productPackage.ProductPackageGuid;
		    this.ProductPackageDesc = productPackage.ProductPackageDesc;
		    if (ShipmentType == null)
		        this.ShipmentType = "pickup";
		    if (subjectOrder.Directship == true)
		    {
		        this.ShipmentType = "direct";
		        this.ShippingFirstName = subjectOrder.ShippingName;
		        this.ShippingAddress = subjectOrder.ShippingAddress;
		        this.ShippingCity = subjectOrder.ShippingCity;
		        this.ShippingState = subjectOrder.ShippingState;
		        this.ShippingZip = subjectOrder.ShippingZipCode;
		    }
		    this.AddDate = DateTime.Now;
		    this.ModifyDate = DateTime.Now;
		    foreach (ProductPackageComposition productPackageComposition in productPackage.ProductPackageCompositionList)
		    {
        		NordaTiaProduct nordaTiaProduct = productPackageComposition.NordaTiaProduct;				
        		OrderProduct orderProduct = new OrderProduct(nordaTiaProduct, subjectOrder, PackageImageType, subImage, productPackageComposition.DisplayLabel, productPackageComposition.NordaTiaProduct.ResourceURL);
		        orderProduct.Quantity = productPackageComposition.Quantity;
		        if (!String.IsNullOrEmpty(background))
		            orderProduct.GreenScreenBackground = background;
		        this.OrderProductList.Add(orderProduct);
		        foreach (NordaTiaOptionGroup optionGroup in nordaTiaProduct.OptionGroupList.Where(g => g.OptionList.HasItems))
		        {
		            orderProduct.OrderProductOptionList.Add(new OrderProductOption(optionGroup));
		        }
		    }
		    this.Qty = 1;
		}

        public void UpdateShipLabel()
        {
            SendPropertyChanged("AllShippingInfo");
        }

        internal OrderPackage Duplicate()
        {
            OrderPackage newPackage = new OrderPackage(this.ProductPackage, this.SubjectOrder)
                {
                    AddDate = DateTime.Now
                };
            return newPackage;
        }

        internal void RemoveOrderHistory(FlowProjectDataContext flowProjectDataContext)
        {
            flowProjectDataContext.OrderHistories.DeleteAllOnSubmit(this.OrderHistories);
            this.OrderHistories.Clear();
        }

        internal void RemovePackageProducts(FlowProjectDataContext flowProjectDataContext)
        {
            flowProjectDataContext.SubmitChanges();
            foreach (OrderProduct currentProduct in this.OrderProducts)
            {
                currentProduct.RemoveChildren(flowProjectDataContext);
            }
            flowProjectDataContext.SubmitChanges();
            flowProjectDataContext.OrderProducts.DeleteAllOnSubmit(this.OrderProducts);
            flowProjectDataContext.SubmitChanges();
            this.OrderProducts.Clear();
        }

        internal void ReplaceUnassignedImage(SubjectImage deletionImage, SubjectImage replacementImage)
        {
            foreach (OrderProduct product in this.OrderProductList)
            {
                product.ReplaceUnassignedImage(deletionImage, replacementImage);
            }
        }

        private System.Guid _subjectOrderGuid;
        internal System.Guid SubjectOrderGuid
        {
            get { return _subjectOrderGuid; }
            set
            {
                _subjectOrderGuid = value;
                foreach (OrderProduct op in this.OrderProducts)
                {
                    op.OrderPackageGuid = this.ProductPackageGuid;
                }
            }
        }

        internal OrderPackage Clone()
        {
            OrderPackage returnValue = new OrderPackage
                {
                    ProductPackageGuid = this.ProductPackageGuid,
                    ProductPackageDesc = this.ProductPackageDesc,
                    AddDate = this.AddDate,
                    IQOrderDate = this.IQOrderDate,
                    IQOrderID = this.IQOrderID,
                    WebOrderID = this.WebOrderID,
                    WebOrderAuthorizationToken = this.WebOrderAuthorizationToken,
                    WebOrderDate = this.WebOrderDate,
                    IsALaCarte = this.IsALaCarte,
                    IsOnlineOrder = this.IsOnlineOrder,
                    LabOrderDate = this.LabOrderDate,
                    LabOrderID = this.LabOrderID,
                    ModifyDate = this.ModifyDate,
                    ShipmentType = this.ShipmentType,
                    ShippingAddress = this.ShippingAddress,
                    ShippingCity = this.ShippingCity,
                    ShippingCountry = this.ShippingCountry,
                    ShippingFirstName = this.ShippingFirstName,
                    ShippingLastName = this.ShippingLastName,
                    ShippingState = this.ShippingState,
                    ShippingZip = this.ShippingZip,
                    Notes = this.Notes,
                    Units = this.Units,
                    SubjectImageID = this.SubjectImageID,
                    GreenScreenBackground = this.GreenScreenBackground,
                    Qty = this.Qty,
                    SYDEVEXExternalOrderID = this.SYDEVEXExternalOrderID,
                    SYDEVEXOrderID = this.SYDEVEXOrderID
                };
            if (this.OrderProductList != null)
            {
                foreach(var op in this.OrderProductList)
                {
                    var newOp = op.Clone();
                    returnValue.OrderProducts.Add(newOp);
                }
            }
         
            return returnValue;
        }

        public string IQOrderDateShort
        {
            get
            {
                return this.IQOrderDate.Value.ToShortDateString();
            }
        }

        public string OrderType
        {
            get
            {
                if (this.WebOrderID.HasValue || this.IQOrderID.HasValue)
                    return "Web";
                return "Manual";
            }
        }

        public void UpdateShipmentType()
        {
            SendPropertyChanged("OrderHistoryText");
        }

        public void UpdatePackageOptions()
        {
            SendPropertyChanged("FirstOrderProductCopy");
        }

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        internal void MergeProductOptions(EntitySet<OrderProduct> orderProducts)
        {
            foreach (var rootop in OrderProducts)
            {
                var localOp = orderProducts.FirstOrDefault(op => op.OrderProductGuid == rootop.OrderProductGuid);
            }
        }
    }

}
