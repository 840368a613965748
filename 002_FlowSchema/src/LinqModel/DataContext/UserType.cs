/*
 * Maps the UserType table for LINQ to SQL as an integer key with a description. Each setter skips
 * unchanged values; otherwise it raises PropertyChanging before the write and PropertyChanged
 * after it, so a data context can track edits. The UserTypeDesc name follows the
 * type-name-plus-"Desc" pattern used for description lookups in FlowObservableCollection.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Flow.Schema.LinqModel.DataContext
{
    
    
    /// <summary>
    /// There are no comments for UserType in the schema.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class UserType : INotifyPropertyChanging, INotifyPropertyChanged
    {
        
        /// <summary>
        /// A single shared instance with an empty property name serves every PropertyChanging
        /// event.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        
        /// <summary>
        /// Primary key that is not generated by the database, so the caller must assign a unique
        /// value before insert.
        /// </summary>
        private int _UserTypeID;
        
        /// <summary>
        /// NOT NULL column of up to 64 characters; it has to be set before the row is submitted.
        /// </summary>
        private string _UserTypeDesc;
        
        public UserType()
        {
        }
        
        /// <summary>
        /// There are no comments for Column UserTypeID in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserTypeID", DbType="Int NOT NULL", IsPrimaryKey=true)]
        public int UserTypeID
        {
            get
            {
                return this._UserTypeID;
            }
            set
            {
                // Reassigning the same value raises no events and leaves the row unmodified.
                if ((this._UserTypeID != value))
                {
                    this.SendPropertyChanging();
                    this._UserTypeID = value;
                    this.SendPropertyChanged("UserTypeID");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserTypeDesc in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserTypeDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
        public string UserTypeDesc
        {
            get
            {
                return this._UserTypeDesc;
            }
            set
            {
                if ((this._UserTypeDesc != value))
                {
                    this.SendPropertyChanging();
                    this._UserTypeDesc = value;
                    this.SendPropertyChanged("UserTypeDesc");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Must fire before the field changes so that the data context can record the original
        /// value.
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
    }
}
