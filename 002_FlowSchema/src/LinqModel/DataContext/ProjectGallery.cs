/*
 * Maps one project gallery row to a LINQ to SQL entity. Each column is a private field behind a
 * property whose setter acts only on a real change: it raises PropertyChanging, stores the value,
 * then raises PropertyChanged, so a change tracker listening on these events can record edits
 * before they are submitted. The gallery holds display text, pricing figures, cropping and
 * watermark options, dates and login strings as plain values, with no checks beyond the column
 * types. Three nullable shipping flags are linked. When DirectShip, PickupShip or
 * CustomerChoiceShip is set to true, a hook called from its setter sets the other two to false
 * through their own setters, so at most one of them stays true while edits go through the
 * properties.
 */
namespace Flow.Schema.LinqModel.DataContext
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq.Expressions;
    using System.ComponentModel;

    /// <summary>
    /// With no Name given, LINQ to SQL maps this class to a table named after the class.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class ProjectGallery : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty property name is passed on every PropertyChanging
        /// call. Listeners learn that some value is about to change but not which one, and no new
        /// object is allocated per set.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs =
            new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Backing field for the identity key. It stays 0 on a new instance until the database
        /// assigns a value on insert.
        /// </summary>
        private int _ProjectGalleryID;

        /// <summary>
        /// Nullable fields stand for nullable columns. Null means the row holds no value, which is
        /// distinct from false, 0 or an empty date.
        /// </summary>
        private System.Nullable<System.Guid> _FlowProjectGuid;

        private string _EventID;

        private string _GalleryURL;

        /// <summary>
        /// One of the three linked shipping flags. Together with _PickupShip and
        /// _CustomerChoiceShip it is kept so that at most one is true when set through the
        /// properties.
        /// </summary>
        private System.Nullable<bool> _DirectShip;

        private string _GalleryName;

        private string _WelcomeImage;

        private string _WelcomeText;

        private string _GalleryPassword;

        private System.Nullable<bool> _OneImagePerPackage;

        private System.Nullable<decimal> _ShippingCost;

        private System.Nullable<decimal> _HandlingCost;

        private System.Nullable<decimal> _TaxRate;

        private bool _TaxShipping;

        private bool _ShowBWSepia;

        private bool _DisableFullControlCropping;

        private System.Nullable<System.DateTime> _SwitchShippingDate;

        private bool _SwitchShipping;

        private string _PickupText;

        private string _WatermarkText;

        private string _WatermarkLocation;

        private System.Nullable<bool> _PickupShip;

        private System.Nullable<bool> _CustomerChoiceShip;

        private string _PricesheetID;

        private string _GalleryCode;

        private string _GalleryBackgroundList;

        private System.Nullable<bool> _YearbookSelection;

        private System.Nullable<bool> _ApplyCrops;

        private int _YearbookPoses;

        private System.Nullable<System.DateTime> _EventDate;

        private System.Nullable<System.DateTime> _ExpirationDate;

        private string _Keyword;

        private System.Nullable<decimal> _MinOrderAmount;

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

        private System.Nullable<System.DateTime> _LastModifyDate;

        private string _UserName;

        private string _Password;

        private bool _DoNotUpdateExistingPricesheet;

        /// <summary>
        /// Runs after DirectShip has changed. Example: with PickupShip true, setting DirectShip to
        /// true raises DirectShip's events, then this sets PickupShip to false, which raises its
        /// events and calls OnPickupShipChanged. That hook sees false and does nothing, so the
        /// chain stops after one level.
        /// </summary>
        private void OnDirectShipChanged()
        {
			// The lifted comparison is false for both null and false. Clearing DirectShip
			// therefore turns no other mode on, and all three flags may end up false or null
			// together.
			if (true == this.DirectShip) {

				// Each assignment goes through the setter, so it raises its own events. A flag
				// that was null also counts as changed here, because null differs from false, so
				// it is written as false rather than left null.
				this.PickupShip = false;
				this.CustomerChoiceShip = false;
			}
        }

		/// <summary>
		/// Mirrors OnDirectShipChanged for PickupShip: setting it to true clears DirectShip and
		/// then CustomerChoiceShip, each through its setter and hook.
		/// </summary>
		private void OnPickupShipChanged()
		{
			// Only a true value clears the other modes. Setting false or null leaves them as they
			// are.
			if (true == this.PickupShip) {

				this.DirectShip = false;
				this.CustomerChoiceShip = false;
			}
		}

		/// <summary>
		/// Mirrors the other two hooks for CustomerChoiceShip, clearing PickupShip first and then
		/// DirectShip.
		/// </summary>
		private void OnCustomerChoiceShipChanged()
		{
			// As in the sibling hooks, null and false skip the block, so the recursion through the
			// other setters ends once they hold false.
			if (true == this.CustomerChoiceShip) {

				this.PickupShip = false;
				this.DirectShip = false;
			}
		}

        #region Constructor
        /// <summary>
        /// LINQ to SQL creates entities through this parameterless constructor when reading rows.
        /// Every bool starts false, every int 0, and every string and nullable value null.
        /// </summary>
        public ProjectGallery()
        {
        }
        #endregion
        
        /// <summary>
        /// IsDbGenerated with AutoSync.OnInsert means the database produces this value on insert
        /// and LINQ to SQL reads it back into the property once the insert is submitted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectGalleryID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ProjectGalleryID
        {
            get
            {
                return this._ProjectGalleryID;
            }
            set
            {
                // Guard shared by every setter in this class. Assigning the value already held
                // raises no events, so a tracker has no reason to mark the entity as changed.
                if ((this._ProjectGalleryID != value))
                {
                    // PropertyChanging is raised before the field is overwritten, so a listener
                    // can still read and copy the old value.
                    this.SendPropertyChanging();
                    this._ProjectGalleryID = value;
                    // The name passed must match the property name exactly, or binding listeners
                    // keyed on names will not react.
                    this.SendPropertyChanged("ProjectGalleryID");
                }
            }
        }

        /// <summary>
        /// Stored as UniqueIdentifier. Null is allowed, so a gallery can exist without a project
        /// guid.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectGuid", DbType="UniqueIdentifier")]
        public System.Nullable<System.Guid> FlowProjectGuid
        {
            get
            {
                return this._FlowProjectGuid;
            }
            set
            {
                // Lifted inequality on Nullable<Guid>: null against a guid counts as a change,
                // while two nulls or two equal guids do not.
                if ((this._FlowProjectGuid != value))
                {
                    this.SendPropertyChanging();
                    this._FlowProjectGuid = value;
                    this.SendPropertyChanged("FlowProjectGuid");
                }
            }
        }

        /// <summary>
        /// The column holds at most 50 characters. This class does not check the length, so a
        /// longer value is only limited by the database.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventID", DbType="NVarChar(50)")]
        public string EventID
        {
            get
            {
                return this._EventID;
            }
            set
            {
                // String != compares contents ordinally, so assigning a different instance with
                // the same text raises no events.
                if ((this._EventID != value))
                {
                    this.SendPropertyChanging();
                    this._EventID = value;
                    this.SendPropertyChanged("EventID");
                }
            }
        }

        /// <summary>
        /// Up to 256 characters. GalleryName and WelcomeImage use the same limit.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryURL", DbType="NVarChar(256)")]
        public string GalleryURL
        {
            get
            {
                return this._GalleryURL;
            }
            set
            {
                if ((this._GalleryURL != value))
                {
                    this.SendPropertyChanging();
                    this._GalleryURL = value;
                    this.SendPropertyChanged("GalleryURL");
                }
            }
        }

        /// <summary>
        /// Nullable Bit gives three states, true, false and null. Only true triggers the
        /// exclusivity hook.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DirectShip", DbType="Bit")]
        public System.Nullable<bool> DirectShip
        {
            get
            {
                return this._DirectShip;
            }
            set
            {
                // Moving from null to false passes this guard and raises events even though
                // neither value means enabled.
                if ((this._DirectShip != value))
                {
                    this.SendPropertyChanging();
                    this._DirectShip = value;
                    this.SendPropertyChanged("DirectShip");
                    // The hook runs after PropertyChanged. Listeners handling DirectShip's change
                    // still see the other two flags with their old values, which are cleared only
                    // after this call.
                    this.OnDirectShipChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryName", DbType="NVarChar(256)")]
        public string GalleryName
        {
            get
            {
                return this._GalleryName;
            }
            set
            {
                if ((this._GalleryName != value))
                {
                    this.SendPropertyChanging();
                    this._GalleryName = value;
                    this.SendPropertyChanged("GalleryName");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WelcomeImage", DbType="NVarChar(256)")]
        public string WelcomeImage
        {
            get
            {
                return this._WelcomeImage;
            }
            set
            {
                if ((this._WelcomeImage != value))
                {
                    this.SendPropertyChanging();
                    this._WelcomeImage = value;
                    this.SendPropertyChanged("WelcomeImage");
                }
            }
        }

        /// <summary>
        /// NVarChar(4000) is the largest fixed nvarchar length, which is why the longer text fields
        /// (WelcomeText, GalleryBackgroundList, OrderThankyouMessage) use it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WelcomeText", DbType="NVarChar(4000)")]
        public string WelcomeText
        {
            get
            {
                return this._WelcomeText;
            }
            set
            {
                if ((this._WelcomeText != value))
                {
                    this.SendPropertyChanging();
                    this._WelcomeText = value;
                    this.SendPropertyChanged("WelcomeText");
                }
            }
        }

        /// <summary>
        /// Kept as a plain string column of up to 50 characters. Nothing in this class transforms
        /// the value before it is stored.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryPassword", DbType="NVarChar(50)")]
        public string GalleryPassword
        {
            get
            {
                return this._GalleryPassword;
            }
            set
            {
                if ((this._GalleryPassword != value))
                {
                    this.SendPropertyChanging();
                    this._GalleryPassword = value;
                    this.SendPropertyChanged("GalleryPassword");
                }
            }
        }

        /// <summary>
        /// Nullable Bit with no linked hook. Null and false are separate states here.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OneImagePerPackage", DbType="Bit")]
        public System.Nullable<bool> OneImagePerPackage
        {
            get
            {
                return this._OneImagePerPackage;
            }
            set
            {
                if ((this._OneImagePerPackage != value))
                {
                    this.SendPropertyChanging();
                    this._OneImagePerPackage = value;
                    this.SendPropertyChanged("OneImagePerPackage");
                }
            }
        }

        /// <summary>
        /// Decimal(9,2) allows nine digits with two after the point, so the largest value is
        /// 9999999.99. MinOrderAmount uses the same type.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingCost", DbType="Decimal(9,2)")]
        public System.Nullable<decimal> ShippingCost
        {
            get
            {
                return this._ShippingCost;
            }
            set
            {
                if ((this._ShippingCost != value))
                {
                    this.SendPropertyChanging();
                    this._ShippingCost = value;
                    this.SendPropertyChanged("ShippingCost");
                }
            }
        }

        /// <summary>
        /// Decimal(9,5) keeps five places after the point, for example 0.08250, but leaves only
        /// four digits before it, so the largest value is 9999.99999.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HandlingCost", DbType="Decimal(9,5)")]
        public System.Nullable<decimal> HandlingCost
        {
            get
            {
                return this._HandlingCost;
            }
            set
            {
                if ((this._HandlingCost != value))
                {
                    this.SendPropertyChanging();
                    this._HandlingCost = value;
                    this.SendPropertyChanged("HandlingCost");
                }
            }
        }

        /// <summary>
        /// Same precision as HandlingCost, so a rate such as 0.07375 is held without losing digits
        /// while the whole part stays below 10000.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaxRate", DbType="Decimal(9,5)")]
        public System.Nullable<decimal> TaxRate
        {
            get
            {
                return this._TaxRate;
            }
            set
            {
                if ((this._TaxRate != value))
                {
                    this.SendPropertyChanging();
                    this._TaxRate = value;
                    this.SendPropertyChanged("TaxRate");
                }
            }
        }

        /// <summary>
        /// Bit NOT NULL maps to a plain bool, which defaults to false on a new instance. The same
        /// holds for the other non-nullable flags below.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaxShipping", DbType="Bit NOT NULL")]
        public bool TaxShipping
        {
            get
            {
                return this._TaxShipping;
            }
            set
            {
                if ((this._TaxShipping != value))
                {
                    this.SendPropertyChanging();
                    this._TaxShipping = value;
                    this.SendPropertyChanged("TaxShipping");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowBWSepia", DbType="Bit NOT NULL")]
        public bool ShowBWSepia
        {
            get
            {
                return this._ShowBWSepia;
            }
            set
            {
                if ((this._ShowBWSepia != value))
                {
                    this.SendPropertyChanging();
                    this._ShowBWSepia = value;
                    this.SendPropertyChanged("ShowBWSepia");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DisableFullControlCropping", DbType="Bit NOT NULL")]
        public bool DisableFullControlCropping
        {
            get
            {
                return this._DisableFullControlCropping;
            }
            set
            {
                if ((this._DisableFullControlCropping != value))
                {
                    this.SendPropertyChanging();
                    this._DisableFullControlCropping = value;
                    this.SendPropertyChanged("DisableFullControlCropping");
                }
            }
        }

        /// <summary>
        /// Nullable DateTime. Null means no date is stored for the SwitchShipping setting that
        /// follows.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchShippingDate", DbType="DateTime")]
        public System.Nullable<System.DateTime> SwitchShippingDate
        {
            get
            {
                return this._SwitchShippingDate;
            }
            set
            {
                if ((this._SwitchShippingDate != value))
                {
                    this.SendPropertyChanging();
                    this._SwitchShippingDate = value;
                    this.SendPropertyChanged("SwitchShippingDate");
                }
            }
        }

        /// <summary>
        /// Non-nullable, unlike the three linked shipping flags, and not part of their exclusivity.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchShipping", DbType="Bit NOT NULL")]
        public bool SwitchShipping
        {
            get
            {
                return this._SwitchShipping;
            }
            set
            {
                if ((this._SwitchShipping != value))
                {
                    this.SendPropertyChanging();
                    this._SwitchShipping = value;
                    this.SendPropertyChanged("SwitchShipping");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PickupText", DbType="NVarChar(50)")]
        public string PickupText
        {
            get
            {
                return this._PickupText;
            }
            set
            {
                if ((this._PickupText != value))
                {
                    this.SendPropertyChanging();
                    this._PickupText = value;
                    this.SendPropertyChanged("PickupText");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WatermarkText", DbType="NVarChar(128)")]
        public string WatermarkText
        {
            get
            {
                return this._WatermarkText;
            }
            set
            {
                if ((this._WatermarkText != value))
                {
                    this.SendPropertyChanging();
                    this._WatermarkText = value;
                    this.SendPropertyChanged("WatermarkText");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WatermarkLocation", DbType="NVarChar(50)")]
        public string WatermarkLocation
        {
            get
            {
                return this._WatermarkLocation;
            }
            set
            {
                if ((this._WatermarkLocation != value))
                {
                    this.SendPropertyChanging();
                    this._WatermarkLocation = value;
                    this.SendPropertyChanged("WatermarkLocation");
                }
            }
        }

        /// <summary>
        /// Second of the three linked shipping flags, with the same null, false and true states as
        /// DirectShip.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PickupShip", DbType="Bit")]
        public System.Nullable<bool> PickupShip
        {
            get
            {
                return this._PickupShip;
            }
            set
            {
				// Same guard as the other setters. Because the hooks assign false, a flag set to
				// false twice raises events only the first time.
				if ((this._PickupShip != value))
				{
					this.SendPropertyChanging();
					this._PickupShip = value;
					this.SendPropertyChanged("PickupShip");
					// Called after the events, the same as DirectShip's hook. When another hook is
					// clearing this flag, this call sees false and returns without further
					// changes.
					this.OnPickupShipChanged();
				}
            }
        }

        /// <summary>
        /// Third linked shipping flag. Setting it true clears both DirectShip and PickupShip.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CustomerChoiceShip", DbType="Bit")]
        public System.Nullable<bool> CustomerChoiceShip
        {
            get
            {
                return this._CustomerChoiceShip;
            }
            set
            {
				if ((this._CustomerChoiceShip != value))
				{
					this.SendPropertyChanging();
					this._CustomerChoiceShip = value;
					this.SendPropertyChanged("CustomerChoiceShip");
					// Like the other two hooks, this only acts when the new value is true.
					this.OnCustomerChoiceShipChanged();
				}
            }
        }

        /// <summary>
        /// Held as a 50-character string, not as an integer key.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PricesheetID", DbType="NVarChar(50)")]
        public string PricesheetID
        {
            get
            {
                return this._PricesheetID;
            }
            set
            {
                if ((this._PricesheetID != value))
                {
                    this.SendPropertyChanging();
                    this._PricesheetID = value;
                    this.SendPropertyChanged("PricesheetID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryCode", DbType="NVarChar(50)")]
        public string GalleryCode
        {
            get
            {
                return this._GalleryCode;
            }
            set
            {
                if ((this._GalleryCode != value))
                {
                    this.SendPropertyChanging();
                    this._GalleryCode = value;
                    this.SendPropertyChanged("GalleryCode");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GalleryBackgroundList", DbType="NVarChar(4000)")]
        public string GalleryBackgroundList
        {
            get
            {
                return this._GalleryBackgroundList;
            }
            set
            {
                if ((this._GalleryBackgroundList != value))
                {
                    this.SendPropertyChanging();
                    this._GalleryBackgroundList = value;
                    this.SendPropertyChanged("GalleryBackgroundList");
                }
            }
        }

        /// <summary>
        /// Nullable Bit with no hook. It is independent of YearbookPoses.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_YearbookSelection", DbType="Bit")]
        public System.Nullable<bool> YearbookSelection
        {
            get
            {
                return this._YearbookSelection;
            }
            set
            {
                if ((this._YearbookSelection != value))
                {
                    this.SendPropertyChanging();
                    this._YearbookSelection = value;
                    this.SendPropertyChanged("YearbookSelection");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplyCrops", DbType="Bit")]
        public System.Nullable<bool> ApplyCrops
        {
            get
            {
                return this._ApplyCrops;
            }
            set
            {
                if ((this._ApplyCrops != value))
                {
                    this.SendPropertyChanging();
                    this._ApplyCrops = value;
                    this.SendPropertyChanged("ApplyCrops");
                }
            }
        }

        /// <summary>
        /// Int NOT NULL, so 0 is stored when nothing else is assigned.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_YearbookPoses", DbType="Int NOT NULL")]
        public int YearbookPoses
        {
            get
            {
                return this._YearbookPoses;
            }
            set
            {
                if ((this._YearbookPoses != value))
                {
                    this.SendPropertyChanging();
                    this._YearbookPoses = value;
                    this.SendPropertyChanged("YearbookPoses");
                }
            }
        }

        /// <summary>
        /// EventDate and ExpirationDate are independent nullable dates. This class enforces no
        /// order between them.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventDate", DbType="DateTime")]
        public System.Nullable<System.DateTime> EventDate
        {
            get
            {
                return this._EventDate;
            }
            set
            {
                if ((this._EventDate != value))
                {
                    this.SendPropertyChanging();
                    this._EventDate = value;
                    this.SendPropertyChanged("EventDate");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ExpirationDate", DbType="DateTime")]
        public System.Nullable<System.DateTime> ExpirationDate
        {
            get
            {
                return this._ExpirationDate;
            }
            set
            {
                if ((this._ExpirationDate != value))
                {
                    this.SendPropertyChanging();
                    this._ExpirationDate = value;
                    this.SendPropertyChanged("ExpirationDate");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Keyword", DbType="NVarChar(50)")]
        public string Keyword
        {
            get
            {
                return this._Keyword;
            }
            set
            {
                if ((this._Keyword != value))
                {
                    this.SendPropertyChanging();
                    this._Keyword = value;
                    this.SendPropertyChanged("Keyword");
                }
            }
        }

        /// <summary>
        /// Decimal(9,2), the same as ShippingCost. Null means no minimum is stored.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MinOrderAmount", DbType="Decimal(9,2)")]
        public System.Nullable<decimal> MinOrderAmount
        {
            get
            {
                return this._MinOrderAmount;
            }
            set
            {
                if ((this._MinOrderAmount != value))
                {
                    this.SendPropertyChanging();
                    this._MinOrderAmount = value;
                    this.SendPropertyChanged("MinOrderAmount");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShippingLabel", DbType="NVarChar(50)")]
        public string ShippingLabel
        {
            get
            {
                return this._ShippingLabel;
            }
            set
            {
                if ((this._ShippingLabel != value))
                {
                    this.SendPropertyChanging();
                    this._ShippingLabel = value;
                    this.SendPropertyChanged("ShippingLabel");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HandlingLabel", DbType="NVarChar(50)")]
        public string HandlingLabel
        {
            get
            {
                return this._HandlingLabel;
            }
            set
            {
                if ((this._HandlingLabel != value))
                {
                    this.SendPropertyChanging();
                    this._HandlingLabel = value;
                    this.SendPropertyChanged("HandlingLabel");
                }
            }
        }

        /// <summary>
        /// Free text up to 50 characters. No set of allowed values is checked here.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HandlingRateType", DbType="NVarChar(50)")]
        public string HandlingRateType
        {
            get
            {
                return this._HandlingRateType;
            }
            set
            {
                if ((this._HandlingRateType != value))
                {
                    this.SendPropertyChanging();
                    this._HandlingRateType = value;
                    this.SendPropertyChanged("HandlingRateType");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaxLabel", DbType="NVarChar(50)")]
        public string TaxLabel
        {
            get
            {
                return this._TaxLabel;
            }
            set
            {
                if ((this._TaxLabel != value))
                {
                    this.SendPropertyChanging();
                    this._TaxLabel = value;
                    this.SendPropertyChanged("TaxLabel");
                }
            }
        }

        /// <summary>
        /// Non-nullable, with no link to TaxShipping or TaxRate in this class.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaxAllOrders", DbType="Bit NOT NULL")]
        public bool TaxAllOrders
        {
            get
            {
                return this._TaxAllOrders;
            }
            set
            {
                if ((this._TaxAllOrders != value))
                {
                    this.SendPropertyChanging();
                    this._TaxAllOrders = value;
                    this.SendPropertyChanged("TaxAllOrders");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderThankyouMessage", DbType="NVarChar(4000)")]
        public string OrderThankyouMessage
        {
            get
            {
                return this._OrderThankyouMessage;
            }
            set
            {
                if ((this._OrderThankyouMessage != value))
                {
                    this.SendPropertyChanging();
                    this._OrderThankyouMessage = value;
                    this.SendPropertyChanged("OrderThankyouMessage");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DisableCropping", DbType="Bit NOT NULL")]
        public bool DisableCropping
        {
            get
            {
                return this._DisableCropping;
            }
            set
            {
                if ((this._DisableCropping != value))
                {
                    this.SendPropertyChanging();
                    this._DisableCropping = value;
                    this.SendPropertyChanged("DisableCropping");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DefaultShowImageName", DbType="Bit NOT NULL")]
        public bool DefaultShowImageName
        {
            get
            {
                return this._DefaultShowImageName;
            }
            set
            {
                if ((this._DefaultShowImageName != value))
                {
                    this.SendPropertyChanging();
                    this._DefaultShowImageName = value;
                    this.SendPropertyChanged("DefaultShowImageName");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Theme", DbType="NVarChar(50)")]
        public string Theme
        {
            get
            {
                return this._Theme;
            }
            set
            {
                if ((this._Theme != value))
                {
                    this.SendPropertyChanging();
                    this._Theme = value;
                    this.SendPropertyChanged("Theme");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Wallpaper", DbType="NVarChar(128)")]
        public string Wallpaper
        {
            get
            {
                return this._Wallpaper;
            }
            set
            {
                if ((this._Wallpaper != value))
                {
                    this.SendPropertyChanging();
                    this._Wallpaper = value;
                    this.SendPropertyChanged("Wallpaper");
                }
            }
        }

        /// <summary>
        /// Nothing in this class updates this date when other properties change. It holds whatever
        /// value is assigned.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastModifyDate", DbType="DateTime")]
        public System.Nullable<System.DateTime> LastModifyDate
        {
            get
            {
                return this._LastModifyDate;
            }
            set
            {
                if ((this._LastModifyDate != value))
                {
                    this.SendPropertyChanging();
                    this._LastModifyDate = value;
                    this.SendPropertyChanged("LastModifyDate");
                }
            }
        }

        /// <summary>
        /// UserName and Password are plain NVarChar(100) strings with the same guard and
        /// notification as every other column.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserName", DbType="NVarChar(100)")]
        public string UserName
        {
            get
            {
                return this._UserName;
            }
            set
            {
                if ((this._UserName != value))
                {
                    this.SendPropertyChanging();
                    this._UserName = value;
                    this.SendPropertyChanged("UserName");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Password", DbType="NVarChar(100)")]
        public string Password
        {
            get
            {
                return this._Password;
            }
            set
            {
                if ((this._Password != value))
                {
                    this.SendPropertyChanging();
                    this._Password = value;
                    this.SendPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// Bit NOT NULL, so a new gallery starts with this false.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DoNotUpdateExistingPricesheet", DbType="Bit NOT NULL")]
        public bool DoNotUpdateExistingPricesheet
        {
            get
            {
                return this._DoNotUpdateExistingPricesheet;
            }
            set
            {
                if ((this._DoNotUpdateExistingPricesheet != value))
                {
                    this.SendPropertyChanging();
                    this._DoNotUpdateExistingPricesheet = value;
                    this.SendPropertyChanged("DoNotUpdateExistingPricesheet");
                }
            }
        }

        /// <summary>
        /// Raised by every mapped setter before a change. A change tracker or UI can subscribe to
        /// learn that the entity is about to be modified.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after each change with the property's name, including changes made by the
        /// shipping hooks.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Skips the call when no handler is attached. Otherwise it passes the shared empty-name
        /// args. Subclasses may override it to change how notifications go out.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Unlike the changing notification, this allocates new args on each call so the changed
        /// property's name reaches listeners.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Assigns through the setters, so both guards run. No handlers are attached during
        /// construction, so no events reach anyone. The Guid converts implicitly to
        /// Nullable&lt;Guid&gt;, and every other field keeps its default.
        /// </summary>
        public ProjectGallery(Guid flowProjectGuid, string galleryName)
        {
            this.FlowProjectGuid = flowProjectGuid;
            this.GalleryName = galleryName;
        }
	}
}
