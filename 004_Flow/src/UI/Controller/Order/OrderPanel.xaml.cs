/*
 * Drives the lab order screen for DefaultProject. showOrder and ApplyDefaults set the header and
 * the options, and LoadAgain fills the filter list and the package count. Submit and Save both end
 * in SendOrder, each with its own target folder. SelectedPackages reads the chosen filter text
 * back. "New Orders" means packages with no lab order ID, "All Orders" means every filtered
 * package, and "id - date" means that lab order's packages. SendOrder checks the project, builds a
 * SendLabOrderNew from the options and runs it on a worker. If it returns a numeric order ID, that
 * ID is stamped on the packages on the UI dispatcher, saved, and the filters are reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using Flow.View.Project.Base;
using NLog;

namespace Flow.UI.Controller.Order
{
    /// <summary>
    /// The lab order screen of a project: which orders to send (the new ones, all, or one sent
    /// before again), how to sort and render them, and Submit (into the lab order queue, which the
    /// uploader sends) or Save (the same order files into a folder of the user's choice). The
    /// order itself is built by SendLabOrderNew on a worker thread; the packages sent get the lab
    /// order number.
    /// </summary>
    public partial class OrderPanel : ProjectPanelBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// SelectedPackages compares the chosen text with these constants, so they must stay the
        /// same strings LoadAgain puts in the list.
        /// </summary>
        private const string NewOrders = "New Orders";
        private const string AllOrders = "All Orders";

        /// <summary>
        /// Set by the caller before showOrder and LoadAgain. While it is null, both send buttons
        /// are disabled and no packages are selected.
        /// </summary>
        public FlowProject DefaultProject { get; set; }

        public OrderPanel()
        {
            InitializeComponent();
        }

        protected override void OnSetFlowController()
        {
            // The sort lists read CurrentFlowProject from the data context.
            DataContext = ProjectController;
        }

        /// <summary>
        /// Shows the order screen for DefaultProject.
        /// </summary>
        public void showOrder()
        {
            txtProjectName.Text = DefaultProject == null ? "" : DefaultProject.FlowProjectName;
            btnSubmitOrder.IsEnabled = DefaultProject != null;
            btnSaveOrder.IsEnabled = DefaultProject != null;
        }

        /// <summary>
        /// Render and crop choices start from the export preferences.
        /// </summary>
        public void ApplyDefaults()
        {
            var app = FlowMasterDataContext.PreferenceManager.Application;
            chkRenderGreenScreen.IsChecked = app.ExportRenderGreenScreen;
            chkApplyCrop.IsChecked = app.ExportApplyCrops;
            // PDF reports always start ticked and the last three options always start unticked,
            // whatever was chosen before.
            chkPdfReports.IsChecked = true;
            chkIncludeAllSubjects.IsChecked = false;
            chkUseOriginalFileNames.IsChecked = false;
            chkQACheck.IsChecked = false;
        }

        /// <summary>
        /// Reloads the order choices: new orders, all orders, and each lab order sent before.
        /// </summary>
        public void LoadAgain()
        {
            List<string> filters = new List<string> { NewOrders, AllOrders };
            if (DefaultProject != null)
            {
                // Refreshes FilteredOrderPackages before both the grouping below and
                // SelectedPackages read it.
                DefaultProject.FlowProjectDataContext.UpdateFilteredOrderPackages();
                // Gives one entry per lab order ID, labelled with its latest date. For example, ID
                // 1042 with packages sent on two days appears once, with the later date.
                filters.AddRange(DefaultProject.FlowProjectDataContext.FilteredOrderPackages
                    .Where(p => p.LabOrderID != null)
                    .GroupBy(p => p.LabOrderID)
                    .Select(g => g.Key + " - " + g.Max(p => p.LabOrderDate)));
            }
            cmbOrderFilter.ItemsSource = filters;
            // Index 0 is the "New Orders" entry, so every reload goes back to the unsent packages.
            cmbOrderFilter.SelectedIndex = 0;
            // Set directly here because on the first load the selection handler is not yet
            // attached.
            txtOrderCount.Text = SelectedPackages().Count + " package(s) to send";
            // Removing before adding keeps exactly one subscription no matter how often LoadAgain
            // runs.
            cmbOrderFilter.SelectionChanged -= cmbOrderFilter_SelectionChanged;
            cmbOrderFilter.SelectionChanged += cmbOrderFilter_SelectionChanged;
        }

        private void cmbOrderFilter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            txtOrderCount.Text = SelectedPackages().Count + " package(s) to send";
        }

        /// <summary>
        /// The packages the chosen filter names.
        /// </summary>
        private List<OrderPackage> SelectedPackages()
        {
            if (DefaultProject == null)
                return new List<OrderPackage>();
            List<OrderPackage> all = DefaultProject.FlowProjectDataContext.FilteredOrderPackages.ToList();
            string filter = cmbOrderFilter.SelectedItem as string;
            if (filter == AllOrders)
                return all;
            // Only past-order entries contain " - ". The ID is the text before its first " - " and
            // is compared with LabOrderID as text, so "1042 - ..." keeps the packages whose
            // LabOrderID is 1042.
            if (filter != null && filter.Contains(" - "))
            {
                string id = filter.Substring(0, filter.IndexOf(" - ", StringComparison.Ordinal));
                return all.Where(p => p.LabOrderID != null && p.LabOrderID.ToString() == id).ToList();
            }
            // No selection also ends here, giving the unsent packages.
            return all.Where(p => p.LabOrderID == null).ToList();
        }

        private void btnSubmitOrder_Click(object sender, RoutedEventArgs e)
        {
            SendOrder(FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory);
        }

        private void btnSaveOrder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "Save the order to";
            // Cancelling the folder dialog sends nothing.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                SendOrder(dlg.SelectedPath);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            FlowController.Project();
        }

        private void SendOrder(string saveOrderPath)
        {
            FlowProject flowProject = DefaultProject;
            if (flowProject == null)
                return;
            // Incomplete products or missing images stop the order and open capture instead; no
            // message is shown here.
            if (flowProject.HasIncompleteProducts || flowProject.HasMissingImages)
            {
                ProjectController.OpenCapture();
                return;
            }
            // Read on the UI thread before the worker starts, since it reads the combo box.
            List<OrderPackage> packages = SelectedPackages();
            if (packages.Count == 0)
            {
                new FlowMessageBox("Submit Order", "There are no orders to submit.") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            // Creates any missing parent folders as well and does nothing if the folder already
            // exists.
            System.IO.Directory.CreateDirectory(saveOrderPath);

            SendLabOrderNew sender = new SendLabOrderNew(flowProject, FlowController);
            sender.SaveOrderPath = saveOrderPath;
            sender.SortField1 = SubmitOrderSortControl.SortField1;
            sender.SortField2 = SubmitOrderSortControl.SortField2;
            sender.IncludeAllSubjectsAndImages = chkIncludeAllSubjects.IsChecked == true;
            sender.RenderGreenScreen = chkRenderGreenScreen.IsChecked == true;
            sender.ApplyCrop = chkApplyCrop.IsChecked == true;
            sender.doPDFReports = chkPdfReports.IsChecked == true;
            sender.UseOriginalFileNames = chkUseOriginalFileNames.IsChecked == true;
            sender.QACheck = chkQACheck.IsChecked == true;

            logger.Info("Submitting {0} package(s) of {1} to {2}", packages.Count, flowProject.FlowProjectName, saveOrderPath);
            FlowBackgroundWorkerManager.RunWorker((s, args) =>
            {
                // The result is used only if it parses as an integer; otherwise no package gets an
                // ID and the filter list is not reloaded.
                string orderID = sender.SendOrder(packages, null);
                int labOrderID;
                if (!String.IsNullOrEmpty(orderID) && int.TryParse(orderID, out labOrderID))
                {
                    // Changing packages, saving and LoadAgain all touch data and controls owned by
                    // the UI thread, so they run through the main dispatcher, and Invoke waits for
                    // them to finish.
                    flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Only packages without an ID get the new one, so sending a past order
                        // again keeps its original ID and date.
                        foreach (OrderPackage package in packages.Where(p => p.LabOrderID == null))
                        {
                            package.LabOrderID = labOrderID;
                            package.LabOrderDate = DateTime.Now;
                        }
                        flowProject.FlowProjectDataContext.SubmitChanges();
                        LoadAgain();
                    }));
                }
            });
        }
    }
}
