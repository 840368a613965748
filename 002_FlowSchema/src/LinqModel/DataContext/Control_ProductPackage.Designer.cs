using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
	public partial class Control_ProductPackage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _ProductPackageGuid;
		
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
		
		private bool _IsAnyXPackage;
		
		private int _MaxProductsAllowed;
		
		private bool _IsALaCarte;
		
		private string _ImageURL;

		private int _SortOrder;
		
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductPackageGuid", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductPackageDesc", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductPackageTitle", DbType="NVarChar(16) NOT NULL", CanBeNull=false)]
		public string ProductPackageTitle
		{
			get
			{
				return this._ProductPackageTitle;
			}
			set
			{
				if ((this._ProductPackageTitle != value))
				{
					this.SendPropertyChanging();
					this._ProductPackageTitle = value;
					this.SendPropertyChanged("ProductPackageTitle");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductPackageCode", DbType="NVarChar(16) NOT NULL", CanBeNull=false)]
		public string ProductPackageCode
		{
			get
			{
				return this._ProductPackageCode;
			}
			set
			{
				if ((this._ProductPackageCode != value))
				{
					this.SendPropertyChanging();
					this._ProductPackageCode = value;
					this.SendPropertyChanged("ProductPackageCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Price", DbType="Money NOT NULL")]
		public decimal Price
		{
			get
			{
				return this._Price;
			}
			set
			{
				if ((this._Price != value))
				{
					this.SendPropertyChanging();
					this._Price = value;
					this.SendPropertyChanged("Price");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Cost", DbType="Money NOT NULL")]
		public decimal Cost
		{
			get
			{
				return this._Cost;
			}
			set
			{
				if ((this._Cost != value))
				{
					this.SendPropertyChanging();
					this._Cost = value;
					this.SendPropertyChanged("Cost");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Taxed", DbType="Bit NOT NULL")]
		public bool Taxed
		{
			get
			{
				return this._Taxed;
			}
			set
			{
				if ((this._Taxed != value))
				{
					this.SendPropertyChanging();
					this._Taxed = value;
					this.SendPropertyChanged("Taxed");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Special", DbType="NVarChar(16)")]
		public string Special
		{
			get
			{
				return this._Special;
			}
			set
			{
				if ((this._Special != value))
				{
					this.SendPropertyChanging();
					this._Special = value;
					this.SendPropertyChanged("Special");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Map", DbType="NVarChar(16) NOT NULL", CanBeNull=false)]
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
					this.SendPropertyChanging();
					this._Map = value;
					this.SendPropertyChanged("Map");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowInOnlinePricesheet", DbType="Bit NOT NULL")]
		public bool ShowInOnlinePricesheet
		{
			get
			{
				return this._ShowInOnlinePricesheet;
			}
			set
			{
				if ((this._ShowInOnlinePricesheet != value))
				{
					this.SendPropertyChanging();
					this._ShowInOnlinePricesheet = value;
					this.SendPropertyChanged("ShowInOnlinePricesheet");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DigitalDownload", DbType="NVarChar(50)")]
		public string DigitalDownload
		{
			get
			{
				return this._DigitalDownload;
			}
			set
			{
				if ((this._DigitalDownload != value))
				{
					this.SendPropertyChanging();
					this._DigitalDownload = value;
					this.SendPropertyChanged("DigitalDownload");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsAnyXPackage", DbType="Bit NOT NULL")]
		public bool IsAnyXPackage
		{
			get
			{
				return this._IsAnyXPackage;
			}
			set
			{
				if ((this._IsAnyXPackage != value))
				{
					this.SendPropertyChanging();
					this._IsAnyXPackage = value;
					this.SendPropertyChanged("IsAnyXPackage");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MaxProductsAllowed", DbType="Int NOT NULL")]
		public int MaxProductsAllowed
		{
			get
			{
				return this._MaxProductsAllowed;
			}
			set
			{
				if ((this._MaxProductsAllowed != value))
				{
					this.SendPropertyChanging();
					this._MaxProductsAllowed = value;
					this.SendPropertyChanged("MaxProductsAllowed");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsALaCarte", DbType="Bit NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ImageURL", DbType="NVarChar(1024)")]
		public string ImageURL
		{
			get
			{
				return this._ImageURL;
			}
			set
			{
				if ((this._ImageURL != value))
				{
					this.SendPropertyChanging();
					this._ImageURL = value;
					this.SendPropertyChanged("ImageURL");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SortOrder", DbType="Int NOT NULL")]
		public int SortOrder
		{
			get
			{
				return this._SortOrder;
			}
			set
			{
				if ((this._SortOrder != value))
				{
					this.SendPropertyChanging();
					this._SortOrder = value;
					this.SendPropertyChanged("SortOrder");
				}
			}
		}
	}
}
