/*
 * Maps the control_FlowCatalog table for LINQ to SQL and builds rows of it from a FlowCatalog. The
 * FlowProject constructor copies the catalog's guid, description, code, tax rate and
 * NordaTiaCatalog key. It then queues Control_ProductPackage and Control_FlowCatalogOption rows on
 * the project's FlowProjectDataContext. The FlowCatalog constructor copies only the scalar fields
 * and queues nothing. Each column setter skips unchanged values and otherwise raises
 * PropertyChanging before the write and PropertyChanged after it, which is how the data context
 * notices edits. Queued rows reach the database only when that context submits its changes.
 */
using Flow.Lib;
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// There are no comments for Control_FlowCatalog in the schema.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "control_FlowCatalog")]
    public class Control_FlowCatalog : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty property name is reused for every PropertyChanging
        /// event, so raising it allocates nothing; listeners learn that something is about to
        /// change but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Backing field of the primary key column; LINQ to SQL identifies the row by this value.
        /// </summary>
        private global::System.Guid _FlowCatalogGuid;

        private int _NordaTiaCatalogPk;

        private string _FlowCatalogDesc;

        private string _FlowCatalogCode;

        private decimal _TaxRate;

        /// <summary>
        /// Besides filling this row, this constructor has side effects on flowProject's data
        /// context: it queues inserts there, and it may rewrite the guid of product packages in the
        /// source catalog.
        /// </summary>
        public Control_FlowCatalog(FlowProject flowProject) : this()
        {
            var fc = flowProject.FlowCatalog;

            // The five scalar values are copied once; later edits to the source catalog do not
            // flow into this object.
            this.FlowCatalogGuid = fc.FlowCatalogGuid.Value;
            this.FlowCatalogDesc = fc.FlowCatalogDesc;
            this.FlowCatalogCode = fc.FlowCatalogCode;
            this.TaxRate = fc.TaxRate;
            this.NordaTiaCatalogPk = fc.NordaTiaCatalog.PrimaryKey;
            
            // The option loop is nested inside this check, so a catalog with a null package list
            // queues neither packages nor options.
            if (fc.ProductPackageList != null)
            {
                foreach (ProductPackage productPackage in fc.ProductPackageList)
                {
                    // A package whose guid equals this parsed constant is given a freshly
                    // generated Guid on the source object itself, before it is wrapped, so the
                    // wrapper and the source carry the same new value.
                    if (productPackage.ProductPackageGuid == new Guid("00000000000000000000000000000000"))
                    {
                        productPackage.ProductPackageGuid = Guid.NewGuid();
                    }
                    // Each package is wrapped and queued with InsertOnSubmit; nothing is written
                    // until the data context submits.
                    var control_pp = new Control_ProductPackage(productPackage, flowProject);
                    flowProject.FlowProjectDataContext.Control_ProductPackages.InsertOnSubmit(control_pp);
                }

                foreach (FlowCatalogOption catOption in fc.FlowCatalogOptions)
                {
                    // An option is queued only when no row in Control_FlowCatalogOptions already
                    // has its FlowCatalogOptionGuid, so options already stored there are not added
                    // a second time.
                    if (flowProject.FlowProjectDataContext.Control_FlowCatalogOptions.Count(fco => fco.FlowCatalogOptionGuid == catOption.FlowCatalogOptionGuid) == 0)
                    {
                        Control_FlowCatalogOption control_catOption = new Control_FlowCatalogOption(catOption, flowProject);

                        flowProject.FlowProjectDataContext.Control_FlowCatalogOptions.InsertOnSubmit(control_catOption);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the same five scalar fields as the FlowProject constructor but touches no data
        /// context and queues no related rows.
        /// </summary>
        public Control_FlowCatalog(FlowCatalog flowCatalog) : this()
        {
            var fc = flowCatalog;

            this.FlowCatalogGuid = fc.FlowCatalogGuid.Value;
            this.FlowCatalogDesc = fc.FlowCatalogDesc;
            this.FlowCatalogCode = fc.FlowCatalogCode;
            this.TaxRate = fc.TaxRate;
            this.NordaTiaCatalogPk = fc.NordaTiaCatalog.PrimaryKey;
        }

        /// <summary>
        /// The parameterless constructor lets LINQ to SQL create instances when it reads rows, and
        /// both other constructors chain to it.
        /// </summary>
        public Control_FlowCatalog()
        {
        }

        /// <summary>
        /// There are no comments for Column FlowCatalogGuid in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FlowCatalogGuid", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
        public global::System.Guid FlowCatalogGuid
        {
            get
            {
                return this._FlowCatalogGuid;
            }
            set
            {
                // Assigning the current value again raises no events, so the data context does not
                // treat the row as modified.
                if ((this._FlowCatalogGuid != value))
                {
                    this.SendPropertyChanging();
                    this._FlowCatalogGuid = value;
                    this.SendPropertyChanged("FlowCatalogGuid");
                }
            }
        }

        /// <summary>
        /// There are no comments for Column NordaTiaCatalogPk in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_NordaTiaCatalogPk", DbType = "Int NOT NULL")]
        public int NordaTiaCatalogPk
        {
            get
            {
                return this._NordaTiaCatalogPk;
            }
            set
            {
                if ((this._NordaTiaCatalogPk != value))
                {
                    this.SendPropertyChanging();
                    this._NordaTiaCatalogPk = value;
                    this.SendPropertyChanged("NordaTiaCatalogPk");
                }
            }
        }

        /// <summary>
        /// There are no comments for Column FlowCatalogDesc in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FlowCatalogDesc", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string FlowCatalogDesc
        {
            get
            {
                return this._FlowCatalogDesc;
            }
            set
            {
                // The column is NOT NULL with CanBeNull false, so this value must be set before
                // the row is submitted.
                if ((this._FlowCatalogDesc != value))
                {
                    this.SendPropertyChanging();
                    this._FlowCatalogDesc = value;
                    this.SendPropertyChanged("FlowCatalogDesc");
                }
            }
        }

        /// <summary>
        /// There are no comments for Column FlowCatalogCode in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FlowCatalogCode", DbType = "NVarChar(16)")]
        public string FlowCatalogCode
        {
            get
            {
                return this._FlowCatalogCode;
            }
            // This column is nullable and holds up to 16 characters.
            set
            {
                if ((this._FlowCatalogCode != value))
                {
                    this.SendPropertyChanging();
                    this._FlowCatalogCode = value;
                    this.SendPropertyChanged("FlowCatalogCode");
                }
            }
        }

        /// <summary>
        /// There are no comments for Column TaxRate in the schema.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TaxRate", DbType = "Decimal(9,2) NOT NULL")]
        public decimal TaxRate
        {
            get
            {
                return this._TaxRate;
            }
            set
            {
                // The Decimal(9,2) column keeps two decimal places and at most seven digits before
                // the point.
                if ((this._TaxRate != value))
                {
                    this.SendPropertyChanging();
                    this._TaxRate = value;
                    this.SendPropertyChanged("TaxRate");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// LINQ to SQL listens to this event to capture a row's original values before its first
        /// modification, so it has to fire before the field is written.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// A new PropertyChangedEventArgs is built for each call, naming the property that changed
        /// for bindings and listeners.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
