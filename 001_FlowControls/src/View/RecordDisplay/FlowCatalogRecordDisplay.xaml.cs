/*
 * Shows one FlowCatalog record taken from DataContext. The control button selects the catalog, and
 * the duplicate button raises DuplicateCatalog_Click so a parent can do the copy.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;


namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for FlowCatalogRecordDisplay.xaml
    /// </summary>
    public partial class FlowCatalogRecordDisplay : UserControl
    {
        #region Properties ///////////////////////////////////////////////////
        /// <summary>
        /// Null whenever DataContext is not a FlowCatalog, so callers check it before use.
        /// </summary>
        public FlowCatalog AssignedFlowCatalog
        {
            get{ return DataContext as FlowCatalog; }
        }
        #endregion

        #region Event Handlers ///////////////////////////////////////////////////

        private void ControlButton_Click(object sender, RoutedEventArgs e)
        {
            if (AssignedFlowCatalog != null)
                AssignedFlowCatalog.Select();
        }

        /// <summary>
        /// The empty default delegate lets the event be raised without a null check. The event
        /// argument can carry null when DataContext is not a FlowCatalog.
        /// </summary>
        public event EventHandler<EventArgs<FlowCatalog>> DuplicateCatalog_Click = delegate { };
        #endregion

        #region Constructor ///////////////////////////////////////////////////
        public FlowCatalogRecordDisplay()
        {
            this.InitializeComponent();
        }


        private void btnDuplicateCatalog_Click(object sender, RoutedEventArgs e)
        {
            DuplicateCatalog_Click(this,new EventArgs<FlowCatalog>(DataContext as FlowCatalog));
        }
        #endregion

    }
}
