/*
 * Maps a single database table row of online gallery settings to a change-notifying object, one
 * property per column. Each setter compares the incoming value with its backing field and, only
 * when they differ, raises PropertyChanging, stores the value, then raises PropertyChanged with
 * the property name. Strings are compared ordinally, nullable values by presence and then value,
 * and plain value types with !=. Columns declared NOT NULL use non-nullable CLR types, while the
 * rest accept null. The class keeps no state beyond its fields and the two event lists.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// Online gallery settings of a project as older versions kept them in the master database.
	/// Loading a project moves such a row into the project's ProjectGallery table.
	/// </summary>
	[Table]
	public class FlowProjectGallery : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// A single shared instance with an empty property name is passed on every PropertyChanging
		/// raise, so no allocation happens per set. A listener cannot learn from it which property
		/// is about to change and has to wait for PropertyChanged to find out.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _FlowProjectGalleryID;

		private Guid? _FlowProjectGuid;

		private string _EventID;

		private string _GalleryURL;

		private bool? _DirectShip;

		private string _GalleryName;

		private string _WelcomeImage;

		private string _WelcomeText;

		private string _GalleryPassword;

		private bool? _OneImagePerPackage;

		private decimal? _ShippingCost;

		private decimal? _HandlingCost;

		private decimal? _TaxRate;

		/// <summary>
		/// The NOT NULL bit columns are backed by plain bool fields, so a new instance starts with
		/// all of them false until they are set or loaded.
		/// </summary>
		private bool _TaxShipping;

		private bool _ShowBWSepia;

		private bool _DisableFullControlCropping;

		private DateTime? _SwitchShippingDate;

		private bool _SwitchShipping;

		private string _PickupText;

		private string _WatermarkText;

		private string _WatermarkLocation;

		private bool? _PickupShip;

		private bool? _CustomerChoiceShip;

		private string _PricesheetID;

		private string _GalleryCode;

		private string _GalleryBackgroundList;

		private bool? _YearbookSelection;

		private bool? _ApplyCrops;

		/// <summary>
		/// This field starts at 0 on a new instance because the column is NOT NULL and the field is
		/// a plain int.
		/// </summary>
		private int _YearbookPoses;

		private DateTime? _EventDate;

		private DateTime? _ExpirationDate;

		private string _Keyword;

		private decimal? _MinOrderAmount;

		private string _ShippingLabel;

		private string _HandlingLabel;

		private string _HandlingRateType;

		private string _TaxLabel;

		private bool _TaxAllOrders;

		private string _OrderThankyouMessage;

		private bool _DisableCropping;

		private bool _DefaultShowImageName;

		private string _Theme;

		private string _Wallpaper;

		private bool _DoNotUpdateExistingPricesheet;

		/// <summary>
		/// The key is produced by the database as an identity column, and AutoSync.OnInsert makes
		/// LINQ to SQL copy the generated number back into this field after an insert. Before that
		/// insert, a new instance holds 0.
		/// </summary>
		[Column(Storage = "_FlowProjectGalleryID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int FlowProjectGalleryID
		{
			get
			{
				return _FlowProjectGalleryID;
			}
			set
			{
				// Value-type columns that cannot be null use a direct != test. Assigning the value
				// already held raises no events and leaves the object looking unchanged.
				if (_FlowProjectGalleryID != value)
				{
					// The order matters. PropertyChanging fires while the field still holds the
					// old value, so a change tracker that snapshots on this event records the
					// original. If the assignment came first, the snapshot would already contain
					// the new value and the update could be lost.
					SendPropertyChanging();
					_FlowProjectGalleryID = value;
					// The name passed here must match the property name exactly, because listeners
					// key on this string. Renaming the property without changing it leaves
					// bindings silent.
					SendPropertyChanged("FlowProjectGalleryID");
				}
			}
		}

		/// <summary>
		/// This column is nullable, so a row may exist with no project identifier at all. Null is a
		/// distinct state from Guid.Empty.
		/// </summary>
		[Column(Storage = "_FlowProjectGuid", DbType = "UniqueIdentifier")]
		public Guid? FlowProjectGuid
		{
			get
			{
				return _FlowProjectGuid;
			}
			set
			{
				Guid? old = _FlowProjectGuid;
				Guid? neu = value;
				// Two values count as equal when both are null, or when both have values and those
				// values match. For example, old null and new Guid.Empty differ in HasValue, so
				// the events fire. Old and new both null gives true, and since !old.HasValue
				// holds, nothing fires. The & evaluates both sides, which has no effect on the
				// result.
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_FlowProjectGuid = value;
					SendPropertyChanged("FlowProjectGuid");
				}
			}
		}

		[Column(Storage = "_EventID", DbType = "NVarChar(50)")]
		public string EventID
		{
			get
			{
				return _EventID;
			}
			set
			{
				// CompareOrdinal compares by character code, so "abc" and "ABC" count as different
				// and trigger a change. It treats null as less than any string, including "", so
				// replacing null with an empty string raises the events, while null over null does
				// not.
				if (string.CompareOrdinal(_EventID, value) != 0)
				{
					SendPropertyChanging();
					_EventID = value;
					SendPropertyChanged("EventID");
				}
			}
		}

		/// <summary>
		/// The NVarChar length in DbType is not checked here. A longer string is kept in the field,
		/// and only the database sees the limit when the row is written.
		/// </summary>
		[Column(Storage = "_GalleryURL", DbType = "NVarChar(256)")]
		public string GalleryURL
		{
			get
			{
				return _GalleryURL;
			}
			set
			{
				if (string.CompareOrdinal(_GalleryURL, value) != 0)
				{
					SendPropertyChanging();
					_GalleryURL = value;
					SendPropertyChanged("GalleryURL");
				}
			}
		}

		[Column(Storage = "_DirectShip", DbType = "Bit")]
		public bool? DirectShip
		{
			get
			{
				return _DirectShip;
			}
			set
			{
				bool? old = _DirectShip;
				bool? neu = value;
				// This is a three-state flag. Moving from null to false counts as a change,
				// because HasValue differs even though GetValueOrDefault returns false for both.
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_DirectShip = value;
					SendPropertyChanged("DirectShip");
				}
			}
		}

		[Column(Storage = "_GalleryName", DbType = "NVarChar(256)")]
		public string GalleryName
		{
			get
			{
				return _GalleryName;
			}
			set
			{
				if (string.CompareOrdinal(_GalleryName, value) != 0)
				{
					SendPropertyChanging();
					_GalleryName = value;
					SendPropertyChanged("GalleryName");
				}
			}
		}

		[Column(Storage = "_WelcomeImage", DbType = "NVarChar(256)")]
		public string WelcomeImage
		{
			get
			{
				return _WelcomeImage;
			}
			set
			{
				if (string.CompareOrdinal(_WelcomeImage, value) != 0)
				{
					SendPropertyChanging();
					_WelcomeImage = value;
					SendPropertyChanged("WelcomeImage");
				}
			}
		}

		[Column(Storage = "_WelcomeText", DbType = "NVarChar(4000)")]
		public string WelcomeText
		{
			get
			{
				return _WelcomeText;
			}
			set
			{
				if (string.CompareOrdinal(_WelcomeText, value) != 0)
				{
					SendPropertyChanging();
					_WelcomeText = value;
					SendPropertyChanged("WelcomeText");
				}
			}
		}

		/// <summary>
		/// The value is stored and compared as given, with the same ordinal rule as the other
		/// strings. No transformation is applied in this class.
		/// </summary>
		[Column(Storage = "_GalleryPassword", DbType = "NVarChar(50)")]
		public string GalleryPassword
		{
			get
			{
				return _GalleryPassword;
			}
			set
			{
				if (string.CompareOrdinal(_GalleryPassword, value) != 0)
				{
					SendPropertyChanging();
					_GalleryPassword = value;
					SendPropertyChanged("GalleryPassword");
				}
			}
		}

		[Column(Storage = "_OneImagePerPackage", DbType = "Bit")]
		public bool? OneImagePerPackage
		{
			get
			{
				return _OneImagePerPackage;
			}
			set
			{
				bool? old = _OneImagePerPackage;
				bool? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_OneImagePerPackage = value;
					SendPropertyChanged("OneImagePerPackage");
				}
			}
		}

		/// <summary>
		/// Decimal(9,2) allows nine digits, two of them after the point, so the largest magnitude
		/// is 9999999.99. Nothing here rounds or range-checks the value before it reaches the
		/// database.
		/// </summary>
		[Column(Storage = "_ShippingCost", DbType = "Decimal(9,2)")]
		public decimal? ShippingCost
		{
			get
			{
				return _ShippingCost;
			}
			set
			{
				decimal? old = _ShippingCost;
				decimal? neu = value;
				// Decimal equality ignores scale. Setting 1.00m when the field holds 1.0m compares
				// equal, so no event fires and the field keeps 1.0m with its original scale.
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_ShippingCost = value;
					SendPropertyChanged("ShippingCost");
				}
			}
		}

		/// <summary>
		/// Decimal(9,5) keeps five decimal places, leaving four digits before the point, so the
		/// largest magnitude is 9999.99999. This is narrower than the two-place cost columns.
		/// </summary>
		[Column(Storage = "_HandlingCost", DbType = "Decimal(9,5)")]
		public decimal? HandlingCost
		{
			get
			{
				return _HandlingCost;
			}
			set
			{
				decimal? old = _HandlingCost;
				decimal? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_HandlingCost = value;
					SendPropertyChanged("HandlingCost");
				}
			}
		}

		[Column(Storage = "_TaxRate", DbType = "Decimal(9,5)")]
		public decimal? TaxRate
		{
			get
			{
				return _TaxRate;
			}
			set
			{
				decimal? old = _TaxRate;
				decimal? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_TaxRate = value;
					SendPropertyChanged("TaxRate");
				}
			}
		}

		/// <summary>
		/// Bit NOT NULL maps to a plain bool. Unlike the Bit columns above, this one has no unset
		/// state, and a new instance starts false.
		/// </summary>
		[Column(Storage = "_TaxShipping", DbType = "Bit NOT NULL")]
		public bool TaxShipping
		{
			get
			{
				return _TaxShipping;
			}
			set
			{
				if (_TaxShipping != value)
				{
					SendPropertyChanging();
					_TaxShipping = value;
					SendPropertyChanged("TaxShipping");
				}
			}
		}

		[Column(Storage = "_ShowBWSepia", DbType = "Bit NOT NULL")]
		public bool ShowBWSepia
		{
			get
			{
				return _ShowBWSepia;
			}
			set
			{
				if (_ShowBWSepia != value)
				{
					SendPropertyChanging();
					_ShowBWSepia = value;
					SendPropertyChanged("ShowBWSepia");
				}
			}
		}

		[Column(Storage = "_DisableFullControlCropping", DbType = "Bit NOT NULL")]
		public bool DisableFullControlCropping
		{
			get
			{
				return _DisableFullControlCropping;
			}
			set
			{
				if (_DisableFullControlCropping != value)
				{
					SendPropertyChanging();
					_DisableFullControlCropping = value;
					SendPropertyChanged("DisableFullControlCropping");
				}
			}
		}

		[Column(Storage = "_SwitchShippingDate", DbType = "DateTime")]
		public DateTime? SwitchShippingDate
		{
			get
			{
				return _SwitchShippingDate;
			}
			set
			{
				DateTime? old = _SwitchShippingDate;
				DateTime? neu = value;
				// DateTime equality compares ticks only and ignores Kind. Assigning the same
				// instant marked Utc over one marked Local, with equal ticks, raises nothing, and
				// the stored Kind stays the old one.
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_SwitchShippingDate = value;
					SendPropertyChanged("SwitchShippingDate");
				}
			}
		}

		[Column(Storage = "_SwitchShipping", DbType = "Bit NOT NULL")]
		public bool SwitchShipping
		{
			get
			{
				return _SwitchShipping;
			}
			set
			{
				if (_SwitchShipping != value)
				{
					SendPropertyChanging();
					_SwitchShipping = value;
					SendPropertyChanged("SwitchShipping");
				}
			}
		}

		[Column(Storage = "_PickupText", DbType = "NVarChar(50)")]
		public string PickupText
		{
			get
			{
				return _PickupText;
			}
			set
			{
				if (string.CompareOrdinal(_PickupText, value) != 0)
				{
					SendPropertyChanging();
					_PickupText = value;
					SendPropertyChanged("PickupText");
				}
			}
		}

		[Column(Storage = "_WatermarkText", DbType = "NVarChar(128)")]
		public string WatermarkText
		{
			get
			{
				return _WatermarkText;
			}
			set
			{
				if (string.CompareOrdinal(_WatermarkText, value) != 0)
				{
					SendPropertyChanging();
					_WatermarkText = value;
					SendPropertyChanged("WatermarkText");
				}
			}
		}

		[Column(Storage = "_WatermarkLocation", DbType = "NVarChar(50)")]
		public string WatermarkLocation
		{
			get
			{
				return _WatermarkLocation;
			}
			set
			{
				if (string.CompareOrdinal(_WatermarkLocation, value) != 0)
				{
					SendPropertyChanging();
					_WatermarkLocation = value;
					SendPropertyChanged("WatermarkLocation");
				}
			}
		}

		[Column(Storage = "_PickupShip", DbType = "Bit")]
		public bool? PickupShip
		{
			get
			{
				return _PickupShip;
			}
			set
			{
				bool? old = _PickupShip;
				bool? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_PickupShip = value;
					SendPropertyChanged("PickupShip");
				}
			}
		}

		[Column(Storage = "_CustomerChoiceShip", DbType = "Bit")]
		public bool? CustomerChoiceShip
		{
			get
			{
				return _CustomerChoiceShip;
			}
			set
			{
				bool? old = _CustomerChoiceShip;
				bool? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_CustomerChoiceShip = value;
					SendPropertyChanged("CustomerChoiceShip");
				}
			}
		}

		[Column(Storage = "_PricesheetID", DbType = "NVarChar(50)")]
		public string PricesheetID
		{
			get
			{
				return _PricesheetID;
			}
			set
			{
				if (string.CompareOrdinal(_PricesheetID, value) != 0)
				{
					SendPropertyChanging();
					_PricesheetID = value;
					SendPropertyChanged("PricesheetID");
				}
			}
		}

		[Column(Storage = "_GalleryCode", DbType = "NVarChar(50)")]
		public string GalleryCode
		{
			get
			{
				return _GalleryCode;
			}
			set
			{
				if (string.CompareOrdinal(_GalleryCode, value) != 0)
				{
					SendPropertyChanging();
					_GalleryCode = value;
					SendPropertyChanged("GalleryCode");
				}
			}
		}

		/// <summary>
		/// NVarChar(4000) holds one free-form string. Any structure inside it is interpreted
		/// elsewhere, not in this class.
		/// </summary>
		[Column(Storage = "_GalleryBackgroundList", DbType = "NVarChar(4000)")]
		public string GalleryBackgroundList
		{
			get
			{
				return _GalleryBackgroundList;
			}
			set
			{
				if (string.CompareOrdinal(_GalleryBackgroundList, value) != 0)
				{
					SendPropertyChanging();
					_GalleryBackgroundList = value;
					SendPropertyChanged("GalleryBackgroundList");
				}
			}
		}

		[Column(Storage = "_YearbookSelection", DbType = "Bit")]
		public bool? YearbookSelection
		{
			get
			{
				return _YearbookSelection;
			}
			set
			{
				bool? old = _YearbookSelection;
				bool? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_YearbookSelection = value;
					SendPropertyChanged("YearbookSelection");
				}
			}
		}

		[Column(Storage = "_ApplyCrops", DbType = "Bit")]
		public bool? ApplyCrops
		{
			get
			{
				return _ApplyCrops;
			}
			set
			{
				bool? old = _ApplyCrops;
				bool? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_ApplyCrops = value;
					SendPropertyChanged("ApplyCrops");
				}
			}
		}

		/// <summary>
		/// A NOT NULL Int maps to int. The setter accepts any value, including negatives, without a
		/// check.
		/// </summary>
		[Column(Storage = "_YearbookPoses", DbType = "Int NOT NULL")]
		public int YearbookPoses
		{
			get
			{
				return _YearbookPoses;
			}
			set
			{
				if (_YearbookPoses != value)
				{
					SendPropertyChanging();
					_YearbookPoses = value;
					SendPropertyChanged("YearbookPoses");
				}
			}
		}

		[Column(Storage = "_EventDate", DbType = "DateTime")]
		public DateTime? EventDate
		{
			get
			{
				return _EventDate;
			}
			set
			{
				DateTime? old = _EventDate;
				DateTime? neu = value;
				// This follows the same nullable rule as the other dates. Clearing a set date to
				// null fires the events, and setting a date equal in ticks to the current one does
				// not.
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_EventDate = value;
					SendPropertyChanged("EventDate");
				}
			}
		}

		[Column(Storage = "_ExpirationDate", DbType = "DateTime")]
		public DateTime? ExpirationDate
		{
			get
			{
				return _ExpirationDate;
			}
			set
			{
				DateTime? old = _ExpirationDate;
				DateTime? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_ExpirationDate = value;
					SendPropertyChanged("ExpirationDate");
				}
			}
		}

		[Column(Storage = "_Keyword", DbType = "NVarChar(50)")]
		public string Keyword
		{
			get
			{
				return _Keyword;
			}
			set
			{
				if (string.CompareOrdinal(_Keyword, value) != 0)
				{
					SendPropertyChanging();
					_Keyword = value;
					SendPropertyChanged("Keyword");
				}
			}
		}

		/// <summary>
		/// The minimum order amount has the same Decimal(9,2) shape and scale-insensitive
		/// comparison as the shipping cost.
		/// </summary>
		[Column(Storage = "_MinOrderAmount", DbType = "Decimal(9,2)")]
		public decimal? MinOrderAmount
		{
			get
			{
				return _MinOrderAmount;
			}
			set
			{
				decimal? old = _MinOrderAmount;
				decimal? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_MinOrderAmount = value;
					SendPropertyChanged("MinOrderAmount");
				}
			}
		}

		[Column(Storage = "_ShippingLabel", DbType = "NVarChar(50)")]
		public string ShippingLabel
		{
			get
			{
				return _ShippingLabel;
			}
			set
			{
				if (string.CompareOrdinal(_ShippingLabel, value) != 0)
				{
					SendPropertyChanging();
					_ShippingLabel = value;
					SendPropertyChanged("ShippingLabel");
				}
			}
		}

		[Column(Storage = "_HandlingLabel", DbType = "NVarChar(50)")]
		public string HandlingLabel
		{
			get
			{
				return _HandlingLabel;
			}
			set
			{
				if (string.CompareOrdinal(_HandlingLabel, value) != 0)
				{
					SendPropertyChanging();
					_HandlingLabel = value;
					SendPropertyChanged("HandlingLabel");
				}
			}
		}

		/// <summary>
		/// The rate type is free text up to 50 characters. The class does not restrict which values
		/// are allowed.
		/// </summary>
		[Column(Storage = "_HandlingRateType", DbType = "NVarChar(50)")]
		public string HandlingRateType
		{
			get
			{
				return _HandlingRateType;
			}
			set
			{
				if (string.CompareOrdinal(_HandlingRateType, value) != 0)
				{
					SendPropertyChanging();
					_HandlingRateType = value;
					SendPropertyChanged("HandlingRateType");
				}
			}
		}

		[Column(Storage = "_TaxLabel", DbType = "NVarChar(50)")]
		public string TaxLabel
		{
			get
			{
				return _TaxLabel;
			}
			set
			{
				if (string.CompareOrdinal(_TaxLabel, value) != 0)
				{
					SendPropertyChanging();
					_TaxLabel = value;
					SendPropertyChanged("TaxLabel");
				}
			}
		}

		[Column(Storage = "_TaxAllOrders", DbType = "Bit NOT NULL")]
		public bool TaxAllOrders
		{
			get
			{
				return _TaxAllOrders;
			}
			set
			{
				if (_TaxAllOrders != value)
				{
					SendPropertyChanging();
					_TaxAllOrders = value;
					SendPropertyChanged("TaxAllOrders");
				}
			}
		}

		[Column(Storage = "_OrderThankyouMessage", DbType = "NVarChar(4000)")]
		public string OrderThankyouMessage
		{
			get
			{
				return _OrderThankyouMessage;
			}
			set
			{
				if (string.CompareOrdinal(_OrderThankyouMessage, value) != 0)
				{
					SendPropertyChanging();
					_OrderThankyouMessage = value;
					SendPropertyChanged("OrderThankyouMessage");
				}
			}
		}

		[Column(Storage = "_DisableCropping", DbType = "Bit NOT NULL")]
		public bool DisableCropping
		{
			get
			{
				return _DisableCropping;
			}
			set
			{
				if (_DisableCropping != value)
				{
					SendPropertyChanging();
					_DisableCropping = value;
					SendPropertyChanged("DisableCropping");
				}
			}
		}

		[Column(Storage = "_DefaultShowImageName", DbType = "Bit NOT NULL")]
		public bool DefaultShowImageName
		{
			get
			{
				return _DefaultShowImageName;
			}
			set
			{
				if (_DefaultShowImageName != value)
				{
					SendPropertyChanging();
					_DefaultShowImageName = value;
					SendPropertyChanged("DefaultShowImageName");
				}
			}
		}

		[Column(Storage = "_Theme", DbType = "NVarChar(50)")]
		public string Theme
		{
			get
			{
				return _Theme;
			}
			set
			{
				if (string.CompareOrdinal(_Theme, value) != 0)
				{
					SendPropertyChanging();
					_Theme = value;
					SendPropertyChanged("Theme");
				}
			}
		}

		[Column(Storage = "_Wallpaper", DbType = "NVarChar(128)")]
		public string Wallpaper
		{
			get
			{
				return _Wallpaper;
			}
			set
			{
				if (string.CompareOrdinal(_Wallpaper, value) != 0)
				{
					SendPropertyChanging();
					_Wallpaper = value;
					SendPropertyChanged("Wallpaper");
				}
			}
		}

		/// <summary>
		/// This follows the same NOT NULL bit pattern as the other plain bool columns: it defaults
		/// to false and fires events only on an actual flip.
		/// </summary>
		[Column(Storage = "_DoNotUpdateExistingPricesheet", DbType = "Bit NOT NULL")]
		public bool DoNotUpdateExistingPricesheet
		{
			get
			{
				return _DoNotUpdateExistingPricesheet;
			}
			set
			{
				if (_DoNotUpdateExistingPricesheet != value)
				{
					SendPropertyChanging();
					_DoNotUpdateExistingPricesheet = value;
					SendPropertyChanged("DoNotUpdateExistingPricesheet");
				}
			}
		}

		/// <summary>
		/// Subscribers get the shared empty-named argument described above. Every setter raises
		/// this event before writing its field.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;

		/// <summary>
		/// This event is raised after each store that actually changed a value, carrying the name
		/// of that property.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Being protected virtual lets a subclass intercept or extend notifications for all
		/// properties at once. When no handler is attached, the call does nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				// Every property reuses the same argument instance, so handlers must not rely on
				// its PropertyName to tell columns apart.
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// The name comes from the calling setter as a literal string. A subclass override receives
		/// that same string.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				// A new argument object is created for each raise, so each notification carries
				// its own property name.
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
