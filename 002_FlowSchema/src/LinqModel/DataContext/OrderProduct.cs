/*
 * Maps an order product row for LINQ to SQL and links it to one parent OrderPackage and to three
 * child collections: images, nodes and options. The setters for the parent reference and the child
 * sets keep both sides of each association in step through attach and detach callbacks. Members
 * that are not columns add lazily built observable lists over the child sets and pick a matching
 * package composition by resource URL and label. A constructor builds the nodes from a catalog
 * product and links image nodes to a chosen subject image. Other members clone the row, schedule
 * child deletion and push a generated GUID down to the children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Schema.LinqModel.DataContext
{
    using Linq = System.Linq;

    [System.Data.Linq.Mapping.TableAttribute()]
    public class OrderProduct
        : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Fields

        private int _OrderProductID;

        private int _OrderPackageID;

        private int _NordaTiaProductPk;

        private System.Nullable<int> _Quantity;

        private string _GreenScreenBackground;

        private string _ResourceURL;

        private string _Label;

        /// <summary>
        /// Child collections hold the rows whose OrderProductID equals this row's key. The
        /// EntityRef holds the single parent package chosen by OrderPackageID.
        /// </summary>
        private EntitySet<OrderProductImage> _OrderProductImages;

        private EntitySet<OrderProductNode> _OrderProductNodes;

        private EntitySet<OrderProductOption> _OrderProductOptions;

        private EntityRef<OrderPackage> _OrderPackage;

        #endregion

        #region OnLoaded

        private void OnLoaded()
        { }

        #endregion

        #region Constructors

        /// <summary>
        /// Each EntitySet gets attach and detach callbacks. Adding a child to a set therefore
        /// points that child's OrderProduct at this row, and removing it sets that reference to
        /// null.
        /// </summary>
        public OrderProduct()
        {
            this._OrderProductImages = new EntitySet<OrderProductImage>(new Action<OrderProductImage>(this.attach_OrderProductImages), new Action<OrderProductImage>(this.detach_OrderProductImages));
            this._OrderProductNodes = new EntitySet<OrderProductNode>(new Action<OrderProductNode>(this.attach_OrderProductNodes), new Action<OrderProductNode>(this.detach_OrderProductNodes));
            this._OrderProductOptions = new EntitySet<OrderProductOption>(new Action<OrderProductOption>(this.attach_OrderProductOptions), new Action<OrderProductOption>(this.detach_OrderProductOptions));
            // A default EntityRef has no loaded or assigned value. OrderPackageID can therefore be
            // set directly until the OrderPackage reference is first assigned or loaded.
            this._OrderPackage = default(EntityRef<OrderPackage>);
        }

        #endregion
        #region Properties

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OrderProductID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int OrderProductID
        {
            get
            {
                return this._OrderProductID;
            }
            set
            {
                if ((this._OrderProductID != value))
                {
                    this.SendPropertyChanging();
                    this._OrderProductID = value;
                    this.SendPropertyChanged("OrderProductID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OrderPackageID", DbType = "Int NOT NULL")]
        public int OrderPackageID
        {
            get
            {
                return this._OrderPackageID;
            }
            set
            {
                if ((this._OrderPackageID != value))
                {
                    // Once the parent reference has been loaded or assigned, the raw key can no
                    // longer be changed here. It must change by assigning OrderPackage, which
                    // keeps the key and the reference consistent.
                    if (this._OrderPackage.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._OrderPackageID = value;
                    this.SendPropertyChanged("OrderPackageID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_NordaTiaProductPk", DbType = "Int NOT NULL")]
        public int NordaTiaProductPk
        {
            get
            {
                return this._NordaTiaProductPk;
            }
            set
            {
                if ((this._NordaTiaProductPk != value))
                {
                    this.SendPropertyChanging();
                    this._NordaTiaProductPk = value;
                    this.SendPropertyChanged("NordaTiaProductPk");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Quantity", DbType = "Int")]
        public System.Nullable<int> Quantity
        {
            get
            {
                return this._Quantity;
            }
            set
            {
                // The comparison is lifted for the nullable type. Going from null to 5, or from 5
                // to null, counts as a change, while null to null does not.
                if ((this._Quantity != value))
                {
                    this.SendPropertyChanging();
                    this._Quantity = value;
                    this.SendPropertyChanged("Quantity");
                }
            }
        }


        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_GreenScreenBackground", DbType = "NVarChar(256)")]
        public string GreenScreenBackground
        {
            get
            {
                return this._GreenScreenBackground;
            }
            set
            {
                if ((this._GreenScreenBackground != value))
                {
                    this.SendPropertyChanging();
                    this._GreenScreenBackground = value;
                    this.SendPropertyChanged("GreenScreenBackground");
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
                    this.SendPropertyChanging();
                    this._ResourceURL = value;
                    this.SendPropertyChanged("ResourceURL");
                }
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Label", DbType = "NVarChar(50)")]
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
                    this.SendPropertyChanging();
                    this._Label = value;
                    this.SendPropertyChanged("Label");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "OrderProduct_OrderProductImage", Storage = "_OrderProductImages", ThisKey = "OrderProductID", OtherKey = "OrderProductID")]
        public EntitySet<OrderProductImage> OrderProductImages
        {
            get
            {
                return this._OrderProductImages;
            }
            set
            {
                // Assign replaces the contents of the existing set instead of swapping the
                // instance, so the attach and detach callbacks wired in the constructor still run
                // for each item.
                this._OrderProductImages.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "OrderProduct_OrderProductNode", Storage = "_OrderProductNodes", ThisKey = "OrderProductID", OtherKey = "OrderProductID")]
        public EntitySet<OrderProductNode> OrderProductNodes
        {
            get
            {
                return this._OrderProductNodes;
            }
            set
            {
                this._OrderProductNodes.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "OrderProduct_OrderProductOption", Storage = "_OrderProductOptions", ThisKey = "OrderProductID", OtherKey = "OrderProductID")]
        public EntitySet<OrderProductOption> OrderProductOptions
        {
            get
            {
                return this._OrderProductOptions;
            }
            set
            {
                this._OrderProductOptions.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "OrderPackage_OrderProduct", Storage = "_OrderPackage", ThisKey = "OrderPackageID", OtherKey = "OrderPackageID", IsForeignKey = true)]
        public OrderPackage OrderPackage
        {
            get
            {
                return this._OrderPackage.Entity;
            }
            set
            {
                OrderPackage previousValue = this._OrderPackage.Entity;
                // The setter also proceeds when the value is unchanged but the reference has never
                // been loaded or assigned. This lets a first assignment of null be recorded.
                if (((previousValue != value)
                            || (this._OrderPackage.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the row is removed from the old parent's
                        // collection. If that removal sets this property back to null, the nested
                        // call sees no change and returns instead of recursing.
                        this._OrderPackage.Entity = null;
                        previousValue.OrderProducts.Remove(this);
                    }
                    this._OrderPackage.Entity = value;
                    if ((value != null))
                    {
                        // The row joins the new parent's collection, and the parent's key is
                        // copied into the foreign key field directly, bypassing the guarded
                        // OrderPackageID setter.
                        value.OrderProducts.Add(this);
                        this._OrderPackageID = value.OrderPackageID;
                    }
                    else
                    {
                        // Detaching from any package leaves the foreign key at 0.
                        this._OrderPackageID = default(int);
                    }
                    this.SendPropertyChanged("OrderPackage");
                }
            }
        }

        #endregion
        #region Events
        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        #endregion
        #region Event Handlers

        /// <summary>
        /// The attach and detach callbacks raise PropertyChanging on this row and then set or clear
        /// the child's back-reference, so the child's side of the association matches the set.
        /// </summary>
        private void attach_OrderProductImages(OrderProductImage entity)
        {
            this.SendPropertyChanging();
            entity.OrderProduct = this;
        }

        private void detach_OrderProductImages(OrderProductImage entity)
        {
            this.SendPropertyChanging();
            entity.OrderProduct = null;
        }

        private void attach_OrderProductNodes(OrderProductNode entity)
        {
            this.SendPropertyChanging();
            entity.OrderProduct = this;
        }

        private void detach_OrderProductNodes(OrderProductNode entity)
        {
            this.SendPropertyChanging();
            entity.OrderProduct = null;
        }

        private void attach_OrderProductOptions(OrderProductOption entity)
        {
            this.SendPropertyChanging();
            entity.OrderProduct = this;
        }

        private void detach_OrderProductOptions(OrderProductOption entity)
        {
            this.SendPropertyChanging();
            entity.OrderProduct = null;
        }
        #endregion

        #region Non-table columns

        public bool ManuallyPopulated { get; set; }

        public string OrderProductLabel { get; internal set; }

        /// <summary>
        /// The cached background object is dropped so the next read rebuilds it from the
        /// GreenScreenBackground path. PropertyChanged is raised so that bound views read it again.
        /// </summary>
        public void GreenScreenBackgroundObjectChanged()
        {
            _greenScreenBackgroundObject = null;
            SendPropertyChanged("GreenScreenBackgroundObject");
        }

        public OrderPackage TempOrderPackage { get; set; }

        #endregion

        #region Non column

        /// <summary>
        /// Chooses the package composition this product fills, matching on the catalog product's
        /// ResourceURL. With several URL matches, the one whose DisplayLabel equals Label wins,
        /// otherwise the first. For example, with A (url x, "Front") and B (url x, "Back"), a Label
        /// of "Back" returns B and a Label of "Side" returns A. With no URL match but exactly one
        /// composition in the list, that single composition is returned. OrderPackage must be set,
        /// because it is read without a check.
        /// </summary>
        public ProductPackageComposition ProductPackageComposition
        {
            get
            {
                if (OrderPackage.ProductPackage != null)
                {
                    if (OrderPackage.ProductPackage.ProductPackageCompositionList.Count(comp => comp.NordaTiaProduct.ResourceURL == ResourceURL) > 1)
                    {
                        if (OrderPackage.ProductPackage.ProductPackageCompositionList.Any(comp => comp.NordaTiaProduct.ResourceURL == ResourceURL && comp.DisplayLabel == Label))
                        {
                            return
                                OrderPackage.ProductPackage.ProductPackageCompositionList.First(
                                    comp => comp.NordaTiaProduct.ResourceURL == ResourceURL && comp.DisplayLabel == Label);
                        }
                        return OrderPackage.ProductPackage.ProductPackageCompositionList.First(comp => comp.NordaTiaProduct.ResourceURL == ResourceURL);
                    }
                    if (OrderPackage.ProductPackage.ProductPackageCompositionList.Count(comp => comp.NordaTiaProduct.ResourceURL == ResourceURL) == 1)
                    {
                        return
                             OrderPackage.ProductPackage.ProductPackageCompositionList.First(
                                 comp => comp.NordaTiaProduct.ResourceURL == ResourceURL);
                    }
                    if (OrderPackage.ProductPackage.ProductPackageCompositionList.Count() == 1)
                    {
                        return OrderPackage.ProductPackage.ProductPackageCompositionList.First();
                    }
                    return null;
                }
                return null;
            }
        }


        private Flow.Schema.LinqModel.DataContext.FlowMaster.GreenScreenBackground _greenScreenBackgroundObject { get; set; }
        public Flow.Schema.LinqModel.DataContext.FlowMaster.GreenScreenBackground GreenScreenBackgroundObject
        {
            get
            {
                // The object is built only when the path is non-null and the file exists on disk.
                // Otherwise null is returned, and the check runs again on the next read.
                if (_greenScreenBackgroundObject == null)
                {
                    if (GreenScreenBackground != null && File.Exists(GreenScreenBackground))
                    {
                        _greenScreenBackgroundObject = new Schema.LinqModel.DataContext.FlowMaster.GreenScreenBackground(GreenScreenBackground);
                    }
                }
                return _greenScreenBackgroundObject;
            }
            set
            {
                // Setting null clears only the cache and leaves the stored path as it was. A
                // non-null value writes its FullPath to the column, and the cache is cleared so
                // the next read builds a new object from that path instead of returning the
                // instance passed in.
                if (value == null)
                {
                    _greenScreenBackgroundObject = null;
                    return;
                }
                else
                {
                    GreenScreenBackground = value.FullPath;
                }
                _greenScreenBackgroundObject = null;
            }
        }

        public string OrderProductResourceURL { get; internal set; }

        private FlowObservableCollection<OrderProductNode> _orderProductNodeList;
        /// <summary>
        /// The wrapper is created from OrderProductNodes on first access and then cached for the
        /// life of this object.
        /// </summary>
        public FlowObservableCollection<OrderProductNode> OrderProductNodeList { get { return _orderProductNodeList ?? (_orderProductNodeList = new FlowObservableCollection<OrderProductNode>(OrderProductNodes)); } }

        private FlowObservableCollection<OrderProductOption> _orderProductOptionList;
        public FlowObservableCollection<OrderProductOption> OrderProductOptionList
        {
            get
            {
                // Option group labels and URLs are filled in only while building the list for the
                // first time. If OrderPackage or its ProductPackage is null at that moment, they
                // stay unfilled, because later reads return the cached list.
                if (_orderProductOptionList == null)
                {
                    _orderProductOptionList = new FlowObservableCollection<OrderProductOption>(OrderProductOptions);
                    if (OrderPackage != null && OrderPackage.ProductPackage != null)
                    {
                        foreach (OrderProductOption item in _orderProductOptionList)
                        {
                            NordaTiaOptionGroup optionGroup
                                = OrderPackage.ProductPackage.FlowCatalog.GetNordaTiaOptionGroupByKey(item.NordaTiaOptionGroupPk);
                            if (optionGroup != null)
                            {
                                item.OptionGroupLabel = optionGroup.Label;
                                item.OptionGroupResourceURL = optionGroup.ResourceURL;
                            }
                        }
                    }
                }
                return _orderProductOptionList;
            }
        }

        public void UpdateResourceURL(NordaTiaProduct product)
        {
            // A null product leaves OrderProductResourceURL unchanged.
            if (product != null)
            {
                OrderProductResourceURL = product.ResourceURL;
            }
        }

        /// <summary>
        /// Passes an empty image type and no explicit image, so image nodes link to the subject's
        /// current image with no group or primary substitution.
        /// </summary>
        public OrderProduct(NordaTiaProduct product, SubjectOrder subjectOrder, string label, string resourceURL)
            : this(product, subjectOrder, "", null, label, resourceURL)
        {
        }

        public OrderProduct(NordaTiaProduct product, SubjectOrder subjectOrder, string PackageImageType, SubjectImage subImage, string label, string resourceURL)
            : this()
        {
            // Labels are cut to 50 characters to fit the NVarChar(50) column. For example, a
            // 60-character label keeps its first 50.
            if (label != null && label.Length > 50)
                Label = label.Substring(0, 50);
            else
                Label = label;


            ResourceURL = resourceURL;
            // product is dereferenced here, so it must be non-null. subjectOrder and its Subject
            // are likewise required further down.
            NordaTiaProductPk = product.PrimaryKey;
            if (product != null && product.Label != null && product.Label.Length > 50)
                OrderProductLabel = product.Label.Substring(0, 50);
            else
                OrderProductLabel = product.Label;

            OrderProductResourceURL = product.ResourceURL;

            Subject subject = subjectOrder.Subject;

            SubjectImage linkImage = null;
            // Picks the image for image nodes. It takes the subject's current image, moving to the
            // first one if none is current. An explicit subImage overrides that. Otherwise,
            // "Group" or "Primary" switches to the first image of that kind, and only when the
            // current image is not already of that kind. A subject without assigned images leaves
            // linkImage null.
            if (subject.HasAssignedImages)
            {
                if (subject.ImageList.CurrentItem == null)
                {
                    subject.ImageList.MoveCurrentToFirst();
                }
                linkImage = subject.ImageList.CurrentItem;
                if (subImage != null)
                {
                    linkImage = subImage;
                }
                else
                {
                    if (PackageImageType == "Group" && !linkImage.IsGroupImage)
                    {
                        if (subject.ImageList.Count(i => i.IsGroupImage) > 0)
                        {
                            linkImage = subject.ImageList.First(i => i.IsGroupImage);
                        }
                    }
                    if (PackageImageType == "Primary" && !linkImage.IsPrimary)
                    {
                        if (subject.ImageList.Count(i => i.IsPrimary) > 0)
                        {
                            linkImage = subject.ImageList.First(i => i.IsPrimary);
                        }
                    }
                }
            }

            // One order node is created per catalog product node, copying its key, type and URL.
            // Only image-type nodes receive the chosen image.
            foreach (NordaTiaProductNode productNode in product.ProductNodeList)
            {
                OrderProductNode orderProductNode = new OrderProductNode();
                orderProductNode.NordaTiaProductNodePk = productNode.PrimaryKey;
                orderProductNode.NordaTiaProductNodeType = productNode.Type;
                orderProductNode.NordaTiaProductNodeResourceURL = productNode.ResourceURL;
                if (productNode.Type == (int)NordaTiaProductNodeType.Image)
                {
                    orderProductNode.SubjectImage = linkImage;
                }
                OrderProductNodeList.Add(orderProductNode);
            }
        }

        /// <summary>
        /// Schedules every node and option for deletion on the context's next SubmitChanges, then
        /// empties the sets. The delete calls come first because clearing first would leave nothing
        /// to pass. The method always returns true.
        /// </summary>
        internal bool RemoveChildren(FlowProjectDataContext flowProjectDataContext)
        {
            flowProjectDataContext.OrderProductNodes.DeleteAllOnSubmit(OrderProductNodes);
            this.OrderProductNodes.Clear();
            flowProjectDataContext.OrderProductOptions.DeleteAllOnSubmit(OrderProductOptions);
            this.OrderProductOptions.Clear();
            return true;
        }

        /// <summary>
        /// Each node pointing at the removed image is repointed to the replacement. Only the nodes'
        /// SubjectImage values change, not the list being iterated.
        /// </summary>
        internal void ReplaceUnassignedImage(SubjectImage deletionImage, SubjectImage replacementImage)
        {
            foreach (OrderProductNode orderProductNode in OrderProductNodeList.Where(i => i.SubjectImage == deletionImage))
            {
                orderProductNode.SubjectImage = replacementImage;
            }
        }

        public string UniqueProductImageName
        {
            get
            {
                // Builds the file name from the subject's ticket code and this row's key. For
                // example, ticket "T1" with key 42 gives "T1_42.jpg". Before insert, the key is
                // still 0, giving "T1_0.jpg". OrderPackage, SubjectOrder and Subject must all be
                // non-null.
                return OrderPackage.SubjectOrder.Subject.TicketCode + "_" + OrderProductID + ".jpg";
            }
        }


        internal string NordaTiaProductPkPadded
        {
            get
            {
                // Formats the key through ZeroPad with a width of 8.
                return ExtensionUtility.ZeroPad(NordaTiaProductPk, 8);
            }
        }

        private System.Guid _orderPackageGuid;
        internal System.Guid OrderPackageGuid
        {
            get
            {
                return _orderPackageGuid;
            }
            // Every assignment generates a new OrderProductGuid and copies it to each node and
            // option currently in the sets, so setting the property twice gives the children a
            // different GUID each time. Children added afterwards do not receive it.
            set
            {
                _orderPackageGuid = value;
                OrderProductGuid = Guid.NewGuid();
                foreach (OrderProductNode orderProductNode in OrderProductNodes)
                {
                    orderProductNode.OrderProductGuid = OrderProductGuid;
                }
                foreach (OrderProductOption orderProductOption in OrderProductOptions)
                {
                    orderProductOption.OrderProductGuid = OrderProductGuid;
                }
            }
        }

        internal Guid OrderProductGuid { get; private set; }



        #endregion Non-colume

        /// <summary>
        /// Copies the column values but not OrderProductID, OrderPackageID or the parent reference.
        /// The clone is therefore unattached and receives its own identity on insert. Non-column
        /// members such as OrderProductLabel are not copied either.
        /// </summary>
        internal OrderProduct Clone()
        {
            OrderProduct newClone = new OrderProduct();
            newClone.NordaTiaProductPk = this.NordaTiaProductPk;
            newClone.Quantity = this.Quantity;
            newClone.GreenScreenBackground = this.GreenScreenBackground;
            newClone.Label = this.Label;
            newClone.ResourceURL = this.ResourceURL;
            // Reading OrderProductOptionList may first fill in the option group labels. Each
            // cloned child is added through the entity set, whose attach callback points it at the
            // clone.
            foreach (var orderProductOption in this.OrderProductOptionList)
            {
                var cloneopt = orderProductOption.Clone();
                newClone.OrderProductOptions.Add(cloneopt);

            }
            foreach (var orderProductNode in this.OrderProductNodeList)
            {
                var clonenode = orderProductNode.Clone();
                newClone.OrderProductNodes.Add(clonenode);
            }
            return newClone;
        }

        /// <summary>
        /// Only OrderProductResourceURL is set to p. No composition lookup takes place.
        /// </summary>
        public void UpdateProductPackageComposition(string p)
        {
            OrderProductResourceURL = p;
        }
    }
}
