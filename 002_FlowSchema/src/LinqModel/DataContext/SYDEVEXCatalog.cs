/*
 * SYDEVEXCatalog is a LINQ to SQL entity that maps one table row: a database-generated integer
 * key, an optional Guid, a Name, a JSON text body and optional create and modified dates. Each
 * setter compares the new value with the stored one. Only when they differ does it raise
 * PropertyChanging, store the value and raise PropertyChanged, which lets a DataContext track
 * edits. Nothing here fills the dates or checks the JSON text.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table()]
	public class SYDEVEXCatalog : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private int _SYDEVEXCatalogID;

		private Nullable<Guid> _Guid;

		private string _Name;

		private string _JSON;

		private Nullable<System.DateTime> _CreateDate;

		private Nullable<System.DateTime> _ModifiedDate;

		public SYDEVEXCatalog()
		{
		}

		/// <summary>
		/// The database fills this identity key on insert and AutoSync.OnInsert reads it back into
		/// the entity, so a new entity carries 0 until it is submitted.
		/// </summary>
		[Column(Storage="_SYDEVEXCatalogID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int SYDEVEXCatalogID
		{
			get
			{
				return this._SYDEVEXCatalogID;
			}
			set
			{
				if ((_SYDEVEXCatalogID != value))
				{
					this.SendPropertyChanging();
					this._SYDEVEXCatalogID = value;
					this.SendPropertyChanged("SYDEVEXCatalogID");
				}
			}
		}

		[Column(Storage="_Guid", DbType="UniqueIdentifier")]
		public Nullable<Guid> Guid
		{
			get
			{
				return this._Guid;
			}
			set
			{
				// The nullable comparison is lifted, so null against null counts as equal and
				// clearing an already empty Guid raises no events.
				if ((this._Guid != value))
				{
					this.SendPropertyChanging();
					this._Guid = value;
					this.SendPropertyChanged("Guid");
				}
			}
		}

		[Column(Storage="_Name", DbType="NVarChar(50)")]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((_Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// UpdateCheck.Never leaves this NText column out of the optimistic concurrency check that
		/// LINQ to SQL adds when it updates the row, so only the other columns detect conflicting
		/// edits.
		/// </summary>
		[Column(Storage="_JSON", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string JSON
		{
			get
			{
				return this._JSON;
			}
			set
			{
				if ((_JSON != value))
				{
					this.SendPropertyChanging();
					this._JSON = value;
					this.SendPropertyChanged("JSON");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime")]
		public Nullable<System.DateTime> CreateDate
		{
			get
			{
				return this._CreateDate;
			}
			set
			{
				if ((_CreateDate != value))
				{
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
				}
			}
		}

		[Column(Storage="_ModifiedDate", DbType="DateTime")]
		public Nullable<System.DateTime> ModifiedDate
		{
			get
			{
				return this._ModifiedDate;
			}
			set
			{
				if ((_ModifiedDate != value))
				{
					this.SendPropertyChanging();
					this._ModifiedDate = value;
					this.SendPropertyChanged("ModifiedDate");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			// Every PropertyChanging notification shares one static args object with an empty
			// property name, which signals that any property may be about to change.
			this.PropertyChanging?.Invoke(this, emptyChangingEventArgs);
		}

		protected virtual void SendPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);
	}
}
