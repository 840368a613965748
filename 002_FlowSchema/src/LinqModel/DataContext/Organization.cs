/*
 * Maps one organization row for LINQ to SQL: main and shipping addresses, contact details, type
 * and timestamps. It raises change notifications so a tracking DataContext or a bound UI sees each
 * edit. Every setter follows one path: skip equal values, call SendPropertyChanging, write the
 * backing field, then call SendPropertyChanged with the property name. On top of the columns it
 * derives two type flags and a short name, and flattens the fields into a string dictionary. It
 * can also copy the main address into the shipping one, build a CustomerInfo XML element, and
 * convert both ways with Control_Organization field by field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Flow.Lib;
using Flow.Lib.Helpers;
using System.Xml.Linq;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	[Serializable]
	public class Organization: INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared args object is reused for every PropertyChanging raise, so no edit allocates
		/// one; it names no particular property, so listeners cannot tell from it which field is
		/// about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing fields are named in each ColumnAttribute Storage string, and LINQ to SQL writes
		/// them directly when loading rows, skipping the setters and their events; renaming a field
		/// means updating its Storage string.
		/// </summary>
		private int _OrganizationID;

		private System.Guid _OrganizationGuid;

		private string _LabCustomerID;
		
		private int _OrganizationTypeID;
		
		private string _OrganizationName;
		
		private string _OrganizationCity;
		
		private string _OrganizationStateCode;

		private string _OrganizationAddressLine1;

		private string _OrganizationAddressLine2;

		private string _OrganizationZipCode;

		private string _OrganizationShippingCity;

		private string _OrganizationShippingStateCode;

		private string _OrganizationShippingAddressLine1;

		private string _OrganizationShippingAddressLine2;

		private string _OrganizationShippingZipCode;
		
		private string _OrganizationContactName;
		
		private string _OrganizationContactPhone;
		
		private string _OrganizationContactEmail;
		
		/// <summary>
		/// Non-nullable, so a new instance holds DateTime.MinValue until DateCreated is assigned.
		/// </summary>
		private System.DateTime _DateCreated;
		
		private System.Nullable<System.DateTime> _DateModified;
		
		
		/// <summary>
		/// Gives the entity a fresh Guid only while it still holds Guid.Empty; the assignment goes
		/// through the property, so change events fire and a tracking context would see the object
		/// as modified.
		/// </summary>
		private void OnLoaded()
		{
			if(OrganizationGuid == Guid.Empty)
				OrganizationGuid = Guid.NewGuid();
		}
		private void OnCreated()
		{
		}
		
		/// <summary>
		/// OnCreated has an empty body, so every field starts at its default: 0, null or
		/// Guid.Empty.
		/// </summary>
		public Organization()
		{
			this.OnCreated();
		}

		#region Model Properties

		/// <summary>
		/// Identity primary key: the database assigns it, and AutoSync.OnInsert has LINQ to SQL
		/// read the generated value back after an insert, so a new unsaved object holds 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int OrganizationID
		{
			get
			{
				return this._OrganizationID;
			}
			set
			{
				// Assigning the current value raises no events; strings compare by content here,
				// so reassigning an equal string is silent too.
				if ((this._OrganizationID != value))
				{
					// Changing is raised before the write so a listener can record the old state;
					// Changed follows the write and names the property.
					this.SendPropertyChanging();
					this._OrganizationID = value;
					this.SendPropertyChanged("OrganizationID");
				}
			}
		}
		
		/// <summary>
		/// Not database-generated, so the caller or OnLoaded must supply it; both conversion
		/// operators carry it across, making it the value shared by the two representations.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrganizationGuid", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid OrganizationGuid
		{
			get
			{
				return this._OrganizationGuid;
			}
			set
			{
				if ((this._OrganizationGuid != value))
				{
					this.SendPropertyChanging();
					this._OrganizationGuid = value;
					this.SendPropertyChanged("OrganizationGuid");
				}
			}
		}
		
		/// <summary>
		/// Up to 32 characters and nullable; GetCustomerInfo sends it as custIDExternal.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LabCustomerID", DbType="NVarChar(32)")]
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
		
		/// <summary>
		/// Plain integer; IsStudio and IsSchool compare it against fixed values.
		/// </summary>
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
		/// CanBeNull=false makes it required for LINQ to SQL, and Organizationabbreviation calls
		/// methods on it directly.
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
		/// Fixed-width NChar(4) column, so values read back are padded with trailing spaces to four
		/// characters; CopyMainAddressToShipping trims them.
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
		/// NChar(10), so stored values come back space-padded to ten characters.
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
		/// Two-character column; values copied from OrganizationStateCode are trimmed before they
		/// land here.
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
		/// NChar(64), so values read back are space-padded to 64 characters.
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
		
		/// <summary>
		/// Nullable to match its column; Fields renders a missing value as an empty string.
		/// </summary>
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
		#endregion
		
		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called from every setter before the field changes and does nothing when no handler is
		/// attached; a subclass may override it.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Allocates new args per call carrying the property name, so listeners learn exactly which
		/// value changed.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// True only when OrganizationTypeID is 4; it is computed on each read and raises no change
		/// event of its own when the type changes.
		/// </summary>
		public bool IsStudio
		{
			get
			{
				return OrganizationTypeID == 4;
			}
		}

		/// <summary>
		/// True only when OrganizationTypeID is 1; for any value other than 1 or 4, both flags are
		/// false.
		/// </summary>
		public bool IsSchool
		{
			get
			{
				return OrganizationTypeID == 1;
			}
		}

		/// <summary>
		/// Builds a fresh dictionary on every read, so editing the result never touches the entity.
		/// Keys drop the Organization prefix, and the shipping fields and OrganizationID are left
		/// out. DateCreated is formatted with the current culture, DateModified becomes an empty
		/// string when it has no value, and the Guid uses its default hyphenated form.
		/// </summary>
		public Dictionary<string,string> Fields
		{
			get
			{
				return new Dictionary<string, string>
				{
					{
						"Guid",
						OrganizationGuid.ToString()
					},
					{
						"Name",
						OrganizationName
					},
					{
						"AddressLine1",
						OrganizationAddressLine1
					},
					{
						"AddressLine2",
						OrganizationAddressLine2
					},
					{
						"City",
						OrganizationCity
					},
					{
						"StateCode",
						OrganizationStateCode
					},
					{
						"ZipCode",
						OrganizationZipCode
					},
					{
						"ContactName",
						OrganizationContactName
					},
					{
						"ContactEmail",
						OrganizationContactEmail
					},
					{
						"ContactPhone",
						OrganizationContactPhone
					},
					{
						"TypeID",
						OrganizationTypeID.ToString()
					},
					{
						"DateCreated",
						DateCreated.ToString()
					},
					{
						"DateModified",
						DateModified.ToString()
					}, {
					   "LabCustomerID",
					   LabCustomerID
				        }
				};
			}
		}
		
		
		/// <summary>
		/// Lower-cases the name, removes spaces and cuts it to at most 16 characters: 'Sunny Valley
		/// High School' becomes 'sunnyvalleyhighschool' (21 characters), then 'sunnyvalleyhighs'.
		/// Only the space character is removed, so tabs and punctuation stay.
		/// </summary>
		public string Organizationabbreviation
		{
			get
			{
				var outstring = OrganizationName.Replace(" ", "").ToLower();
				if (outstring.Length > 16)
					outstring = outstring.Substring(0, 16);

				return outstring;
			}
		}

		/// <summary>
		/// Overwrites the shipping address with the main one, field by field through the setters,
		/// so each change raises its own events; address lines and city are copied even when null.
		/// </summary>
		public void CopyMainAddressToShipping()
		{
			OrganizationShippingAddressLine1 = OrganizationAddressLine1;
			OrganizationShippingAddressLine2 = OrganizationAddressLine2;
			OrganizationShippingCity = OrganizationCity;

			// State and zip are copied only when present, so a null main value leaves the existing
			// shipping value in place; Trim strips NChar padding, so 'CA  ' becomes 'CA' and fits
			// the two-character shipping column.
			if (OrganizationStateCode != null)
			{
				OrganizationShippingStateCode = OrganizationStateCode.Trim();
			}

			if (OrganizationZipCode != null)
			{
				OrganizationShippingZipCode = OrganizationZipCode.Trim();
			}
		}

		public XElement GetCustomerInfo()
		{
			XElement customerInfo = new XElement("CustomerInfo");
			customerInfo.AddNewXAttribute("custIDExternal", LabCustomerID);
			// Uses the local date at build time as two-digit month, two-digit day and four-digit
			// year, with no separators.
			customerInfo.AddNewXAttribute("orderDate", DateTime.Today.ToString("MMddyyyy"));
			customerInfo.AddNewXAttribute("orderIDExternal", "");
			// A fixed literal, the same for every organization.
			customerInfo.AddNewXAttribute("orderSourceFK", "3");
			customerInfo.AddNewXAttribute("billingFirstName", OrganizationContactName);
			customerInfo.AddNewXAttribute("billingLastName", "");
			customerInfo.AddNewXAttribute("billingAddress", OrganizationAddressLine1);
			customerInfo.AddNewXAttribute("billingCity", OrganizationCity);
			customerInfo.AddNewXAttribute("billingState", OrganizationStateCode);
			customerInfo.AddNewXAttribute("billingZip", OrganizationZipCode);
			customerInfo.AddNewXAttribute("billingCountry", "US");
			customerInfo.AddNewXAttribute("shippingFirstName", OrganizationContactName);
			customerInfo.AddNewXAttribute("shippingLastName", "");
			customerInfo.AddNewXAttribute("shippingAddress", OrganizationShippingAddressLine1);
			customerInfo.AddNewXAttribute("shippingCity", OrganizationShippingCity);
			customerInfo.AddNewXAttribute("shippingState", OrganizationShippingStateCode);
			customerInfo.AddNewXAttribute("shippingZip", OrganizationShippingZipCode);
			customerInfo.AddNewXAttribute("shippingCountry", "US");
			customerInfo.AddNewXAttribute("email", OrganizationContactEmail);
			customerInfo.AddNewXAttribute("phone", OrganizationContactPhone);
			customerInfo.AddNewXAttribute("notes", "");
			return customerInfo;
		}


		/// <summary>
		/// Builds a new Organization from a Control_Organization field by field; OrganizationID is
		/// not copied, so the result holds 0 there, and the Guid ties it to its source. The source
		/// must not be null.
		/// </summary>
		public static implicit operator Organization(Control_Organization sourceOrganization)
		{
			return new Organization
			{
				OrganizationGuid = sourceOrganization.OrganizationGuid,
				OrganizationName = sourceOrganization.OrganizationName,
				OrganizationAddressLine1 = sourceOrganization.OrganizationAddressLine1,
				OrganizationAddressLine2 = sourceOrganization.OrganizationAddressLine2,
				OrganizationCity = sourceOrganization.OrganizationCity,
				OrganizationStateCode = sourceOrganization.OrganizationStateCode,
				OrganizationZipCode = sourceOrganization.OrganizationZipCode,
				OrganizationContactName = sourceOrganization.OrganizationContactName,
				OrganizationContactEmail = sourceOrganization.OrganizationContactEmail,
				OrganizationContactPhone = sourceOrganization.OrganizationContactPhone,
				OrganizationTypeID = sourceOrganization.OrganizationTypeID,
				DateCreated = sourceOrganization.DateCreated,
				DateModified = sourceOrganization.DateModified,
				LabCustomerID = sourceOrganization.LabCustomerID,
				OrganizationShippingAddressLine1 = sourceOrganization.OrganizationShippingAddressLine1,
				OrganizationShippingAddressLine2 = sourceOrganization.OrganizationShippingAddressLine2,
				OrganizationShippingCity = sourceOrganization.OrganizationShippingCity,
				OrganizationShippingStateCode = sourceOrganization.OrganizationShippingStateCode,
				OrganizationShippingZipCode = sourceOrganization.OrganizationShippingZipCode
			};				
		}

		/// <summary>
		/// Reverse conversion over the same fields, again without OrganizationID; a column added to
		/// both types has to be added to both operators, or that field is dropped in one direction.
		/// </summary>
		public static implicit operator Control_Organization(Organization sourceOrganization)
		{
			return new Control_Organization
			{
				OrganizationGuid = sourceOrganization.OrganizationGuid,
				OrganizationName = sourceOrganization.OrganizationName,
				OrganizationAddressLine1 = sourceOrganization.OrganizationAddressLine1,
				OrganizationAddressLine2 = sourceOrganization.OrganizationAddressLine2,
				OrganizationCity = sourceOrganization.OrganizationCity,
				OrganizationStateCode = sourceOrganization.OrganizationStateCode,
				OrganizationZipCode = sourceOrganization.OrganizationZipCode,
				OrganizationContactName = sourceOrganization.OrganizationContactName,
				OrganizationContactEmail = sourceOrganization.OrganizationContactEmail,
				OrganizationContactPhone = sourceOrganization.OrganizationContactPhone,
				OrganizationTypeID = sourceOrganization.OrganizationTypeID,
				DateCreated = sourceOrganization.DateCreated,
				DateModified = sourceOrganization.DateModified,
				LabCustomerID = sourceOrganization.LabCustomerID,
				OrganizationShippingAddressLine1 = sourceOrganization.OrganizationShippingAddressLine1,
				OrganizationShippingAddressLine2 = sourceOrganization.OrganizationShippingAddressLine2,
				OrganizationShippingCity = sourceOrganization.OrganizationShippingCity,
				OrganizationShippingStateCode = sourceOrganization.OrganizationShippingStateCode,
				OrganizationShippingZipCode = sourceOrganization.OrganizationShippingZipCode
			};
		}
	}

}
