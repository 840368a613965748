/*
 * Maps one command row for LINQ to SQL, with change-notifying setters, and links the command to
 * its owning option through a foreign-key association. The option side holds the command set. On
 * this side, the NordaTiaOption setter moves the command between sets and copies the option's key.
 * The XML constructor fills the job text, the feed key and the node key. It then parses an
 * optional bounds attribute into X, Y, Width and Height. The JSON constructor leaves the fields as
 * the parameterless constructor sets them.
 */
namespace Flow.Schema.LinqModel.DataContext {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System;
    using System.Linq;
    using NetServ.Net.Json;
    using System.Xml.Linq;
    using Flow.Lib.Helpers;

    [global::System.Data.Linq.Mapping.TableAttribute()]
    public partial class NordaTiaOptionCommand : INotifyPropertyChanging, INotifyPropertyChanged {
		
		/// <summary>
		/// A single shared instance is passed with every PropertyChanging event, so raising the
		/// event allocates nothing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _NordaTiaOptionCommandID;
		
		private int _NordaTiaOptionID;
		
		private System.Nullable<int> _NordaTiaProductNodeID;
		
		private string _JobText;
		
		private int _PrimaryKey;
		
		/// <summary>
		/// When false, X, Y, Width and Height hold no parsed bounds and keep their default of 0
		/// after the XML constructor runs.
		/// </summary>
		private bool _HasBounds;
		
		private decimal _X;
		
		private decimal _Y;
		
		private decimal _Width;
		
		private decimal _Height;

		private string _ResourceURL;
		
		private EntityRef<NordaTiaOption> _NordaTiaOption;
		
    #region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnNordaTiaOptionCommandIDChanging(int value);
		partial void OnNordaTiaOptionCommandIDChanged();
		partial void OnNordaTiaOptionIDChanging(int value);
		partial void OnNordaTiaOptionIDChanged();
		partial void OnNordaTiaProductNodeIDChanging(System.Nullable<int> value);
		partial void OnNordaTiaProductNodeIDChanged();
		partial void OnJobTextChanging(string value);
		partial void OnJobTextChanged();
		partial void OnPrimaryKeyChanging(int value);
		partial void OnPrimaryKeyChanged();
		partial void OnHasBoundsChanging(bool value);
		partial void OnHasBoundsChanged();
		partial void OnXChanging(decimal value);
		partial void OnXChanged();
		partial void OnYChanging(decimal value);
		partial void OnYChanged();
		partial void OnWidthChanging(decimal value);
		partial void OnWidthChanged();
		partial void OnHeightChanging(decimal value);
		partial void OnHeightChanged();
		partial void OnResourceURLChanging(string value);
		partial void OnResourceURLChanged();
    #endregion

		public NordaTiaOptionCommand() 
        {
			this._NordaTiaOption = default(EntityRef<NordaTiaOption>);
			OnCreated();
		}
		
		/// <summary>
		/// The database fills this identity column, and AutoSync.OnInsert copies the generated
		/// value back after an insert; until then a new command reads 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaOptionCommandID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int NordaTiaOptionCommandID {
			get {
				return this._NordaTiaOptionCommandID;
			}
			set {
				// Each mapped setter returns early when the value is unchanged. Otherwise it calls
				// the Changing hook, raises PropertyChanging, stores the value, raises
				// PropertyChanged and calls the Changed hook, in that order.
				if ((this._NordaTiaOptionCommandID != value)) {
					this.OnNordaTiaOptionCommandIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaOptionCommandID = value;
					this.SendPropertyChanged("NordaTiaOptionCommandID");
					this.OnNordaTiaOptionCommandIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaOptionID", DbType="Int NOT NULL")]
		public int NordaTiaOptionID {
			get {
				return this._NordaTiaOptionID;
			}
			set {
				if ((this._NordaTiaOptionID != value)) {
					// Once the option reference is set, the key may only change through
					// NordaTiaOption; setting the raw ID now throws.
					if (this._NordaTiaOption.HasLoadedOrAssignedValue) {
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnNordaTiaOptionIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaOptionID = value;
					this.SendPropertyChanged("NordaTiaOptionID");
					this.OnNordaTiaOptionIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaProductNodeID", DbType="Int")]
		public System.Nullable<int> NordaTiaProductNodeID {
			get {
				return this._NordaTiaProductNodeID;
			}
			set {
				if ((this._NordaTiaProductNodeID != value)) {
					this.OnNordaTiaProductNodeIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaProductNodeID = value;
					this.SendPropertyChanged("NordaTiaProductNodeID");
					this.OnNordaTiaProductNodeIDChanged();
				}
			}
		}
		
		/// <summary>
		/// This setter accepts null; the NOT NULL column rejects it only when changes are
		/// submitted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_JobText", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
		public string JobText {
			get {
				return this._JobText;
			}
			set {
				if ((this._JobText != value)) {
					this.OnJobTextChanging(value);
					this.SendPropertyChanging();
					this._JobText = value;
					this.SendPropertyChanged("JobText");
					this.OnJobTextChanged();
				}
			}
		}
		
		/// <summary>
		/// Feed key taken from the pk attribute. It is separate from the identity
		/// NordaTiaOptionCommandID and, unlike the option's and group's PrimaryKey, it is not
		/// nullable.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrimaryKey", DbType="Int NOT NULL")]
		public int PrimaryKey {
			get {
				return this._PrimaryKey;
			}
			set {
				if ((this._PrimaryKey != value)) {
					this.OnPrimaryKeyChanging(value);
					this.SendPropertyChanging();
					this._PrimaryKey = value;
					this.SendPropertyChanged("PrimaryKey");
					this.OnPrimaryKeyChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HasBounds", DbType="Bit NOT NULL")]
		public bool HasBounds {
			get {
				return this._HasBounds;
			}
			set {
				if ((this._HasBounds != value)) {
					this.OnHasBoundsChanging(value);
					this.SendPropertyChanging();
					this._HasBounds = value;
					this.SendPropertyChanged("HasBounds");
					this.OnHasBoundsChanged();
				}
			}
		}
		
		/// <summary>
		/// Decimal(9,4) keeps four digits after the point and five before it, so 12345.6789 fits
		/// and a larger whole part does not.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_X", DbType="Decimal(9,4) NOT NULL")]
		public decimal X {
			get {
				return this._X;
			}
			set {
				if ((this._X != value)) {
					this.OnXChanging(value);
					this.SendPropertyChanging();
					this._X = value;
					this.SendPropertyChanged("X");
					this.OnXChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Y", DbType="Decimal(9,4) NOT NULL")]
		public decimal Y {
			get {
				return this._Y;
			}
			set {
				if ((this._Y != value)) {
					this.OnYChanging(value);
					this.SendPropertyChanging();
					this._Y = value;
					this.SendPropertyChanged("Y");
					this.OnYChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Width", DbType="Decimal(9,4) NOT NULL")]
		public decimal Width {
			get {
				return this._Width;
			}
			set {
				if ((this._Width != value)) {
					this.OnWidthChanging(value);
					this.SendPropertyChanging();
					this._Width = value;
					this.SendPropertyChanged("Width");
					this.OnWidthChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Height", DbType="Decimal(9,4) NOT NULL")]
		public decimal Height {
			get {
				return this._Height;
			}
			set {
				if ((this._Height != value)) {
					this.OnHeightChanging(value);
					this.SendPropertyChanging();
					this._Height = value;
					this.SendPropertyChanged("Height");
					this.OnHeightChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceURL", DbType="NVarChar(256)")]
		public string ResourceURL {
			get {
				return this._ResourceURL;
			}
			set {
				if ((this._ResourceURL != value)) {
					this.OnResourceURLChanging(value);
					this.SendPropertyChanging();
					this._ResourceURL = value;
					this.SendPropertyChanged("ResourceURL");
					this.OnResourceURLChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaOption_NordaTiaOptionCommand", Storage="_NordaTiaOption", ThisKey="NordaTiaOptionID", OtherKey="NordaTiaOptionID", IsForeignKey=true)]
		public NordaTiaOption NordaTiaOption {
			get {
				return this._NordaTiaOption.Entity;
			}
			set {
				// The reference is cleared before this command is removed from the old option's
				// set, and it is set before the command is added to the new one. When the set
				// callbacks assign this property again, the equality check makes those calls
				// no-ops.
				NordaTiaOption previousValue = this._NordaTiaOption.Entity;
				if (((previousValue != value) 
							|| (this._NordaTiaOption.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._NordaTiaOption.Entity = null;
						previousValue.NordaTiaOptionCommands.Remove(this);
					}
					this._NordaTiaOption.Entity = value;
					if ((value != null)) {
						value.NordaTiaOptionCommands.Add(this);
						// The key field is written directly because NordaTiaOptionID's setter
						// would throw once the reference is assigned; a null option resets the key
						// to 0.
						this._NordaTiaOptionID = value.NordaTiaOptionID;
					}
					else {
						this._NordaTiaOptionID = default(int);
					}
					this.SendPropertyChanged("NordaTiaOption");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// A single shared empty-args instance is reused, so the event names no property.
		/// </summary>
		protected virtual void SendPropertyChanging() {
			if ((this.PropertyChanging != null)) {
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChanged != null)) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #region NordaTiaOptionCommand extension

        /// <summary>
        /// Node key from the feed's nodefk attribute. It has no Column attribute, so it is held in
        /// memory only and never saved, and only this class can assign it.
        /// </summary>
        internal int NodePrimaryKey
        {
            get;
            private set;
        }

        /// <summary>
        /// Attaching the command to an option is left to the caller; the option's XML constructor
        /// adds each result to its OptionCommandList.
        /// </summary>
        public NordaTiaOptionCommand(XElement optionCommandDef, NordaTiaOption parentOption) : this()
        {
            this.JobText = optionCommandDef.Attribute("jobtext").NormalizeXAttribute(128);

            // The explicit XAttribute conversions to int throw ArgumentNullException when pk or
            // nodefk is missing, and FormatException when the text is not an integer.
            this.PrimaryKey = (int)optionCommandDef.Attribute("pk");
            this.NodePrimaryKey = (int)optionCommandDef.Attribute("nodefk");
            string bounds = (string)optionCommandDef.Attribute("bounds");
            // A missing bounds attribute yields null and, like "", takes this early return.
            if (string.IsNullOrEmpty(bounds))
            {
                this.HasBounds = false;
                return;
            }

            // Expects exactly "x,y,width,height", for example "0.1,0.2,0.5,0.5" giving X=0.1,
            // Y=0.2, Width=0.5, Height=0.5. Fewer than four parts throws IndexOutOfRange, and
            // values are read with the invariant culture's '.' decimal separator.
            decimal[] valueArray = (from v in bounds.Split(',') select Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // Parts after the fourth are parsed but ignored, so "1,2,3,4,5" gives the same bounds
            // as "1,2,3,4". A non-numeric part anywhere throws FormatException before HasBounds is
            // set.
            this.HasBounds = true;
            this.X = valueArray[0];
            this.Y = valueArray[1];
            this.Width = valueArray[2];
            this.Height = valueArray[3];
        }

        public NordaTiaOptionCommand(JsonObject optionCommandDef, NordaTiaOption parentOption) : this()
        {
        }

        #endregion
    }
}
#pragma warning restore 1591
