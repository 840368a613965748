/*
 * Maps one table row to an object with a database-generated integer key, a GUID column and a
 * required text column, all of it for LINQ to SQL. Each setter first checks whether the value
 * differs. If it does, it raises PropertyChanging, stores the value and then raises
 * PropertyChanged with the property name. The change tracker therefore sees the entity before each
 * edit and is told which member moved.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Flow.Schema.LinqModel.DataContext
{
    using Linq = System.Linq;

    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class OrderPackagingOption : INotifyPropertyChanging, INotifyPropertyChanged
    {

        private int _OrderPackagingOptionID;

        private System.Guid _FlowCatalogOptionGuid;

        private string _ResourceURL;


        public OrderPackagingOption()
        {
        }

        /// <summary>
        /// The database assigns this key. AutoSync.OnInsert reads the generated value back into the
        /// field after the row is inserted, so it holds 0 until then.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderPackagingOptionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int OrderPackagingOptionID
        {
            get
            {
                return this._OrderPackagingOptionID;
            }
            set
            {
                // Assigning the current value again does nothing, so no change events fire and the
                // entity is not marked dirty.
                if ((this._OrderPackagingOptionID != value))
                {
                    this.SendPropertyChanging();
                    this._OrderPackagingOptionID = value;
                    this.SendPropertyChanged("OrderPackagingOptionID");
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
                    this.SendPropertyChanging();
                    this._FlowCatalogOptionGuid = value;
                    this.SendPropertyChanged("FlowCatalogOptionGuid");
                }
            }
        }

        /// <summary>
        /// CanBeNull=false marks the column as non-nullable for the mapping, although the setter
        /// itself accepts null.
        /// </summary>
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
                    this.SendPropertyChanging();
                    this._ResourceURL = value;
                    this.SendPropertyChanged("ResourceURL");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanging is sent with one shared empty-name argument, so listeners learn that
        /// something is about to change but not which property.
        /// </summary>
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
        /// A single static instance is reused for every changing notification on every entity, so
        /// no allocation is made per edit.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

    }    
}
