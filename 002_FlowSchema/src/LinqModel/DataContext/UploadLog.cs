/*
 * Defines a LINQ to SQL entity for one upload log row: upload type ID, upload state ID, optional
 * comments and a date, keyed by an identity column. Setters raise PropertyChanging and
 * PropertyChanged only when the value differs.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class UploadLog : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Identity key; the database assigns it on insert and AutoSync writes it back.
		/// </summary>
		private int _UploadLogID;
		
		/// <summary>
		/// Holds the same kind of key as UploadType.UploadTypeID, but no association is mapped, so
		/// there is no navigation property and no check that the ID exists.
		/// </summary>
		private int _UploadTypeID;
		
		private int _UploadStateID;
		
		/// <summary>
		/// Nullable NVarChar(512); longer text is not trimmed or rejected here.
		/// </summary>
		private string _UploadComments;
		
		/// <summary>
		/// Non-nullable, so a new instance holds DateTime.MinValue, which lies below the lowest
		/// value the SQL Server datetime type accepts; set UploadDate before inserting.
		/// </summary>
		private System.DateTime _UploadDate;
		
		public UploadLog()
		{
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UploadLogID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int UploadLogID
		{
			get
			{
				return this._UploadLogID;
			}
			set
			{
				if ((this._UploadLogID != value))
				{
					this.SendPropertyChanging();
					this._UploadLogID = value;
					this.SendPropertyChanged("UploadLogID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UploadTypeID", DbType="Int NOT NULL")]
		public int UploadTypeID
		{
			get
			{
				return this._UploadTypeID;
			}
			set
			{
				if ((this._UploadTypeID != value))
				{
					this.SendPropertyChanging();
					this._UploadTypeID = value;
					this.SendPropertyChanged("UploadTypeID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UploadStateID", DbType="Int NOT NULL")]
		public int UploadStateID
		{
			get
			{
				return this._UploadStateID;
			}
			set
			{
				if ((this._UploadStateID != value))
				{
					this.SendPropertyChanging();
					this._UploadStateID = value;
					this.SendPropertyChanged("UploadStateID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UploadComments", DbType="NVarChar(512)")]
		public string UploadComments
		{
			get
			{
				return this._UploadComments;
			}
			set
			{
				if ((this._UploadComments != value))
				{
					this.SendPropertyChanging();
					this._UploadComments = value;
					this.SendPropertyChanged("UploadComments");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UploadDate", DbType="DateTime NOT NULL")]
		public System.DateTime UploadDate
		{
			get
			{
				return this._UploadDate;
			}
			set
			{
				// DateTime comparison uses ticks only, so a value that differs only in Kind raises
				// no events and is not stored.
				if ((this._UploadDate != value))
				{
					this.SendPropertyChanging();
					this._UploadDate = value;
					this.SendPropertyChanged("UploadDate");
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
