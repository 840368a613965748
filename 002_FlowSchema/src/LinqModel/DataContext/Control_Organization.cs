/*
 * Maps one row of the control_Organization table onto a LINQ to SQL entity in the same way as
 * Control_FlowProject: properties are backed by the fields named in Storage, loading writes those
 * fields directly, and each setter skips unchanged values and otherwise raises PropertyChanging,
 * stores the value, then raises PropertyChanged. Rows are identified by OrganizationGuid. The
 * class holds a main address and a separate shipping address, several parts of which sit in
 * fixed-length NChar columns that come back padded with spaces.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Maps to control_Organization; each ColumnAttribute property uses its own name as the column
	/// name, and the two notification interfaces let LINQ to SQL track edits without copying every
	/// loaded row.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="control_Organization")]
	public class Control_Organization : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by all instances and all properties; the empty name signals only that some
		/// property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _OrganizationID;

		private System.Guid _OrganizationGuid;

		private int _OrganizationTypeID;
		
		private string _OrganizationName;
		
		private string _OrganizationCity;
		
		private string _OrganizationStateCode;

		private string _OrganizationAddressLine1;
		
		private string _OrganizationAddressLine2;
		
		private string _OrganizationZipCode;
		
		private string _OrganizationContactName;
		
		private string _OrganizationContactPhone;
		
		private string _OrganizationContactEmail;
		
		private System.DateTime _DateCreated;
		
		private System.Nullable<System.DateTime> _DateModified;
		
		private string _LabCustomerID;
		
		private string _OrganizationShippingCity;
		
		private string _OrganizationShippingStateCode;
		
		private string _OrganizationShippingAddressLine1;
		
		private string _OrganizationShippingAddressLine2;
		
		private string _OrganizationShippingZipCode;

		/// <summary>
		/// Assigns nothing, so ints start at 0, strings at null and DateCreated at
		/// DateTime.MinValue, which SQL Server's DateTime cannot hold, so DateCreated must be set
		/// before insert.
		/// </summary>
		public Control_Organization() {
		}
		
		/// <summary>
		/// Not the key and not marked as database-generated, so the value held, 0 if unset, is
		/// written on insert and nothing is read back.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationID", DbType="Int NOT NULL")]
		public int OrganizationID
		{
			get
			{
				return this._OrganizationID;
			}
			set
			{
				if ((this._OrganizationID != value))
				{
					this.SendPropertyChanging();
					this._OrganizationID = value;
					this.SendPropertyChanged("OrganizationID");
				}
			}
		}
		
		/// <summary>
		/// The identity LINQ to SQL uses for caching, updates and deletes; set it before the object
		/// is tracked, because LINQ to SQL does not allow a tracked object's key to change.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationGuid", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid OrganizationGuid
		{
			get
			{
				return this._OrganizationGuid;
			}
			set
			{
				// Guid comparison is by value, so assigning an equal Guid obtained elsewhere
				// raises nothing.
				if ((this._OrganizationGuid != value))
				{
					this.SendPropertyChanging();
					this._OrganizationGuid = value;
					this.SendPropertyChanged("OrganizationGuid");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationTypeID", DbType="Int NOT NULL")]
		public int OrganizationTypeID
		{
			get
			{
				return this._OrganizationTypeID;
			}
			set
			{
				if ((this._OrganizationTypeID != value))
				{
					this.SendPropertyChanging();
					this._OrganizationTypeID = value;
					this.SendPropertyChanged("OrganizationTypeID");
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false marks the column as never NULL, but the setter accepts null and does not
		/// check the 128-character limit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationName", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
		public string OrganizationName
		{
			get
			{
				return this._OrganizationName;
			}
			set
			{
				if ((this._OrganizationName != value))
				{
					this.SendPropertyChanging();
					this._OrganizationName = value;
					this.SendPropertyChanged("OrganizationName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationCity", DbType="NVarChar(128)")]
		public string OrganizationCity
		{
			get
			{
				return this._OrganizationCity;
			}
			set
			{
				if ((this._OrganizationCity != value))
				{
					this.SendPropertyChanging();
					this._OrganizationCity = value;
					this.SendPropertyChanged("OrganizationCity");
				}
			}
		}
		
		/// <summary>
		/// NChar(4) pads to four characters: "CA" is read back as "CA  ", which differs from "CA"
		/// under the setter's ordinal comparison, so reassigning "CA" marks the object modified.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationStateCode", DbType="NChar(4)")]
		public string OrganizationStateCode
		{
			get
			{
				return this._OrganizationStateCode;
			}
			set
			{
				if ((this._OrganizationStateCode != value))
				{
					this.SendPropertyChanging();
					this._OrganizationStateCode = value;
					this.SendPropertyChanged("OrganizationStateCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationAddressLine1", DbType="NVarChar(128)")]
		public string OrganizationAddressLine1
		{
			get
			{
				return this._OrganizationAddressLine1;
			}
			set
			{
				if ((this._OrganizationAddressLine1 != value))
				{
					this.SendPropertyChanging();
					this._OrganizationAddressLine1 = value;
					this.SendPropertyChanged("OrganizationAddressLine1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationAddressLine2", DbType="NVarChar(64)")]
		public string OrganizationAddressLine2
		{
			get
			{
				return this._OrganizationAddressLine2;
			}
			set
			{
				if ((this._OrganizationAddressLine2 != value))
				{
					this.SendPropertyChanging();
					this._OrganizationAddressLine2 = value;
					this.SendPropertyChanged("OrganizationAddressLine2");
				}
			}
		}
		
		/// <summary>
		/// Fixed ten-character column, so a five-digit "12345" comes back padded with five trailing
		/// spaces.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationZipCode", DbType="NChar(10)")]
		public string OrganizationZipCode
		{
			get
			{
				return this._OrganizationZipCode;
			}
			set
			{
				if ((this._OrganizationZipCode != value))
				{
					this.SendPropertyChanging();
					this._OrganizationZipCode = value;
					this.SendPropertyChanged("OrganizationZipCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationContactName", DbType="NVarChar(64)")]
		public string OrganizationContactName
		{
			get
			{
				return this._OrganizationContactName;
			}
			set
			{
				if ((this._OrganizationContactName != value))
				{
					this.SendPropertyChanging();
					this._OrganizationContactName = value;
					this.SendPropertyChanged("OrganizationContactName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationContactPhone", DbType="NVarChar(32)")]
		public string OrganizationContactPhone
		{
			get
			{
				return this._OrganizationContactPhone;
			}
			set
			{
				if ((this._OrganizationContactPhone != value))
				{
					this.SendPropertyChanging();
					this._OrganizationContactPhone = value;
					this.SendPropertyChanged("OrganizationContactPhone");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationContactEmail", DbType="NVarChar(64)")]
		public string OrganizationContactEmail
		{
			get
			{
				return this._OrganizationContactEmail;
			}
			set
			{
				if ((this._OrganizationContactEmail != value))
				{
					this.SendPropertyChanging();
					this._OrganizationContactEmail = value;
					this.SendPropertyChanged("OrganizationContactEmail");
				}
			}
		}
		
		/// <summary>
		/// DateTime equality ignores Kind, so a value with the same ticks but a different Kind
		/// counts as unchanged and is not stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateCreated", DbType="DateTime NOT NULL")]
		public System.DateTime DateCreated
		{
			get
			{
				return this._DateCreated;
			}
			set
			{
				if ((this._DateCreated != value))
				{
					this.SendPropertyChanging();
					this._DateCreated = value;
					this.SendPropertyChanged("DateCreated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateModified", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateModified
		{
			get
			{
				return this._DateModified;
			}
			set
			{
				if ((this._DateModified != value))
				{
					this.SendPropertyChanging();
					this._DateModified = value;
					this.SendPropertyChanged("DateModified");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LabCustomerID", DbType="NVarChar(50)")]
		public string LabCustomerID
		{
			get
			{
				return this._LabCustomerID;
			}
			set
			{
				if ((this._LabCustomerID != value))
				{
					this.SendPropertyChanging();
					this._LabCustomerID = value;
					this.SendPropertyChanged("LabCustomerID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationShippingCity", DbType="NVarChar(128)")]
		public string OrganizationShippingCity
		{
			get
			{
				return this._OrganizationShippingCity;
			}
			set
			{
				if ((this._OrganizationShippingCity != value))
				{
					this.SendPropertyChanging();
					this._OrganizationShippingCity = value;
					this.SendPropertyChanged("OrganizationShippingCity");
				}
			}
		}
		
		/// <summary>
		/// Unlike OrganizationStateCode this column is variable-length and two characters wide, so
		/// values come back unpadded; a code copied from the NChar(4) column keeps its trailing
		/// spaces unless trimmed, and is then longer than two characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationShippingStateCode", DbType="NVarChar(2)")]
		public string OrganizationShippingStateCode
		{
			get
			{
				return this._OrganizationShippingStateCode;
			}
			set
			{
				if ((this._OrganizationShippingStateCode != value))
				{
					this.SendPropertyChanging();
					this._OrganizationShippingStateCode = value;
					this.SendPropertyChanged("OrganizationShippingStateCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationShippingAddressLine1", DbType="NVarChar(128)")]
		public string OrganizationShippingAddressLine1
		{
			get
			{
				return this._OrganizationShippingAddressLine1;
			}
			set
			{
				if ((this._OrganizationShippingAddressLine1 != value))
				{
					this.SendPropertyChanging();
					this._OrganizationShippingAddressLine1 = value;
					this.SendPropertyChanged("OrganizationShippingAddressLine1");
				}
			}
		}
		
		/// <summary>
		/// Fixed-length NChar(64), unlike the NVarChar(64) OrganizationAddressLine2, so a stored
		/// line is returned padded with spaces to 64 characters, and comparing the two address
		/// lines needs trimming.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationShippingAddressLine2", DbType="NChar(64)")]
		public string OrganizationShippingAddressLine2
		{
			get
			{
				return this._OrganizationShippingAddressLine2;
			}
			set
			{
				if ((this._OrganizationShippingAddressLine2 != value))
				{
					this.SendPropertyChanging();
					this._OrganizationShippingAddressLine2 = value;
					this.SendPropertyChanged("OrganizationShippingAddressLine2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationShippingZipCode", DbType="NChar(10)")]
		public string OrganizationShippingZipCode
		{
			get
			{
				return this._OrganizationShippingZipCode;
			}
			set
			{
				if ((this._OrganizationShippingZipCode != value))
				{
					this.SendPropertyChanging();
					this._OrganizationShippingZipCode = value;
					this.SendPropertyChanged("OrganizationShippingZipCode");
				}
			}
		}

		/// <summary>
		/// Tracked objects carry a LINQ to SQL handler on PropertyChanging; new, unattached objects
		/// have none, so their setters simply assign.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called before each field write so that the original value is still in place when the
		/// tracker takes its snapshot.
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
			// Null when nobody has subscribed, and the check avoids a NullReferenceException; a
			// new args object is built on each call to carry the property name.
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
