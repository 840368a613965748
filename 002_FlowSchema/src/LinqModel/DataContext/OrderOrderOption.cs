/*
 * Maps a simple row holding a database-generated ID, a required catalog option GUID and a required
 * resource URL, with no associations to other entities. Each setter skips equal values; otherwise
 * it calls the partial Changing hook, raises PropertyChanging, stores the value, raises
 * PropertyChanged with the property name and calls the Changed hook. LINQ to SQL change tracking
 * relies on that order.
 */
namespace Flow.Schema.LinqModel.DataContext
{
    using Flow.Schema.LinqModel.DataContext;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using Flow.Lib;

    [global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OrderOrderOption : INotifyPropertyChanging, INotifyPropertyChanged
    {
		/// <summary>
		/// Shared args with an empty property name, reused for every PropertyChanging raise.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _OrderOrderOptionID;

		private System.Guid _FlowCatalogOptionGuid;

		private string _ResourceURL;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnOrderOrderOptionIDChanging(int value);
    partial void OnOrderOrderOptionIDChanged();
    partial void OnFlowCatalogOptionGuidChanging(System.Guid value);
    partial void OnFlowCatalogOptionGuidChanged();
    partial void OnResourceURLChanging(string value);
    partial void OnResourceURLChanged();
    #endregion

		public OrderOrderOption() {
			OnCreated();
		}

        /// <summary>
        /// Identity column: the database assigns it and AutoSync.OnInsert copies it back after an
        /// insert, so new instances hold 0 until then.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OrderOrderOptionID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int OrderOrderOptionID
        {
            get
            {
                return this._OrderOrderOptionID;
            }
            set
            {
                if ((this._OrderOrderOptionID != value))
                {
                    this.OnOrderOrderOptionIDChanging(value);
                    this.SendPropertyChanging();
                    this._OrderOrderOptionID = value;
                    this.SendPropertyChanged("OrderOrderOptionID");
                    this.OnOrderOrderOptionIDChanged();
                }
            }
        }
    
		/// <summary>
		/// A non-nullable Guid is Guid.Empty on a new instance until assigned.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowCatalogOptionGuid", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid FlowCatalogOptionGuid {
			get {
				return this._FlowCatalogOptionGuid;
			}
			set {
				if ((this._FlowCatalogOptionGuid != value)) {
					this.OnFlowCatalogOptionGuidChanging(value);
					this.SendPropertyChanging();
					this._FlowCatalogOptionGuid = value;
					this.SendPropertyChanged("FlowCatalogOptionGuid");
					this.OnFlowCatalogOptionGuidChanged();
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false matches the NOT NULL column, but the setter itself accepts null; this
		/// class never checks for it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceURL", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string ResourceURL {
			get {
				return this._ResourceURL;
			}
			set {
				if ((this._ResourceURL != value)) {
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
		
		/// <summary>
		/// Events are raised only when a handler is attached; with none, setters just store values
		/// and call the hooks.
		/// </summary>
		protected virtual void SendPropertyChanging() {
			if ((this.PropertyChanging != null)) {
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChanged != null)) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
