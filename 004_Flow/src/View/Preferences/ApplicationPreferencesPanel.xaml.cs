/*
 * Lets the user choose folder paths for the application preferences and fills the master list of
 * pulled IQ orders from the loaded project. Each folder handler opens a folder dialog at
 * LastBrowsedFolder. On a non-empty choice it writes the path to one preference, shows it in the
 * matching text box and stores it as LastBrowsedFolder, so the next dialog opens there. The new
 * paths are written out only when btnSave_Click calls SavePreferences. FlowController must be set
 * before any handler runs, since every handler reaches the data context through it.
 */
using Flow.Controller.Preferences;
using Flow.Lib;
using Flow.Lib.Preferences;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Flow.Schema.LinqModel.DataContext;
using System.Windows.Controls;
using Flow.Controller;
using Flow.View.Project.ProjectTemplate.Base;
using Flow.Controls;
using Flow.View.Dialogs;
using Label = System.Windows.Controls.Label;

namespace Flow.View.Preferences
{
    /// <summary>
    /// Interaction logic for ApplicationPreferencesPanel.xaml
    /// </summary>
    public partial class ApplicationPreferencesPanel : ProjectTemplatePanelBase
    {
        /// <summary>
        /// One logger for all instances. The folder handlers log exceptions here and do not
        /// rethrow, so a failed pick leaves the panel open.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private NotificationProgressInfo _notificationInfo;
        public PreferencesController PreferencesController { get; set; }
        public FlowController FlowController { get; set; }
        /// <summary>
        /// Read again on each access, so it always gives the manager of the data context the
        /// controller holds at that moment.
        /// </summary>
        private PreferenceManager PreferenceManager => this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager;
        private ApplicationPreferences ApplicationPreferences => this.PreferenceManager.Application;
        public ApplicationPreferencesPanel()
        {
            this.InitializeComponent();
        }
        private void btnSelectFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // A null or empty result, as from a cancelled dialog, returns at once and leaves
                // every preference and the text box unchanged.
                string str = DialogUtility.SelectFolder(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Project Directory");
                if (string.IsNullOrEmpty(str))
                    return;
                // The preference is set before the text box and LastBrowsedFolder. An exception
                // partway through leaves the steps already done in place.
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory = str;
                this.txtProjectDir.Text = str;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = str;
            }
            catch (Exception ex)
            {
                ApplicationPreferencesPanel.logger.ErrorException("Exception occurred.", ex);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves every preference change the folder handlers made; without this step they stay
            // in memory only.
            this.FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
        }

        private void btnSelectArchiveFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = DialogUtility.SelectFolder(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Projects Archive Directory");
                if (string.IsNullOrEmpty(str))
                    return;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectArchiveDirectory = str;
                this.txtProjectArchiveDir.Text = str;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = str;
            }
            catch (Exception ex)
            {
                ApplicationPreferencesPanel.logger.ErrorException("Exception occurred.", ex);
            }
        }

        private void btnUpdatePulledIQOrders_Click(object sender, RoutedEventArgs e)
        {
            // The master list is filled only from the current project's online orders, so nothing
            // is done without a loaded project.
            if (this.FlowController.ProjectController.CurrentFlowProject != null)
            {
                int count = 0;
                foreach (OrderPackage allOnlineOrder in this.FlowController.ProjectController.CurrentFlowProject.AllOnlineOrders)
                {
                    // The lambda in the duplicate check captures this local copy of the order.
                    OrderPackage op = allOnlineOrder;
                    // An order is skipped when a row with the same IQOrderID already exists. Each
                    // insert is submitted at once, so a repeated ID later in the same list finds
                    // the row just added and is skipped too.
                    if (!this.FlowController.ProjectController.FlowMasterDataContext.PulledIQOrders.Any<PulledIQOrder>(o => o.IQOrderID == op.IQOrderID))
                    {
                        // Counts only the new rows. For example, five online orders of which two
                        // are already listed give a count of 3.
                        ++count;
                        PulledIQOrder pulledIqOrder = new PulledIQOrder();
                        pulledIqOrder.IQOrderID = op.IQOrderID;
                        pulledIqOrder.IQOrderDate = op.IQOrderDate;
                        // Links each new row to the current project by its GUID.
                        pulledIqOrder.FlowProjectGuid = new System.Guid?(this.FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid);
                        this.FlowController.ProjectController.FlowMasterDataContext.PulledIQOrders.InsertOnSubmit(pulledIqOrder);
                        // Submitting inside the loop saves each row as it is added, and later
                        // duplicate checks can see it.
                        this.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    }
                }
                // The count is shown even when it is 0. Only an OK button is offered.
                new FlowMessageBox("Master IQ Pulled Order List", count.ToString() + " Items have been added to the Master IQ Pulled Order List")
                {
                    CancelButtonVisible = false
                }.ShowDialog();
            }
            else
            {
                // With no project loaded, the user is only told why nothing happened and no data
                // is touched.
                new FlowMessageBox("No Project Loaded", "You can not update the master IQ pulled order list until you load a project")
                {
                    CancelButtonVisible = false
                }.ShowDialog();
            }
        }

        private void btnSelectNetworkProjectsFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as the project folder picker, but the path goes to
                // NetworkProjectsDirectory.
                string str = DialogUtility.SelectFolder(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Network Projects Directory");
                if (string.IsNullOrEmpty(str))
                    return;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.NetworkProjectsDirectory = str;
                this.txtNetworkProjectDir.Text = str;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = str;
            }
            catch (Exception ex)
            {
                ApplicationPreferencesPanel.logger.ErrorException("Exception occurred.", ex);
            }
        }

        private void btnSelectLabOrderQueueFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern; the chosen path becomes LabOrderQueueDirectory.
                string str = DialogUtility.SelectFolder(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Lab Order Queue Directory");
                if (string.IsNullOrEmpty(str))
                    return;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory = str;
                this.txtLabOrderQueueDir.Text = str;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = str;
            }
            catch (Exception ex)
            {
                ApplicationPreferencesPanel.logger.ErrorException("Exception occurred.", ex);
            }
        }

        private void btnSelectMergeArchiveFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern, but the chosen path goes to FlowServerMergedPafBackupLocation and
                // is shown in txtMergedProjectArchiveDir.
                string str = DialogUtility.SelectFolder(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Merge Projects Archive Directory");
                if (string.IsNullOrEmpty(str))
                    return;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.FlowServerMergedPafBackupLocation = str;
                this.txtMergedProjectArchiveDir.Text = str;
                this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = str;
            }
            catch (Exception ex)
            {
                ApplicationPreferencesPanel.logger.ErrorException("Exception occurred.", ex);
            }
        }
    }
}
