/*
 * Maps one row of the ImageType table to an object for LINQ to SQL, with a database-generated key,
 * a description of up to 128 characters and a required exclusivity flag. Each setter does nothing
 * when the value is unchanged. Otherwise it runs the before-hook, raises PropertyChanging, writes
 * the field, raises PropertyChanged and runs the after-hook, in that order, so change tracking
 * sees the old state before the write.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public partial class ImageType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event,
		/// which signals that the object as a whole is about to change rather than naming one
		/// property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _ImageTypeID;
		private string _ImageTypeDesc;
		private bool _IsExclusive;

		public ImageType()
		{
			OnCreated();
		}

		/// <summary>
		/// The database assigns this identity value and AutoSync.OnInsert reads it back into
		/// _ImageTypeID after an insert, so a new object holds 0 here until it is submitted.
		/// </summary>
		[Column(Storage = "_ImageTypeID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int ImageTypeID
		{
			get
			{
				return this._ImageTypeID;
			}
			set
			{
				if (this._ImageTypeID != value)
				{
					this.OnImageTypeIDChanging(value);
					this.SendPropertyChanging();
					this._ImageTypeID = value;
					this.SendPropertyChanged("ImageTypeID");
					this.OnImageTypeIDChanged();
				}
			}
		}
		
		[Column(Storage = "_ImageTypeDesc", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
		public string ImageTypeDesc
		{
			get
			{
				return this._ImageTypeDesc;
			}
			set
			{
				if (this._ImageTypeDesc != value)
				{
					this.OnImageTypeDescChanging(value);
					this.SendPropertyChanging();
					this._ImageTypeDesc = value;
					this.SendPropertyChanged("ImageTypeDesc");
					this.OnImageTypeDescChanged();
				}
			}
		}
		
		[Column(Storage = "_IsExclusive", DbType = "Bit NOT NULL")]
		public bool IsExclusive
		{
			get
			{
				return this._IsExclusive;
			}
			set
			{
				if (this._IsExclusive != value)
				{
					this.OnIsExclusiveChanging(value);
					this.SendPropertyChanging();
					this._IsExclusive = value;
					this.SendPropertyChanged("IsExclusive");
					this.OnIsExclusiveChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			// Copying the delegate to a local before the null check means a handler removed on
			// another thread between the check and the call cannot cause a NullReferenceException.
			PropertyChangingEventHandler h = this.PropertyChanging;
			if ((h != null))
			{
				h(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			PropertyChangedEventHandler h = this.PropertyChanged;
			if ((h != null))
			{
				h(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #region Extensibility Method Declarations

        partial void OnCreated();
		partial void OnImageTypeIDChanging(int value);
		partial void OnImageTypeIDChanged();
		partial void OnImageTypeDescChanging(string value);
		partial void OnImageTypeDescChanged();
		partial void OnIsExclusiveChanging(bool value);
		partial void OnIsExclusiveChanged();
        #endregion
    }
}
