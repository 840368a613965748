/*
 * Defines a LINQ to SQL entity that stores one binary blob under a short string key, with an
 * identity column as primary key. Setters raise the change events only when a value differs from
 * the stored one.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class Serialization : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _SerializationID;
		
		/// <summary>
		/// Up to 32 characters by its NVarChar(32) NOT NULL mapping; the setter does not enforce
		/// the length or reject null.
		/// </summary>
		private string _SerializationKey;
		
		private System.Data.Linq.Binary _SerializationData;
		
		public Serialization()
		{
		}

		/// <summary>
		/// Identity key filled in by the database on insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SerializationID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int SerializationID
		{
			get
			{
				return this._SerializationID;
			}
			set
			{
				if ((this._SerializationID != value))
				{
					this.SendPropertyChanging();
					this._SerializationID = value;
					this.SendPropertyChanged("SerializationID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SerializationKey", DbType="NVarChar(32) NOT NULL", CanBeNull=false)]
		public string SerializationKey
		{
			get
			{
				return this._SerializationKey;
			}
			set
			{
				if ((this._SerializationKey != value))
				{
					this.SendPropertyChanging();
					this._SerializationKey = value;
					this.SendPropertyChanged("SerializationKey");
				}
			}
		}

		/// <summary>
		/// UpdateCheck.Never keeps this Image column out of the optimistic concurrency check that
		/// LINQ to SQL adds to UPDATE statements.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SerializationData", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary SerializationData
		{
			get
			{
				return this._SerializationData;
			}
			set
			{
				// Binary's equality operator compares contents, so assigning a new Binary holding
				// the same bytes raises no events.
				if ((this._SerializationData != value))
				{
					this.SendPropertyChanging();
					this._SerializationData = value;
					this.SendPropertyChanged("SerializationData");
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
