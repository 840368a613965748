/*
 * Maps the control_User table for LINQ to SQL: thirteen columns, each a property over a private
 * Storage field. Rows are keyed by the guid, not by the integer UserID. A setter compares the
 * incoming value with the stored one and acts only on a difference: it raises PropertyChanging,
 * stores the value, then raises PropertyChanged with the property's name. A DataContext attached
 * to these events learns which objects must be written back on SubmitChanges.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// The photographer of a project, copied into the project database (control_User) so the
	/// project carries its owner when it is attached elsewhere. Identified by UserGuid.
	/// </summary>
	[Table(Name = "control_User")]
	public class Control_User : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared args object with an empty name, so listeners to PropertyChanging cannot tell
		/// which of the thirteen properties is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private Guid _UserGuid;

		private int _UserID;

		private string _UserLastName;

		private string _UserFirstName;

		private string _UserAddressLine1;

		private string _UserAddressLine2;

		private string _UserCity;

		private string _UserStateCode;

		private string _UserZipCode;

		private string _UserZipPlusFour;

		private string _UserPhone;

		private string _UserMobile;

		private string _UserEmail;

		/// <summary>
		/// The key LINQ to SQL uses to match loaded rows to objects. Two objects with the same
		/// UserID but different guids count as different rows.
		/// </summary>
		[Column(Storage = "_UserGuid", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
		public Guid UserGuid
		{
			get
			{
				return _UserGuid;
			}
			set
			{
				if (_UserGuid != value)
				{
					SendPropertyChanging();
					_UserGuid = value;
					SendPropertyChanged("UserGuid");
				}
			}
		}

		/// <summary>
		/// A NOT NULL column that is neither key nor generated, so an object whose UserID was never
		/// set writes 0.
		/// </summary>
		[Column(Storage = "_UserID", DbType = "Int NOT NULL")]
		public int UserID
		{
			get
			{
				return _UserID;
			}
			set
			{
				if (_UserID != value)
				{
					SendPropertyChanging();
					_UserID = value;
					SendPropertyChanged("UserID");
				}
			}
		}

		/// <summary>
		/// CanBeNull = false marks the name as required. A new object holds null here until it is
		/// set, and the NOT NULL column rejects a row written in that state.
		/// </summary>
		[Column(Storage = "_UserLastName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
		public string UserLastName
		{
			get
			{
				return _UserLastName;
			}
			set
			{
				if (string.CompareOrdinal(_UserLastName, value) != 0)
				{
					SendPropertyChanging();
					_UserLastName = value;
					SendPropertyChanged("UserLastName");
				}
			}
		}

		[Column(Storage = "_UserFirstName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
		public string UserFirstName
		{
			get
			{
				return _UserFirstName;
			}
			set
			{
				if (string.CompareOrdinal(_UserFirstName, value) != 0)
				{
					SendPropertyChanging();
					_UserFirstName = value;
					SendPropertyChanged("UserFirstName");
				}
			}
		}

		[Column(Storage = "_UserAddressLine1", DbType = "NVarChar(256)")]
		public string UserAddressLine1
		{
			get
			{
				return _UserAddressLine1;
			}
			set
			{
				if (string.CompareOrdinal(_UserAddressLine1, value) != 0)
				{
					SendPropertyChanging();
					_UserAddressLine1 = value;
					SendPropertyChanged("UserAddressLine1");
				}
			}
		}

		[Column(Storage = "_UserAddressLine2", DbType = "NVarChar(128)")]
		public string UserAddressLine2
		{
			get
			{
				return _UserAddressLine2;
			}
			set
			{
				if (string.CompareOrdinal(_UserAddressLine2, value) != 0)
				{
					SendPropertyChanging();
					_UserAddressLine2 = value;
					SendPropertyChanged("UserAddressLine2");
				}
			}
		}

		[Column(Storage = "_UserCity", DbType = "NVarChar(256)")]
		public string UserCity
		{
			get
			{
				return _UserCity;
			}
			set
			{
				if (string.CompareOrdinal(_UserCity, value) != 0)
				{
					SendPropertyChanging();
					_UserCity = value;
					SendPropertyChanged("UserCity");
				}
			}
		}

		/// <summary>
		/// NChar is fixed length, so the database pads a shorter value with spaces. "WA" comes back
		/// as "WA" plus two spaces, and the ordinal comparison in the setter treats the padded and
		/// unpadded forms as different values.
		/// </summary>
		[Column(Storage = "_UserStateCode", DbType = "NChar(4)")]
		public string UserStateCode
		{
			get
			{
				return _UserStateCode;
			}
			set
			{
				if (string.CompareOrdinal(_UserStateCode, value) != 0)
				{
					SendPropertyChanging();
					_UserStateCode = value;
					SendPropertyChanged("UserStateCode");
				}
			}
		}

		/// <summary>
		/// Fixed length (10), so values are padded the same way as the state code; a five-digit
		/// code is read back with five trailing spaces.
		/// </summary>
		[Column(Storage = "_UserZipCode", DbType = "NChar(10)")]
		public string UserZipCode
		{
			get
			{
				return _UserZipCode;
			}
			set
			{
				if (string.CompareOrdinal(_UserZipCode, value) != 0)
				{
					SendPropertyChanging();
					_UserZipCode = value;
					SendPropertyChanged("UserZipCode");
				}
			}
		}

		[Column(Storage = "_UserZipPlusFour", DbType = "NChar(8)")]
		public string UserZipPlusFour
		{
			get
			{
				return _UserZipPlusFour;
			}
			set
			{
				if (string.CompareOrdinal(_UserZipPlusFour, value) != 0)
				{
					SendPropertyChanging();
					_UserZipPlusFour = value;
					SendPropertyChanged("UserZipPlusFour");
				}
			}
		}

		[Column(Storage = "_UserPhone", DbType = "NVarChar(64)")]
		public string UserPhone
		{
			get
			{
				return _UserPhone;
			}
			set
			{
				if (string.CompareOrdinal(_UserPhone, value) != 0)
				{
					SendPropertyChanging();
					_UserPhone = value;
					SendPropertyChanged("UserPhone");
				}
			}
		}

		[Column(Storage = "_UserMobile", DbType = "NVarChar(64)")]
		public string UserMobile
		{
			get
			{
				return _UserMobile;
			}
			set
			{
				if (string.CompareOrdinal(_UserMobile, value) != 0)
				{
					SendPropertyChanging();
					_UserMobile = value;
					SendPropertyChanged("UserMobile");
				}
			}
		}

		[Column(Storage = "_UserEmail", DbType = "NVarChar(128)")]
		public string UserEmail
		{
			get
			{
				return _UserEmail;
			}
			set
			{
				if (string.CompareOrdinal(_UserEmail, value) != 0)
				{
					SendPropertyChanging();
					_UserEmail = value;
					SendPropertyChanged("UserEmail");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Runs before the field is written; when nobody has subscribed, the null check makes it do
		/// nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// New args on each call carry the property's name, unlike the shared empty args used
		/// before a change.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
