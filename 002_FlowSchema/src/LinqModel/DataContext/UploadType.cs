/*
 * Defines a LINQ to SQL entity for an upload type lookup row with an application-supplied integer
 * key and a description of up to 64 characters. Setters raise the change events only on a real
 * change.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class UploadType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _UploadTypeID;
		
		private string _UploadTypeDesc;
		
		public UploadType()
		{
		}

		/// <summary>
		/// Not database-generated: the caller supplies UploadTypeID before insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UploadTypeID", DbType="Int NOT NULL", IsPrimaryKey=true)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UploadTypeDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string UploadTypeDesc
		{
			get
			{
				return this._UploadTypeDesc;
			}
			set
			{
				// String inequality compares text, so assigning an equal string held in a
				// different instance raises no events.
				if ((this._UploadTypeDesc != value))
				{
					this.SendPropertyChanging();
					this._UploadTypeDesc = value;
					this.SendPropertyChanged("UploadTypeDesc");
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
