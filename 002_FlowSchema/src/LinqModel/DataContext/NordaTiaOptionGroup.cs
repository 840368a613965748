/*
 * Maps one option group row for LINQ to SQL. The group links to its product through a foreign-key
 * association and to its options through a one-to-many set whose callbacks keep each option's
 * group reference in step. Feed data arrives in two ways. The XML constructor builds the group,
 * registers it with the product and builds every child option. The JSON constructor fills only the
 * group's own fields, and processOptions later merges the options array into the group by
 * PrimaryKey. OptionDisplayList gives a sorted, cached view that adds a "<None>" entry for
 * optional groups.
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
    public partial class NordaTiaOptionGroup : INotifyPropertyChanging, INotifyPropertyChanged {
		
		/// <summary>
		/// A single shared instance is passed with every PropertyChanging event, so raising the
		/// event allocates nothing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _NordaTiaOptionGroupID;
		
		private int _NordaTiaProductID;
		
		private string _Label;
		
		private System.Nullable<int> _PrimaryKey;
		
		private bool _IsMandatory;

		private string _ResourceURL;

		private System.Nullable<System.DateTime> _RetiredOn;
		
		private EntitySet<NordaTiaOption> _NordaTiaOptions;
		
		private EntityRef<NordaTiaProduct> _NordaTiaProduct;

        /// <summary>
        /// Holds only the most recent wrapper handed out by OptionList; each read replaces it.
        /// </summary>
        private FlowObservableCollection<NordaTiaOption> _optionList;

        /// <summary>
        /// Built on the first read of OptionDisplayList and never rebuilt, so later changes to the
        /// options or to IsMandatory do not show in it.
        /// </summary>
        private List<NordaTiaOption> _optionDisplayList;

    #region Extensibility Method Definitions
        partial void OnCreated();
        partial void OnNordaTiaOptionGroupIDChanging(int value);
        partial void OnNordaTiaOptionGroupIDChanged();
        partial void OnNordaTiaProductIDChanging(int value);
        partial void OnNordaTiaProductIDChanged();
        partial void OnLabelChanging(string value);
        partial void OnLabelChanged();
        partial void OnPrimaryKeyChanging(System.Nullable<int> value);
        partial void OnPrimaryKeyChanged();
        partial void OnIsMandatoryChanging(bool value);
        partial void OnIsMandatoryChanged();
        partial void OnResourceURLChanging(string value);
        partial void OnResourceURLChanged();
        partial void OnRetiredOnChanging(System.Nullable<System.DateTime> value);
        partial void OnRetiredOnChanged();
    #endregion
		
		/// <summary>
		/// The option set is wired to attach/detach callbacks that keep each option's
		/// NordaTiaOptionGroup back-reference in step with membership.
		/// </summary>
		public NordaTiaOptionGroup() 
        {
			this._NordaTiaOptions = new EntitySet<NordaTiaOption>(new Action<NordaTiaOption>(this.attach_NordaTiaOptions), new Action<NordaTiaOption>(this.detach_NordaTiaOptions));
			this._NordaTiaProduct = default(EntityRef<NordaTiaProduct>);
			OnCreated();
		}
		
		/// <summary>
		/// The database fills this identity column, and AutoSync.OnInsert copies the value back
		/// after an insert. Options take this value as their foreign key when they are attached.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaOptionGroupID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int NordaTiaOptionGroupID {
			get {
				return this._NordaTiaOptionGroupID;
			}
			set {
				// Each mapped setter returns early when the value is unchanged. Otherwise it runs
				// the Changing hook, raises PropertyChanging, stores the value, raises
				// PropertyChanged and runs the Changed hook.
				if ((this._NordaTiaOptionGroupID != value)) {
					this.OnNordaTiaOptionGroupIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaOptionGroupID = value;
					this.SendPropertyChanged("NordaTiaOptionGroupID");
					this.OnNordaTiaOptionGroupIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaProductID", DbType="Int NOT NULL")]
		public int NordaTiaProductID {
			get {
				return this._NordaTiaProductID;
			}
			set {
				if ((this._NordaTiaProductID != value)) {
					// Once the product reference is loaded or assigned, this key may change only
					// through NordaTiaProduct; setting the raw ID throws.
					if (this._NordaTiaProduct.HasLoadedOrAssignedValue) {
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnNordaTiaProductIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaProductID = value;
					this.SendPropertyChanged("NordaTiaProductID");
					this.OnNordaTiaProductIDChanged();
				}
			}
		}
		
		/// <summary>
		/// Although the column is NOT NULL, this setter accepts null; the rejection comes only when
		/// changes are submitted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Label", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
		public string Label {
			get {
				return this._Label;
			}
			set {
				if ((this._Label != value)) {
					this.OnLabelChanging(value);
					this.SendPropertyChanging();
					this._Label = value;
					this.SendPropertyChanged("Label");
					this.OnLabelChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrimaryKey", DbType="Int")]
		public System.Nullable<int> PrimaryKey {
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsMandatory", DbType="Bit NOT NULL")]
		public bool IsMandatory {
			get {
				return this._IsMandatory;
			}
			set {
				if ((this._IsMandatory != value)) {
					this.OnIsMandatoryChanging(value);
					this.SendPropertyChanging();
					this._IsMandatory = value;
					this.SendPropertyChanged("IsMandatory");
					this.OnIsMandatoryChanged();
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ResourceURL", DbType = "NVarChar(256)")]
        public string ResourceURL
        {
            get
            {
                return this._ResourceURL;
            }
            set
            {
                if ((this._ResourceURL != value))
                {
                    this.OnResourceURLChanging(value);
                    this.SendPropertyChanging();
                    this._ResourceURL = value;
                    this.SendPropertyChanged("ResourceURL");
                    this.OnResourceURLChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_RetiredOn", DbType = "DateTime")]
        public System.Nullable<System.DateTime> RetiredOn
        {
            get
            {
                return this._RetiredOn;
            }
            set
            {
                if ((this._RetiredOn != value))
                {
                    this.OnRetiredOnChanging(value);
                    this.SendPropertyChanging();
                    this._RetiredOn = value;
                    this.SendPropertyChanged("RetiredOn");
                    this.OnRetiredOnChanged();
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaOptionGroup_NordaTiaOption", Storage="_NordaTiaOptions", ThisKey="NordaTiaOptionGroupID", OtherKey="NordaTiaOptionGroupID")]
		public EntitySet<NordaTiaOption> NordaTiaOptions {
			get {
				return this._NordaTiaOptions;
			}
			set {
				this._NordaTiaOptions.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaProduct_NordaTiaOptionGroup", Storage="_NordaTiaProduct", ThisKey="NordaTiaProductID", OtherKey="NordaTiaProductID", IsForeignKey=true)]
		public NordaTiaProduct NordaTiaProduct {
			get {
				return this._NordaTiaProduct.Entity;
			}
			set {
				// The reference is cleared before this group is removed from the old product's
				// set, and it is set before the group is added to the new one. Any nested
				// assignment of this property then fails the equality check and does nothing.
				NordaTiaProduct previousValue = this._NordaTiaProduct.Entity;
				if (((previousValue != value) 
							|| (this._NordaTiaProduct.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._NordaTiaProduct.Entity = null;
						previousValue.NordaTiaOptionGroups.Remove(this);
					}
					this._NordaTiaProduct.Entity = value;
					if ((value != null)) {
						value.NordaTiaOptionGroups.Add(this);
						// The key field is written directly, bypassing the throwing
						// NordaTiaProductID setter; a null product resets the key to 0.
						this._NordaTiaProductID = value.NordaTiaProductID;
					}
					else {
						this._NordaTiaProductID = default(int);
					}
					this.SendPropertyChanged("NordaTiaProduct");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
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

		/// <summary>
		/// The option set calls this when an option is added; setting the option's reference copies
		/// this group's ID into the option's foreign key.
		/// </summary>
		private void attach_NordaTiaOptions(NordaTiaOption entity) {
			this.SendPropertyChanging();
			entity.NordaTiaOptionGroup = this;
		}
		
		/// <summary>
		/// The option set calls this on removal; clearing the option's reference resets its
		/// NordaTiaOptionGroupID to 0.
		/// </summary>
		private void detach_NordaTiaOptions(NordaTiaOption entity) {
			this.SendPropertyChanging();
			entity.NordaTiaOptionGroup = null;
		}

        #region NordaTiaOptionGroup extension

        /// <summary>
        /// Returns a new wrapper over NordaTiaOptions on every read. Adds made through the
        /// returned collection are what reach the group, as the constructors and processOptions
        /// depend on.
        /// </summary>
        public FlowObservableCollection<NordaTiaOption> OptionList
        {
            get
            {
                _optionList = new FlowObservableCollection<NordaTiaOption>(this.NordaTiaOptions);
                return _optionList;
            }
        }

        public List<NordaTiaOption> OptionDisplayList
        {
            get
            {
                if (_optionDisplayList == null)
                {
                    // OrderBy uses the default string comparer on Label and is stable, so equal
                    // labels keep their set order. In an optional group holding labels "B" and
                    // "A", the list reads "<None>", "A", "B".
                    _optionDisplayList = new List<NordaTiaOption>(OptionList.OrderBy(o => o.Label).ToList());
                    // An optional group gets a "<None>" entry at the top with PrimaryKey -1. It is
                    // never added to NordaTiaOptions, so it is never saved.
                    if (!IsMandatory)
                    {
                        NordaTiaOption noneOption = new NordaTiaOption();
                        noneOption.PrimaryKey = -1;
                        noneOption.Label = "<None>";
                        _optionDisplayList.Insert(0, noneOption);
                    }
                }
                return _optionDisplayList;
            }
        }

        /// <summary>
        /// Held in memory only and set by both feed constructors. It is separate from the mapped
        /// NordaTiaProduct association.
        /// </summary>
        public NordaTiaProduct Parent
        {
            get;
            set;
        }

        /// <summary>
        /// Adds itself to the product's OptionGroupList first; each child NordaTiaOption
        /// constructor then adds itself to this group.
        /// </summary>
        public NordaTiaOptionGroup (XElement optionGroupDef, NordaTiaProduct parentProduct) : this()
        {
            this.Parent = parentProduct;
            // The limit of 128 matches the NVarChar(128) width of the Label column.
            this.Label = optionGroupDef.Attribute("title").NormalizeXAttribute(128);

            // A missing pk or isMandatory attribute makes the explicit conversion throw
            // ArgumentNullException. isMandatory takes XML boolean text such as true or 1.
            this.PrimaryKey = (int)optionGroupDef.Attribute("pk");
            this.IsMandatory = (bool)optionGroupDef.Attribute("isMandatory");
            parentProduct.OptionGroupList.Add(this);
            foreach (XElement option in optionGroupDef.Elements("Option"))
            {
                new NordaTiaOption(option, this);
            }
        }

        /// <summary>
        /// Unlike the XML constructor, this one neither adds the group to parentProduct nor creates
        /// options; processOptions creates options once the group exists.
        /// </summary>
        public NordaTiaOptionGroup(JsonObject optionGroupDef, NordaTiaProduct parentProduct) : this()
        {
            this.Parent = parentProduct;

            this.PrimaryKey = Convert.ToInt32(((JsonNumber)optionGroupDef["id"]).Value);

            this.Label = ((JsonString)optionGroupDef["name"]).Value;
            this.ResourceURL = ((JsonString)optionGroupDef["resource"]).Value;
            // Only the exact, case-sensitive text "required" makes the group mandatory; "Required"
            // or any other value gives false.
            if (((JsonString)optionGroupDef["requiredness"]).Value == "required")
            {
                this.IsMandatory = true;
            }
            else
            {
                this.IsMandatory = false;
            }
        }

        /// <summary>
        /// Merges the JSON options array into the group. An entry whose id equals an existing
        /// option's PrimaryKey updates that option in place, and any other entry becomes a new
        /// option added through OptionList. An option whose PrimaryKey is null never matches.
        /// </summary>
        public void processOptions (JsonObject optionGroupDef, string defaultOptionRef)
        {
            foreach (JsonObject optionDef in (JsonArray)optionGroupDef["options"])
            {
                NordaTiaOption newOption = null;
                bool found = false;
                // OptionList is read again for each entry, so a later entry can match an option
                // added for an earlier entry with the same id. If several options share the id,
                // all of them are updated.
                foreach (NordaTiaOption option in this.OptionList)
                {
                    if (option.PrimaryKey == Convert.ToInt32(((JsonNumber)optionDef["id"]).Value))
                    {
                        found = true;

                        option.Parent = this;
                        option.PrimaryKey = Convert.ToInt32(((JsonNumber)optionDef["id"]).Value);
                        option.Label = ((JsonString)optionDef["name"]).Value;
                        option.ResourceURL = ((JsonString)optionDef["resource"]).Value;

                        option.NordaTiaOptionGroupPk = this.PrimaryKey;

                        // defaultOptionRef is reassigned here, so with a null argument the first
                        // matched option becomes default and its ResourceURL decides the rest. For
                        // matched options with resources r1, r2, r1 in that order, the first and
                        // third are marked. This path only sets IsDefault to true and never clears
                        // it.
                        if((defaultOptionRef == null)||(option.ResourceURL == defaultOptionRef))
                        {
                            defaultOptionRef = option.ResourceURL;
                            option.IsDefault = true;
                        }

                        newOption = option;
                    }
                }

                if (!found)
                {
                    // A new option gets the current defaultOptionRef, which may already have been
                    // taken from an earlier matched option. While it is still null, the JSON
                    // constructor does not apply the first-option rule used above.
                    newOption = new NordaTiaOption(optionDef, this, defaultOptionRef);
                    this.OptionList.Add(newOption);
                }

            }
        }

        #endregion
    }
}
#pragma warning restore 1591
