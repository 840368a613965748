/*
 * Maps one product group row to the database with LINQ to SQL and keeps change notifications and
 * the catalog foreign key in step with the loaded entities. The constructors build groups from XML
 * or JSON catalog listings and attach each group to its catalog, either directly or through a
 * parent group. XML groups register in the catalog's ProductGroupList and then create their
 * products and child groups depth-first. ProcessProductGroup walks a JSON group tree and updates
 * matching products in place or creates new ones. It saves through the catalog's data context
 * after each product, then processes that product's nodes and option groups; it also shares
 * progressInfo and the context's alltempProdIDs list across the recursion.
 */
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.Helpers.NordaTia;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using NetServ.Net.Json;
using System.Windows.Threading;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// Marker for anything that can own product groups: a catalog or another product group. The
    /// constructors below check for NordaTiaCatalog and otherwise cast to NordaTiaProductGroup.
    /// </summary>
    public interface INordaTiaProductParent
    {
    }

    /// <summary>
    /// LINQ to SQL entity for one product group. A group belongs to a single catalog and may sit
    /// under a parent group through NordaTiaProductGroupParentID.
    /// </summary>
    [Table]
    public class NordaTiaProductGroup : INotifyPropertyChanging, INotifyPropertyChanged, INordaTiaProductParent
    {
        #region property changed info
        /// <summary>
        /// One shared instance with an empty property name is passed for every PropertyChanging
        /// event, so handlers can't tell which property is about to change.
        /// </summary>
        private static global::System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new global::System.ComponentModel.PropertyChangingEventArgs(String.Empty);
        #endregion

        private int _NordaTiaProductGroupID;
        private int _NordaTiaCatalogID;
        private int? _NordaTiaProductGroupParentID;
        private int _PrimaryKey;
        private string _Label;
        private string _ResourceURL;
        /// <summary>
        /// The products in this group, loaded through the association below; its attach and detach
        /// callbacks keep each product's back-reference to this group in step.
        /// </summary>
        private EntitySet<NordaTiaProduct> _NordaTiaProducts;
        /// <summary>
        /// Reference to the owning catalog; HasLoadedOrAssignedValue on it guards the
        /// NordaTiaCatalogID setter.
        /// </summary>
        private EntityRef<NordaTiaCatalog> _NordaTiaCatalog;
        /// <summary>
        /// Cache behind ProductList; null means the list is rebuilt on the next read.
        /// </summary>
        private FlowObservableCollection<NordaTiaProduct> _productList;
        /// <summary>
        /// Parent group kept in memory only; the persisted link is NordaTiaProductGroupParentID.
        /// </summary>
        private NordaTiaProductGroup _parentProductGroup;

        public NordaTiaProductGroup()
        {
            // Adding a product to this set runs attach_NordaTiaProducts, which sets the product's
            // group to this one; removing it runs detach_NordaTiaProducts, which clears that
            // group.
            this._NordaTiaProducts = new EntitySet<NordaTiaProduct>(new Action<NordaTiaProduct>(this.attach_NordaTiaProducts), new Action<NordaTiaProduct>(this.detach_NordaTiaProducts));
            this._NordaTiaCatalog = default(EntityRef<NordaTiaCatalog>);
        }

        /// <summary>
        /// Database identity, generated on insert and read back by AutoSync.OnInsert; until the row
        /// is inserted it holds the int default 0.
        /// </summary>
        [Column(Storage = "_NordaTiaProductGroupID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int NordaTiaProductGroupID
        {
            get
            {
                return this._NordaTiaProductGroupID;
            }
            set
            {
                // Like every setter here, events are raised only when the value actually differs,
                // so assigning the same value again sends no notification.
                if (this._NordaTiaProductGroupID != value)
                {
                    this.SendPropertyChanging();
                    this._NordaTiaProductGroupID = value;
                    this.SendPropertyChanged("NordaTiaProductGroupID");
                }
            }
        }

        [Column(Storage = "_NordaTiaCatalogID", DbType = "Int NOT NULL")]
        public int NordaTiaCatalogID
        {
            get
            {
                return this._NordaTiaCatalogID;
            }
            set
            {
                if (this._NordaTiaCatalogID != value)
                {
                    // The ID can't be changed while a catalog entity is loaded or assigned, or the
                    // key and the reference would disagree. Change the NordaTiaCatalog property
                    // instead.
                    if (this._NordaTiaCatalog.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._NordaTiaCatalogID = value;
                    this.SendPropertyChanged("NordaTiaCatalogID");
                }
            }
        }

        /// <summary>
        /// Only the ParentProductGroup setter assigns this, so a group built directly under a
        /// catalog keeps null.
        /// </summary>
        [Column(Storage = "_NordaTiaProductGroupParentID", DbType = "Int")]
        public int? NordaTiaProductGroupParentID
        {
            get
            {
                return this._NordaTiaProductGroupParentID;
            }
            set
            {
                if (this._NordaTiaProductGroupParentID != value)
                {
                    this.SendPropertyChanging();
                    this._NordaTiaProductGroupParentID = value;
                    this.SendPropertyChanged("NordaTiaProductGroupParentID");
                }
            }
        }

        /// <summary>
        /// Holds the id taken from the catalog listing, not the database identity in
        /// NordaTiaProductGroupID.
        /// </summary>
        [Column(Storage = "_PrimaryKey", DbType = "Int NOT NULL")]
        public int PrimaryKey
        {
            get
            {
                return this._PrimaryKey;
            }
            set
            {
                if (this._PrimaryKey != value)
                {
                    this.SendPropertyChanging();
                    this._PrimaryKey = value;
                    this.SendPropertyChanged("PrimaryKey");
                }
            }
        }

        /// <summary>
        /// Required: NOT NULL in the database and CanBeNull = false for LINQ to SQL.
        /// </summary>
        [Column(Storage = "_Label", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string Label
        {
            get
            {
                return this._Label;
            }
            set
            {
                if (this._Label != value)
                {
                    this.SendPropertyChanging();
                    this._Label = value;
                    this.SendPropertyChanged("Label");
                }
            }
        }

        [Column(Storage = "_ResourceURL", DbType = "NVarChar(256)")]
        public string ResourceURL
        {
            get
            {
                return this._ResourceURL;
            }
            set
            {
                if (this._ResourceURL != value)
                {
                    this.SendPropertyChanging();
                    this._ResourceURL = value;
                    this.SendPropertyChanged("ResourceURL");
                }
            }
        }

        /// <summary>
        /// One-to-many link to products through NordaTiaProductGroupID; the setter uses Assign, so
        /// each product added or removed passes through the attach and detach callbacks.
        /// </summary>
        [Association(Name = "NordaTiaProductGroup_NordaTiaProduct", Storage = "_NordaTiaProducts", ThisKey = "NordaTiaProductGroupID", OtherKey = "NordaTiaProductGroupID")]
        public EntitySet<NordaTiaProduct> NordaTiaProducts
        {
            get
            {
                return this._NordaTiaProducts;
            }
            set
            {
                this._NordaTiaProducts.Assign(value);
            }
        }

        [Association(Name = "NordaTiaCatalog_NordaTiaProductGroup", Storage = "_NordaTiaCatalog", ThisKey = "NordaTiaCatalogID", OtherKey = "NordaTiaCatalogID", IsForeignKey = true)]
        public NordaTiaCatalog NordaTiaCatalog
        {
            get
            {
                return this._NordaTiaCatalog.Entity;
            }
            set
            {
                NordaTiaCatalog previousValue = this._NordaTiaCatalog.Entity;
                // The second test lets the first assignment run even when it matches the current
                // value, for example null before the reference was ever loaded.
                if (previousValue != value || this._NordaTiaCatalog.HasLoadedOrAssignedValue == false)
                {
                    this.SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // The reference is cleared before removal so that, when the old catalog's
                        // collection hands this group back to its setter with null, previousValue
                        // is already null and the removal isn't repeated.
                        this._NordaTiaCatalog.Entity = null;
                        previousValue.NordaTiaProductGroups.Remove(this);
                    }
                    this._NordaTiaCatalog.Entity = value;
                    if (value != null)
                    {
                        // Adding to the new catalog's collection keeps both sides of the
                        // association consistent.
                        value.NordaTiaProductGroups.Add(this);
                        // The key field is written directly because the NordaTiaCatalogID setter
                        // would now throw, since a catalog has been assigned.
                        this._NordaTiaCatalogID = value.NordaTiaCatalogID;
                    }
                    else
                    {
                        // With no catalog, the foreign key falls back to 0.
                        this._NordaTiaCatalogID = default(int);
                    }
                    this.SendPropertyChanged("NordaTiaCatalog");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoked before every field change; LINQ to SQL change tracking and any other listeners
        /// subscribe to PropertyChanging.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs when a product joins NordaTiaProducts; setting the product's own
        /// NordaTiaProductGroup lets that entity's setter handle its key.
        /// </summary>
        private void attach_NordaTiaProducts(NordaTiaProduct entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaProductGroup = this;
        }

        /// <summary>
        /// Runs when a product leaves NordaTiaProducts; the product's group reference is cleared.
        /// </summary>
        private void detach_NordaTiaProducts(NordaTiaProduct entity)
        {
            this.SendPropertyChanging();
            entity.NordaTiaProductGroup = null;
        }

        public FlowObservableCollection<NordaTiaProduct> ProductList
        {
            get
            {
                if (this._productList == null)
                {
                    // Built once and cached: only products that aren't retired, sorted by label.
                    // Later changes to NordaTiaProducts don't show up until RefreshProductList
                    // clears the cache.
                    this._productList = new FlowObservableCollection<NordaTiaProduct>(from p in this.NordaTiaProducts
                                                                                                where p.IsRetired == false
                                                                                                orderby p.Label
                                                                                                select p);
                }
                return _productList;
            }
        }

        /// <summary>
        /// Set only from the constructors, through the private setter, which also copies the
        /// parent's database ID into NordaTiaProductGroupParentID.
        /// </summary>
        public NordaTiaProductGroup ParentProductGroup
        {
            get
            {
                return _parentProductGroup;
            }
            private set
            {
                this._parentProductGroup = value;
                // Assigning null here throws, because the group ID is read from the value. A
                // parent that isn't a catalog must therefore be an NordaTiaProductGroup.
                this.NordaTiaProductGroupParentID = _parentProductGroup.NordaTiaProductGroupID;
            }
        }

        /// <summary>
        /// Create a new NordaTiaProductGroup for Upload
        /// </summary>
        public NordaTiaProductGroup(XElement productGroupDef, INordaTiaProductParent parent,String CustomerID)
            : this()
        {
            // The catalog must be set before line 292, which reads
            // NordaTiaCatalog.ProductGroupList.
            if (parent is NordaTiaCatalog)
                this.NordaTiaCatalog = parent as NordaTiaCatalog;
            else
            {
                // The as cast gives null for any parent that is neither a catalog nor a product
                // group.
                this.ParentProductGroup = parent as NordaTiaProductGroup;
                // The catalog is inherited from the parent group, so every group in one tree
                // points to the same catalog as its root.
                this.NordaTiaCatalog = this.ParentProductGroup.NordaTiaCatalog;
            }

            // The listing read from the XML element supplies the three fields copied below.
            NordaTiaCatalogListing this_NordaTiaCatalogListing = NordaTiaUtility.ReadCatalogListing(productGroupDef);

            PrimaryKey = this_NordaTiaCatalogListing.PrimaryKey;
            Label = this_NordaTiaCatalogListing.Label;
            ResourceURL = this_NordaTiaCatalogListing.ResourceURL;

            // The group registers itself before its children are built, so in ProductGroupList a
            // parent always comes before its descendants.
            this.NordaTiaCatalog.ProductGroupList.Add(this);

            // Each Product element becomes a product with this group as its parent; the created
            // objects aren't stored here.
            foreach (XElement productDef in productGroupDef.Elements("Product"))
                new NordaTiaProduct(productDef, this,CustomerID);

            // Child ProductGroup elements recurse depth-first, each registering itself before its
            // own children.
            foreach (XElement childGroupDef in productGroupDef.Elements("ProductGroup"))
                new NordaTiaProductGroup(childGroupDef, this,CustomerID);
        }

        /// <summary>
        /// Create a new NordaTiaProductGroup for Upload
        /// </summary>
        public NordaTiaProductGroup(JsonArray productGroupDefs, INordaTiaProductParent parent)
            : this()
        {
            // For a null or empty array the group is left bare, with no catalog, listing fields or
            // children.
            if (productGroupDefs == null || productGroupDefs.Count < 1) return;
            // Every element is applied to this same instance, so catalog and listing fields are
            // set again on each pass and end up holding the last element's values.
            foreach (JsonObject productGroupDef in productGroupDefs)
            {
                if (parent is NordaTiaCatalog)
                    this.NordaTiaCatalog = parent as NordaTiaCatalog;
                else
                {
                    this.ParentProductGroup = parent as NordaTiaProductGroup;
                    this.NordaTiaCatalog = this.ParentProductGroup.NordaTiaCatalog;
                }
                // The catalog credentials are read from preferences reached through the catalog's
                // data context, so NordaTiaCatalog must be set above.
                String username = NordaTiaCatalog.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.GetCatalogUsername;
                String Password = NordaTiaCatalog.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.GetCatalogPassword;

                NordaTiaCatalogListing this_NordaTiaCatalogListing = NordaTiaUtility.ReadJsonCatalogListing(productGroupDef);
                PrimaryKey = this_NordaTiaCatalogListing.PrimaryKey;
                Label = this_NordaTiaCatalogListing.Label;
                ResourceURL = this_NordaTiaCatalogListing.ResourceURL;
                // Both entries are cast to JsonObject; only the values of productGroups are used
                // below.
                JsonObject productGroups = (JsonObject)productGroupDef["productGroups"];
                JsonObject products = (JsonObject)productGroupDef["products"];
                // Each value in productGroups is treated as a resource address, fetched from the
                // server, and built with this group as its parent.
                foreach (JsonString productGroupresource in productGroups.Values)
                {
                    // Each fetch uses the catalog username and password, and its result goes back
                    // into this same constructor, one recursion level per fetched resource.
                    var val = NordaTiaUtility.GetNordaTiaProductGroupsFromJsonServer(productGroupresource.ToString(), username, Password);
                    new NordaTiaProductGroup(val, this);
                }
            }
        }
        
        /// <summary>
        /// Sets only the parent, catalog and listing fields; unlike the XML constructor, it doesn't
        /// add itself to ProductGroupList or build children.
        /// </summary>
        public NordaTiaProductGroup(JsonObject productGroupDef, INordaTiaProductParent parent)
            : this()
        {
            if (parent is NordaTiaCatalog)
                this.NordaTiaCatalog = parent as NordaTiaCatalog;
            else
            {
                this.ParentProductGroup = parent as NordaTiaProductGroup;
                this.NordaTiaCatalog = this.ParentProductGroup.NordaTiaCatalog;
            }

            NordaTiaCatalogListing this_NordaTiaCatalogListing = NordaTiaUtility.ReadJsonCatalogListing(productGroupDef);

            PrimaryKey = this_NordaTiaCatalogListing.PrimaryKey;
            Label = this_NordaTiaCatalogListing.Label;
            ResourceURL = this_NordaTiaCatalogListing.ResourceURL;
        }

        public void ProcessProductGroup(JsonObject productGroupDef, String username, String password,NotificationProgressInfo progressInfo,Dispatcher dispatcher,String CustomerID,FlowMasterDataContext flowmasterdatacontext)
        {
            // Progress goes up once per call and once more per child group and per product. A
            // group with two leaf child groups and three products adds 1 + 2×(1+1) + 3 = 8.
            if(progressInfo != null)
            {
                progressInfo.Progress++;
                progressInfo.Update();
            }

            Int32 this_PrimaryKey = Convert.ToInt32(((JsonNumber)productGroupDef["id"]).Value);
            JsonArray productGroups = (JsonArray)productGroupDef["productGroups"];
            JsonArray products = (JsonArray)productGroupDef["products"];

            // Recursion runs on this same instance, so products listed in child groups are matched
            // against, and attached to, this group.
            foreach (JsonObject productGroupresource in productGroups)
            {
                if (progressInfo != null)
                {
                    progressInfo.Progress++;
                    progressInfo.Update();
                }

                ProcessProductGroup(productGroupresource, username, password, progressInfo, dispatcher, CustomerID, flowmasterdatacontext);
            }

            foreach (JsonObject productresource in products)
            {
                if (progressInfo != null)
                {
                    progressInfo.Progress++;
                    progressInfo.Update();
                }

                // Every product's resource address is added to the context's alltempProdIDs before
                // matching, rejected products included.
                String productResourceURL = Convert.ToString(((JsonString)productresource["resource"]).Value);
                flowmasterdatacontext.alltempProdIDs.Add(productResourceURL);

                JsonObject resource = productresource;
                NordaTiaProduct newProd = null;
                bool isNew = false;

                // Products already in this group are searched linearly for a PrimaryKey equal to
                // the JSON id; the first match is updated in place.
                foreach (NordaTiaProduct prods in this.NordaTiaProducts)
                {
                    if (prods.PrimaryKey == Convert.ToInt32(((JsonNumber)resource["id"]).Value))
                    {
                        // Catalog and group are reassigned, so a matched product always ends up
                        // under this group's catalog.
                        prods.NordaTiaCatalog = this.NordaTiaCatalog;
                        prods.NordaTiaProductGroup = this;
                        prods.PrimaryKey = Convert.ToInt32(((JsonNumber)resource["id"]).Value);
                        prods.Label = ((JsonString)resource["name"]).Value;

                        prods.ResourceURL = ((JsonString)resource["resource"]).Value;
                        prods.Type = ((JsonString)resource["type"]).Value;
                        // Width and height are optional; when a key is absent the product keeps
                        // its previous value.
                        if (((Dictionary<string, IJsonType>)resource).ContainsKey("width"))
                            prods.Width = Convert.ToDouble(((JsonNumber)resource["width"]).Value);

                        if (((Dictionary<string, IJsonType>)resource).ContainsKey("height"))
                            prods.Height = Convert.ToDouble(((JsonNumber)resource["height"]).Value);

                        // The map value is derived from this group's Label, not from the product's
                        // own name.
                        prods.Map = NordaTiaProduct.ExtractMapValue(this.Label);

                        // A present, non-null retiredOn retires the product, but products whose
                        // Map is "ddpose1" or "ddposeall" are put back to unretired; an absent or
                        // null value leaves RetiredOn unchanged.
                        if (((Dictionary<string, IJsonType>)resource).ContainsKey("retiredOn") && (((Dictionary<string, IJsonType>)resource)["retiredOn"].JsonTypeCode != JsonTypeCode.Null))
                        {
                            prods.RetiredOn = DateTime.Parse(((JsonString)resource["retiredOn"]).Value);
                            if (prods.Map == "ddpose1" || prods.Map == "ddposeall")
                                prods.RetiredOn = null;
                        }

                        if (((Dictionary<string, IJsonType>)resource).ContainsKey("internalLabID") && (((Dictionary<string, IJsonType>)resource)["internalLabID"].JsonTypeCode != JsonTypeCode.Null))
                        {
                            string laborder = ((JsonString)resource["internalLabID"]).Value;
                            bool validproduct = true;
                            // Bracketed ids limit the product to the customers named inside
                            // brackets. For "ABC[12][34]", CustomerID "34" keeps the product with
                            // SKU "ABC" (the text before the first bracket), while "56" rejects
                            // it. Without brackets, the whole string becomes the SKU.
                            if (laborder.Contains("["))
                            {
                                validproduct = false;
                                string pattern = @"\[(.*?)\]";
                                foreach (Match match in Regex.Matches(laborder, pattern))
                                {
                                    if (match.Groups[1].Value == CustomerID)
                                    {
                                        validproduct = true;
                                        laborder = laborder.Split('[')[0];
                                    }
                                }
                            }
                            if (validproduct == false)
                            {
                                // A rejected product is retired now, except for the two map values
                                // that stay unretired.
                                if (prods.Map == "ddpose1" || prods.Map == "ddposeall")
                                    prods.RetiredOn = null;
                                else
                                    prods.RetiredOn = DateTime.Now;

                                // This skips price updates and node processing for the product,
                                // and stops any new product being created for it.
                                isNew = true;
                                break;
                            }
                            else
                                prods.SKU = laborder;
                        }

                        // The price number is turned into tiers through its string form; the tier
                        // with MinQuantity 1 sets Price, and when there is no such tier Price is
                        // left as it was while the tier list and serialized tiers are still
                        // replaced.
                        var myval = NordaTiaPricingTier.GetPricingTierList(((JsonNumber)resource["price"]).Value.ToString());
                        if (myval != null)
                        {
                            var item = myval.FirstOrDefault(t => t.MinQuantity == 1);
                            if (item != null)
                                prods.Price = item.Price;

                            prods.PricingTierList = new ObservableCollection<NordaTiaPricingTier>(myval);
                            prods.PricingTiers = NordaTiaPricingTier.Serialize(myval);
                        }
                        // The updated product becomes newProd so that its nodes and option groups
                        // are processed after the save.
                        newProd = prods;
                        isNew = true;

                        break;
                    }
                }

                if (!isNew)
                {
                    // With no match in this group, a new product is built from the JSON object.
                    newProd = new NordaTiaProduct(resource, this, CustomerID);
                    // Invoke blocks until the dispatcher thread has run the delegate, which reads
                    // the new product's Label.
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { var val = newProd.Label; }));
                }


                // The catalog's data context saves after each product, so every product is stored
                // before its nodes and option groups are processed, and products saved earlier in
                // the loop remain saved if a later one fails.
                this.NordaTiaCatalog.FlowMasterDataContext.SubmitChanges();

                // A rejected existing product leaves newProd null and gets no nodes. A product
                // with a null label gets no nodes or option groups.
                if (newProd != null && newProd.Label != null)
                {
                    newProd.processNodes(resource, dispatcher);
                    newProd.processOptionGroups(resource, dispatcher, CustomerID);
                }
            }
        }

        /// <summary>
        /// Clearing the cache and raising ProductList makes bindings read the property again, which
        /// rebuilds it from the current NordaTiaProducts.
        /// </summary>
        public void RefreshProductList()
        {
            _productList = null;
            SendPropertyChanged("ProductList");
        }
    }
}
