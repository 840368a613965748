/*
 * A LINQ to SQL entity that links a ticket ID string to an optional subject ID, with an identity
 * primary key. Every mapped setter skips equal assignments. Otherwise it raises PropertyChanging,
 * stores the value and then raises PropertyChanged with the property name, so a change tracker can
 * record the old state before the value changes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// With no name given, LINQ to SQL maps this class to a table of the same name.
	/// </summary>
	[System.Data.Linq.Mapping.TableAttribute()]
	public class SubjectTicket : INotifyPropertyChanging, INotifyPropertyChanged
	{
        /// <summary>
        /// One shared instance serves every changing notification, which carries no property name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        private int _SubjectTicketID;
        private string _TicketID;
        private int? _SubjectID;
        public SubjectTicket()
        {
        }
        /// <summary>
        /// The database generates this identity key, and AutoSync.OnInsert reads the new value back
        /// after an insert.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SubjectTicketID", AutoSync = global::System.Data.Linq.Mapping.AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int SubjectTicketID
        {
            get
            {
                return this._SubjectTicketID;
            }
            set
            {
                if ((this._SubjectTicketID != value))
                {
                    this.SendPropertyChanging();
                    this._SubjectTicketID = value;
                    this.SendPropertyChanged("SubjectTicketID");
                }
            }
        }

        

        /// <summary>
        /// The string is mapped to an NVarChar(50) column.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TicketID", DbType = "NVarChar(50)")]
        public string TicketID
        {
            get
            {
                return this._TicketID;
            }
            set
            {
                if ((this._TicketID != value))
                {
                    this.SendPropertyChanging();
                    this._TicketID = value;
                    this.SendPropertyChanged("TicketID");
                }
            }
        }
        
        /// <summary>
        /// The lifted != operator treats null as a distinct value, so changing between null and a
        /// number is detected.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SubjectID", DbType = "Int")]
        public System.Nullable<int> SubjectID
        {
            get
            {
                return this._SubjectID;
            }
            set
            {
                if ((this._SubjectID != value))
                {
                    this.SendPropertyChanging();
                    this._SubjectID = value;
                    this.SendPropertyChanged("SubjectID");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised before the backing field is written.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
			if (PropertyChanging != null){
                PropertyChanging(this, emptyChangingEventArgs);}
		}
        /// <summary>
        /// Raised after the write and carries the property's name.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName)
        {
			if (PropertyChanged != null){
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}}
	}
}
