using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
	public partial class Control_FlowCatalogOption : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _FlowCatalogOptionGuid;
		
		private decimal _Price;
		
		private bool _Taxed;
		
		private string _Map;
		
		private int _NordaTiaCatalogOptionPrimaryKey;
		
		private System.Nullable<int> _IQPrimaryKey;
		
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowCatalogOptionGuid", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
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
					this.SendPropertyChanging();
					this._FlowCatalogOptionGuid = value;
					this.SendPropertyChanged("FlowCatalogOptionGuid");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaCatalogOptionPrimaryKey", DbType="Int NOT NULL")]
		public int NordaTiaCatalogOptionPrimaryKey
		{
			get
			{
				return this._NordaTiaCatalogOptionPrimaryKey;
			}
			set
			{
				if ((this._NordaTiaCatalogOptionPrimaryKey != value))
				{
					this.SendPropertyChanging();
					this._NordaTiaCatalogOptionPrimaryKey = value;
					this.SendPropertyChanged("NordaTiaCatalogOptionPrimaryKey");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IQPrimaryKey", DbType="Int")]
		public System.Nullable<int> IQPrimaryKey
		{
			get
			{
				return this._IQPrimaryKey;
			}
			set
			{
				if ((this._IQPrimaryKey != value))
				{
					this.SendPropertyChanging();
					this._IQPrimaryKey = value;
					this.SendPropertyChanged("IQPrimaryKey");
				}
			}
		}
	}
}
