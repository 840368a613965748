using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// There are no comments for UserFlag in the schema.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class UserFlag : INotifyPropertyChanging, INotifyPropertyChanged
    {

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _UserFlagBit;

        private string _UserFlagDesc;

        public UserFlag()
        {
        }

        /// <summary>
        /// There are no comments for Column UserFlagBit in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UserFlagBit", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int UserFlagBit
        {
            get
            {
                return this._UserFlagBit;
            }
            set
            {
                if ((this._UserFlagBit != value))
                {
                    this.SendPropertyChanging();
                    this._UserFlagBit = value;
                    this.SendPropertyChanged("UserFlagBit");
                }
            }
        }

        /// <summary>
        /// There are no comments for Column UserFlagDesc in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UserFlagDesc", DbType = "NVarChar(32) NOT NULL", CanBeNull = false)]
        public string UserFlagDesc
        {
            get
            {
                return this._UserFlagDesc;
            }
            set
            {
                if ((this._UserFlagDesc != value))
                {
                    this.SendPropertyChanging();
                    this._UserFlagDesc = value;
                    this.SendPropertyChanged("UserFlagDesc");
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
