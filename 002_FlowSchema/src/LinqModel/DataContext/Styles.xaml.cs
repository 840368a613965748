/*
 * Defines LINQ to SQL entity classes for event triggers, their types and field data types, plus a
 * small name-and-index pair. Each entity keeps its column values in private fields behind
 * properties whose setters raise PropertyChanging before a write and PropertyChanged after it, and
 * only when the value differs. FieldDataType turns its numeric ID into a CLR Type through a switch
 * and converts to and from Type and int. The conversions from Type and int look the row up in
 * FlowMasterDataContext.DataTypes through DataUtility.GetFieldDataType.
 */
using Flow.Schema.LinqModel.DataContext ;
using System;
using System.ComponentModel ;
using System.Data ;
using System.Windows ;
using System.Windows.Controls ;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// Pairs a field name with an integer position; both are set by the constructor and stay
	/// writable afterwards.
	/// </summary>
	public class FieldDetail
	{
		public string Name { get ; set ; }

		public int Index { get ; set ; }

		public FieldDetail( string name , int index )
		{
			Name = name ;
			Index = index ;
		}
	}
}

namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.ComponentModel;
	using System;
	
	/// <summary>
	/// Maps to a table through TableAttribute with no name given, so LINQ to SQL uses the class
	/// name as the table name.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class EventTrigger : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name is raised before every property change,
		/// so PropertyChanging handlers cannot tell which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _EventTriggerID;
		
		private int _EventTriggerTypeID;

		private string _EventTriggerDesc;

		private bool _Active;

		public EventTrigger()
		{
		}

		/// <summary>
		/// EventTriggerIDs of the triggers that capture code asks for by name.
		/// </summary>
		public enum Tag
		{
			HotfolderImageLoaded = 9,
			FileNamePatternDetected = 10
		}

		#region SchemaDefinition

		/// <summary>
		/// The database generates this identity key, and AutoSync.OnInsert makes LINQ to SQL read
		/// the new value back into the entity after an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventTriggerID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int EventTriggerID
		{
			get
			{
				return this._EventTriggerID;
			}
			set
			{
				// Assigning the current value again raises neither event; otherwise
				// PropertyChanging fires before the field is written and PropertyChanged after it,
				// with the property's name.
				if ((this._EventTriggerID != value))
				{
					this.SendPropertyChanging();
					this._EventTriggerID = value;
					this.SendPropertyChanged("EventTriggerID");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventTriggerTypeID", DbType="Int NOT NULL")]
		public int EventTriggerTypeID
		{
			get
			{
				return this._EventTriggerTypeID;
			}
			set
			{
				if ((this._EventTriggerTypeID != value))
				{
					this.SendPropertyChanging();
					this._EventTriggerTypeID = value;
					this.SendPropertyChanged("EventTriggerTypeID");
				}
			}
		}

		/// <summary>
		/// CanBeNull=false matches the NOT NULL column; the setter itself still accepts null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventTriggerDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string EventTriggerDesc
		{
			get
			{
				return this._EventTriggerDesc;
			}
			set
			{
				if ((this._EventTriggerDesc != value))
				{
					this.SendPropertyChanging();
					this._EventTriggerDesc = value;
					this.SendPropertyChanged("EventTriggerDesc");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Active", DbType="Bit NOT NULL")]
		public bool Active
		{
			get
			{
				return this._Active;
			}
			set
			{
				if ((this._Active != value))
				{
					this.SendPropertyChanging();
					this._Active = value;
					this.SendPropertyChanged("Active");
				}
			}
		}

		#endregion

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		#region Event Trigger Methods

		/// <summary>
		/// Raises PropertyChanging only when a handler is attached, always with the shared
		/// empty-name arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Builds new arguments carrying the given name on each call; nothing is raised when no
		/// handler is attached.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		/// <summary>
		/// Copies EventTriggerID, EventTriggerTypeID and Active into a new
		/// ProjectTemplateEventTrigger; EventTriggerDesc is not carried over, and a null item
		/// throws NullReferenceException.
		/// </summary>
		public static explicit operator ProjectTemplateEventTrigger( EventTrigger item )
		{
			return 
				new ProjectTemplateEventTrigger
				{
					EventTriggerID = item.EventTriggerID ,
					EventTriggerTypeID = item.EventTriggerTypeID ,
					Active = item._Active
				};
		}
	}
}

namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Same pattern as EventTrigger: an identity key that LINQ to SQL synchronises after insert, a
	/// description column, and change events raised only when a value actually changes.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class EventTriggerType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _EventTriggerTypeID;
		
		private string _EventTriggerTypeDesc;
		
		public EventTriggerType()
		{
		}

		#region SchemaDefinition

		[global::System.Data.Linq.Mapping.ColumnAttribute( Storage="_EventTriggerTypeID" , AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int EventTriggerTypeID
		{
			get
			{
				return this._EventTriggerTypeID;
			}
			set
			{
				if ((this._EventTriggerTypeID != value))
				{
					this.SendPropertyChanging();
					this._EventTriggerTypeID = value;
					this.SendPropertyChanged("EventTriggerTypeID");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventTriggerTypeDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public  string  EventTriggerTypeDesc
		{
			get
			{
				return this._EventTriggerTypeDesc;
			}
			set
			{
				if ((this._EventTriggerTypeDesc != value))
				{
					this.SendPropertyChanging();
					this._EventTriggerTypeDesc = value;
                    this.SendPropertyChanged("EventTriggerTypeDesc");
				}
			}
		}
        #endregion

        public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;
		
		#region Event Trigger Methods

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
        #endregion
    }
}

namespace Flow.Schema.LinqModel.DataContext {
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.ComponentModel;
    using System;
    using Flow.Schema.Utility;

    /// <summary>
    /// Unlike the other two entities, the key here is not database-generated, so FieldDataTypeID
    /// must be set before an insert.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class FieldDataType : INotifyPropertyChanging, INotifyPropertyChanged {

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs( String.Empty );

        private int _FieldDataTypeID;

        private string _DATA_TYPE;

        private string _FieldDataTypeDesc;

        public FieldDataType() {
        }

        #region SchemaDefinition

        /// <summary>
        /// IDs 1 to 6 are what GetNativeTypeFromFieldDataTypeID and the Is* properties test
        /// against; DECIMAL and MONEY are different IDs that share the same CLR type.
        /// </summary>
        public const int FIELD_DATA_TYPE_STRING = 1 ;
        public const int FIELD_DATA_TYPE_INTEGER = 2 ;
        public const int FIELD_DATA_TYPE_DECIMAL = 3 ;
        public const int FIELD_DATA_TYPE_DATETIME = 4 ;
        public const int FIELD_DATA_TYPE_MONEY = 5 ;
        public const int FIELD_DATA_TYPE_BOOLEAN = 6 ;

        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage="_FieldDataTypeID" , DbType="Int NOT NULL" , IsPrimaryKey=true )]
        public int FieldDataTypeID {
            get {
                return this._FieldDataTypeID;
            }
            set {
                if (( this._FieldDataTypeID != value )) {
                    this.SendPropertyChanging();
                    this._FieldDataTypeID = value;
                    this.SendPropertyChanged( "FieldDataTypeID" );
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage="_DATA_TYPE" , DbType="NVarChar(128) NOT NULL" , CanBeNull=false )]
        public string DATA_TYPE {
            get {
                return this._DATA_TYPE;
            }
            set {
                if (( this._DATA_TYPE != value )) {
                    this.SendPropertyChanging();
                    this._DATA_TYPE = value;
                    this.SendPropertyChanged( "DATA_TYPE" );
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage="_FieldDataTypeDesc" , DbType="NVarChar(32) NOT NULL" , CanBeNull=false )]
        public string FieldDataTypeDesc {
            get {
                return this._FieldDataTypeDesc;
            }
            set {
                if (( this._FieldDataTypeDesc != value )) {
                    this.SendPropertyChanging();
                    this._FieldDataTypeDesc = value;
                    this.SendPropertyChanged( "FieldDataTypeDesc" );
                }
            }
        }
        #endregion

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Event Trigger Methods

        protected virtual void SendPropertyChanging() {
            if (( this.PropertyChanging != null )) {
                this.PropertyChanging( this , emptyChangingEventArgs );
            }
        }

        protected virtual void SendPropertyChanged( String propertyName ) {
            if (( this.PropertyChanged != null )) {
                this.PropertyChanged( this , new PropertyChangedEventArgs( propertyName ) );
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Maps an ID to a CLR type; for example 5 (MONEY) gives decimal, the same as 3, and any ID
        /// outside 1 to 6, such as 0 or 99, falls through to string.
        /// </summary>
        private static Type GetNativeTypeFromFieldDataTypeID( int fieldDataTypeID ) {
            switch ( fieldDataTypeID ) {
                case FIELD_DATA_TYPE_STRING: return typeof ( string );
                case FIELD_DATA_TYPE_INTEGER: return typeof ( int );
                case FIELD_DATA_TYPE_DECIMAL: return typeof ( decimal );
                case FIELD_DATA_TYPE_DATETIME: return typeof ( DateTime );
                case FIELD_DATA_TYPE_MONEY: return typeof ( decimal );
                case FIELD_DATA_TYPE_BOOLEAN: return typeof ( bool );
                default: return typeof ( string );
            }
        }

        /// <summary>
        /// Holds the type computed on the first read of NativeType; it is not recomputed when
        /// FieldDataTypeID is set later.
        /// </summary>
        private Type _nativeType;

        public Type NativeType {
            get {
                // The lookup runs once per instance, on the first read, using whatever
                // FieldDataTypeID holds at that time.
                if ( _nativeType == null ) {
                    _nativeType = GetNativeTypeFromFieldDataTypeID( FieldDataTypeID );
                }
                return _nativeType;
            }
        }

        #endregion

        /// <summary>
        /// Each Is* property compares the ID exactly, so a MONEY row reports IsMoney but not
        /// IsDecimal, even though both have decimal as NativeType.
        /// </summary>
        public bool IsString {
            get {
                return FieldDataTypeID == FIELD_DATA_TYPE_STRING ;
            }
        }

        public bool IsInteger {
            get {
                return FieldDataTypeID == FIELD_DATA_TYPE_INTEGER ;
            }
        }

        public bool IsDecimal {
            get {
                return FieldDataTypeID == FIELD_DATA_TYPE_DECIMAL;
            }
        }

        public bool IsMoney {
            get {
                return FieldDataTypeID == FIELD_DATA_TYPE_MONEY;
            }
        }

        public bool IsDateTime {
            get {
                return FieldDataTypeID == FIELD_DATA_TYPE_DATETIME;
            }
        }

        public bool IsBoolean {
            get {
                return FieldDataTypeID == FIELD_DATA_TYPE_BOOLEAN;
            }
        }

        /// <summary>
        /// True when NativeType is string or DateTime; for example ID 4 gives true, ID 5 (decimal)
        /// gives false, and an unknown ID gives true because it maps to string.
        /// </summary>
        public bool RequiresQuoteQualifier {
            get {
                return NativeType == typeof( string ) || NativeType == typeof( DateTime );
            }
        }

        /// <summary>
        /// Finds the row whose NativeType equals the given Type; typeof(decimal) matches both
        /// DECIMAL and MONEY rows, so which one comes back rests on DataUtility.GetFieldDataType.
        /// </summary>
        public static implicit operator FieldDataType( Type type ) {
            return DataUtility.GetFieldDataType( FlowMasterDataContext.DataTypes , dt => dt.NativeType == type );
        }

        /// <summary>
        /// Reads NativeType, so a null FieldDataType throws NullReferenceException, and the first
        /// use fills the cached type.
        /// </summary>
        public static implicit operator Type( FieldDataType fieldDataType ) {
            return fieldDataType.NativeType;
        }

        /// <summary>
        /// Looks the ID up among FlowMasterDataContext.DataTypes instead of building a new
        /// instance, so the result is a row from that collection.
        /// </summary>
        public static implicit operator FieldDataType( int fieldDataTypeID ) {
            return DataUtility.GetFieldDataType( FlowMasterDataContext.DataTypes , dt => dt.FieldDataTypeID == fieldDataTypeID );
        }

        /// <summary>
        /// Returns the key as stored; a null FieldDataType throws NullReferenceException.
        /// </summary>
        public static implicit operator int( FieldDataType fieldDataType ) {
            return fieldDataType.FieldDataTypeID ;
        }

        /// <summary>
        /// Equality depends only on FieldDataTypeID; two instances with the same ID but different
        /// descriptions are equal, and null or any other type gives false.
        /// </summary>
        public override bool Equals( object obj ) {
            var dt = ( obj as FieldDataType ) ;

            return dt != null && FieldDataTypeID == dt.FieldDataTypeID ;
        }
    }
}
