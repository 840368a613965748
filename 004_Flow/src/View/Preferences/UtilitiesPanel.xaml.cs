/*
 * Runs the maintenance tools on the preferences utilities panel, for the loaded project and for a
 * chosen database file. The tools clear orders, refresh EXIF orientation and packages, batch
 * archive projects, and delete subjects that have no name. They also flag yearbook poses, repair a
 * SQL Server Compact file, and report duplicate or unreferenced images. Most tools work in two
 * steps: the first button disables itself and shows a confirm panel, and the confirm or cancel
 * handler enables the button again and hides the panel. Long jobs go through
 * FlowBackgroundWorkerManager.RunWorker with a work method and a completion method, and both read
 * the shared progressInfo field. Changes to the project are written with
 * FlowProjectDataContext.SubmitChanges, while the repair tool runs SQL directly against the
 * selected file.
 */
namespace Flow.View.Preferences
{
    using Flow.Controller.Preferences;
    using Flow.Lib;
    using Flow.Lib.Helpers;
    using Flow.Lib.Preferences;
    using Flow.Schema.LinqModel.DataContext;
    using Flow.View.Dialogs;
    using Flow.View.Project.ProjectTemplate.Base;
    using Microsoft.Win32;
    using NLog;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;

    using Path = System.IO.Path;
    using System.Collections.Generic;
    /// <summary>
    /// Interaction logic for UtilitiesPanel.xaml
    /// </summary>
    public partial class UtilitiesPanel : ProjectTemplatePanelBase
    {
        /// <summary>
        /// Shared progress notifier for the background jobs. Each confirm handler assigns a new
        /// instance here before calling RunWorker, because the work and completion methods read
        /// this field rather than taking it as an argument.
        /// </summary>
        NotificationProgressInfo progressInfo;
        /// <summary>
        /// Path of the .sdf file picked in btnBrowse_Click. The repair tool treats an empty value
        /// as no database chosen.
        /// </summary>
        protected String file = "";
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public UtilitiesPanel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Neither property is set in this class. The handlers that touch project or master data
        /// reach it through FlowController, so FlowController must be assigned before those buttons
        /// are used.
        /// </summary>
        public Flow.Controller.Preferences.PreferencesController PreferencesController { get; set; }
        public Flow.Controller.FlowController FlowController { get; set; }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Save Preferences button");
            FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
        }

        /// <summary>
        /// First step of the clear-orders confirmation. The button stays disabled until the confirm
        /// or cancel handler enables it again.
        /// </summary>
        private void btnClearAllOrders_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Clear All Orders button");
            this.btnClearAllOrders.IsEnabled = false;
            this.pnlConfirmClearAllOrders.Visibility = Visibility.Visible;
        }

        private void btnConfirmClearAllOrders_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Confirm All Clear All Orders button");
            // With no project loaded, the handler tells the user, restores the button and panel,
            // and stops before any order is touched.
            if (FlowController.ProjectController == null || FlowController.ProjectController.CurrentFlowProject == null)
            {
                logger.Info("Not clearing orders because a project is not loaded");
                new FlowMessageBox("Cannot Clear Orders", "Orders could not be cleared because no project is loaded.") {CancelButtonVisible = false }.ShowDialog();

                this.btnClearAllOrders.IsEnabled = true;
                this.pnlConfirmClearAllOrders.Visibility = Visibility.Hidden;
                return;
            }

            // Kept local rather than in the field, because this job runs synchronously on the
            // calling thread and no worker needs to read it.
            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Clearing All Orders", "Clearing all orders...");
            progressInfo.Display(true);
            // The selected subject is saved here so it can be made current again after orders are
            // cleared and incomplete-product flags are refreshed.
            Subject currentSubject = ((FlowObservableCollection<Subject>)FlowController.ProjectController.CurrentFlowProject.SubjectList).CurrentItem;
            // IsChecked is a nullable bool, so comparing with true treats both unchecked and
            // indeterminate as false for each order kind.
            FlowController.ProjectController.CurrentFlowProject.ClearAllOrders(this.chkClearManualOrders.IsChecked == true, this.chkClearOnlineOrders.IsChecked == true);
            this.btnClearAllOrders.IsEnabled = true;
            this.pnlConfirmClearAllOrders.Visibility = Visibility.Hidden;

            // Recomputes the incomplete-product state now that orders are gone. The subject saved
            // earlier is then set back as the current item.
            FlowController.ProjectController.CurrentFlowProject.RefreshHasIncompleteProducts();

            ((FlowObservableCollection<Subject>)FlowController.ProjectController.CurrentFlowProject.SubjectList).CurrentItem = currentSubject;

            progressInfo.Complete("Done clearing all orders.");
            logger.Info("Done clearing all orders");
        }

        private void btnCancelClearAllOrders_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Clear All Orders button");
            this.btnClearAllOrders.IsEnabled = true;
            this.pnlConfirmClearAllOrders.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the EXIF refresh confirmation. The button stays disabled until cancel, the
        /// no-project path or RefreshExif_Completed enables it again.
        /// </summary>
        private void btnRefreshExif_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Refresh Exif Data button");
            this.btnRefreshExif.IsEnabled = false;
            this.pnlConfirmExifRefresh.Visibility = Visibility.Visible;
        }
        private void btnCancelExifRefresh_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Refresh Exif Data button");
            this.btnRefreshExif.IsEnabled = true;
            this.pnlConfirmExifRefresh.Visibility = Visibility.Hidden;
        }

        private void btnConfirmExifRefresh_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Confirm Refresh All Exif button");
            // Without a loaded project, the worker would have no project to call
            // RefreshAllImageExif on, so the handler restores the UI and returns.
            if (FlowController.ProjectController == null || FlowController.ProjectController.CurrentFlowProject == null)
            {
                logger.Info("Not clearing orders because a project is not loaded");
                new FlowMessageBox("Cannot Refresh Orientation", "Image Orientation could not be refreshed because a project is not loaded.") { CancelButtonVisible = false }.ShowDialog();
                this.btnRefreshExif.IsEnabled = true;
                this.pnlConfirmExifRefresh.Visibility = Visibility.Hidden;
                return;
            }

            // Must be assigned before RunWorker, because both RefreshExif and
            // RefreshExif_Completed read this field.
            progressInfo = new NotificationProgressInfo("Refreshing All Exif Orientation Data", "Refreshing All Exif Orientation Data...");
            progressInfo.Display(true);
            FlowBackgroundWorkerManager.RunWorker(RefreshExif, RefreshExif_Completed);
        }

        /// <summary>
        /// Runs when the worker finishes. The button and confirm panel are restored here rather
        /// than in the confirm handler, so the button stays disabled for the whole job.
        /// </summary>
        void RefreshExif_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.btnRefreshExif.IsEnabled = true;
            this.pnlConfirmExifRefresh.Visibility = Visibility.Hidden;
            progressInfo.Complete("Done refreshing Exif Orientation orders.");
            logger.Info("Done refreshing Exif Orientation orders.");
        }

        /// <summary>
        /// Work step of the EXIF refresh. The project receives the shared notifier so it can report
        /// its own progress.
        /// </summary>
        void RefreshExif(object sender, DoWorkEventArgs e)
        {
            FlowController.ProjectController.CurrentFlowProject.RefreshAllImageExif(progressInfo);
        }

        /// <summary>
        /// Opens the package refresh confirmation, the same way the EXIF tool does.
        /// </summary>
        private void btnRefreshPackages_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Refresh Packages button");
            this.btnRefreshPackages.IsEnabled = false;
            this.pnlConfirmPackageRefresh.Visibility = Visibility.Visible;
        }

        private void btnConfirmPackageRefresh_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Confirm Refresh All Packages button");
            if (FlowController.ProjectController == null || FlowController.ProjectController.CurrentFlowProject == null)
            {
                logger.Info("Not refreshing packages because a project is not loaded");
                new FlowMessageBox("Cannot Refresh Packages", "Packages could not be reassigned because a project is not loaded.") { CancelButtonVisible = false }.ShowDialog();
                this.btnRefreshPackages.IsEnabled = true;
                this.pnlConfirmPackageRefresh.Visibility = Visibility.Hidden;
                return;
            }
            // Assigned before RunWorker, because RefreshPackages and RefreshPackages_Completed
            // both use this field.
            progressInfo = new NotificationProgressInfo("Refreshing All Assigned Packages", "Refreshing All Assogmed Packages...");
            progressInfo.Display(true);

            FlowBackgroundWorkerManager.RunWorker(RefreshPackages, RefreshPackages_Completed);
        }

        private void btnCancelPackageRefresh_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Refresh Packages button");
            this.btnRefreshPackages.IsEnabled = true;
            this.pnlConfirmPackageRefresh.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Enables the package button and hides the panel only after the worker is done, and closes
        /// out the shared notifier.
        /// </summary>
        void RefreshPackages_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.btnRefreshPackages.IsEnabled = true;
            this.pnlConfirmPackageRefresh.Visibility = Visibility.Hidden;
            progressInfo.Complete("Done refreshing packages.");
            logger.Info("Done refreshing packages.");
        }

        /// <summary>
        /// Work step that hands the shared notifier to RefreshAllPackages.
        /// </summary>
        void RefreshPackages(object sender, DoWorkEventArgs e)
        {
            this.RefreshAllPackages(progressInfo);
        }

        /// <summary>
        /// Replaces the package on every order package that has no lab order yet, for each subject
        /// in the subject list's View. A null progressInfo turns off all progress reporting. For
        /// example, LabOrderID null or -1 gets ReplacePackge, while LabOrderID 0 or 12 is skipped.
        /// </summary>
        public void RefreshAllPackages(NotificationProgressInfo progressInfo)
        {
            if (progressInfo != null)
            {
                // The total shown comes from the same View that the loop walks, and the loop
                // increments once per subject, so the count ends at that total.
                progressInfo.Update("Refreshing Packages for Subject {0} of {1}", 0, FlowController.ProjectController.CurrentFlowProject.SubjectList.View.Count, 1, true);
            }
            // iterate through all orders and find new packges, replace all orders old packages
            foreach (Subject subject in FlowController.ProjectController.CurrentFlowProject.SubjectList.View)
            {
                if (progressInfo != null)
                {
                    progressInfo++;
                }
                foreach(OrderPackage package in subject.SubjectOrder.OrderPackageList)
                {
                    // Only a LabOrderID that is present and not negative keeps the existing
                    // package.
                    if (package.LabOrderID != null && package.LabOrderID >= 0)
                    {
                        continue;
                    }

                    FlowController.ProjectController.ReplacePackge(subject, package);
                }
            }

            // All replacements for all subjects are committed in one SubmitChanges after the
            // loops.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// Clears the stored unsent errors in the application preferences, then saves so the
        /// cleared list persists.
        /// </summary>
        private void btnRemoveOfflineErrors_Click(object sender, RoutedEventArgs e)
        {
            FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UnsentErrorsClear();
            FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
        }
        /// <summary>
        /// Rebuilds the master context's custom report field list from the project's subject
        /// fields, then writes the project's custom report data set, with its schema, to flowDB.xml
        /// in the temp directory.
        /// </summary>
        private void btnUpdateCustomReports_Click(object sender, RoutedEventArgs e)
        {
            if (FlowController.ProjectController.CurrentFlowProject == null)
            {
                new FlowMessageBox("No Project Loaded", "Please load a project before running this tool") { CancelButtonVisible = false }.ShowDialog();
                return;
            }


            // A fresh collection is built, so fields from a previously loaded project do not
            // remain. Indexes follow list order: three fields A, B, C become (A,0), (B,1), (C,2).
            FlowController.ProjectController.FlowMasterDataContext.CustomReportFields = new System.Collections.ObjectModel.ObservableCollection<Schema.LinqModel.DataContext.FieldDetail>();
            if (FlowController.ProjectController.CurrentFlowProject != null)
            {
                int index = 0;
                foreach (ProjectSubjectField field in FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList)
                {
                    FlowController.ProjectController.FlowMasterDataContext.CustomReportFields.Add(new FieldDetail(field.ProjectSubjectFieldDesc, index++));
                }
            }
            FlowController.ProjectController.FlowMasterDataContext.UpdateCustomReportFields();
            // Forces a layout pass so the field list reflects the rebuilt collection.
            this.lstCustomFields.UpdateLayout();

            String fileName = Path.Combine(FlowContext.FlowTempDirPath, "flowDB.xml");

            // Any earlier flowDB.xml is deleted before the new data set is written.
            if (System.IO.File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            FlowController.ProjectController.CurrentFlowProject.GetCustomReportDataSet(false).WriteXml(fileName, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Collects the projects whose QueueForArchive flag is set and asks for confirmation with
        /// their count. It then disables the whole application panel and archives them in the
        /// background. If no project is flagged, it only shows a message.
        /// </summary>
        private void btnBatchArchive_Click(object sender, RoutedEventArgs e)
        {
            List<FlowProject> pList = new List<FlowProject>();

            foreach (FlowProject fp in FlowController.ProjectController.FlowMasterDataContext.FlowProjectList)
            {
                if (fp.QueueForArchive)
                {
                    pList.Add(fp);
                }
            }
            if (pList.Count > 0)
            {
                FlowMessageBox box = new FlowMessageBox("Archive Prjoect", "Are you sure you want to archive " + pList.Count + " project(s)");
                if (box.ShowDialog() == true)
                {
                    FlowController.ApplicationPanel.IsEnabled = false;
                    // The range is 0 to the number of queued projects with a step of 1.
                    // ArchiveProjects calls Step once per project, so the bar fills as projects
                    // finish.
                    progressInfo = new NotificationProgressInfo("Project Archive", "Archiving All Projects...", 0, pList.Count, 1);
                    progressInfo.Display(true);
                    FlowBackgroundWorkerManager.RunWorker(ArchiveProjects, ArchiveProjects_Completed);
                }
            }
            else
            {
                FlowMessageBox box = new FlowMessageBox("Archive Prjoect", "Please select some projects to archive");
                box.ShowDialog();
            }
        }

        /// <summary>
        /// Enables the application panel again, which btnBatchArchive_Click disabled before the
        /// worker started.
        /// </summary>
        void ArchiveProjects_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            progressInfo.Complete("Done archiving projects.");
            logger.Info("Done archiving projects.");
            FlowController.ApplicationPanel.IsEnabled = true;
        }

        /// <summary>
        /// Archives each flagged project, one at a time. The list is rebuilt from the
        /// QueueForArchive flags, so it reflects the flags as they stand when the worker runs.
        /// </summary>
        void ArchiveProjects(object sender, DoWorkEventArgs e)
        {
            List<FlowProject> pList = new List<FlowProject>();

            foreach (FlowProject fp in FlowController.ProjectController.FlowMasterDataContext.FlowProjectList)
            {
                if (fp.QueueForArchive)
                {
                    pList.Add(fp);
                }
            }

           

            int cnt = 0;
            foreach (FlowProject fp in pList)
            {
                cnt++;
                progressInfo.Update("Archiving Project: " + fp.FlowProjectName);
                progressInfo.Step();
                // The project count is taken before the archive call, so the wait below can tell
                // when this project's removal shows up.
                Int32 currentCount = FlowController.ProjectController.FlowMasterDataContext.FlowProjects.Count();
                // ArchiveDeleteProject runs through Dispatcher.Invoke, on the UI thread that owns
                // the dispatcher. Invoke blocks this worker until that call returns.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                             delegate()
                             {
                                 FlowController.ProjectController.ArchiveDeleteProject(fp,true);
                             }));
                 
                // Polls every three seconds until the project count differs from the count before
                // the call. For example, with 10 projects before, the loop ends once the count is
                // anything other than 10.
                while (currentCount == FlowController.ProjectController.FlowMasterDataContext.FlowProjects.Count())
                {
                    Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// Sets or clears QueueForArchive on every project in the master list, matching the
        /// check-all box.
        /// </summary>
        private void chkCheckAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (FlowProject fp in FlowController.ProjectController.FlowMasterDataContext.FlowProjectList)
            {
                fp.QueueForArchive = true;
            }
        }

        private void chkCheckAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (FlowProject fp in FlowController.ProjectController.FlowMasterDataContext.FlowProjectList)
            {
                fp.QueueForArchive = false;
            }
        }

        /// <summary>
        /// Shows the confirmation for deleting subjects that have neither a first nor a last name.
        /// </summary>
        private void btnDeleteBadSubjects_Click(object sender, RoutedEventArgs e)
        {
            pnlConfirmSubjectDelete.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Queues for deletion each subject whose FirstName and LastName values are both empty. For
        /// example, "" and "Smith" is kept, while "" and "" is deleted. DeleteOnSubmit only marks
        /// the row, and SubmitChanges then removes the marked rows together.
        /// </summary>
        private void btnConfirmSubjectDelete_Click(object sender, RoutedEventArgs e)
        {
            foreach (Subject s in FlowController.ProjectController.CurrentFlowProject.SubjectList)
            {
                if (string.IsNullOrEmpty(s.SubjectData["FirstName"].Value.ToString()) && string.IsNullOrEmpty(s.SubjectData["LastName"].Value.ToString()))
                {
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.DeleteOnSubmit(s);
                }
            }

            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            pnlConfirmSubjectDelete.Visibility = Visibility.Hidden;
            // Reloads the Subjects table from the database with KeepChanges, so local state
            // matches the database after the deletes.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Refresh(System.Data.Linq.RefreshMode.KeepChanges, FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects);
        }

        private void btnCancelSubjectDelete_Click(object sender, RoutedEventArgs e)
        {
            pnlConfirmSubjectDelete.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Finds the project image with the typed file name, nulls its SydevexSubjectImageID and
        /// commits. It reports success only when a matching image was found.
        /// </summary>
        private void btnClearSydevexImage_Click(object sender, RoutedEventArgs e)
        {
            String filename = txtImageFileName.Text;
            Boolean foundSydevexImage = false;
            // An empty text box skips the search and falls through to the not-found message.
            if (!string.IsNullOrEmpty(filename))
            {
                // The file name is matched case-insensitively. Only the first match has its SYDEVEX
                // link cleared.
                SubjectImage si = FlowController.ProjectController.CurrentFlowProject.ImageList.FirstOrDefault(i => i.ImageFileName.ToLower() == filename.ToLower());
                if (si != null)
                {
                    // Only this link field is cleared. The image row itself stays, and the change
                    // is written at once.
                    si.SydevexSubjectImageID = null;
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                    txtImageFileName.Text = "";
                    foundSydevexImage = true;
                }
            }
            if (foundSydevexImage)
            {
                new FlowMessageBox("Sydevex Image Cleared", "GOOD - the SYDEVEX reference for that images has been removed") { CancelButtonVisible = false}.ShowDialog();
            }
            else
            {
                new FlowMessageBox("Sydevex Image Cleared", "BAD - the Unable to find a record for that image.") { CancelButtonVisible = false }.ShowDialog();
            }
        }

        /// <summary>
        /// Lets the user pick an .sdf file for the repair tool. Canceling the dialog leaves any
        /// earlier choice in file and the text box.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.DefaultExt = ".sdf";
            dialog.Filter = "SDF Files (*.sdf)|*.sdf";
            var result = dialog.ShowDialog();
            if (result == true)
            {
                file = dialog.FileName;
                txtSDFFileName.Text = file;
            }

        }

        /// <summary>
        /// Repairs the chosen .sdf in three passes: a verify-and-repair of corrupted rows, a
        /// fill-in of missing subject names and ticket codes, and removal of duplicate subjects
        /// that share a SubjectGuid. resultMessage keeps the text of the last pass that changed
        /// something. For example, a repair followed by duplicate removal reports only the
        /// duplicate removal.
        /// </summary>
        private void btnRepairDatabase_Click(object sender, RoutedEventArgs e)
        {

            String resultMessage = "";
            if (!string.IsNullOrEmpty(file))
            {
                SqlCeEngine SE = new SqlCeEngine("Data Source = " + file);
                // Repair runs only when Verify fails, and it drops corrupted rows rather than
                // trying to rebuild them.
                if (!SE.Verify())
                {
                    try

                    {
                        SE.Repair(null, RepairOption.DeleteCorruptedRows);
                        resultMessage = "Database has been repaired.";
                    }
                    catch (SqlCeException)
                    {
                        // A failed repair ends the whole tool, so neither later pass runs on a
                        // file that could not be repaired.
                        new FlowMessageBox("Error!", "Database could not be repaired.") { CancelButtonVisible = false }.ShowDialog();
                        return;
                    }
                }

                using (SqlCeConnection conn = new SqlCeConnection(SE.LocalConnectionString))
                {
                    conn.Open();
                    try
                    {
                        // Selects subjects whose FirstName, LastName or TicketCode is null or
                        // empty, so each row needs at least one fill-in.
                        SqlCeCommand cmdMultipleMissingFields = new SqlCeCommand("SELECT SubjectId, FirstName, LastName, TicketCode FROM Subject where FirstName is null OR LastName  is null OR TicketCode is null OR LEN(FirstName) < 1 OR LEN(LastName) < 1 OR LEN(TicketCode) < 1", conn);
                        SqlCeDataReader dataReader = cmdMultipleMissingFields.ExecuteReader();
                        while (dataReader.Read())
                        {
                            string subId = dataReader[0].ToString();

                            string fName = dataReader[1].ToString();

                            string lName = dataReader[2].ToString();

                            string tCode = dataReader[3].ToString();

                            // Empty names become "No Data" and an empty ticket code gets a
                            // generated string. For example, ("Ann", null, "") is updated to
                            // ("Ann", "No Data", new ticket).
                            bool hadMissingField = false;
                            if (string.IsNullOrEmpty(fName))
                            {
                                fName = "No Data";
                                hadMissingField = true;
                            }

                            if (string.IsNullOrEmpty(lName))
                            {
                                lName = "No Data";
                                hadMissingField = true;
                            }

                            if (string.IsNullOrEmpty(tCode))
                            {
                                tCode = TicketGenerator.GenerateTicketString(8);
                                hadMissingField = true;
                            }

                            if (hadMissingField)
                            {
                                SqlCeCommand updateMissingFieldCmd = new SqlCeCommand("update Subject set FirstName = @firstName, LastName = @lastName, TicketCode = @ticketCode where SubjectID = @subjectId", conn);
                                updateMissingFieldCmd.Parameters.AddWithValue("@firstName", fName);
                                updateMissingFieldCmd.Parameters.AddWithValue("@lastName", lName);
                                updateMissingFieldCmd.Parameters.AddWithValue("@ticketCode", tCode);
                                // The id is bound from the reader's raw value rather than the
                                // subId string, so it keeps its database type.
                                updateMissingFieldCmd.Parameters.AddWithValue("@subjectId", dataReader[0]);
                                updateMissingFieldCmd.ExecuteNonQuery();
                                resultMessage = "Removed multiple missing required fields";
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }

                using (SqlCeConnection conn = new SqlCeConnection(SE.LocalConnectionString))
                {
                    conn.Open();
                    // Each row is one SubjectGuid that appears on more than one Subject row.
                    SqlCeCommand cmd = new SqlCeCommand("SELECT SubjectGuid, count(*) FROM Subject group by SubjectGuid Having count(*) > 1", conn);
                    SqlCeDataReader dataReader = cmd.ExecuteReader();
                    // Shown in the first error message to identify the kept subject id being
                    // processed. It stays "0" if the failure happens before any id is chosen.
                    String subjectIdToKeep = "0";
                    try
                    {
                        while (dataReader.Read())
                        {
                            // For each SubjectGuid with more than one row, the row with the
                            // highest SubjectId is the one kept. Every delete below removes rows
                            // belonging to the other subjects that share its SubjectGuid.
                            SqlCeCommand cmdSubGuid = new SqlCeCommand("SELECT Top 1 SubjectId FROM Subject where SubjectGuid = @subjectGuid order by SubjectId desc", conn);
                            cmdSubGuid.Parameters.AddWithValue("@subjectGuid", dataReader[0]);
                            SqlCeDataReader dataReaderSubGuid = cmdSubGuid.ExecuteReader();
                            while (dataReaderSubGuid.Read())
                            {
                                string subId = dataReaderSubGuid[0].ToString();
                                subjectIdToKeep = subId;

                                // Reads the image ids of the kept subject. Each row read runs the
                                // two image deletes below for the other subjects that share the
                                // SubjectGuid.
                                SqlCeCommand cmdSubImageGuid = new SqlCeCommand("SELECT SubjectImageId FROM SubjectImage where SubjectId = @subjectId order by SubjectId desc", conn);
                                cmdSubImageGuid.Parameters.AddWithValue("@subjectId", dataReaderSubGuid[0]);
                                SqlCeDataReader dataReaderSubImageGuid = cmdSubImageGuid.ExecuteReader();

                                while (dataReaderSubImageGuid.Read())
                                {
                                    // Image types are deleted before images, and orders before
                                    // subjects, so that child rows go before the rows they point
                                    // to. Only rows belonging to the duplicate subjects (same
                                    // SubjectGuid, different SubjectId) are removed.
                                    SqlCeCommand cmdSubImageTypeDelete = new SqlCeCommand("delete from SubjectImageType where SubjectImageID IN (select si.SubjectImageID from SubjectImage si inner join Subject s on si.SubjectID = s.SubjectID where s.SubjectGuid = @subjectGuid AND s.SubjectID <> @subjectId)", conn);
                                    cmdSubImageTypeDelete.Parameters.AddWithValue("@subjectGuid", dataReader[0]);
                                    cmdSubImageTypeDelete.Parameters.AddWithValue("@subjectId", dataReaderSubGuid[0]);
                                    cmdSubImageTypeDelete.ExecuteNonQuery();
                                    SqlCeCommand cmdSubImageDelete = new SqlCeCommand("delete from SubjectImage where SubjectID IN (select SubjectID from Subject where SubjectGuid = @subjectGuid AND SubjectID <> @subjectId)", conn);
                                    cmdSubImageDelete.Parameters.AddWithValue("@subjectGuid", dataReader[0]);
                                    cmdSubImageDelete.Parameters.AddWithValue("@subjectId", dataReaderSubGuid[0]);
                                    cmdSubImageDelete.ExecuteNonQuery();
                                }

                                // Like the image deletes, this removes the orders and subjects
                                // of the duplicates, keeping the chosen subject.
                                SqlCeCommand cmdSubOrderDelete = new SqlCeCommand("delete from SubjectOrder where SubjectID IN (select SubjectID from Subject where SubjectGuid = @subjectGuid AND SubjectID <> @subjectId)", conn);
                                cmdSubOrderDelete.Parameters.AddWithValue("@subjectGuid", dataReader[0]);
                                cmdSubOrderDelete.Parameters.AddWithValue("@subjectId", dataReaderSubGuid[0]);
                                cmdSubOrderDelete.ExecuteNonQuery();

                                SqlCeCommand cmdSubjectDelete = new SqlCeCommand("delete from Subject where SubjectGuid = @subjectGuid AND SubjectID <> @subjectId", conn);
                                cmdSubjectDelete.Parameters.AddWithValue("@subjectGuid", dataReader[0]);
                                cmdSubjectDelete.Parameters.AddWithValue("@subjectId", dataReaderSubGuid[0]);
                                cmdSubjectDelete.ExecuteNonQuery();

                                // Set once per SubjectGuid group handled, so the message appears
                                // only when at least one group was processed.
                                resultMessage = "Removed multiple duplicated subjects";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Two messages appear: the kept subject id being processed when the error
                        // occurred, then the exception text.
                        new FlowMessageBox("Repair", "Error While repairing database: " + subjectIdToKeep) { CancelButtonVisible = false }.ShowDialog();
                        new FlowMessageBox("Repair", "Error While repairing database: " + ex.Message) { CancelButtonVisible = false }.ShowDialog();
                    }
                    finally
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
                // Only when no pass set a message does the tool report that no repair was needed.
                if (string.IsNullOrEmpty(resultMessage))
                {
                    resultMessage = "Database does not need to be repaired.";
                }
                new FlowMessageBox("Repair", resultMessage) { CancelButtonVisible = false }.ShowDialog();
            }
            else
            {
                new FlowMessageBox("Error!", "Please select a database first.") { CancelButtonVisible = false }.ShowDialog();
            }

        }

        /// <summary>
        /// Opens the batch yearbook-pose confirmation.
        /// </summary>
        private void btnFlagYB_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Batch Flag YB button");
            this.btnFlagYB.IsEnabled = false;
            this.pnlConfirmFlagYB.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The button and panel are restored at once here, before the work, unlike the background
        /// tools that restore them on completion.
        /// </summary>
        private void btnConfirmFlagYB_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Confirmed Batch Flag YB button");
            this.btnFlagYB.IsEnabled = true;
            this.pnlConfirmFlagYB.Visibility = Visibility.Hidden;

            // Stops unless some project image type description contains "yearbook pose" in any
            // case.
            if (FlowController.ProjectController.CurrentFlowProject == null || !FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectImageTypes.Any(t => t.ProjectImageTypeDesc.ToLower().Contains("yearbook pose")))
            {
                logger.Info("Project does not have Yearbook Pose Image Type, operation cancelled.");
                return;
            }
            // This lookup needs the whole description to be "yearbook pose", ignoring case. A
            // project whose only type is "Yearbook Pose 2" passes the check above, finds nothing
            // here, and returns.
            ProjectImageType yb = FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectImageTypes.FirstOrDefault(pit => pit.ProjectImageTypeDesc.ToLower() == "yearbook pose");
            if (yb == null) return;

            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Updating Yearbook Pose", "Updating Yearbook Pose...");
            progressInfo.Display(true);
            // Leaves any subject that already has the yearbook type assigned on some image.
            // Otherwise, if the subject has images, it assigns that type on the primary image.
            foreach (Subject s in FlowController.ProjectController.CurrentFlowProject.SubjectList)
            {
                bool foundFlagedYB = false;
                foreach (SubjectImage si in s.ImageList)
                {
                    SubjectImageType sit = si.SubjectImageTypes.FirstOrDefault(sitt => sitt.ProjectImageTypeID == yb.ProjectImageTypeID);
                    if (sit != null && sit.IsAssigned)
                    {
                        foundFlagedYB = true;
                        break;
                    }
                }

                // Subjects without images, and subjects with images but no primary image, are left
                // unchanged.
                if (s.ImageList.Count > 0 && !foundFlagedYB)
                {
                    SubjectImage primeImage = s.SubjectImages.FirstOrDefault(si => si.IsPrimary);
                    if (primeImage != null)
                    {
                        primeImage.SubjectImageTypes.FirstOrDefault(sit => sit.ProjectImageTypeID == yb.ProjectImageTypeID).IsAssigned = true;
                        logger.Info("Subject " + s.TicketCode + ", Image " + primeImage.ImageFileName + " has been flagged as YB pose.");
                    }
                }
            }
            progressInfo.Complete("Done updating Yearbook Pose.");
            // All flags set in the loop are committed in a single SubmitChanges.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
        }

        private void btnCancelFlagYB_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Cancelled Batch Flag YB button");
            this.btnFlagYB.IsEnabled = true;
            this.pnlConfirmFlagYB.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Recomputes each subject's package summary, then commits all subjects at once. Without a
        /// project it only logs and returns.
        /// </summary>
        private void btnRefreshPackageSummary_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Refresh Package Summary");
            if (FlowController.ProjectController.CurrentFlowProject == null)
            {
                logger.Info("You must first open a project.");
                return;
            }
            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Updating Package Summary", "Updating Package Summary...");
            progressInfo.Display(true);
            foreach (Subject s in FlowController.ProjectController.CurrentFlowProject.SubjectList)
            {
                s.UpdatePackageSummary();
            }
            progressInfo.Complete("Done Refreshing Package Summary.");
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// After a yes answer, it detaches each image whose full-resolution file is missing on
        /// disk, as long as no order product uses it, and reports how many were detached.
        /// </summary>
        private void btnUnassignMissingImages_Click(object sender, RoutedEventArgs e)
        {
            if (FlowController.ProjectController.CurrentFlowProject == null)
            {
                new FlowMessageBox("Unassign Missing Images", "you must first open a project") { CancelButtonVisible = false }.ShowDialog();
                logger.Info("You must first open a project.");
                return;
            }

            FlowMessageBox box = new FlowMessageBox("Unassign Missing Images", "Are you sure you want to unassign all the missing images?");
            // Relabels the confirm button, so only that button counts as going ahead with the
            // unassign.
            box.buttonOkay.Content ="YES, Continue";
            if (box.ShowDialog() == true)
            {
                int unassignCount = 0;
                foreach (Subject s in FlowController.ProjectController.CurrentFlowProject.SubjectList)
                {
                    // Walks a copy of SubjectImages, so the loop is unaffected if DetachImage
                    // changes that collection.
                    foreach (SubjectImage img in new List<SubjectImage>(s.SubjectImages))
                    {
                        if (!System.IO.File.Exists(img.ImagePathFullRes))
                        {
                            // An image still referenced by order products stays attached even when
                            // its file is missing.
                            if (img.OrderProductImages == null || img.OrderProductImages.Count == 0)
                            {
                                s.DetachImage(img.ImageFileName);
                                unassignCount++;
                            }
                        }
                    }
                }
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                new FlowMessageBox("Unassign Missing Images", "Done! Unassigned Missing Images: " + unassignCount) { CancelButtonVisible = false }.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the project's local database and lists subject images whose file name appears on
        /// more than one SubjectImage row. It writes them as "ticket, file name" lines to a CSV in
        /// the temp directory and opens it.
        /// </summary>
        private void btnImageDuplicateAssignment_Click(object sender, RoutedEventArgs e)
        {
            if (FlowController.ProjectController.CurrentFlowProject == null)
            {
                return;
            }
            List<KeyValuePair<string, string>> duplicateAssigned = new List<KeyValuePair<string, string>>();
            string dbPath = FlowController.ProjectController.CurrentFlowProject.LocalDBPath;

            string passwords = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;

            String connectionString = "";
            List<String> passwordList = new List<string>();
            // Candidate passwords are separated by ",," and an empty password is tried last. For
            // example, "a,,b" yields "a", "b", "". The first one that opens the file is kept in
            // connectionString.
            passwordList.AddRange(passwords.Split(new[] { ",," }, StringSplitOptions.None));
            passwordList.Add("");
            foreach (string p in passwordList)
            {

                try
                {

                    connectionString = "Data Source=" + dbPath + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + p + ";";

                    using (SqlCeConnection connection = new SqlCeConnection(connectionString))
                    {
                        connection.Open();
                        connection.Close();
                    }
                    // Leaves the loop on the first successful open. A failed open throws into the
                    // empty catch, and the next candidate is tried.
                    break;
                }
                catch
                {

                }
            }

            // If no candidate opened, connectionString holds the last one tried, the empty
            // password, and this open runs with it.
            using (var cn = new SqlCeConnection(connectionString))
            {
                using (var cmd = cn.CreateCommand())
                {
                    cn.Open();
                    // Rows with a GroupImageGuid are not listed, but the duplicate count in the
                    // subquery includes every SubjectImage row with that file name.
                    cmd.CommandText = "Select SubjectID, SubjectImageID from SubjectImage where GroupImageGuid is null AND ImageFileName IN (Select ImageFileName FROM SubjectImage Group By ImageFileName having count(*) > 1);";

                    SqlCeDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Rows without a SubjectID are skipped. The others are matched by id
                        // against the loaded subject and image lists.
                        if (reader["SubjectID"] != null && reader["SubjectID"].GetType() != typeof(DBNull))
                        {
                            Subject sub = FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => s.SubjectID == (int)reader["SubjectID"]);
                            SubjectImage img = FlowController.ProjectController.CurrentFlowProject.ImageList.FirstOrDefault(i => i.SubjectImageID == (int)reader["SubjectImageID"]);
                            duplicateAssigned.Add(new KeyValuePair<string, string>(sub.TicketCode, img.ImageFileName));
                        }
                    }
                    cn.Close();
                }
            }
            if (duplicateAssigned.Count == 0)
            {
                new FlowMessageBox("Done", "No Duplicate Image assignments were found") { CancelButtonVisible = false }.ShowDialog();
                return;
            }

            // File.AppendAllText creates the file if it is absent and adds one line per pair.
            string duplicateAssignedFile = Path.Combine(FlowContext.FlowTempDirPath, "DuplicateImageAssignments.csv");
            foreach (KeyValuePair<string,string> kp in duplicateAssigned)
            {
                File.AppendAllText(duplicateAssignedFile, kp.Key + ", " + kp.Value + "\n");
            }
            // Process.Start hands the CSV path to the shell, which opens it with the program
            // associated with that file type.
            Process.Start(duplicateAssignedFile);
            new FlowMessageBox("Done", "FOUND Duplicate Image assignments!") { CancelButtonVisible = false }.ShowDialog();
        }

        /// <summary>
        /// Lists the .jpg and .png files in the project image folder, not its subfolders, that no
        /// project image record names. It writes them to UnreferencedImages.csv in the temp
        /// directory and opens it.
        /// </summary>
        private void btnImageOrphaneSearch_Click(object sender, RoutedEventArgs e)
        {
            if (FlowController.ProjectController.CurrentFlowProject == null)
            {
                return;
            }
            // The extension test ignores case, so both "a.JPG" and "a.jpg" are included.
            IEnumerable<string> files = Directory.EnumerateFiles(FlowController.ProjectController.CurrentFlowProject.ImageDirPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".png"));
            List<string> unreferenced = new List<string>();
            foreach (string f in files)
            {
                string filename = Path.GetFileName(f);
                // The name comparison is exact, case included. For example, "IMG_1.JPG" on disk
                // with a record named "img_1.jpg" is reported as unreferenced.
                if (FlowController.ProjectController.CurrentFlowProject.ImageList.Count(img => img.ImageFileName == filename) == 0)
                {
                    unreferenced.Add(filename);
                }
            }
            if (unreferenced.Count == 0)
            {
                new FlowMessageBox("Done", "No unreferenced images were found") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            string unreferencedFile = Path.Combine(FlowContext.FlowTempDirPath, "UnreferencedImages.csv");
            foreach (string kp in unreferenced)
            {
                File.AppendAllText(unreferencedFile, kp  + "\n");
            }
            Process.Start(unreferencedFile);
            new FlowMessageBox("Done", "FOUND unreferenced Image assignments!") { CancelButtonVisible = false }.ShowDialog();
        }
}
}
