/*
 * Maps one option row for LINQ to SQL and raises change notifications from its mapped setters so a
 * DataContext can track edits. An option belongs to a group through a foreign-key association and
 * owns a set of commands through a one-to-many association. The association setters and the set
 * callbacks keep both ends of each link in step. Two more constructors build an option from a
 * feed: the XML one also builds its commands, and the JSON one does not. Both record the feed keys
 * in PrimaryKey and NordaTiaOptionGroupPk.
 */
namespace Flow.Schema.LinqModel.DataContext {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System;
    using NetServ.Net.Json;
    using System.Xml.Linq;
    using Flow.Lib.Helpers.NordaTia;
    using Flow.Lib.Helpers;

    [global::System.Data.Linq.Mapping.TableAttribute()]
    public partial class NordaTiaOption : INotifyPropertyChanging, INotifyPropertyChanged {
		
		/// <summary>
		/// A single shared instance is passed with every PropertyChanging event, so raising the
		/// event allocates nothing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _NordaTiaOptionID;
		
		private int _NordaTiaOptionGroupID;
		
		private string _Label;
		
		private System.Nullable<int> _PrimaryKey;

		private System.Nullable<int> _NordaTiaOptionGroupPk;

		private string _ResourceURL;

		private System.Nullable<bool> _IsDefault;
		
		private EntitySet<NordaTiaOptionCommand> _NordaTiaOptionCommands;
		
		private EntityRef<NordaTiaOptionGroup> _NordaTiaOptionGroup;

		/// <summary>
		/// Created lazily by OptionCommandList and then kept for the life of the object.
		/// </summary>
		private FlowObservableCollection<NordaTiaOptionCommand> _optionCommandList;

    #region Extensibility Method Definitions
        partial void OnCreated();
        partial void OnNordaTiaOptionIDChanging(int value);
        partial void OnNordaTiaOptionIDChanged();
        partial void OnNordaTiaOptionGroupIDChanging(int value);
        partial void OnNordaTiaOptionGroupIDChanged();
        partial void OnLabelChanging(string value);
        partial void OnLabelChanged();
        partial void OnPrimaryKeyChanging(System.Nullable<int> value);
        partial void OnPrimaryKeyChanged();
        partial void OnNordaTiaOptionGroupPkChanging(System.Nullable<int> value);
        partial void OnNordaTiaOptionGroupPkChanged();
        partial void OnResourceURLChanging(string value);
        partial void OnResourceURLChanged();
        partial void OnIsDefaultChanging(System.Nullable<bool> value);
        partial void OnIsDefaultChanged();
    #endregion

		/// <summary>
		/// The command set is wired to attach/detach callbacks so that adding or removing a command
		/// also sets or clears that command's NordaTiaOption back-reference.
		/// </summary>
		public NordaTiaOption() {
			this._NordaTiaOptionCommands = new EntitySet<NordaTiaOptionCommand>(new Action<NordaTiaOptionCommand>(this.attach_NordaTiaOptionCommands), new Action<NordaTiaOptionCommand>(this.detach_NordaTiaOptionCommands));
			this._NordaTiaOptionGroup = default(EntityRef<NordaTiaOptionGroup>);
			OnCreated();
		}
		
		/// <summary>
		/// The database fills this identity column, and AutoSync.OnInsert copies the generated
		/// value back after an insert, so a new, unsaved option reads 0 here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaOptionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int NordaTiaOptionID {
			get {
				return this._NordaTiaOptionID;
			}
			set {
				// Every mapped setter follows the same order: return if the value is unchanged,
				// call the partial Changing hook, raise PropertyChanging, store the value, raise
				// PropertyChanged, then call the Changed hook. Assigning the current value
				// therefore raises no events.
				if ((this._NordaTiaOptionID != value)) {
					this.OnNordaTiaOptionIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaOptionID = value;
					this.SendPropertyChanged("NordaTiaOptionID");
					this.OnNordaTiaOptionIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaOptionGroupID", DbType="Int NOT NULL")]
		public int NordaTiaOptionGroupID {
			get {
				return this._NordaTiaOptionGroupID;
			}
			set {
				if ((this._NordaTiaOptionGroupID != value)) {
					// Once the group reference is loaded or assigned, the foreign key may only
					// change through NordaTiaOptionGroup; setting the raw ID now throws.
					if (this._NordaTiaOptionGroup.HasLoadedOrAssignedValue) {
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnNordaTiaOptionGroupIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaOptionGroupID = value;
					this.SendPropertyChanged("NordaTiaOptionGroupID");
					this.OnNordaTiaOptionGroupIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Label", DbType="NVarChar(128)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_NordaTiaOptionGroupPk", DbType = "Int")]
        public System.Nullable<int> NordaTiaOptionGroupPk
        {
            get
            {
                return this._NordaTiaOptionGroupPk;
            }
            set
            {
                if ((this._NordaTiaOptionGroupPk != value))
                {
                    this.OnNordaTiaOptionGroupPkChanging(value);
                    this.SendPropertyChanging();
                    this._NordaTiaOptionGroupPk = value;
                    this.SendPropertyChanged("NordaTiaOptionGroupPk");
                    this.OnNordaTiaOptionGroupPkChanged();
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
	
        /// <summary>
        /// Stays null unless a feed path marks the option; the JSON constructor and the group's
        /// processOptions only ever assign true.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsDefault", DbType="Bit")]
        public System.Nullable<bool> IsDefault
		{
			get
			{
				return this._IsDefault;
			}
			set
			{
				if ((this._IsDefault != value))
				{
					this.OnIsDefaultChanging(value);
					this.SendPropertyChanging();
					this._IsDefault = value;
					this.SendPropertyChanged("IsDefault");
					this.OnIsDefaultChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaOption_NordaTiaOptionCommand", Storage="_NordaTiaOptionCommands", ThisKey="NordaTiaOptionID", OtherKey="NordaTiaOptionID")]
		public EntitySet<NordaTiaOptionCommand> NordaTiaOptionCommands {
			get {
				return this._NordaTiaOptionCommands;
			}
			set {
				// Assign replaces the contents of the existing set rather than replacing the
				// field, so the set built in the constructor, with its callbacks, stays in place.
				this._NordaTiaOptionCommands.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaOptionGroup_NordaTiaOption", Storage="_NordaTiaOptionGroup", ThisKey="NordaTiaOptionGroupID", OtherKey="NordaTiaOptionGroupID", IsForeignKey=true)]
		public NordaTiaOptionGroup NordaTiaOptionGroup {
			get {
				return this._NordaTiaOptionGroup.Entity;
			}
			set {
				// The reference is cleared before this option is removed from the old group, and
				// it is set before the option is added to the new group. The detach and attach
				// callbacks then assign this property again, and the equality check turns those
				// nested calls into no-ops instead of recursion.
				NordaTiaOptionGroup previousValue = this._NordaTiaOptionGroup.Entity;
				if (((previousValue != value) 
							|| (this._NordaTiaOptionGroup.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						this._NordaTiaOptionGroup.Entity = null;
						previousValue.NordaTiaOptions.Remove(this);
					}
					this._NordaTiaOptionGroup.Entity = value;
					if ((value != null)) {
						value.NordaTiaOptions.Add(this);
						// The key field is written directly because NordaTiaOptionGroupID's setter
						// would throw now that the reference is assigned; a null group resets the
						// key to 0.
						this._NordaTiaOptionGroupID = value.NordaTiaOptionGroupID;
					}
					else {
						this._NordaTiaOptionGroupID = default(int);
					}
					this.SendPropertyChanged("NordaTiaOptionGroup");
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
		/// The command set calls this when a command is added; setting the command's NordaTiaOption
		/// also copies this option's ID into the command's key.
		/// </summary>
		private void attach_NordaTiaOptionCommands(NordaTiaOptionCommand entity) {
			this.SendPropertyChanging();
			entity.NordaTiaOption = this;
		}
		
		/// <summary>
		/// The command set calls this on removal; clearing the reference makes the command's setter
		/// reset its NordaTiaOptionID to 0.
		/// </summary>
		private void detach_NordaTiaOptionCommands(NordaTiaOptionCommand entity) {
			this.SendPropertyChanging();
			entity.NordaTiaOption = null;
		}

        #region NordaTiaOption extension

        /// <summary>
        /// Built once over the command set at first read; later changes to NordaTiaOptionCommands
        /// are not reflected in this cached wrapper.
        /// </summary>
        public FlowObservableCollection<NordaTiaOptionCommand> OptionCommandList
        {
            get
            {
                if (_optionCommandList == null)
                {
                    _optionCommandList = new FlowObservableCollection<NordaTiaOptionCommand>(this.NordaTiaOptionCommands);
                }
                return _optionCommandList;
            }
        }

        /// <summary>
        /// Held in memory only, not mapped to a column, and separate from the NordaTiaOptionGroup
        /// association; the feed constructors set this one.
        /// </summary>
        public NordaTiaOptionGroup Parent
        {
            get;
            set;
        }

        /// <summary>
        /// XML feed constructor. The parent group's PrimaryKey must already be set, and the group's
        /// XML constructor assigns it before it creates options.
        /// </summary>
        public NordaTiaOption(XElement optionDef, NordaTiaOptionGroup parentGroup) : this()
        {
            this.Parent = parentGroup;
            NordaTiaCatalogListing listing = NordaTiaUtility.ReadCatalogListing(optionDef);

            this.PrimaryKey = listing.PrimaryKey;
            this.Label = listing.Label;

            // Keeps the feed's key for the group, which is separate from the database foreign key
            // NordaTiaOptionGroupID.
            this.NordaTiaOptionGroupPk = parentGroup.PrimaryKey;
            this.ResourceURL = listing.ResourceURL;
            // The option joins the group before its commands are read, so it is already in the
            // group even if building a later command throws.
            parentGroup.OptionList.Add(this);

            // When there are no OptionCommand children the command list stays empty; otherwise the
            // first Add creates the cached OptionCommandList wrapper.
            foreach (XElement option in optionDef.Elements("OptionCommand"))
            {
                this.OptionCommandList.Add(new NordaTiaOptionCommand(option, this));
            }
        }

        /// <summary>
        /// JSON feed constructor. It neither joins parentGroup nor reads commands; the group's
        /// processOptions adds the new option through OptionList. The id, name and resource members
        /// must hold a number, a string and a string, or the casts fail.
        /// </summary>
        public NordaTiaOption(JsonObject optionDef, NordaTiaOptionGroup parentGroup, string defaultOptionRef) : this()
        {
            this.Parent = parentGroup;

            this.PrimaryKey = Convert.ToInt32(((JsonNumber)optionDef["id"]).Value);
            this.Label = ((JsonString)optionDef["name"]).Value;
            this.ResourceURL = ((JsonString)optionDef["resource"]).Value;

            // The match is exact and case-sensitive: resource "opt/2" with defaultOptionRef
            // "opt/2" marks the option default. Any other pair leaves IsDefault null rather than
            // false.
            if (this.ResourceURL == defaultOptionRef)
            {
                this.IsDefault = true;
            }

            this.NordaTiaOptionGroupPk = parentGroup.PrimaryKey;
        }

        #endregion
    }
}
#pragma warning restore 1591
