/*
 * Maps the User table for LINQ to SQL, with change notification on every column so a data context
 * can track edits. UserFlags packs role bits, which IsAdministrator and IsPhotographer read and
 * write through BitArray; both setters go through the UserFlags setter. The class also builds a
 * "Last, First" display name. It copies a user into a new User and converts implicitly to and from
 * Control_User. Each copy carries the guid, name, address and contact columns but neither UserID
 * nor UserFlags.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Flow.Schema.LinqModel.DataContext
{
    
    
    /// <summary>
    /// There are no comments for User in the schema.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class User : INotifyPropertyChanging, INotifyPropertyChanged
    {
        
        /// <summary>
        /// A single shared instance with an empty property name serves every PropertyChanging
        /// event, so listeners are told that a change is coming but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        
        private int _UserID;
        
        /// <summary>
        /// Bit field of roles: bit 0 marks a photographer and bit 1 an administrator, as the FLAG
        /// enum below lists.
        /// </summary>
        private int _UserFlags;
        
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
        /// Unlike UserID, this guid is not generated by the database; the caller must assign it,
        /// and clone and both conversions carry it across.
        /// </summary>
        private global::System.Guid _UserGuid;

        /// <summary>
        /// LINQ to SQL needs this parameterless constructor to create users when it reads rows.
        /// </summary>
        public User()
        {
        }

        
        /// <summary>
        /// There are no comments for Column UserID in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int UserID
        {
            get
            {
                return this._UserID;
            }
            // UserID is an identity column. LINQ to SQL leaves it out of inserts and reads the
            // generated value back after insert because of AutoSync.OnInsert.
            set
            {
                // Every setter in this class follows this pattern: an unchanged value raises
                // nothing, otherwise PropertyChanging fires before the write and PropertyChanged
                // after it.
                if ((this._UserID != value))
                {
                    this.SendPropertyChanging();
                    this._UserID = value;
                    this.SendPropertyChanged("UserID");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserFlags in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserFlags", DbType="Int NOT NULL")]
        public int UserFlags
        {
            get
            {
                return this._UserFlags;
            }
            set
            {
                if ((this._UserFlags != value))
                {
                    this.SendPropertyChanging();
                    this._UserFlags = value;
                    this.SendPropertyChanged("UserFlags");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserLastName in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserLastName", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
        public string UserLastName
        {
            get
            {
                return this._UserLastName;
            }
            set
            {
                // Last and first names are NOT NULL columns and must be set before the row is
                // submitted.
                if ((this._UserLastName != value))
                {
                    this.SendPropertyChanging();
                    this._UserLastName = value;
                    this.SendPropertyChanged("UserLastName");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserFirstName in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserFirstName", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
        public string UserFirstName
        {
            get
            {
                return this._UserFirstName;
            }
            set
            {
                if ((this._UserFirstName != value))
                {
                    this.SendPropertyChanging();
                    this._UserFirstName = value;
                    this.SendPropertyChanged("UserFirstName");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserAddressLine1 in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserAddressLine1", DbType="NVarChar(256)")]
        public string UserAddressLine1
        {
            get
            {
                return this._UserAddressLine1;
            }
            set
            {
                if ((this._UserAddressLine1 != value))
                {
                    this.SendPropertyChanging();
                    this._UserAddressLine1 = value;
                    this.SendPropertyChanged("UserAddressLine1");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserAddressLine2 in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserAddressLine2", DbType="NVarChar(128)")]
        public string UserAddressLine2
        {
            get
            {
                return this._UserAddressLine2;
            }
            set
            {
                if ((this._UserAddressLine2 != value))
                {
                    this.SendPropertyChanging();
                    this._UserAddressLine2 = value;
                    this.SendPropertyChanged("UserAddressLine2");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserCity in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserCity", DbType="NVarChar(256)")]
        public string UserCity
        {
            get
            {
                return this._UserCity;
            }
            set
            {
                if ((this._UserCity != value))
                {
                    this.SendPropertyChanging();
                    this._UserCity = value;
                    this.SendPropertyChanged("UserCity");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserStateCode in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserStateCode", DbType="NChar(4)")]
        public string UserStateCode
        {
            get
            {
                return this._UserStateCode;
            }
            set
            {
                // The state code column is a fixed-length NChar(4), so shorter stored values come
                // back padded with trailing spaces; the same holds for the zip columns.
                if ((this._UserStateCode != value))
                {
                    this.SendPropertyChanging();
                    this._UserStateCode = value;
                    this.SendPropertyChanged("UserStateCode");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserZipCode in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserZipCode", DbType="NChar(10)")]
        public string UserZipCode
        {
            get
            {
                return this._UserZipCode;
            }
            set
            {
                if ((this._UserZipCode != value))
                {
                    this.SendPropertyChanging();
                    this._UserZipCode = value;
                    this.SendPropertyChanged("UserZipCode");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserZipPlusFour in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserZipPlusFour", DbType="NChar(8)")]
        public string UserZipPlusFour
        {
            get
            {
                return this._UserZipPlusFour;
            }
            set
            {
                if ((this._UserZipPlusFour != value))
                {
                    this.SendPropertyChanging();
                    this._UserZipPlusFour = value;
                    this.SendPropertyChanged("UserZipPlusFour");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserPhone in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserPhone", DbType="NVarChar(64)")]
        public string UserPhone
        {
            get
            {
                return this._UserPhone;
            }
            set
            {
                if ((this._UserPhone != value))
                {
                    this.SendPropertyChanging();
                    this._UserPhone = value;
                    this.SendPropertyChanged("UserPhone");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserMobile in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserMobile", DbType="NVarChar(64)")]
        public string UserMobile
        {
            get
            {
                return this._UserMobile;
            }
            set
            {
                if ((this._UserMobile != value))
                {
                    this.SendPropertyChanging();
                    this._UserMobile = value;
                    this.SendPropertyChanged("UserMobile");
                }
            }
        }
        
        /// <summary>
        /// There are no comments for Column UserEmail in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserEmail", DbType="NVarChar(128)")]
        public string UserEmail
        {
            get
            {
                return this._UserEmail;
            }
            set
            {
                if ((this._UserEmail != value))
                {
                    this.SendPropertyChanging();
                    this._UserEmail = value;
                    this.SendPropertyChanged("UserEmail");
                }
            }
        }

        /// <summary>
        /// There are no comments for Column UserGuid in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserGuid", DbType="UniqueIdentifier NOT NULL")]
        public System.Guid UserGuid
        {
            get
            {
                return this._UserGuid;
            }
            set
            {
                if ((this._UserGuid != value))
                {
                    this.SendPropertyChanging();
                    this._UserGuid = value;
                    this.SendPropertyChanged("UserGuid");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// LINQ to SQL uses this event to record a user's original values before its first
        /// modification, so the setters raise it before writing.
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
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsAdministrator
        {
            get
            {
                // BitArray over one int numbers bits from the least significant, so UserFlags 2
                // gives bit 1 true (administrator) and bit 0 false.
                BitArray b = new BitArray(new int[] { UserFlags });

                return b.Get((int)FLAG.administrator);
            }
            set
            {
                // The flags are unpacked, one bit is changed, then packed back into an int and
                // written through UserFlags. Listeners therefore see a UserFlags change, not an
                // IsAdministrator one.
                BitArray b = new BitArray(new int[] { UserFlags });

                // Index 1 here has to match FLAG.administrator, which the getter reads.
                b[1] = value;

                int[] i = new int[1];

                b.CopyTo(i, 0);

                UserFlags = i[0];
            }
        }

        public bool IsPhotographer
        {
            get
            {
                BitArray b = new BitArray(new int[] { UserFlags });

                return b.Get((int)FLAG.photographer);
            }
            set
            {
                BitArray b = new BitArray(new int[] { UserFlags });

                // Setting this on flags 2 yields 3; clearing it on 3 yields 2, and the
                // administrator bit is kept.
                b[0] = value;

                int[] i = new int[1];

                b.CopyTo(i, 0);

                UserFlags = i[0];
            }
        }

        public string FormalFullName
        {
            get
            {
                // Null names concatenate as empty text, so a missing first name yields a result
                // ending in ", ".
                return UserLastName + ", " + UserFirstName;
            }
        }

        /// <summary>
        /// Bit positions inside UserFlags used by the two role properties.
        /// </summary>
        private enum FLAG
        {
            photographer = 0,
            administrator = 1
        }

        /// <summary>
        /// Returns a new, unattached User with copies of the guid, name, address and contact
        /// values. UserID and UserFlags are left at 0 in the copy, so it has neither role bit set.
        /// </summary>
        public User clone()
        {
            User dest = this;

            User rtn = new User
            {
                UserGuid = dest.UserGuid,
                UserLastName = dest.UserLastName,
                UserFirstName = dest.UserFirstName,
                UserAddressLine1 = dest.UserAddressLine1,
                UserAddressLine2 = dest.UserAddressLine2,
                UserCity = dest.UserCity,
                UserStateCode = dest.UserStateCode,
                UserZipCode = dest.UserZipCode,
                UserZipPlusFour = dest.UserZipPlusFour,
                UserPhone = dest.UserPhone,
                UserMobile = dest.UserMobile,
                UserEmail = dest.UserEmail
            };

            return rtn;
        }

        public static implicit operator User(Control_User sourceUser)
        {
            // A null Control_User converts to a null User.
            if (sourceUser == null)
            {
                return null;
            }

            // Only the listed columns are copied, so the result has UserID 0 and no flags whatever
            // the source holds.
            User rtn = new User
            {
                UserGuid = sourceUser.UserGuid,
                UserLastName = sourceUser.UserLastName,
                UserFirstName = sourceUser.UserFirstName,
                UserAddressLine1 = sourceUser.UserAddressLine1,
                UserAddressLine2 = sourceUser.UserAddressLine2,
                UserCity = sourceUser.UserCity,
                UserStateCode = sourceUser.UserStateCode,
                UserZipCode = sourceUser.UserZipCode,
                UserZipPlusFour = sourceUser.UserZipPlusFour,
                UserPhone = sourceUser.UserPhone,
                UserMobile = sourceUser.UserMobile,
                UserEmail = sourceUser.UserEmail

            };

            return rtn;
        }

        public static implicit operator Control_User(User sourceUser)
        {
            // Unlike the opposite conversion, a null User converts to a new, empty Control_User
            // rather than to null.
            Control_User rtn = new Control_User();

            if (sourceUser == null)
            {
                return rtn;
            }

            // The same twelve values as in the opposite conversion are copied, so a round trip
            // through Control_User keeps them.
            rtn.UserGuid = sourceUser.UserGuid;
            rtn.UserLastName = sourceUser.UserLastName;
            rtn.UserFirstName = sourceUser.UserFirstName;
            rtn.UserAddressLine1 = sourceUser.UserAddressLine1;
            rtn.UserAddressLine2 = sourceUser.UserAddressLine2;
            rtn.UserCity = sourceUser.UserCity;
            rtn.UserStateCode = sourceUser.UserStateCode;
            rtn.UserZipCode = sourceUser.UserZipCode;
            rtn.UserZipPlusFour = sourceUser.UserZipPlusFour;
            rtn.UserPhone = sourceUser.UserPhone;
            rtn.UserMobile = sourceUser.UserMobile;
            rtn.UserEmail = sourceUser.UserEmail;

            return rtn;
        }

    }
}
