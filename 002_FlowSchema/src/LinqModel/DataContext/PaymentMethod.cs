/*
 * Maps a payment method row for LINQ to SQL: an integer key and a short required description. Each
 * setter raises changing and changed events around the write, but only when the value actually
 * differs.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public class PaymentMethod: INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _PaymentMethodID;
		
		private string _PaymentMethodDesc;

		public PaymentMethod()
		{
		}

		#region Model Properties

		/// <summary>
		/// The key is not database-generated, so the caller must assign a unique ID before
		/// inserting; nothing is synced back from the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PaymentMethodID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int PaymentMethodID
		{
			get
			{
				return this._PaymentMethodID;
			}
			set
			{
				if ((this._PaymentMethodID != value))
				{
					this.SendPropertyChanging();
					this._PaymentMethodID = value;
					this.SendPropertyChanged("PaymentMethodID");
				}
			}
		}
		
		/// <summary>
		/// Required, and the column holds at most 16 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PaymentMethodDesc", DbType="NVarChar(16) NOT NULL", CanBeNull=false)]
		public string PaymentMethodDesc
		{
			get
			{
				return this._PaymentMethodDesc;
			}
			set
			{
				if ((this._PaymentMethodDesc != value))
				{
					this.SendPropertyChanging();
					this._PaymentMethodDesc = value;
					this.SendPropertyChanged("PaymentMethodDesc");
				}
			}
		}
		#endregion
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before the field is written, and only when a handler is attached.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Names the changed property in new args each time, after the write.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
