/*
 * Builds control_FlowCatalogOption rows from FlowCatalogOption objects by copying values into the
 * column-mapped properties of the designer half. Each setter raises PropertyChanging and
 * PropertyChanged only when the value actually differs.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="control_FlowCatalogOption")]
    public partial class Control_FlowCatalogOption : INotifyPropertyChanging, INotifyPropertyChanged
    {

        #region Constructors

        public Control_FlowCatalogOption(FlowCatalogOption flowCatalogOption, FlowProject flowProject)
            : this()
        {
            // FlowCatalogOptionGuid and IQPrimaryKey are nullable on the source, and .Value throws
            // InvalidOperationException when either is null, so both must be set before calling.
            this.FlowCatalogOptionGuid = flowCatalogOption.FlowCatalogOptionGuid.Value;
            this.Map = flowCatalogOption.Map;
            this.Price = flowCatalogOption.Price;
            this.Taxed = flowCatalogOption.Taxed;
            this.IQPrimaryKey = flowCatalogOption.IQPrimaryKey;
            // NordaTiaCatalogOptionPrimaryKey takes the same number as IQPrimaryKey: a source
            // IQPrimaryKey of 42 stores 42 in both columns.
            this.NordaTiaCatalogOptionPrimaryKey = flowCatalogOption.IQPrimaryKey.Value;
        }

        public Control_FlowCatalogOption(FlowCatalogOption flowCatalogOption)
            : this()
        {
            this.FlowCatalogOptionGuid = flowCatalogOption.FlowCatalogOptionGuid.Value;
            this.Map = flowCatalogOption.Map;
            this.Price = flowCatalogOption.Price;
            this.Taxed = flowCatalogOption.Taxed;
            this.IQPrimaryKey = flowCatalogOption.IQPrimaryKey;
            this.NordaTiaCatalogOptionPrimaryKey = flowCatalogOption.IQPrimaryKey.Value;
        }

        /// <summary>
        /// LINQ to SQL needs this parameterless constructor to materialize rows, and the other
        /// constructors chain to it.
        /// </summary>
        public Control_FlowCatalogOption()
        {

        }

        #endregion

    }
}
