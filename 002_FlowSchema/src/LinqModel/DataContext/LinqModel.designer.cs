using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Flow.Schema.LinqModel.DataContext
{
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OrderProductNode : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private int _OrderProductNodeID;
		
		private int _OrderProductID;
		
		private System.Nullable<int> _SubjectImageID;
		
		private string _NodeText;
		
		private int _NordaTiaProductNodePk;
		
		private int _NordaTiaProductNodeType;
		
		private double _CropT;
		
		private double _CropL;
		
		private double _CropW;
		
		private double _CropH;
		
		private EntityRef<OrderProduct> _OrderProduct;
		
		private EntityRef<SubjectImage> _SubjectImage;
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnOrderProductNodeIDChanging(int value);
    partial void OnOrderProductNodeIDChanged();
    partial void OnOrderProductIDChanging(int value);
    partial void OnOrderProductIDChanged();
    partial void OnSubjectImageIDChanging(System.Nullable<int> value);
    partial void OnSubjectImageIDChanged();
    partial void OnNodeTextChanging(string value);
    partial void OnNodeTextChanged();
    partial void OnNordaTiaProductNodePkChanging(int value);
    partial void OnNordaTiaProductNodePkChanged();
    partial void OnNordaTiaProductNodeTypeChanging(int value);
    partial void OnNordaTiaProductNodeTypeChanged();
    partial void OnCropTChanging(double value);
    partial void OnCropTChanged();
    partial void OnCropLChanging(double value);
    partial void OnCropLChanged();
    partial void OnCropWChanging(double value);
    partial void OnCropWChanged();
    partial void OnCropHChanging(double value);
    partial void OnCropHChanged();
    #endregion
		
		public OrderProductNode()
		{
			this._OrderProduct = default(EntityRef<OrderProduct>);
			this._SubjectImage = default(EntityRef<SubjectImage>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderProductNodeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OrderProductNodeID
		{
			get
			{
				return this._OrderProductNodeID;
			}
			set
			{
				if ((this._OrderProductNodeID != value))
				{
					this.OnOrderProductNodeIDChanging(value);
					this.SendPropertyChanging();
					this._OrderProductNodeID = value;
					this.SendPropertyChanged("OrderProductNodeID");
					this.OnOrderProductNodeIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderProductID", DbType="Int NOT NULL")]
		public int OrderProductID
		{
			get
			{
				return this._OrderProductID;
			}
			set
			{
				if ((this._OrderProductID != value))
				{
					if (this._OrderProduct.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnOrderProductIDChanging(value);
					this.SendPropertyChanging();
					this._OrderProductID = value;
					this.SendPropertyChanged("OrderProductID");
					this.OnOrderProductIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectImageID", DbType="Int")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NodeText", DbType="NVarChar(128)")]
		public string NodeText
		{
			get
			{
				return this._NodeText;
			}
			set
			{
				if ((this._NodeText != value))
				{
					this.OnNodeTextChanging(value);
					this.SendPropertyChanging();
					this._NodeText = value;
					this.SendPropertyChanged("NodeText");
					this.OnNodeTextChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaProductNodePk", DbType="Int NOT NULL")]
		public int NordaTiaProductNodePk
		{
			get
			{
				return this._NordaTiaProductNodePk;
			}
			set
			{
				if ((this._NordaTiaProductNodePk != value))
				{
					this.OnNordaTiaProductNodePkChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaProductNodePk = value;
					this.SendPropertyChanged("NordaTiaProductNodePk");
					this.OnNordaTiaProductNodePkChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaProductNodeType", DbType="Int NOT NULL")]
		public int NordaTiaProductNodeType
		{
			get
			{
				return this._NordaTiaProductNodeType;
			}
			set
			{
				if ((this._NordaTiaProductNodeType != value))
				{
					this.OnNordaTiaProductNodeTypeChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaProductNodeType = value;
					this.SendPropertyChanged("NordaTiaProductNodeType");
					this.OnNordaTiaProductNodeTypeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CropT", DbType="Float NOT NULL")]
		public double CropT
		{
			get
			{
				return this._CropT;
			}
			set
			{
				if ((this._CropT != value))
				{
					this.OnCropTChanging(value);
					this.SendPropertyChanging();
					this._CropT = value;
					this.SendPropertyChanged("CropT");
					this.OnCropTChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CropL", DbType="Float NOT NULL")]
		public double CropL
		{
			get
			{
				return this._CropL;
			}
			set
			{
				if ((this._CropL != value))
				{
					this.OnCropLChanging(value);
					this.SendPropertyChanging();
					this._CropL = value;
					this.SendPropertyChanged("CropL");
					this.OnCropLChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CropW", DbType="Float NOT NULL")]
		public double CropW
		{
			get
			{
				return this._CropW;
			}
			set
			{
				if ((this._CropW != value))
				{
					this.OnCropWChanging(value);
					this.SendPropertyChanging();
					this._CropW = value;
					this.SendPropertyChanged("CropW");
					this.OnCropWChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CropH", DbType="Float NOT NULL")]
		public double CropH
		{
			get
			{
				return this._CropH;
			}
			set
			{
				if ((this._CropH != value))
				{
					this.OnCropHChanging(value);
					this.SendPropertyChanging();
					this._CropH = value;
					this.SendPropertyChanged("CropH");
					this.OnCropHChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="OrderProduct_OrderProductNode", Storage="_OrderProduct", ThisKey="OrderProductID", OtherKey="OrderProductID", IsForeignKey=true)]
		public OrderProduct OrderProduct
		{
			get
			{
				return this._OrderProduct.Entity;
			}
			set
			{
				OrderProduct previousValue = this._OrderProduct.Entity;
				if (((previousValue != value) 
							|| (this._OrderProduct.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._OrderProduct.Entity = null;
						previousValue.OrderProductNodes.Remove(this);
					}
					this._OrderProduct.Entity = value;
					if ((value != null))
					{
						value.OrderProductNodes.Add(this);
						this._OrderProductID = value.OrderProductID;
					}
					else
					{
						this._OrderProductID = default(int);
					}
					this.SendPropertyChanged("OrderProduct");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SubjectImage_OrderProductNode", Storage="_SubjectImage", ThisKey="SubjectImageID", OtherKey="SubjectImageID", IsForeignKey=true)]
		public SubjectImage SubjectImage
		{
			get
			{
				return this._SubjectImage.Entity;
			}
			set
			{
				SubjectImage previousValue = this._SubjectImage.Entity;
				if (((previousValue != value) 
							|| (this._SubjectImage.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._SubjectImage.Entity = null;
						previousValue.OrderProductNodes.Remove(this);
					}
					this._SubjectImage.Entity = value;
					if ((value != null))
					{
						value.OrderProductNodes.Add(this);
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
	}

	/// <summary>
	/// Container for key NordaTia Option values
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OrderProductOption : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private int _OrderProductOptionID;
		
		private int _OrderProductID;
		
		private System.Nullable<int> _NordaTiaOptionGroupPk;
		
		private System.Nullable<int> _NordaTiaOptionPk;
		
		private string _Map;
		
		private string _OptionGroupLabel;
		
		private EntityRef<OrderProduct> _OrderProduct;
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnOrderProductOptionIDChanging(int value);
    partial void OnOrderProductOptionIDChanged();
    partial void OnOrderProductIDChanging(int value);
    partial void OnOrderProductIDChanged();
    partial void OnNordaTiaOptionGroupPkChanging(System.Nullable<int> value);
    partial void OnNordaTiaOptionGroupPkChanged();
    partial void OnNordaTiaOptionPkChanging(System.Nullable<int> value);
    partial void OnNordaTiaOptionPkChanged();
    partial void OnMapChanging(string value);
    partial void OnMapChanged();
    partial void OnOptionGroupLabelChanging(string value);
    partial void OnOptionGroupLabelChanged();
    #endregion
		
		public OrderProductOption()
		{
			this._OrderProduct = default(EntityRef<OrderProduct>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderProductOptionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OrderProductOptionID
		{
			get
			{
				return this._OrderProductOptionID;
			}
			set
			{
				if ((this._OrderProductOptionID != value))
				{
					this.OnOrderProductOptionIDChanging(value);
					this.SendPropertyChanging();
					this._OrderProductOptionID = value;
					this.SendPropertyChanged("OrderProductOptionID");
					this.OnOrderProductOptionIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderProductID", DbType="Int NOT NULL")]
		public int OrderProductID
		{
			get
			{
				return this._OrderProductID;
			}
			set
			{
				if ((this._OrderProductID != value))
				{
					if (this._OrderProduct.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnOrderProductIDChanging(value);
					this.SendPropertyChanging();
					this._OrderProductID = value;
					this.SendPropertyChanged("OrderProductID");
					this.OnOrderProductIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaOptionGroupPk", DbType="Int")]
		public System.Nullable<int> NordaTiaOptionGroupPk
		{
			get
			{
				return this._NordaTiaOptionGroupPk;
			}
			set
			{
				if ((this._NordaTiaOptionGroupPk != value))
				{
					this.OnNordaTiaOptionGroupPkChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaOptionGroupPk = value;
					this.SendPropertyChanged("NordaTiaOptionGroupPk");
					this.OnNordaTiaOptionGroupPkChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaOptionPk", DbType="Int")]
		public System.Nullable<int> NordaTiaOptionPk
		{
			get
			{
				return this._NordaTiaOptionPk;
			}
			set
			{
				if ((this._NordaTiaOptionPk != value))
				{
					this.OnNordaTiaOptionPkChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaOptionPk = value;
					this.SendPropertyChanged("NordaTiaOptionPk");
					this.OnNordaTiaOptionPkChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Map", DbType="NVarChar(16)")]
		public string Map
		{
			get
			{
				return this._Map;
			}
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OptionGroupLabel", DbType="NVarChar(128)")]
		public string OptionGroupLabel
		{
			get
			{
				return this._OptionGroupLabel;
			}
			set
			{
				if ((this._OptionGroupLabel != value))
				{
					this.OnOptionGroupLabelChanging(value);
					this.SendPropertyChanging();
					this._OptionGroupLabel = value;
					this.SendPropertyChanged("OptionGroupLabel");
					this.OnOptionGroupLabelChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="OrderProduct_OrderProductOption", Storage="_OrderProduct", ThisKey="OrderProductID", OtherKey="OrderProductID", IsForeignKey=true)]
		public OrderProduct OrderProduct
		{
			get
			{
				return this._OrderProduct.Entity;
			}
			set
			{
				OrderProduct previousValue = this._OrderProduct.Entity;
				if (((previousValue != value) 
							|| (this._OrderProduct.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._OrderProduct.Entity = null;
						previousValue.OrderProductOptions.Remove(this);
					}
					this._OrderProduct.Entity = value;
					if ((value != null))
					{
						value.OrderProductOptions.Add(this);
						this._OrderProductID = value.OrderProductID;
					}
					else
					{
						this._OrderProductID = default(int);
					}
					this.SendPropertyChanged("OrderProduct");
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
	}

	[global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OrderShippingOption : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private int _OrderShippingOptionID;
		
		private System.Guid _FlowCatalogOptionGuid;
		
		private string _ResourceURL;
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnOrderShippingOptionIDChanging(int value);
    partial void OnOrderShippingOptionIDChanged();
    partial void OnFlowCatalogOptionGuidChanging(System.Guid value);
    partial void OnFlowCatalogOptionGuidChanged();
    partial void OnResourceURLChanging(string value);
    partial void OnResourceURLChanged();
    #endregion
		
		public OrderShippingOption()
		{
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderShippingOptionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OrderShippingOptionID
		{
			get
			{
				return this._OrderShippingOptionID;
			}
			set
			{
				if ((this._OrderShippingOptionID != value))
				{
					this.OnOrderShippingOptionIDChanging(value);
					this.SendPropertyChanging();
					this._OrderShippingOptionID = value;
					this.SendPropertyChanged("OrderShippingOptionID");
					this.OnOrderShippingOptionIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowCatalogOptionGuid", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid FlowCatalogOptionGuid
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceURL", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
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
	}
}
