/*
 * Maps one node of a product (a typed area with size and position) to the database with LINQ to
 * SQL and raises change notifications for each field. The foreign key to the owning product is
 * kept in step with the loaded product entity through the association setter. Two constructors
 * build a node from an XML element or a JSON object. Each first attaches the node to its product,
 * then copies id, label and resource. It then converts the type string into
 * NordaTiaProductNodeType, which is stored as an int.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Flow.Schema.LinqModel.DataContext;
using System.Xml.Linq;
using Flow.Lib.Helpers.NordaTia;
using NetServ.Net.Json;
using System.Windows.Threading;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// Table-mapped entity; the properties marked as columns are what LINQ to SQL reads and writes.
    /// </summary>
    [Table]
    public class NordaTiaProductNode : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region property changed info
        /// <summary>
        /// One shared instance with an empty property name is sent for every PropertyChanging
        /// event.
        /// </summary>
        private static global::System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new global::System.ComponentModel.PropertyChangingEventArgs(String.Empty);
        #endregion

        private int _NordaTiaProductNodeID;
        private int _NordaTiaProductID;
        private int _PrimaryKey;
        private string _Label;
        private int _Type;
        private double? _Width;
        private double? _Height;
        private double? _X;
        private double? _Y;
        private string _ResourceURL;
        /// <summary>
        /// Reference to the owning product; while it holds a loaded or assigned value,
        /// NordaTiaProductID can't be set directly.
        /// </summary>
        private EntityRef<NordaTiaProduct> _NordaTiaProduct;

        public NordaTiaProductNode()
        {
            this._NordaTiaProduct = default(EntityRef<NordaTiaProduct>);
        }

        /// <summary>
        /// Database identity, generated on insert and read back by AutoSync.OnInsert; 0 until the
        /// row is inserted.
        /// </summary>
        [Column(Storage = "_NordaTiaProductNodeID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int NordaTiaProductNodeID
        {
            get
            {
                return this._NordaTiaProductNodeID;
            }
            set
            {
                // Every setter raises its events only when the value changes.
                if (this._NordaTiaProductNodeID != value)
                {
                    this.SendPropertyChanging();
                    this._NordaTiaProductNodeID = value;
                    this.SendPropertyChanged("NordaTiaProductNodeID");
                }
            }
        }

        [Column(Storage = "_NordaTiaProductID", DbType = "Int NOT NULL")]
        public int NordaTiaProductID
        {
            get
            {
                return this._NordaTiaProductID;
            }
            set
            {
                if (this._NordaTiaProductID != value)
                {
                    // The ID can't be changed while a product entity is loaded or assigned. Change
                    // the NordaTiaProduct property instead so the key and reference stay
                    // consistent.
                    if (this._NordaTiaProduct.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._NordaTiaProductID = value;
                    this.SendPropertyChanged("NordaTiaProductID");
                }
            }
        }

        /// <summary>
        /// Holds the id from the source listing or JSON, separate from the database identity.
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
        /// Nullable here, unlike the product group's Label.
        /// </summary>
        [Column(Storage = "_Label", DbType = "NVarChar(128)")]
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

        /// <summary>
        /// Stores a NordaTiaProductNodeType as int; NodeType casts it back.
        /// </summary>
        [Column(Storage = "_Type", DbType = "Int NOT NULL")]
        public int Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                if (this._Type != value)
                {
                    this.SendPropertyChanging();
                    this._Type = value;
                    this.SendPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Width, height and position are nullable: the XML constructor leaves them null when the
        /// matching attribute is missing.
        /// </summary>
        [Column(Storage = "_Width", DbType = "Float")]
        public double? Width
        {
            get
            {
                return this._Width;
            }
            set
            {
                if (this._Width != value)
                {
                    this.SendPropertyChanging();
                    this._Width = value;
                    this.SendPropertyChanged("Width");
                }
            }
        }

        [Column(Storage = "_Height", DbType = "Float")]
        public double? Height
        {
            get
            {
                return this._Height;
            }
            set
            {
                if (this._Height != value)
                {
                    this.SendPropertyChanging();
                    this._Height = value;
                    this.SendPropertyChanged("Height");
                }
            }
        }

        [Column(Storage = "_X", DbType = "Float")]
        public double? X
        {
            get
            {
                return this._X;
            }
            set
            {
                if (this._X != value)
                {
                    this.SendPropertyChanging();
                    this._X = value;
                    this.SendPropertyChanged("X");
                }
            }
        }

        [Column(Storage = "_Y", DbType = "Float")]
        public double? Y
        {
            get
            {
                return this._Y;
            }
            set
            {
                if (this._Y != value)
                {
                    this.SendPropertyChanging();
                    this._Y = value;
                    this.SendPropertyChanged("Y");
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
        /// Foreign-key association to the product; the setter keeps the product's
        /// NordaTiaProductNodes and the key field consistent.
        /// </summary>
        [Association(Name = "NordaTiaProduct_NordaTiaProductNode", Storage = "_NordaTiaProduct", ThisKey = "NordaTiaProductID", OtherKey = "NordaTiaProductID", IsForeignKey = true)]
        public NordaTiaProduct NordaTiaProduct
        {
            get
            {
                return this._NordaTiaProduct.Entity;
            }
            set
            {
                NordaTiaProduct previousValue = this._NordaTiaProduct.Entity;
                // The second test lets the first assignment run even when the value is unchanged,
                // for example null before any load.
                if (previousValue != value || this._NordaTiaProduct.HasLoadedOrAssignedValue == false)
                {
                    this.SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // The reference is cleared before removal so that, if the old product's
                        // collection sets this property back to null, previousValue is already
                        // null and the removal isn't repeated.
                        this._NordaTiaProduct.Entity = null;
                        previousValue.NordaTiaProductNodes.Remove(this);
                    }
                    this._NordaTiaProduct.Entity = value;
                    if (value != null)
                    {
                        value.NordaTiaProductNodes.Add(this);
                        // The key field is written directly because the NordaTiaProductID setter
                        // would throw now that a product is assigned; a null product resets it to
                        // 0.
                        this._NordaTiaProductID = value.NordaTiaProductID;
                    }
                    else
                    {
                        this._NordaTiaProductID = default(int);
                    }
                    this.SendPropertyChanged("NordaTiaProduct");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before every field change so LINQ to SQL change tracking and other subscribers
        /// can react.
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
        /// Casting an int that matches no enum member yields an unnamed enum value rather than an
        /// exception.
        /// </summary>
        public NordaTiaProductNodeType NodeType { get { return (NordaTiaProductNodeType)Type; } }

        public NordaTiaProductNode(XElement productNodeDef, NordaTiaProduct parentProduct)
            : this()
        {
            // The product is set first so the node joins the product's NordaTiaProductNodes
            // before its fields are filled in.
            this.NordaTiaProduct = parentProduct;
            // The listing read from the XML element supplies PrimaryKey, Label and ResourceURL.
            NordaTiaCatalogListing this_NordaTiaCatalogListing = NordaTiaUtility.ReadCatalogListing(productNodeDef);

            PrimaryKey = this_NordaTiaCatalogListing.PrimaryKey;
            Label = this_NordaTiaCatalogListing.Label;
            ResourceURL = this_NordaTiaCatalogListing.ResourceURL;

            // A missing type attribute makes .Value throw; the match is case-sensitive, so "Image"
            // maps to Unknown.
            switch (productNodeDef.Attribute("type").Value)
            {
                case "image":
                    Type = (int)NordaTiaProductNodeType.Image;
                    break;
                case "text":
                    Type = (int)NordaTiaProductNodeType.Text;
                    break;
                case "hidden":
                    Type = (int)NordaTiaProductNodeType.Hidden;
                    break;
                default:
                    Type = (int)NordaTiaProductNodeType.Unknown;
                    break;
            }

            // The explicit XAttribute conversion yields null for a missing attribute and otherwise
            // parses the text with XmlConvert, independent of the current culture.
            Width = (double?)productNodeDef.Attribute("w");
            Height = (double?)productNodeDef.Attribute("h");
            X = (double?)productNodeDef.Attribute("x");
            Y = (double?)productNodeDef.Attribute("y");
        }

        
        public NordaTiaProductNode(JsonObject productNodeDef, NordaTiaProduct parentProduct) : this()
        {
            // As in the XML constructor, the node joins the product's NordaTiaProductNodes before
            // its fields are set.
            this.NordaTiaProduct = parentProduct;

            // All seven keys are read without a presence check, unlike the optional width and
            // height handling in ProcessProductGroup.
            PrimaryKey = Convert.ToInt32(((JsonNumber)productNodeDef["id"]).Value);
            Label = ((JsonString)productNodeDef["name"]).Value;
            ResourceURL = ((JsonString)productNodeDef["resource"]).Value;

            // Unlike the XML path, width, height and position always receive a number here, never
            // null.
            Width = Convert.ToDouble(((JsonNumber)productNodeDef["width"]).Value);
            Height = Convert.ToDouble(((JsonNumber)productNodeDef["height"]).Value);
            X = Convert.ToDouble(((JsonNumber)productNodeDef["x"]).Value);
            Y = Convert.ToDouble(((JsonNumber)productNodeDef["y"]).Value);

            // Same case-sensitive mapping as the XML constructor; any other string becomes
            // Unknown.
            switch (Convert.ToString(((JsonString)productNodeDef["type"]).Value))
            {
                case "image":
                    Type = (int)NordaTiaProductNodeType.Image;
                    break;
                case "text":
                    Type = (int)NordaTiaProductNodeType.Text;
                    break;
                case "hidden":
                    Type = (int)NordaTiaProductNodeType.Hidden;
                    break;
                default:
                    Type = (int)NordaTiaProductNodeType.Unknown;
                    break;
            }
        }
    }
}
