/*
 * Maps an option group row for LINQ to SQL, holds its options, and syncs those options with a JSON
 * definition of the group. A group built from JSON records its catalog in the unmapped Parent.
 * processOptions then walks the JSON options: it updates each option whose JSON id matches an
 * existing one and inserts the rest through the catalog's FlowMasterDataContext, submitting after
 * every option. OptionList picks options from the catalog's data context when Parent is set, or
 * from the mapped child set otherwise, and OptionDisplayList builds a sorted, cached view of it
 * for display.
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
    using Flow.Lib;
    using NetServ.Net.Json;
    using System.Text.RegularExpressions;
    using Flow.Lib.Helpers;


    [global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class NordaTiaCatalogOptionGroup : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared args with an empty property name, reused by every changing notification.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _NordaTiaCatalogOptionGroupID;

        private int _NordaTiaCatalogID;

        /// <summary>
        /// The JSON "id" of the group, separate from the database identity
        /// NordaTiaCatalogOptionGroupID.
        /// </summary>
        private System.Nullable<int> _PrimaryKey;

		private string _Label;

		private System.Nullable<bool> _IsHidden;

		private System.Nullable<bool> _IsMandatory;

		private System.Nullable<bool> _IsMultiSelect;

		private string _Type;

		private string _ResourceURL;

		private bool _IsImageOption;

		/// <summary>
		/// Mapped child options; the attach and detach callbacks keep each option's group reference
		/// and group ID in step with this set.
		/// </summary>
		private EntitySet<NordaTiaCatalogOption> _NordaTiaCatalogOptions;

		private EntityRef<NordaTiaCatalog> _NordaTiaCatalog;

		private FlowObservableCollection<NordaTiaCatalogOption> _optionList;

		/// <summary>
		/// Filled on first read of OptionDisplayList and kept after that; later changes to the
		/// options do not show in it.
		/// </summary>
		private List<NordaTiaCatalogOption> _optionDisplayList;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnNordaTiaCatalogOptionGroupIDChanging(int value);
    partial void OnNordaTiaCatalogOptionGroupIDChanged();
    partial void OnNordaTiaCatalogIDChanging(int value);
    partial void OnNordaTiaCatalogIDChanged();
    partial void OnPrimaryKeyChanging(System.Nullable<int> value);
    partial void OnPrimaryKeyChanged();
    partial void OnLabelChanging(string value);
    partial void OnLabelChanged();
    partial void OnIsHiddenChanging(System.Nullable<bool> value);
    partial void OnIsHiddenChanged();
    partial void OnIsMandatoryChanging(System.Nullable<bool> value);
    partial void OnIsMandatoryChanged();
    partial void OnIsMultiSelectChanging(System.Nullable<bool> value);
    partial void OnIsMultiSelectChanged();
    partial void OnTypeChanging(string value);
    partial void OnTypeChanged();
    partial void OnResourceURLChanging(string value);
    partial void OnResourceURLChanged();
    partial void OnIsImageOptionChanging(bool value);
    partial void OnIsImageOptionChanged();
    #endregion

        /// <summary>
        /// Runs before the JSON constructor through this(), so the child set exists before any
        /// option is attached.
        /// </summary>
        public NordaTiaCatalogOptionGroup()
		{
            this._NordaTiaCatalogOptions = new EntitySet<NordaTiaCatalogOption>(new Action<NordaTiaCatalogOption>(this.attach_NordaTiaCatalogOptions), new Action<NordaTiaCatalogOption>(this.detach_NordaTiaCatalogOptions));
            this._NordaTiaCatalog = default(EntityRef<NordaTiaCatalog>);
            OnCreated();
		}

		/// <summary>
		/// Identity key that the database generates; AutoSync.OnInsert writes it back after the
		/// insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaCatalogOptionGroupID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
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
					this.OnNordaTiaCatalogOptionGroupIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaCatalogOptionGroupID = value;
					this.SendPropertyChanged("NordaTiaCatalogOptionGroupID");
					this.OnNordaTiaCatalogOptionGroupIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NordaTiaCatalogID", DbType="Int NOT NULL")]
		public int NordaTiaCatalogID
		{
			get
			{
				return this._NordaTiaCatalogID;
			}
			set
			{
				if ((this._NordaTiaCatalogID != value))
				{
					// The catalog ID may only change while no catalog entity is loaded or
					// assigned; after that it has to change through the NordaTiaCatalog property.
					if (this._NordaTiaCatalog.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnNordaTiaCatalogIDChanging(value);
					this.SendPropertyChanging();
					this._NordaTiaCatalogID = value;
					this.SendPropertyChanged("NordaTiaCatalogID");
					this.OnNordaTiaCatalogIDChanged();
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsHidden", DbType="Bit")]
		public System.Nullable<bool> IsHidden
		{
			get
			{
				return this._IsHidden;
			}
			set
			{
				if ((this._IsHidden != value))
				{
					this.OnIsHiddenChanging(value);
					this.SendPropertyChanging();
					this._IsHidden = value;
					this.SendPropertyChanged("IsHidden");
					this.OnIsHiddenChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsMandatory", DbType="Bit")]
		public System.Nullable<bool> IsMandatory
		{
			get
			{
				return this._IsMandatory;
			}
			set
			{
				if ((this._IsMandatory != value))
				{
					this.OnIsMandatoryChanging(value);
					this.SendPropertyChanging();
					this._IsMandatory = value;
					this.SendPropertyChanged("IsMandatory");
					this.OnIsMandatoryChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsMultiSelect", DbType="Bit")]
		public System.Nullable<bool> IsMultiSelect
		{
			get
			{
				return this._IsMultiSelect;
			}
			set
			{
				if ((this._IsMultiSelect != value))
				{
					this.OnIsMultiSelectChanging(value);
					this.SendPropertyChanging();
					this._IsMultiSelect = value;
					this.SendPropertyChanged("IsMultiSelect");
					this.OnIsMultiSelectChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type", DbType="NVarChar(50)")]
		public string Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				if ((this._Type != value))
				{
					this.OnTypeChanging(value);
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
					this.OnTypeChanged();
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

		/// <summary>
		/// Declared NOT NULL, so unlike the other flags it is a plain bool and starts as false.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsImageOption", DbType="Bit NOT NULL")]
		public bool IsImageOption
		{
			get
			{
				return this._IsImageOption;
			}
			set
			{
				if ((this._IsImageOption != value))
				{
					this.OnIsImageOptionChanging(value);
					this.SendPropertyChanging();
					this._IsImageOption = value;
					this.SendPropertyChanged("IsImageOption");
					this.OnIsImageOptionChanged();
				}
			}
		}

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaCatalogOptionGroup_NordaTiaCatalogOption", Storage="_NordaTiaCatalogOptions", ThisKey="NordaTiaCatalogOptionGroupID", OtherKey="NordaTiaCatalogOptionGroupID")]
		public EntitySet<NordaTiaCatalogOption> NordaTiaCatalogOptions
		{
			get
			{
				return this._NordaTiaCatalogOptions;
			}
			set
			{
				this._NordaTiaCatalogOptions.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="NordaTiaCatalog_NordaTiaCatalogOptionGroup", Storage="_NordaTiaCatalog", ThisKey="NordaTiaCatalogID", OtherKey="NordaTiaCatalogID", IsForeignKey=true)]
		public NordaTiaCatalog NordaTiaCatalog
		{
			get
			{
				return this._NordaTiaCatalog.Entity;
			}
			set
			{
				// Same two-sided update as the option's group setter: the old catalog's set drops
				// this group with the reference already null, then the new catalog is stored
				// before its set adds this group, so the callbacks re-entering this setter find
				// nothing left to change.
				NordaTiaCatalog previousValue = this._NordaTiaCatalog.Entity;
				if (((previousValue != value) 
							|| (this._NordaTiaCatalog.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._NordaTiaCatalog.Entity = null;
						previousValue.NordaTiaCatalogOptionGroups.Remove(this);
					}
					this._NordaTiaCatalog.Entity = value;
					if ((value != null))
					{
						value.NordaTiaCatalogOptionGroups.Add(this);
						// Written to the field because the public setter throws once the reference
						// holds a value.
						this._NordaTiaCatalogID = value.NordaTiaCatalogID;
					}
					else
					{
						this._NordaTiaCatalogID = default(int);
					}
					this.SendPropertyChanged("NordaTiaCatalog");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raises the changing event only when a handler is subscribed, before each mapped value is
		/// written.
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

        /// <summary>
        /// Called when an option joins the set; the option's group setter then adds it to the set
        /// again, finds it already there, and copies this group's ID.
        /// </summary>
        private void attach_NordaTiaCatalogOptions(NordaTiaCatalogOption entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaCatalogOptionGroup = this;
        }

        /// <summary>
        /// Called on removal; setting the option's group to null also resets its group ID to 0.
        /// </summary>
        private void detach_NordaTiaCatalogOptions(NordaTiaCatalogOption entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaCatalogOptionGroup = null;
        }

        public FlowObservableCollection<NordaTiaCatalogOption> OptionList
        {
            get
            {
                // A new collection is built on every read, so items added to the returned
                // collection are not kept by the group.
                _optionList = new FlowObservableCollection<NordaTiaCatalogOption>();

                // Rows loaded from the database have Parent set to null; for those the group's own
                // option set is read instead.
                if (Parent != null)
                {
                    // search through catalog options for the ones that belong to this group
                    foreach (var option in Parent.FlowMasterDataContext.NordaTiaCatalogOptions.Where(o => o.NordaTiaCatalogOptionGroupID == this.NordaTiaCatalogOptionGroupID))
                    {
                        _optionList.Add(option);
                    }
                }
                else
                {
                    foreach (var option in this.NordaTiaCatalogOptions)
                    {
                        _optionList.Add(option);
                    }
                }

                return _optionList;
            }
        }

        public List<NordaTiaCatalogOption> OptionDisplayList
        {
            get
            {
                // Built once; a later change to IsMandatory or to the options does not rebuild it.
                if (_optionDisplayList == null)
                {
                    // Sorted by Label with ordinal-insensitive default string comparison, with
                    // null labels first.
                    _optionDisplayList = new List<NordaTiaCatalogOption>(OptionList.OrderBy(o => o.Label).ToList());

                    // add a "None" value if the option is not required
                    if (!this.IsMandatory.Value)
                    {
                        // The placeholder is a bare entity attached to no group or data context;
                        // its PrimaryKey of -1 and the label "<None>" mark it.
                        NordaTiaCatalogOption noneOption = new NordaTiaCatalogOption();
                        noneOption.PrimaryKey = -1;
                        noneOption.Label = "<None>";
                        _optionDisplayList.Insert(0, noneOption);
                    }
                }

                return _optionDisplayList;
            }
        }

        /// <summary>
        /// Unmapped in-memory link to the catalog; processOptions reaches the data context through
        /// it.
        /// </summary>
        public NordaTiaCatalog Parent
        {
            get;
            set;
        }

        /// <summary>
        /// The catalog must already have its NordaTiaCatalogID, because the ID is copied directly
        /// and the catalog entity is not assigned.
        /// </summary>
        public NordaTiaCatalogOptionGroup(JsonObject optionGroupDef, NordaTiaCatalog parentCatalog) : this()
        {
            Parent = parentCatalog;
            // Only the ID is copied and the catalog entity is left unassigned, which keeps the
            // NordaTiaCatalogID setter allowed here.
            NordaTiaCatalogID = parentCatalog.NordaTiaCatalogID;

            // Reads "id", "name", "resource" and "requiredness" by direct casts; a missing key or
            // a value of another JSON type throws.
            PrimaryKey = Convert.ToInt32(((JsonNumber)optionGroupDef["id"]).Value);
            Label = ((JsonString)optionGroupDef["name"]).Value;
            ResourceURL = ((JsonString)optionGroupDef["resource"]).Value;

            // The test is exact and case-sensitive: only "required" gives true, and any other
            // string, such as "Required" or "optional", gives false.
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
        /// Parent must be set, since every pass submits through Parent.FlowMasterDataContext.
        /// defaultOptionRef is a local copy that a matched option can fill in, and it carries that
        /// value into later JSON options. CustomerID filters each option's internalLabID into a
        /// SKU.
        /// </summary>
        public void processOptions(JsonObject optionGroupDef, string defaultOptionRef, string CustomerID)
        {
            // Each JSON option is handled and then submitted on its own, so a save of an earlier
            // option is not undone by a later exception.
            foreach (JsonObject optionDef in (JsonArray)optionGroupDef["options"])
            {

                //parse options
                NordaTiaCatalogOption opt = null;
                bool found = false;

                // OptionList is rebuilt for every JSON option; when Parent is set it queries the
                // catalog's data context, so options inserted and submitted earlier in this loop
                // are found again.
                foreach (var option in this.OptionList)
                {
                    // An option matches on its JSON id, not on its database ID.
                    if (option.PrimaryKey == Convert.ToInt32(((JsonNumber)optionDef["id"]).Value))
                    {
                        found = true;

                        option.Parent = this;
                        // The same value was just matched, so this setter changes nothing.
                        option.PrimaryKey = Convert.ToInt32(((JsonNumber)optionDef["id"]).Value);
                        option.Price = Convert.ToDecimal(((JsonNumber)optionDef["price"]).Value);
                        option.Label = ((JsonString)optionDef["name"]).Value;
                        option.ResourceURL = ((JsonString)optionDef["resource"]).Value;

                        option.NordaTiaCatalogOptionGroupPk = this.PrimaryKey;
                        // Options reached through OptionList already carry this group ID, so the
                        // setter sees an equal value and never reaches its foreign-key exception.
                        option.NordaTiaCatalogOptionGroupID = this.NordaTiaCatalogOptionGroupID;

                        //find supporting internal lab ID
                        if (optionDef.ContainsKey("internalLabID") && optionDef["internalLabID"].JsonTypeCode != JsonTypeCode.Null)
                        {

                            // Same customer filter as the option's JSON constructor: with
                            // "ABC[12][34]" and CustomerID "12", the SKU becomes "ABC".
                            string str = ((JsonString)optionDef["internalLabID"]).Value;

                            bool match = true;
                            if (str.Contains("["))
                            {
                                match = false;

                                string pattern = @"\[(.*?)\]";
                    
                                foreach (Match m in Regex.Matches(str, pattern))
                                {
                                    if (m.Groups[1].Value == CustomerID)
                                    {
                                        match = true;
                                        str = str.Split('[')[0];
                                    }
                                }
                            }

                            // Continuing here skips the rest of this option only; the remaining
                            // JSON options are still processed and changes are still saved.
                            if (!match)
                                continue;

                            // With no '[' in the value, the whole string becomes the SKU.
                            option.SKU = (string)str;
                        }


                        //get applys to attribute
                        foreach (JsonObject attributeSet in (JsonArray)optionDef["attributeSets"])
                        {
                            // Walks every attribute of every attribute set; the last "appliesTo"
                            // found wins.
                            foreach (JsonObject attribute in (JsonArray)attributeSet["attributes"])
                            {
                                Dictionary<string, IJsonType> attribDic = (Dictionary<string, IJsonType>)attribute;
                                string attributeName = ((JsonString)attribDic["attributeName"]).Value;
                                string attributeValue = ((JsonString)attribDic["value"]).Value;

                                if (attributeName == "appliesTo")
                                {
                                    option.AppliesTo = attributeValue;
                                }
                            }
                        }

                        //check to see if we need to reset the default option
                        if (defaultOptionRef == null || option.ResourceURL == defaultOptionRef)
                        {
                            // With defaultOptionRef null, the first matched option becomes the
                            // default and its resource is kept. For example, with matched
                            // resources "r1" then "r2", "r1" becomes the default and "r2" gets no
                            // flag. Only a matched option updates defaultOptionRef, and IsDefault
                            // is never set back to false here.
                            defaultOptionRef = option.ResourceURL;
                            option.IsDefault = true;
                        }

                        //update opt to point to the newly found option (match)
                        opt = option;
                    }
                }

                // A JSON option with no existing match gets a new entity built from it, queued for
                // insert on the catalog's data context.
                if (!found)
                {
                    // Receives the current defaultOptionRef, so the new option is flagged as
                    // default only when its resource equals that value.
                    opt = new NordaTiaCatalogOption(optionDef, this, defaultOptionRef, CustomerID);

                    this.Parent.FlowMasterDataContext.NordaTiaCatalogOptions.InsertOnSubmit(opt);
                    this.OptionList.Add(opt);
                }

                // save the catalog option group changes to the database
                this.Parent.FlowMasterDataContext.SubmitChanges();
            }
        }
	}
}
