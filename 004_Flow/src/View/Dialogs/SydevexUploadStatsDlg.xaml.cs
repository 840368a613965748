/*
 * Shows a dialog that compares a project's local image and subject counts with the counts held by
 * SYDEVEX, lets the user pull subject data and images down from SYDEVEX, and marks the project as
 * photography-finished. Loading the window starts a worker thread that fills the local counts
 * through the dispatcher, then fetches SYDEVEX subjects and builds per-photographer totals and the
 * photogsInvolved list. The finish button passes through a series of gates: order form, export
 * checklist, Salesforce job check, group approval and prior S3 upload. It collects the user's
 * explanations into one comments string, then posts the project, groups, host details and S3
 * settings to the SYDEVEX photography-done endpoint. The download button runs a BackgroundWorker
 * that reports progress through a shared stats object and, once it ends, restores the auto-sync
 * setting and refreshes the stats.
 */
using Flow.Controller;
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Lib.Database;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SydevexUploadStatsDlg.xaml
    /// </summary>
    public partial class SydevexUploadStatsDlg : Window
    {
        /// <summary>
        /// The controller becomes the DataContext before InitializeComponent runs, so XAML bindings
        /// see it on the first load. The property that the handlers read is assigned afterwards.
        /// </summary>
        public SydevexUploadStatsDlg(ProjectController pc)
        {
            DataContext = pc;
            InitializeComponent();
            this.ProjectController = pc;
        }
        /// <summary>
        /// Set once in the constructor. The handlers reach the current project, preferences and
        /// controllers through it.
        /// </summary>
        ProjectController ProjectController { set; get; }
        /// <summary>
        /// This list is filled only when the background stats pass gets subjects from SYDEVEX. It
        /// stays null until then, so the Salesforce comparison below relies on that pass having
        /// finished.
        /// </summary>
        List<string> photogsInvolved { set; get; }
        private void btnPhotographyFinished_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled even on the paths that return early. It is re-enabled
            // in this method only when the SYDEVEX request fails.
            btnPhotographyFinished2.IsEnabled = false;
            // Explanations typed by the user at the gates below are appended here, each followed
            // by a newline, and the whole text is posted as projectXML[comments].
            string commentsString = "";
            // Becomes true only when the user chooses Replace for a job already found in S3. It is
            // posted as projectXML[is-redo].
            bool isRedo = false;
            // This file name is looked up in S3 to decide whether the job was uploaded before. For
            // a project named X it is X.paf.
            string pafFileName_NewLab = ProjectController.CurrentFlowProject.FlowProjectName + ".paf";
            bool validOrderForm = false;
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowOrderFormUploadProject == true)
            {
                // The order form dialog reopens until every required field has a value. Cancelling
                // the dialog re-enables the application panel and abandons the finish.
                while (!validOrderForm)
                {
                    var orderformdlg = new LabOrderFormDialog(ProjectController.CurrentFlowProject.FlowProjectDataContext);
                    if (orderformdlg.ShowDialog() == true)
                    {
                        bool hasEmptyRequired = false;
                        // The loop stops at the first empty required field, so one message is
                        // shown per pass however many fields are empty, and the dialog then opens
                        // again.
                        foreach (OrderFormFieldLocal field in ProjectController.CurrentFlowProject.FlowProjectDataContext.OrderFormFieldLocalList)
                        {
                            if (field.IsRequired == true)
                            {
                                if (string.IsNullOrEmpty(field.SelectedValue))
                                {
                                    FlowMessageBox messageBox = new FlowMessageBox("Complete the Order Form", "Please Complete the required fields in the order form before you upload the project");
                                    messageBox.CancelButtonVisible = false;
                                    messageBox.ShowDialog();
                                    hasEmptyRequired = true;
                                    break;
                                }
                            }
                        }
                        // This is true only when no required field was empty, which ends the while
                        // loop.
                        validOrderForm = !hasEmptyRequired;

                    }
                    else
                    {
                        ProjectController.FlowController.ApplicationPanel.IsEnabled = true;
                        return;
                    }
                }
            }

            // The checklist dialog appears only when a checklist with items exists, the project
            // date is not in the future and the checklist is not yet completed. Closing the dialog
            // with false re-enables the panel and abandons the finish.
            if (ProjectController.ExportCheckList != null && ProjectController.ExportCheckList.CheckListItems.Count > 0)
            {
                // If project is dated in the future do not show checklist prompt.
                if (ProjectController.CurrentFlowProject.DateCreated <= DateTime.Now)
                {
                    if (ProjectController.ExportCheckList.IsCompleted == false)
                    {
                        // Show Checklist dlg
                        ExportCheckListDlg dlg = new ExportCheckListDlg(ProjectController);
                        if (dlg.ShowDialog() == false)
                        {
                            ProjectController.FlowController.ApplicationPanel.IsEnabled = true;
                            return;
                        }
                    }
                }
            }

// Begin Salesforce Job Check
            if (!string.IsNullOrEmpty(ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceAccessToken))
            {
                // The Salesforce check runs only when an access token is stored. Once it runs, all
                // six Salesforce settings must be non-empty, or the finish stops with an error
                // box.
                SalesForceController sc = new SalesForceController();
                if (string.IsNullOrEmpty(ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceURL)
                    || string.IsNullOrEmpty(ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceUsername)
                    || string.IsNullOrEmpty(ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForcePassword)
                    || string.IsNullOrEmpty(ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceAccessToken)
                    || string.IsNullOrEmpty(ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientKey)
                    || string.IsNullOrEmpty(ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientSecret))
                {
                    FlowMessageBox mb = new FlowMessageBox("Error", "Salesforce Settings are incomplete.");
                    mb.ShowDialog();
                    return;
                }

                try
                {
                    // Login returns the access token and instance URL used for the job lookup, and
                    // the lookup is keyed by the project name.
                    var r = sc.Login(
                        ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceURL,
                        ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientKey,
                        ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientSecret,
                        ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceUsername,
                        ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForcePassword,
                        ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceAccessToken);

                    string access_token = r.access_token;
                    string instance_url = r.instance_url;

                    clsSalesforceGetJobResponse jobInfo = sc.GetJobInfo_LTPD(ProjectController.CurrentFlowProject.FlowProjectName, instance_url, access_token);

                    // A job that cannot be found does not block the upload. The user may continue,
                    // and the reason typed into the second box is appended to the comments. Cancel
                    // abandons the finish.
                    if (jobInfo == null)
                    {
                        FlowMessageBox mb = new FlowMessageBox("Unable to locate Job in Salesforce", "We were unable to locate the job info in Salesforce, would you like to continue?");
                        mb.buttonCancel.Content = "Cancel";
                        mb.buttonOkay.Content = "Yes";
                        if (mb.ShowDialog() == true)
                        {
                            FlowMessageBox mb2 = new FlowMessageBox("Unable to locate Job in Salesforce", "Please let us know why this Job is not in Salesforce:");
                            mb2.CancelButtonVisible = false;
                            mb2.buttonOkay.Content = "Continue";
                            mb2.txtUserMessage.Visibility = Visibility.Visible;
                            mb2.ShowDialog();
                            commentsString += mb2.txtUserMessage.Text + "\n";
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // check photographer numbers
                        string photographerNumbersNotFound = "";
                        string photographerNumbersNotRecognized = "";

                        // The comparison runs in both directions and ignores case. Salesforce
                        // photographers with no matching number in photogsInvolved go to the
                        // not-found list. Numbers in photogsInvolved that Salesforce lacks go to
                        // the not-recognized list. A Salesforce entry whose number is null never
                        // matches anything.
                        foreach (Photographer p in jobInfo.photographer)
                        {
                            if (!photogsInvolved.Any( ph => p.PhotographerNumber != null && ph.ToLower() == p.PhotographerNumber.ToLower()))
                            {
                                photographerNumbersNotFound += p.PhotographerNumber + ", ";
                            }
                        }
                        // Example: "A1, B2, " becomes "A1, B2," after Trim and "A1, B2" after
                        // Trim(','). The second pair of trims handles a gap left by an empty
                        // entry: "A1, , " becomes "A1, ," then "A1, " then "A1," then "A1".
                        photographerNumbersNotFound = photographerNumbersNotFound.Trim().Trim(',').Trim().Trim(',');
                        foreach (string p in photogsInvolved)
                        {
                            if (!jobInfo.photographer.Any(ph => ph.PhotographerNumber != null && ph.PhotographerNumber.ToLower() == p.ToLower()))
                            {
                                photographerNumbersNotRecognized += p + ", ";
                            }
                        }
                        photographerNumbersNotRecognized = photographerNumbersNotRecognized.Trim().Trim(',').Trim();

                        // If either list has entries, the user must confirm. The message shows
                        // both lists, and the typed reason is appended to the comments. Cancel
                        // abandons the finish.
                        if (photographerNumbersNotFound.Length > 0 || photographerNumbersNotRecognized.Length > 0)
                        {
                            string message = "\n";
                            if (photographerNumbersNotFound.Length > 0)
                                message += "The following photographer numbers were not found in this project: " + photographerNumbersNotFound + "\n\n";
                            if (photographerNumbersNotRecognized.Length > 0)
                                message += "The following photographer numbers are in this project but not recognized: " + photographerNumbersNotRecognized + "\n\n";
                            FlowMessageBox mb = new FlowMessageBox("Photographer number missing or unrecognized", message + "Would you like to continue to upload this project anyway?");
                            mb.buttonCancel.Content = "Cancel";
                            mb.buttonOkay.Content = "Yes, Continue";
                            if (mb.ShowDialog() == true)
                            {
                                FlowMessageBox mb2 = new FlowMessageBox("Photographer number missing or unrecognized", message  + "Please let us know why there was a discrepancy with photographer numbers:");
                                mb2.CancelButtonVisible = false;
                                mb2.buttonOkay.Content = "Continue";
                                mb2.txtUserMessage.Visibility = Visibility.Visible;
                                mb2.ShowDialog();
                                commentsString += mb2.txtUserMessage.Text + "\n";
                            }
                            else
                            {
                                return;
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    // Any exception thrown inside the try shows a connection message and stops the
                    // finish. That includes the login, the job lookup and the photographer
                    // comparisons.
                    FlowMessageBox mb = new FlowMessageBox("Unable to Connect to SalesForce", "Unable to Connect to SalesForce, Check your internet connection and try again.");
                    mb.CancelButtonVisible = false;
                    mb.ShowDialog();
                    return;
                }
            }
// End Salesforce Job Check

            // Check if this project was sent to our Amazon S3 loader before.
            if (!string.IsNullOrEmpty(ProjectController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AccessKey))
            {
                // With group approval enabled, unapproved groups ask for a reason only when the
                // project holds more than five images. Cancel abandons the finish. Continue adds
                // the reason with a "Groups Not Approved" prefix.
                if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ApproveGroups)
                {
                    if (ProjectController.CurrentFlowProject.GroupList.Any(g => g.IsApproved == false) && ProjectController.CurrentFlowProject.ImageList.Count > 5)
                    {
                        FlowMessageBox mb = new FlowMessageBox("Groups Not Approved", "Please let us know why groups were not approved in the comments below:");
                        mb.CancelButtonVisible = true;
                        mb.buttonCancel.Content = "Cancel";
                        mb.buttonOkay.Content = "Continue";
                        mb.txtUserMessage.Visibility = Visibility.Visible;
                        if (mb.ShowDialog() == false)
                            return;
                        commentsString += "Groups Not Approved: " + mb.txtUserMessage.Text + "\n";
                    }
                }
                // The S3 lookup runs only if an uploader exists. Choosing Replace marks the post
                // as a redo and appends the reason with a "Reuploading Job" prefix. Cancel
                // abandons the finish.
                if (ProjectController.FlowController.LabOrderUploader != null && ProjectController.FlowController.LabOrderUploader.S3ExistsFile(pafFileName_NewLab,false))
                {
                    FlowMessageBox mb = new FlowMessageBox("Job Already Uploaded", "This Job has already been uploaded, would you like to replace it?");
                    mb.buttonCancel.Content = "Cancel";
                    mb.buttonOkay.Content = "Replace";
                    if (mb.ShowDialog() == true){
                        isRedo = true;
                        FlowMessageBox mb2 = new FlowMessageBox("Job Already Uploaded", "Please let us know why you need to reupload this Job in the comments below:");
                        mb2.CancelButtonVisible = false;
                        mb2.buttonOkay.Content = "Continue";
                        mb2.txtUserMessage.Visibility = Visibility.Visible;
                        mb2.ShowDialog();
                        commentsString += "Reuploading Job: " + mb2.txtUserMessage.Text + "\n";
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // SYDEVEX API Integration Check
            string baseURL = ProjectController.FlowController.ProjectController.CustomSettings.SydevexApiRoot;
            // The same stored token is used for both the stats fetch and this post.
            string token = ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;

            // Part 1 - Flag the project in SYDEVEX as Photography is done.
            string API_URL = baseURL + "/api/v1/photography-done";
            // Only the URL and a masked Authorization header are logged. The token itself is never
            // written to the log.
            logger.Info("URL: " + API_URL);
            logger.Info("Authorization: Bearer [hidden]");

            // A form-encoded POST. The user agent carries the Flow version and the Authorization
            // header carries the bearer token. The Accept header asks for the v2 JSON media type.
            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(API_URL);
            wr.ContentType = "application/x-www-form-urlencoded";
            wr.Method = "POST";
            wr.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
            wr.Headers.Add("Authorization: Bearer " + token);
            wr.Accept = "application/vnd.sydevex.io.v2+json";

            string hostName = "";
            string ip = "";
            try
            {
                // Host name and first resolved address are best effort. A failure is logged and
                // leaves the value empty, and an empty host name then falls back to the machine
                // name.
                hostName = Dns.GetHostName();
                ip = Dns.GetHostEntry(hostName).AddressList[0].ToString(); // might have to change index to appropriate value as AddressList depends upon connectivity types
            }
            catch (Exception ex)
            {
                logger.Error("error getting hostName or IP address: " + ex.Message);
            }
            if (hostName == "")
            {
                try
                {
                    hostName = System.Environment.MachineName;
                }
                catch (Exception ex)
                {
                    logger.Error("error getting hostAddress: " + ex.Message);
                }
            }

            // Each field is sent as key=value with both sides URL-encoded and the pairs joined by
            // &. The keys use bracketed names such as projectJSON[Job].
            string postData = HttpUtility.UrlEncode("projectId") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.SydevexProjectID);
            postData += "&" + HttpUtility.UrlEncode("projectJSON[FlowVersion]") + "=" + HttpUtility.UrlEncode(FlowContext.FlowVersion);
            postData += "&" + HttpUtility.UrlEncode("projectJSON[ProjectType]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.ProjectTemplateDisplayName);
            postData += "&" + HttpUtility.UrlEncode("projectJSON[LID]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.Organization.OrganizationName);
            postData += "&" + HttpUtility.UrlEncode("projectJSON[Job]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.FlowProjectName);
            postData += "&" + HttpUtility.UrlEncode("projectJSON[CenterName]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.FlowProjectDesc);
            postData += "&" + HttpUtility.UrlEncode("projectJSON[DirectorsName]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.PrincipalName);
            // The catalog field is sent only when the project has a catalog, and the due date
            // further down only when it has a value.
            if(ProjectController.CurrentFlowProject.FlowCatalog != null)
                postData += "&" + HttpUtility.UrlEncode("projectJSON[Catalog:InsertCode]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.FlowCatalog.FlowCatalogDesc);
            postData += "&" + HttpUtility.UrlEncode("projectJSON[ChecksPayableTo]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.PayableTo);
            DateTime? photoDate = ProjectController.CurrentFlowProject.DateCreated;
            // The photography date is taken from DateCreated. The same date is used above to
            // decide whether the checklist gate applies.
            postData += "&" + HttpUtility.UrlEncode("projectJSON[PhotographyDate]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.DateCreated.ToString());
            if (ProjectController.CurrentFlowProject.DueDate.HasValue)
            {
                postData += "&" + HttpUtility.UrlEncode("projectJSON[DueDateforOrders]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.DueDate.ToString());
            }
            postData += "&" + HttpUtility.UrlEncode("projectJSON[Comments]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.Comments);
            // Every local order form field is sent under its own name inside projectJSON. Unset
            // values are sent as empty strings.
            foreach (OrderFormFieldLocal orderFormField in ProjectController.CurrentFlowProject.FlowProjectDataContext.OrderFormFieldLocalList)
            {
                postData += "&" + HttpUtility.UrlEncode("projectJSON[" + orderFormField.FieldName + "]") + "=" + HttpUtility.UrlEncode(orderFormField.SelectedValue);
            }

            // new groups
            string groupsJSON = "{";
            // Builds one JSON object keyed by group GUID through string concatenation. With two
            // groups the result is {"g1": {...},"g2": {...}} once the trailing comma is trimmed.
            // With no groups it is {}.
            foreach (Group grp in ProjectController.CurrentFlowProject.GroupList)
            {
                groupsJSON += "\"" + grp.GroupGuid.ToString() + "\": {";
                groupsJSON += "\"GroupName\":\"" + grp.GroupDesc + "\",";
                groupsJSON += "\"Class\":\"" + grp.Attribute1 + "\",";
                groupsJSON += "\"ApprovedBy\":\"" + grp.ApprovedBy + "\",";
                groupsJSON += "\"ApprovedByDate\":\"" + grp.ApprovedByDate + "\",";
                groupsJSON += "\"Line1\":\"" + grp.Line1 + "\",";
                groupsJSON += "\"Line2\":\"" + grp.Line2 + "\",";
                groupsJSON += "\"Line3\":\"" + grp.Line3 + "\"";
                groupsJSON += "},";
            }
            groupsJSON = groupsJSON.TrimEnd(',');
            groupsJSON += "}";
            postData += "&" + HttpUtility.UrlEncode("groups") + "=" + HttpUtility.UrlEncode(groupsJSON);
            // Send projectXML last so it doesn't disrupt properly reading XML
            postData += "&" + HttpUtility.UrlEncode("projectXML[job-number]") + "=" + HttpUtility.UrlEncode(ProjectController.CurrentFlowProject.FlowProjectName);
            // The photographer field carries this installation's login ID, not a number from the
            // photographer list.
            postData += "&" + HttpUtility.UrlEncode("projectXML[photographer]") + "=" + HttpUtility.UrlEncode(ProjectController.FlowMasterDataContext.LoginID);
            postData += "&" + HttpUtility.UrlEncode("projectXML[uploading-application-version]") + "=" + HttpUtility.UrlEncode(FlowContext.FlowVersion);
            postData += "&" + HttpUtility.UrlEncode("projectXML[computer-hostname]") + "=" + HttpUtility.UrlEncode(hostName);
            // The IP is empty when address lookup failed above.
            postData += "&" + HttpUtility.UrlEncode("projectXML[computer-host-public-ip]") + "=" + HttpUtility.UrlEncode(ip);
            postData += "&" + HttpUtility.UrlEncode("projectXML[comments]") + "=" + HttpUtility.UrlEncode(commentsString);
            postData += "&" + HttpUtility.UrlEncode("projectXML[is-redo]") + "=" + HttpUtility.UrlEncode(isRedo.ToString());

            // point to correct region for S3
            string awsRegion = ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3Region;
            // Any region that contains "east", starts with "us" and ends in "1", ignoring case, is
            // normalized. For example, US-East-1 becomes us-east-1, while us-east-2 is sent
            // unchanged.
            if (awsRegion.ToLower().Contains("east") && awsRegion.ToLower().StartsWith("us") && awsRegion.ToLower().EndsWith("1"))
            {
                awsRegion = "us-east-1";
            }

            // The bucket, queue URL, prefix, access key, region and secret key come from
            // preferences. They are posted as nested awsSettings keys.
            postData += "&" + HttpUtility.UrlEncode("awsSettings[s3Bucket]") + "=" + HttpUtility.UrlEncode(ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketName);
            postData += "&" + HttpUtility.UrlEncode("awsSettings[sqsUrl]") + "=" + HttpUtility.UrlEncode(ProjectController.FlowMasterDataContext.PreferenceManager.Application.SqsUrl);
            postData += "&" + HttpUtility.UrlEncode("awsSettings[s3Prefix]") + "=" + HttpUtility.UrlEncode(ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3SubDir);
            postData += "&" + HttpUtility.UrlEncode("awsSettings[awsConfig][key]") + "=" + HttpUtility.UrlEncode(ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AccessKey);
            postData += "&" + HttpUtility.UrlEncode("awsSettings[awsConfig][region]") + "=" + HttpUtility.UrlEncode(awsRegion);
            postData += "&" + HttpUtility.UrlEncode("awsSettings[awsConfig][secret]") + "=" + HttpUtility.UrlEncode(ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3SecretKey);

            // The body must be written and the stream closed before GetResponse sends the request.
            // A non-success status is caught below and returns from this handler, so the finished
            // message and DialogResult are reached only when the POST succeeds.
            try
            {
                using (StreamWriter sw = new StreamWriter(wr.GetRequestStream()))
                {
                    sw.Write(postData);
                    sw.Flush();
                    sw.Close();
                    logger.Info("making request");
                    using (StreamReader sr = new StreamReader(wr.GetResponse().GetResponseStream()))
                    {
                        logger.Info("reading stream");
                        // The response body is read but not parsed. Getting this far without an
                        // exception is treated as success.
                        var response = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("error sending photography-done: " + ex.Message);
                FlowMessageBox errorBox = new FlowMessageBox("Error", "Unable to send the project to SYDEVEX, check your internet connection and try again.\n" + ex.Message);
                errorBox.CancelButtonVisible = false;
                errorBox.ShowDialog();
                btnPhotographyFinished2.IsEnabled = true;
                return;
            }
            logger.Info("done publish");

            // Setting DialogResult to true closes the dialog and tells the caller the project was
            // finalized.
            FlowMessageBox finishedBox = new FlowMessageBox("Photography Finished", "Projected has been finalized and sent to the lab");
            finishedBox.ShowDialog();
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a false result without sending anything.
            this.DialogResult = false;
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            // With no current project the window closes at once. Otherwise the stats pass starts.
            if (ProjectController.CurrentFlowProject == null)
            {
                this.Close();
                return;
            }
            UpdateStats();
        }

        private void UpdateStats()
        {
            // The stats are gathered on a separate thread so the SYDEVEX request does not block the
            // UI. UI changes are sent back through the dispatcher.
            Thread t = new Thread(() => {
                UpdateStatsBG();
            });
            // The thread builds no UI itself. Every control it touches is reached through the
            // dispatcher.
            t.SetApartmentState(ApartmentState.MTA);
            t.Start();
        }

        /// <summary>
        /// Set while a Download Now run is in progress. Any stats refresh started during that time
        /// returns at once and leaves the labels as they are.
        /// </summary>
        bool DoingDownload = false;
        private void UpdateStatsBG()
        {
            if (DoingDownload)
                return;
            // Part 1 - Our Local Hotfolder Picture Counts
            if (ProjectController != null && ProjectController.CurrentFlowProject != null)
            {
                // These are filled on the worker thread in part 2 and read afterwards by the
                // dispatcher action that draws them.
                int subsShot, subsNotShot;
                Dictionary<string, int> PhotographerImageCounts;
                // Invoke is synchronous, so the local counts are on screen before the SYDEVEX request
                // starts. Errors in this block are swallowed, so a failed local count only leaves
                // labels blank.
                ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    try
                    {
                        btnRefresh.IsEnabled = false;
                        lblheader.Text = "SYDEVEX Upload Status:\n" + ProjectController.CurrentFlowProject.Organization.OrganizationName + " - " + ProjectController.CurrentFlowProject.FlowProjectName + "\n" + ProjectController.CurrentFlowProject.FlowProjectDesc;
                        lblSubsInProject.Content = ProjectController.CurrentFlowProject.SubjectList.Count.ToString();
                        // Images are counted once per file name. For example, three images where
                        // two share a file name give a photographed count of 2.
                        List<SubjectImage> photographedImages = new List<SubjectImage>();
                        foreach (SubjectImage sim in ProjectController.CurrentFlowProject.ImageList)
                        {
                            if (!photographedImages.Any(i => i.ImageFileName == sim.ImageFileName))
                            {
                                photographedImages.Add(sim);
                            }
                        }
                        lblImgsPhotographed.Content = photographedImages.Count.ToString();
                        // An image counts as sent only if it has a SYDEVEX ID and is not flagged for
                        // re-sending.
                        lblImgsSentToSydevex.Content = photographedImages.Count(i => !String.IsNullOrEmpty(i.SydevexSubjectImageID) && i.ReSydevex == false).ToString();
                        lblSubsPhotographed.Content = ProjectController.CurrentFlowProject.SubjectList.Count(s => s.HasAssignedImages).ToString();
                        lblComputerID.Content = "Local Project Stats (" + ProjectController.FlowMasterDataContext.LoginID + ")";
                        // The border is green only when the sent count equals the photographed
                        // count, compared as the label strings. Otherwise it is red.
                        if (lblImgsSentToSydevex.Content.ToString() == lblImgsPhotographed.Content.ToString())
                        {
                            brdImageCounts.Background = new SolidColorBrush(Colors.Green);
                        }
                        else
                        {
                            brdImageCounts.Background = new SolidColorBrush(Colors.Red);
                        }
                        // Archive counts and their border color are updated only when hot folder
                        // archive uploading is enabled.
                        if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.UploadHotFolderArchive)
                        {
                            lblArchiveImgsSentToSydevex.Content = ProjectController.GetArchiveImageUploadedCount().ToString();
                            lblArchiveImgsPhotographed.Content = ProjectController.GetArchiveImageCount().ToString();
                            if (lblArchiveImgsSentToSydevex.Content.ToString() == lblArchiveImgsPhotographed.Content.ToString())
                            {
                                brdArchiveImageCounts.Background = new SolidColorBrush(Colors.Green);
                            }
                            else
                            {
                                brdArchiveImageCounts.Background = new SolidColorBrush(Colors.Red);
                            }
                        }

                        // A project without a SYDEVEX ID gets a red border and an arrow cursor.
                        // One with an ID gets a green border and the hand cursor.
                        if (string.IsNullOrEmpty(ProjectController.CurrentFlowProject.SydevexProjectID))
                        {
                            grdheader.Cursor = Cursors.Arrow;
                            brdheader.BorderBrush = new SolidColorBrush(Colors.Red);
                            grdheader.ToolTip = "Project Not in SYDEVEX";
                        }
                        else
                        {
                            grdheader.Cursor = Cursors.Hand;
                            brdheader.BorderBrush = new SolidColorBrush(Colors.Green);
                            grdheader.ToolTip = "Project IS LIVE in SYDEVEX";
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
                // Part 2 - Downloading Stats from SYDEVEX
                string baseURL = ProjectController.FlowController.ProjectController.CustomSettings.SydevexApiRoot;
                string token = ProjectController.CurrentFlowProject.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
                string userID = ProjectController.CurrentFlowProject.FlowMasterDataContext.PreferenceManager.Application.SydevexUser;
                // The subjects are fetched on the worker thread. A null result leaves the SYDEVEX
                // labels and photographer list untouched and the Refresh button disabled.
                SYDEVEXSubjects subjects = SydevexController.GetSubjects(ProjectController.CurrentFlowProject.SydevexProjectID, token, baseURL);
                if (subjects != null)
                {
                    // The list and counts are rebuilt on every successful fetch, so
                    // photogsInvolved reflects only the latest SYDEVEX result.
                    photogsInvolved = new List<string>();
                    PhotographerImageCounts = new Dictionary<string, int>();
                    subsShot = 0;
                    subsNotShot = 0;
                    List<String> sydevexPhotoIDsAccountedFor = new List<string>();
                    foreach (var s in subjects.subjects)
                    {
                        // A subject counts as shot when photos_count is positive, independent of
                        // the photos list that follows.
                        if (s.photos_count > 0) subsShot++;
                        else subsNotShot++;
                        foreach (var p in s.photos)
                        {
                            // A photo shared by several subjects is counted once, by its SYDEVEX id.
                            if (!sydevexPhotoIDsAccountedFor.Contains(p.id))
                            {
                                sydevexPhotoIDsAccountedFor.Add(p.id);
                                // Photographer numbers are uppercased so that "a1" and "A1" share
                                // one count, and a blank number is grouped under the text "null".
                                // Example: photos p1 (a1), p2 (A1) and p3 (blank) give A1=2 and
                                // null=1.
                                string photogNum = p.photographer_external_id;
                                if (string.IsNullOrEmpty(photogNum))
                                    photogNum = "null";
                                else
                                    photogNum = photogNum.ToUpper();
                                if (!PhotographerImageCounts.ContainsKey(photogNum))
                                {
                                    PhotographerImageCounts.Add(photogNum, 1);
                                }
                                else
                                {
                                    PhotographerImageCounts[photogNum]++;
                                }
                                if (!photogsInvolved.Contains(photogNum))
                                {
                                    photogsInvolved.Add(photogNum);
                                }
                            }
                        }
                    }

                    // Unlike part 1, this runs at Normal priority. It fills the SYDEVEX subject
                    // labels and builds one row per photographer, plus a Total row.
                    ProjectController.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        lblSubsInSydevex.Content = subjects.subjects.Count().ToString();
                        lblSubsPhotographedSYDEVEX.Content = subsShot.ToString();
                        lblUnSubsPhotographedSYDEVEX.Content = subsNotShot.ToString();
                        // The panel is cleared and rebuilt only when at least one photo was
                        // counted, so a result with no photos keeps the rows from an earlier
                        // fetch.
                        if (PhotographerImageCounts.Count() > 0)
                        {
                            pnlPhotogStats.Children.Clear();
                            // The total sums the per-photographer counts, which equals the number
                            // of distinct photo IDs seen.
                            int subsCountTotal = 0;
                            int rowCounter = 0;
                            foreach (var vp in PhotographerImageCounts)
                            {
                                StackPanel rowStack = new StackPanel();
                                rowStack.Orientation = Orientation.Horizontal;
                                Label lblphotoID = new Label();
                                lblphotoID.FontSize = 16;
                                lblphotoID.Margin = new Thickness(5);
                                lblphotoID.Width = 161;
                                lblphotoID.Content = vp.Key;
                                rowStack.Children.Add(lblphotoID);
                                Label lbl_sc = new Label();
                                lbl_sc.FontSize = 16;
                                lbl_sc.Margin = new Thickness(5);
                                lbl_sc.Width = 50;
                                lbl_sc.Content = vp.Value;
                                rowStack.Children.Add(lbl_sc);
                                pnlPhotogStats.Children.Add(rowStack);
                                // Each photographer row takes the next row index, and the Total
                                // row takes the index after the last photographer.
                                Grid.SetRow(rowStack, rowCounter++);
                                subsCountTotal += vp.Value;
                            }
                            StackPanel totalRow = new StackPanel();
                            totalRow.Orientation = Orientation.Horizontal;
                            Label lblphotoIDT = new Label();
                            lblphotoIDT.FontSize = 16;
                            lblphotoIDT.Margin = new Thickness(5);
                            lblphotoIDT.Width = 161;
                            lblphotoIDT.Content = "Total";
                            totalRow.Children.Add(lblphotoIDT);
                            Label lblscT = new Label();
                            lblscT.FontSize = 16;
                            lblscT.Margin = new Thickness(5);
                            lblscT.Width = 50;
                            lblscT.Content = subsCountTotal;
                            totalRow.Children.Add(lblscT);
                            pnlPhotogStats.Children.Add(totalRow);
                            Grid.SetRow(totalRow, rowCounter++);
                        }
                        scrlPhotogs.UpdateLayout();
                        btnRefresh.IsEnabled = true;
                    }));
                }
            }
        }

        private void lblheader_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A link is opened only for a project already in SYDEVEX, which matches the hand cursor
            // set in UpdateStatsBG.
            if (!string.IsNullOrEmpty(ProjectController.CurrentFlowProject.SydevexProjectID))
            {
                // The project page is opened through the shell with the project's SYDEVEX ID
                // appended to the path.
                Process.Start("https://sydevex.io/projects/" + ProjectController.CurrentFlowProject.SydevexProjectID);
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the whole stats pass. It returns at once while a download is marked as
            // running.
            UpdateStats();
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Expanding sets the taller window height, and collapsing sets the shorter one back.
            this.Height = 780;
        }
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.Height = 630;
        }

        /// <summary>
        /// Holds the auto-sync state from before Download Now, so ProgressChanged can restore it
        /// when the run ends or fails.
        /// </summary>
        bool AutoSydevexSyncWasOn = false;

        private void btnDownloadNow_Click(object sender, RoutedEventArgs e)
        {
            // DoingDownload blocks stats refreshes until DoWork clears it. Auto-sync is switched
            // off for the run, and its previous state is kept.
            DoingDownload = true;
            string token = ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
            string baseURL = ProjectController.CustomSettings.SydevexApiRoot;
            AutoSydevexSyncWasOn = ProjectController.AutoSYDEVEXIsOn;
            ProjectController.AutoSYDEVEXIsOn = false;
            // The PLICAPIController is created on first use with the current token and API root,
            // then reused on later clicks.
            if(ProjectController.FlowController.PLICAPIController == null)
            {
                ProjectController.FlowController.PLICAPIController = new Flow.Controller.Project.PLICAPIController(token, baseURL, ProjectController.FlowController);
            }
            // A new worker is created on every click. It is started from the UI thread, so
            // ProgressChanged runs there and may set labels directly.
            _backgroundWorker = new System.ComponentModel.BackgroundWorker();
            _backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            _backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.RunWorkerAsync();
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The same stats object arrives with every report and is updated by the download
            // methods, so these labels show its values at the time the report is handled.
            SYDEVEXDownloadStats pp = (SYDEVEXDownloadStats)e.UserState;
            lblDownloadStatus.Content = pp.LatestMessage;
            lblImagesDownloaded.Content = pp.ImagesDownloaded;
            lblSubjectsDownloaded.Content = pp.SubjectsAdded;
            lblSubjectsChanged.Content = pp.SubjectsModified;
            // Completion or failure is detected by these exact message texts, which must match the
            // ones set in DoWork.
            if(pp.LatestMessage == "Done Downloading From SYDEVEX..." || (pp.LatestMessage != null && pp.LatestMessage.StartsWith("Error Downloading From SYDEVEX")))
            {
                ProjectController.AutoSYDEVEXIsOn = AutoSydevexSyncWasOn;
                // The stats pass runs again once the download has ended or failed.
                UpdateStats();
            }
        }

        private System.ComponentModel.BackgroundWorker _backgroundWorker;
        public void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // One stats object is passed, together with the worker, to both download methods and
            // to every ReportProgress call.
            SYDEVEXDownloadStats pp = new SYDEVEXDownloadStats();
            try
            {
                string token = ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
                string baseURL = ProjectController.CustomSettings.SydevexApiRoot;
                pp.LatestMessage = "Getting subjects from SYDEVEX...";
                _backgroundWorker.ReportProgress(0, pp);
                // Subjects are fetched once. That result feeds the subject data download and then
                // the image download, in that order.
                SYDEVEXSubjects subjects = SydevexController.GetSubjects(ProjectController.CurrentFlowProject.SydevexProjectID, token, baseURL);

                pp.LatestMessage = "Downloading subject data from SYDEVEX...";
                _backgroundWorker.ReportProgress(0, pp);
                ProjectController.FlowController.PLICAPIController.DownloadSubjectDataSYDEVEX(subjects, _backgroundWorker, pp);

                pp.LatestMessage = "Downloading images from SYDEVEX...";
                _backgroundWorker.ReportProgress(0, pp);
                ProjectController.FlowController.PLICAPIController.DownloadImagesSYDEVEX(subjects, _backgroundWorker, pp);
                pp.LatestMessage = "Done Downloading From SYDEVEX...";
                _backgroundWorker.ReportProgress(0, pp);
                // DoingDownload is cleared here, or in the catch below if a download step throws.
                DoingDownload = false;
            }
            catch (Exception ex)
            {
                // Any failure ends the run with a message that begins with the error prefix
                // ProgressChanged looks for. Auto-sync is then restored and the stats refresh.
                logger.Error("error downloading from SYDEVEX: " + ex.Message);
                DoingDownload = false;
                pp.LatestMessage = "Error Downloading From SYDEVEX: " + ex.Message;
                _backgroundWorker.ReportProgress(0, pp);
            }
        }

        private void _this_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_backgroundWorker != null)
            {
                // CancelAsync sets CancellationPending on the worker. The worker is then disposed
                // along with the window.
                _backgroundWorker.CancelAsync();
                _backgroundWorker.Dispose();
            }
        }

        /// <summary>
        /// A shared NLog logger named after this class. It is written to from both the UI thread
        /// and the worker threads.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

    }
}
