using System.Windows;
using System.Windows.Controls;

using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for NordaTiaCatalogRecordDisplay.xaml
    /// </summary>
    public partial class NordaTiaCatalogRecordDisplay : UserControl
    {
        /// <summary>
        /// Returns null when the DataContext is not a FlowCatalog.
        /// </summary>
        public FlowCatalog AssignedFlowCatalog
        {
            get
            {
                return DataContext as FlowCatalog;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NordaTiaCatalogRecordDisplay"/> class.
        /// </summary>
        public NordaTiaCatalogRecordDisplay()
        {
            InitializeComponent();
        }
    }
}
