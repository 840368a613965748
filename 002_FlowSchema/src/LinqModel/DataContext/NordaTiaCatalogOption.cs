/*
 * Maps one catalog option row for LINQ to SQL and builds such options from parsed JSON option
 * definitions. Column properties raise PropertyChanging before each write and PropertyChanged
 * after it, which lets a DataContext track edits. The NordaTiaCatalogOptionGroup reference and the
 * group's NordaTiaCatalogOptions set call each other to keep both sides of the link and the stored
 * group ID in step. The JSON constructor fills the columns and also sets the unmapped Parent, from
 * a group that must already carry its database ID and JSON key.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
    using NetServ.Net.Json;
    using System.Text.RegularExpressions;
    using Flow.Lib.Helpers;

    [global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class NordaTiaCatalogOption : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance serves every changing notification: its empty property name means
		/// "this entity is about to change" without naming the property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _NordaTiaCatalogOptionID;

        private int _NordaTiaCatalogOptionGroupID;

        private string _Label;

		private System.Nullable<decimal> _Price;

		private string _ResourceURL;

		/// <summary>
		/// Holds the JSON "id" of the option, read by the JSON constructor; it is separate from the
		/// database identity NordaTiaCatalogOptionID.
		/// </summary>
		private System.Nullable<int> _PrimaryKey;

		/// <summary>
		/// Copy of the owning group's PrimaryKey, the group's JSON id, kept next to the database
		/// foreign key NordaTiaCatalogOptionGroupID.
		/// </summary>
		private System.Nullable<int> _NordaTiaCatalogOptionGroupPk;

		private System.Nullable<bool> _IsDefault;

		private string _AppliesTo;

        private string _SKU;

        /// <summary>
        /// Child FlowCatalogOption rows; the attach and detach callbacks set the back-reference on
        /// each child as it is added or removed.
        /// </summary>
        private EntitySet<FlowCatalogOption> _FlowCatalogOptions;

        /// <summary>
        /// Starts as default(EntityRef), with nothing loaded or assigned, so the group ID setter is
        /// allowed until a group entity is set or loaded.
        /// </summary>
        private EntityRef<NordaTiaCatalogOptionGroup> _NordaTiaCatalogOptionGroup;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnNordaTiaCatalogOptionIDChanging(int value);
    partial void OnNordaTiaCatalogOptionIDChanged();
    partial void OnNordaTiaCatalogOptionGroupIDChanging(int value);
    partial void OnNordaTiaCatalogOptionGroupIDChanged();
    partial void OnLabelChanging(string value);
    partial void OnLabelChanged();
    partial void OnPriceChanging(System.Nullable<decimal> value);
    partial void OnPriceChanged();
    partial void OnResourceURLChanging(string value);
    partial void OnResourceURLChanged();
    partial void OnPrimaryKeyChanging(System.Nullable<int> value);
    partial void OnPrimaryKeyChanged();
    partial void OnNordaTiaCatalogOptionGroupPkChanging(System.Nullable<int> value);
    partial void OnNordaTiaCatalogOptionGroupPkChanged();
    partial void OnIsDefaultChanging(System.Nullable<bool> value);
    partial void OnIsDefaultChanged();
    partial void OnAppliesToChanging(string value);
    partial void OnAppliesToChanged();
    partial void OnSKUChanging(string value);
    partial void OnSKUChanged();
    #endregion

        /// <summary>
        /// The JSON constructor and the "&lt;None&gt;" placeholder in the group's display list both
        /// reach this through this() or new, so both get a working child set.
        /// </summary>
        public NordaTiaCatalogOption()
		{
            this._FlowCatalogOptions = new EntitySet<FlowCatalogOption>(new Action<FlowCatalogOption>(this.attach_FlowCatalogOptions), new Action<FlowCatalogOption>(this.detach_FlowCatalogOptions));
            this._NordaTiaCatalogOptionGroup = default(EntityRef<NordaTiaCatalogOptionGroup>);
            OnCreated();
		}

		/// <summary>
		/// AutoSync.OnInsert copies the identity value the database generates back into this
		/// property after the row is inserted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaCatalogOptionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int NordaTiaCatalogOptionID
		{
			get
			{
				return this._NordaTiaCatalogOptionID;
			}
			set
			{
				// An assignment equal to the current value raises no events and records no change;
				// this holds for every column setter here.
				if ((this._NordaTiaCatalogOptionID != value))
				{
					// Order matters: PropertyChanging goes out before the field is written so a
					// change tracker can still read the old value, and PropertyChanged goes out
					// after.
					this.OnNordaTiaCatalogOptionIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaCatalogOptionID = value;
					this.SendPropertyChanged("NordaTiaCatalogOptionID");
					this.OnNordaTiaCatalogOptionIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaCatalogOptionGroupID", DbType="Int NOT NULL")]
		public int NordaTiaCatalogOptionGroupID
		{
			get
			{
				return this._NordaTiaCatalogOptionGroupID;
			}
			set
			{
				if ((this._NordaTiaCatalogOptionGroupID != value))
				{
					// Once the group entity has been loaded or assigned, the group ID may only
					// change through the NordaTiaCatalogOptionGroup property, which keeps the ID
					// and the entity in step.
					if (this._NordaTiaCatalogOptionGroup.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnNordaTiaCatalogOptionGroupIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaCatalogOptionGroupID = value;
					this.SendPropertyChanged("NordaTiaCatalogOptionGroupID");
					this.OnNordaTiaCatalogOptionGroupIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Label", DbType="NVarChar(128)")]
		public string Label
		{
			get
			{
				return this._Label;
			}
			set
			{
				if ((this._Label != value))
				{
					this.OnLabelChanging(value);
					this.SendPropertyChanging();
					this._Label = value;
					this.SendPropertyChanged("Label");
					this.OnLabelChanged();
				}
			}
		}

		/// <summary>
		/// Stored as Decimal(9,2): at most seven digits before the point and two after it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Price", DbType="Decimal(9,2)")]
		public System.Nullable<decimal> Price
		{
			get
			{
				return this._Price;
			}
			set
			{
				if ((this._Price != value))
				{
					this.OnPriceChanging(value);
					this.SendPropertyChanging();
					this._Price = value;
					this.SendPropertyChanged("Price");
					this.OnPriceChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceURL", DbType="NVarChar(256)")]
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrimaryKey", DbType="Int")]
		public System.Nullable<int> PrimaryKey
		{
			get
			{
				return this._PrimaryKey;
			}
			set
			{
				if ((this._PrimaryKey != value))
				{
					this.OnPrimaryKeyChanging(value);
					this.SendPropertyChanging();
					this._PrimaryKey = value;
					this.SendPropertyChanged("PrimaryKey");
					this.OnPrimaryKeyChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaCatalogOptionGroupPk", DbType="Int")]
		public System.Nullable<int> NordaTiaCatalogOptionGroupPk
		{
			get
			{
				return this._NordaTiaCatalogOptionGroupPk;
			}
			set
			{
				if ((this._NordaTiaCatalogOptionGroupPk != value))
				{
					this.OnNordaTiaCatalogOptionGroupPkChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaCatalogOptionGroupPk = value;
					this.SendPropertyChanged("NordaTiaCatalogOptionGroupPk");
					this.OnNordaTiaCatalogOptionGroupPkChanged();
				}
			}
		}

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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AppliesTo", DbType="NVarChar(50)")]
		public string AppliesTo
		{
			get
			{
				return this._AppliesTo;
			}
			set
			{
				if ((this._AppliesTo != value))
				{
					this.OnAppliesToChanging(value);
					this.SendPropertyChanging();
					this._AppliesTo = value;
					this.SendPropertyChanged("AppliesTo");
					this.OnAppliesToChanged();
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SKU", DbType="NVarChar(50)")]
		public string SKU
		{
			get
			{
				return this._SKU;
			}
			set
			{
				if ((this._SKU != value))
				{
					this.OnSKUChanging(value);
					this.SendPropertyChanging();
					this._SKU = value;
					this.SendPropertyChanged("SKU");
					this.OnSKUChanged();
				}
			}
		}

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaCatalogOption_FlowCatalogOption", Storage="_FlowCatalogOptions", ThisKey="NordaTiaCatalogOptionID", OtherKey="NordaTiaCatalogOptionID")]
		public EntitySet<FlowCatalogOption> FlowCatalogOptions
		{
			get
			{
                return this._FlowCatalogOptions;
			}
			set
			{
				// Assign replaces the whole set with the given items rather than adding to it.
				this._FlowCatalogOptions.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaCatalogOptionGroup_NordaTiaCatalogOption", Storage="_NordaTiaCatalogOptionGroup", ThisKey="NordaTiaCatalogOptionGroupID", OtherKey="NordaTiaCatalogOptionGroupID", IsForeignKey=true)]
		public NordaTiaCatalogOptionGroup NordaTiaCatalogOptionGroup
		{
			get
			{
				return this._NordaTiaCatalogOptionGroup.Entity;
			}
			set
			{
				// If the reference was never loaded or assigned, the block runs even when
				// previousValue equals value, for example assigning null to a fresh option.
				NordaTiaCatalogOptionGroup previousValue = this._NordaTiaCatalogOptionGroup.Entity;
				if (((previousValue != value) 
							|| (this._NordaTiaCatalogOptionGroup.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove because Remove calls the group's
						// detach callback, which sets this property to null again; with the entity
						// already null and the reference assigned, that nested call does nothing
						// instead of looping.
						this._NordaTiaCatalogOptionGroup.Entity = null;
						previousValue.NordaTiaCatalogOptions.Remove(this);
					}
					// The new group is stored before Add for the same reason: Add calls the
					// group's attach callback, which assigns this same group here again, and the
					// nested call returns at once because previousValue equals value.
					this._NordaTiaCatalogOptionGroup.Entity = value;
					if ((value != null))
					{
						value.NordaTiaCatalogOptions.Add(this);
						// The field is written directly because the public ID setter would throw
						// once the reference holds a value.
						this._NordaTiaCatalogOptionGroupID = value.NordaTiaCatalogOptionGroupID;
					}
					else
					{
						// With no group the ID drops to 0, the int default.
						this._NordaTiaCatalogOptionGroupID = default(int);
					}
					this.SendPropertyChanged("NordaTiaCatalogOptionGroup");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Sends the shared empty-name args only when a handler is subscribed.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new args object is built for each call so that it can carry the property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// Called by the child set when a FlowCatalogOption is added; raises this option's changing
        /// event, then points the child's NordaTiaCatalogOption at this option.
        /// </summary>
        private void attach_FlowCatalogOptions(FlowCatalogOption entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaCatalogOption = this;
        }

        /// <summary>
        /// Called by the child set on removal; clears the child's NordaTiaCatalogOption.
        /// </summary>
        private void detach_FlowCatalogOptions(FlowCatalogOption entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaCatalogOption = null;
        }

        /// <summary>
        /// Has no Column attribute, so it lives only in memory and is never persisted or filled
        /// when rows are loaded.
        /// </summary>
        public NordaTiaCatalogOptionGroup Parent
        {
            get;
            set;
        }

        public bool tempKeepFlag { get; set; }

        /// <summary>
        /// Reads "id", "name", "resource" and "price" by direct casts, and "attributeSets" when the
        /// SKU filter passes. With internalLabID "ABC[12][34]" and CustomerID "34", the bracket
        /// groups are "12" and "34", the second matches, and SKU becomes "ABC". With no match the
        /// constructor returns at once, leaving every property other than the child set at its
        /// default.
        /// </summary>
        public NordaTiaCatalogOption(JsonObject optionDef, NordaTiaCatalogOptionGroup parentGroup, string defaultOptionRef, string CustomerID) : this()
        {
            if (optionDef.ContainsKey("internalLabID") && optionDef["internalLabID"].JsonTypeCode != JsonTypeCode.Null)
            {
                string str = ((JsonString)optionDef["internalLabID"]).Value;

                // A value with no '[' is not filtered by customer and becomes the SKU whole.
                bool match = true;
                if (str.Contains("["))
                {
                    match = false;

                    // The lazy group takes the text between each '[' and the next ']', one match
                    // per bracket pair.
                    string pattern = @"\[(.*?)\]";

                    foreach (Match m in Regex.Matches(str, pattern))
                    {
                        if (m.Groups[1].Value == CustomerID)
                        {
                            match = true;
                            // Keeps only the text before the first '['; further matches redo the
                            // same split on the already shortened string.
                            str = str.Split('[')[0];
                        }
                    }
                }

                if (!match)
                    return;

                this.SKU = (string)str;
            }
            
            Parent = parentGroup;
            // Convert.ToInt32 rounds a fractional number to the nearest integer rather than
            // cutting it off.
            PrimaryKey = Convert.ToInt32(((JsonNumber)optionDef["id"]).Value);
            Label = ((JsonString)optionDef["name"]).Value;
            ResourceURL = ((JsonString)optionDef["resource"]).Value;

            // IsDefault is only ever set to true here; an option whose resource differs keeps
            // null.
            if (ResourceURL == defaultOptionRef)
            {
                IsDefault = true;
            }

            Price = Convert.ToDecimal(((JsonNumber)optionDef["price"]).Value);

            NordaTiaCatalogOptionGroupPk = parentGroup.PrimaryKey;
            // Allowed because the group reference was never assigned in this constructor; only the
            // ID is copied, so the parent group must already have its database ID.
            NordaTiaCatalogOptionGroupID = parentGroup.NordaTiaCatalogOptionGroupID;

            //get applys to attribute
            foreach (JsonObject attributeSet in (JsonArray)optionDef["attributeSets"])
            {
                foreach (JsonObject attribute in (JsonArray)attributeSet["attributes"])
                {
                    // Each attribute entry needs both "attributeName" and "value" as JSON strings,
                    // or the casts throw.
                    Dictionary<string, IJsonType> attribDic = (Dictionary<string, IJsonType>)attribute;
                    string attributeName = ((JsonString)attribDic["attributeName"]).Value;
                    string attributeValue = ((JsonString)attribDic["value"]).Value;

                    // If several attributes are named "appliesTo", the last one read wins.
                    if (attributeName == "appliesTo")
                    {
                        AppliesTo = attributeValue;
                    }
                }
            }
        }
	}
}
