/*
 * Connects the edit screen's dock panel to its content controller and to the application's
 * FlowController. Main must run once before anything else: it stores the FlowController and panel,
 * hands the project controller to EditContentController, subscribes button, image-list and
 * order-entry events, applies permissions and builds the barcode detector from the current
 * project's scan settings. After that, UI events are forwarded to FlowController actions and
 * order-entry requests switch tabs. DetectScan passes text the detector recognises as a barcode on
 * to EditContentController.
 */
using System.Windows;
using Flow.Lib.Helpers.BarcodeScan;
using Xceed.Wpf.DataGrid.Views;
using NLog;
using Flow.View.Edit;

namespace Flow.Controller.Edit
{
    /// <summary>
    /// This class should handle orchestrating between the GUI and the subcomponet controllers.
    /// </summary>
    public class EditController
    {
        /// <summary>
        /// A single logger shared by every instance records button clicks and the closing of order
        /// entry.
        /// </summary>
        static Logger logger = LogManager.GetCurrentClassLogger();

        private EditDockPanel EditDockPanel { get; set; }
        private OrganizationEditController OrganizationEditController { get; set; }
        private EditContentController EditContentController { get; set; }
        /// <summary>
        /// Assigned only in Main. CheckPermissions and every event handler read it, so they throw
        /// if Main has not run.
        /// </summary>
        internal FlowController FlowController { get; private set; }
        /// <summary>
        /// Null until Main builds it from the current project's scan start sequence, end sequence
        /// and value length, so DetectScan needs Main to have run first.
        /// </summary>
        public BarcodeScanDetector BarcodeScanDetector { get; private set; }

        /// <summary>
        /// Only stores the sub-controllers; the panel and FlowController arrive later through Main.
        /// </summary>
        public EditController(OrganizationEditController oc, EditContentController ecc)
        {
            OrganizationEditController = oc;
            EditContentController = ecc;           
        }

        /// <summary>
        /// This is the start up function which passes the GUI display control to the 
        /// specific sub components.
        /// </summary>
        /// <param name="pnl">The display panel that this controller starts off with.</param>
        public void Main(EditDockPanel pnl, FlowController flowController)
        {
            // Stored first because CheckPermissions below and every handler wired here read
            // FlowController.
            FlowController = flowController;
            // The content controller receives the project controller before its own Main runs, and
            // it also listens for that controller's property changes.
            EditContentController.ProjectController = FlowController.ProjectController;
            flowController.ProjectController.PropertyChanged += EditContentController.ProjectController_PropertyChanged;

            EditDockPanel = pnl;
            EditDockPanel.EditController = this;

            // Runs before the handlers below subscribe to controls on the same content panel.
            EditContentController.Main(EditDockPanel.EditContentPanel);

            EditDockPanel.EditContentPanel.ImportDataButton.Click += ImportDataButton_Click;
            EditDockPanel.EditContentPanel.SubjectListEditPanel.SubjectImageList.OpenAdjustmentsInvoked += SubjectImageList_OpenAdjustmentsInvoked;
            EditDockPanel.EditContentPanel.SubjectEditPanel.SubjectImageList.OpenAdjustmentsInvoked += SubjectImageList_OpenAdjustmentsInvoked;
            EditDockPanel.EditContentPanel.buttonAdjustImagesCurrentView.Click += buttonAdjustImagesCurrentView_Click;

            // The list view and the single-subject view both open order entry the same way, and
            // both ignore the event arguments.
            EditDockPanel.EditContentPanel.SubjectListEditPanel.OrderEntryInvoked += (a, b) => DisplayOrderEntry();
            EditDockPanel.EditContentPanel.SubjectEditPanel.OrderEntryInvoked += (a, b) => DisplayOrderEntry();

            CheckPermissions(EditDockPanel);

            // The scan settings are read from the project current at this moment, and nothing else
            // in this class rebuilds the detector.
            BarcodeScanDetector = new BarcodeScanDetector(flowController.ProjectController.CurrentFlowProject.BarcodeScanInitSequence, flowController.ProjectController.CurrentFlowProject.BarcodeScanTermSequence, flowController.ProjectController.CurrentFlowProject.BarcodeScanValueLength);

            EditContentController.EditOrderEntryPanel.OrderEntryPanel.CloseOrderEntryRequested += OrderEntryPanel_CloseOrderEntryRequested;

        }

        /// <summary>
        /// Returns the user to the first tab, while the order-entry tab itself stays visible.
        /// </summary>
        private void OrderEntryPanel_CloseOrderEntryRequested(object sender, RoutedEventArgs e) {
            EditDockPanel.EditContentPanel.EditContentTabControl.SelectedIndex = 0; //Switch to the subject list tab
            logger.Info("Closed Order Entry");
        }

        private void CheckPermissions(EditDockPanel edp)
        {
            // The subject grid is editable only when all three permissions (modify, add and
            // delete) are granted, and any one missing makes it read-only. For example, a user who
            // may modify and add but not delete gets a read-only grid.
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanModifySubjectData
                && FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanAddSubjects
                && FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanDeleteSubjects)
            {
                edp.EditContentPanel.SubjectListEditPanel.SubjectListDataGrid.ReadOnly = false;
            }
            else
            {
                edp.EditContentPanel.SubjectListEditPanel.SubjectListDataGrid.ReadOnly = true;
            }
        }

        private void buttonAdjustImagesCurrentView_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Adjust Images Current View button");
            FlowController.ImageAdjustmentsCurrentView();
        }

        /// <summary>
        /// Opens adjustments for the single image carried in the event data, whichever of the two
        /// image lists raised it.
        /// </summary>
        private void SubjectImageList_OpenAdjustmentsInvoked(object sender, Lib.Helpers.EventArgs<Schema.LinqModel.DataContext.SubjectImage> e)
        {
            FlowController.ImageAdjustmentsCurrentRecord(e.Data);
        }

        private void ImportDataButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Import Data button");
            FlowController.DataImport();
        }

        /// <summary>
        /// Does nothing for a project without subjects. Otherwise it reveals the order-entry tab if
        /// it is collapsed, where nothing here hides it again, and then selects tab index 4.
        /// </summary>
        internal void DisplayOrderEntry() {
            if (FlowController.ProjectController.CurrentFlowProject.HasSubjects) {
                if (EditDockPanel.EditContentPanel.OrderEntryTabItem.Visibility == Visibility.Collapsed) {
                    EditDockPanel.EditContentPanel.OrderEntryTabItem.Visibility = Visibility.Visible;
                }
                EditDockPanel.EditContentPanel.EditContentTabControl.SelectedIndex = 4;
            }
        }

        //This method is how we pass the barcode text down the way until it gets into a control or as a fall back into the text-box that had focus.
        internal bool DetectScan(string scanText, bool endsWithCarriageReturn)
        {
            // Only non-empty detector output counts as a scan. The carriage-return flag is
            // forwarded unchanged with the text.
            var text = BarcodeScanDetector.DetectScan(scanText);
            var barcodeDetected = false;

            if (!string.IsNullOrEmpty(text))
            {
                EditContentController.InvokeScan(text, endsWithCarriageReturn);
                barcodeDetected = true;
            }

            return barcodeDetected; // Return this so that we can kick back control if we aren't using it.
        }

        internal void SetSearchString(string p)
        {
        }

        internal void ClearDataGridColumns()
        {
            // Removes every column of the subject list grid, reached through the content
            // controller's panel; nothing in this method adds columns back.
            EditContentController.EditContentPanel.SubjectListEditPanel.SubjectListDataGrid.Columns.Clear();
        }

        /// <summary>
        /// Does nothing while the order-entry tab is disabled.
        /// </summary>
        public void SetFocus() {
            if (EditDockPanel.EditContentPanel.OrderEntryTabItem.IsEnabled) {
                EditDockPanel.EditContentPanel.EditOrderEntryPanel.Focus(); //Needed for barcode scanner scanning so that the text goes into the text box
            }
        }
    }
}
