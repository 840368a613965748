/*
 * Catches unhandled exceptions from the AppDomain, the Windows Forms UI thread and the WPF
 * dispatcher, and turns each into an error report. Every path ends in the static HandleException,
 * which counts and logs the error. Exceptions implementing IRenteLinException handle themselves;
 * for any other, ExceptionNotification asks the user whether to send a report. On confirmation it
 * builds a text body and a FlowErrorStore from project, studio, memory and activation details,
 * posts the store and uploads files to the configured error log bucket. If any step of that fails,
 * the report is saved in the UnsentErrors preference table instead. Worker and WorkerCompleted are
 * a background worker pair that prepare a project upload and attach it to an emailer.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Lib.Activation;
using Flow.Lib.AsyncWorker;
using Flow.Lib.Exceptions;
using Flow.Lib.FlowError;
using Flow.Lib.Net;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Exceptions;
using NLog.Targets;
using NLog.Layouts;
using System.Data;
using Flow.Lib.Persister;


namespace Flow.Controller.Exceptions
{
    /// <summary>
    /// Handles unhandled exceptions and sends error reports to support.
    /// </summary>
    public class ExceptionController : IExceptionHandler
    {
        #region class level fields

        private static Logger logger = LogManager.GetCurrentClassLogger();

        private ProjectController _projectController;
        public ProjectController ProjectController
        {
            get
            {
                // Resolved on first use from the StructureMap container and then cached; the
                // constructor never touches it.
                return _projectController ?? (_projectController = StructureMap.ObjectFactory.GetInstance<FlowController>().ProjectController);
            }
        }

        #endregion


        #region constructors


        /// <summary>
        /// Callers must hold ControlAppDomain permission; each instance subscribes all three
        /// handlers, so a second instance would report every exception twice.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        public ExceptionController()
        {
            // Add the event handler for handling UI thread exceptions to the event.
            AppDomain.CurrentDomain.UnhandledException += (UnhandledExceptionHandler);
            System.Windows.Forms.Application.ThreadException += (Application_ThreadException);
            // CatchException makes Windows Forms route UI thread exceptions to ThreadException
            // instead of letting them go unhandled.
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Application.Current must already exist when this runs.
            System.Windows.Application.Current.DispatcherUnhandledException += (Current_DispatcherUnhandledException);
        }

        #endregion

        /// <summary>
        /// Copies only the primary screen, at its full size, into a new 32-bit ARGB bitmap.
        /// </summary>
        private static Bitmap ScreenShot()
        {
            Bitmap memoryImage;
            memoryImage = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, PixelFormat.Format32bppArgb);
            var memoryGraphics = Graphics.FromImage(memoryImage);
            memoryGraphics.CopyFromScreen(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y, 0, 0, Screen.PrimaryScreen.Bounds.Size, CopyPixelOperation.SourceCopy);
            return memoryImage;
        }




        #region output emailer
        /// <summary>
        /// Reports the exception to support with some basic information.
        /// </summary>
        public void HandleException(object sender, Exception e)
        {
            HandleException(sender, e, ProjectController);
        }

        /// <summary>
        /// Total physical RAM in bytes, from the Visual Basic ComputerInfo helper.
        /// </summary>
        private static ulong GetTotalMemoryInBytes()
        {
            return new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory;
        }

        /// <summary>
        /// Shows dialogs on the calling thread, which is why the AppDomain handler marshals here
        /// onto the UI thread.
        /// </summary>
        private static void HandleException(object sender, Exception e, ProjectController projectController)
        {
            projectController.FlowController.ErrorCount++;
            // Logging is skipped only when the ExceptionContext setting is exactly DEBUG.
            if (Flow.Properties.Settings.Default.ExceptionContext != "DEBUG")
                logger.ErrorException("Exception occured.", e);

            Bitmap image = ScreenShot();

            // Exceptions implementing IRenteLinException do their own handling; no report is
            // offered for them.
            if (e is IRenteLinException)
            {
                (e as IRenteLinException).Handle();
            }
            else
            {
                var notificationView = new ExceptionNotification(e);
                // A report is built only when the notification dialog returns true.
                if ((bool)notificationView.ShowDialog())
                {
                    // Get store information
                    Organization organization = null;
                    // With a project loaded its studio is found by StudioID, and First requires a
                    // match; with none, the first studio in the list is used.
                    if (projectController.CurrentFlowProject != null)
                    {
                        organization =
                            projectController.FlowMasterDataContext.StudioList.Where(
                                o => o.OrganizationID == projectController.CurrentFlowProject.StudioID).First();
                    }
                    else
                    {
                        organization = projectController.FlowMasterDataContext.StudioList[0];
                    }

                    var usedMemory = Process.GetCurrentProcess().WorkingSet64;
                    var totalMemory = GetTotalMemoryInBytes();

                    var flowEdition = "Client Edition";
                    if (projectController.FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
                        flowEdition = string.Format("Server Edition ({0})", projectController.FlowServerIsOn ? "On" : "Off");
                    var platform = Environment.Is64BitProcess ? "x64" : "x86";

                    // Integer division to megabytes, e.g. a working set of 1,610,612,736 bytes
                    // gives 1536 MB, with any remainder dropped.
                    var memory = (usedMemory / 1024 / 1024) + " MB (" + (totalMemory / 1024 / 1024) + " MB total available)";

                    // Fractional minutes since start, e.g. 90 seconds gives 1.5.
                    var uptime = (DateTime.Now - projectController.FlowController.FlowStartTime).TotalMinutes;

                    // Placeholders appear out of order in the text, so each value's array position
                    // must match its number: SupportURL is {10}, so it sits eleventh in the array.
                    string body = string.Format(
                                                    "Computer ID: {0}\nSupportURL: {10}\nActivation Key: {15}\nProject Name: {1}\nFlow Version: {2}\nFlow Edition: {13}\nFlow Platform: {14}\nMemory: {3}\nFlow Up Time: {11} minutes\nSessionID: {12}\nStudio: {4}\nContact: {5}\nEmail: {6}\nPhone: {7}\nUser Message:\n{8}\n\nStack Trace:\n{9}",
                                                    new object[]
                                                    {
                                                        WindowsIdentity.GetCurrent().Name,
                                                        projectController.CurrentFlowProject == null ? "None loaded" : projectController.CurrentFlowProject.FileSafeProjectName,
                                                        FlowContext.GetFlowVersion(),
                                                        memory,
                                                        organization.OrganizationName + " (" + organization.LabCustomerID + ")",
                                                        organization.OrganizationContactName,
                                                        organization.OrganizationContactEmail,
                                                        organization.OrganizationContactPhone,
                                                        notificationView.textBoxDescription.Text,
                                                        e.ToString(),
                                                        projectController.FlowMasterDataContext.PreferenceManager.Application.SupportURL,
                                                        uptime,
                                                        projectController.FlowController.FlowSessionID,
                                                        flowEdition,
                                                        platform,
                                                        projectController.FlowController.ActivationKey
                                                    });

                    // The dialog's ErrorID ties the subject line, the stored report and the
                    // uploaded files together.
                    var subject = string.Format("Flow Bug Notification - ID {0}", notificationView.ErrorID);

                    string screenShot = null;
                    System.IO.FileInfo fileLogInfo = null;
                    var errorInfo = new FlowErrorStore();

                    try
                    {
                        // Looks up the NLog file target named logfile; without one, fileLogInfo
                        // stays null.
                        NLog.Targets.FileTarget target = NLog.LogManager.Configuration.FindTargetByName("logfile") as NLog.Targets.FileTarget;
                        if (target != null)
                        {
                            // The evaluated file name gets forward slashes turned into the
                            // platform separator, single quotes removed and doubled separators
                            // collapsed: on Windows 'C:/logs//flow.log' becomes C:\logs\flow.log.
                            var logFilePath = (SimpleLayout.Evaluate(target.FileName.ToString()))
                                .Replace('/', Path.DirectorySeparatorChar).Replace("'", "");
                            fileLogInfo = new FileInfo(logFilePath.Replace(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString(), Path.DirectorySeparatorChar.ToString()));
                        }

                        // Loads the activation store from the key file FlowController names; only
                        // its ActivationKey is used.
                        var activationStore =
                            (new ActivationValidator(projectController.FlowController.ActivationKeyFile)).Repository.Load();

                        errorInfo.ComputerId = WindowsIdentity.GetCurrent().Name;
                        errorInfo.SupportURL = projectController.FlowMasterDataContext.PreferenceManager.Application.SupportURL;
                        errorInfo.ProjectName = projectController.CurrentFlowProject == null ? "None loaded" : projectController.CurrentFlowProject.FileSafeProjectName;
                        errorInfo.FlowVersion = FlowContext.GetFlowVersion();
                        errorInfo.FlowEdition = flowEdition;
                        errorInfo.Memory = memory;
                        errorInfo.FlowUpTime = ((DateTime.Now - projectController.FlowController.FlowStartTime).TotalMinutes).ToString();
                        errorInfo.SessionID = projectController.FlowController.FlowSessionID;
                        errorInfo.Studio = organization.OrganizationName + " (" + organization.LabCustomerID + ")";
                        errorInfo.Contact = organization.OrganizationContactName;
                        errorInfo.Email = organization.OrganizationContactEmail;
                        errorInfo.Phone = organization.OrganizationContactPhone;
                        // User text and stack trace keep only their first 4000 characters, e.g. a
                        // 5200-character trace keeps characters 0 to 3999.
                        errorInfo.UserMessage = notificationView.textBoxDescription.Text.Substring(0, Math.Min(notificationView.textBoxDescription.Text.Length, 4000));
                        errorInfo.ActivationKey = activationStore.ActivationKey;
                        errorInfo.ErrorDate = DateTime.Now;
                        errorInfo.StackTrace = e.ToString().Substring(0, Math.Min(e.ToString().Length, 4000));
                        errorInfo.ErrorID = notificationView.ErrorID;

                        var flowErrorPost = new FlowErrorPost();
                        // Post returns a temporary file path that both SendFile calls receive,
                        // along with the file to upload, the ErrorID and the bucket settings from
                        // application preferences.
                        string tempFile = flowErrorPost.Post(errorInfo);
                        flowErrorPost.SendFile(tempFile, screenShot, errorInfo.ErrorID.ToString(), 
                            projectController.FlowMasterDataContext.PreferenceManager.Application.ErrorLogAkey, 
                            projectController.FlowMasterDataContext.PreferenceManager.Application.ErrorLogSkey,
                            projectController.FlowMasterDataContext.PreferenceManager.Application.ErrorLogBucketName);
                        flowErrorPost.SendFile(tempFile, fileLogInfo.FullName, errorInfo.ErrorID.ToString(), 
                            projectController.FlowMasterDataContext.PreferenceManager.Application.ErrorLogAkey,
                            projectController.FlowMasterDataContext.PreferenceManager.Application.ErrorLogSkey,
                            projectController.FlowMasterDataContext.PreferenceManager.Application.ErrorLogBucketName);

                        logger.Info("Sent error report ID {0}", notificationView.ErrorID);
                    }
                    catch (Exception)
                    {
                        // Any exception while gathering or sending lands here. The subject, body,
                        // file paths and serialized store, as filled so far, go into a new
                        // UnsentErrors row, which SavePreferences writes out.
                        var errorTable = projectController.FlowMasterDataContext.PreferenceManager.Application.UnsentErrors;
                        var dr = errorTable.NewRow();
                        dr["subject"] = subject;
                        dr["body"] = body;
                        dr["screenShot"] = screenShot;
                        dr["logFile"] = fileLogInfo == null ? null : fileLogInfo.FullName;
                        dr["ErrorStore"] = ObjectSerializer.ToXmlString(new WebServiceFlowErrorMessage { FlowErrorStore = errorInfo });

                        errorTable.Rows.Add(dr);
                        projectController.FlowMasterDataContext.SavePreferences();
                        logger.Warn("Failed to send error report ID {0}", notificationView.ErrorID);
                    }
                }
            }
        }

        private static void Worker(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // e.Argument is cast to ProjectEmailer for the project and progress info and to
            // Emailer for the arguments; the uploader works on the current project.
            var pu =
                new ProjectUploader((e.Argument as ProjectEmailer).ProjectController.FlowController, (e.Argument as ProjectEmailer).ProjectController.FlowMasterDataContext,
                                    (e.Argument as ProjectEmailer).ProjectController.CurrentFlowProject, false, true, null, null);

            var args = new ExceptionWorkerArguements(e.Argument as Emailer);
            pu.ProgressInfo = (e.Argument as ProjectEmailer).ProgressInfo;
            // PrepareUpload's result becomes the attachment, and the arguments reach
            // WorkerCompleted through the worker's RunParameter.
            args.AsyncAttatchment = pu.PrepareUpload();

            (sender as FlowBackgroundWorker).RunParameter = args;

        }
        private static void WorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Reads what Worker left in RunParameter, so it works only after Worker ran on the
            // same FlowBackgroundWorker.
            var arguements = (sender as FlowBackgroundWorker).RunParameter as ExceptionWorkerArguements;
            arguements.Emailer.AddAttachment(arguements.AsyncAttatchment);

        }

        #endregion


        #region event handlers
        /// <summary>
        /// Handles Exceptions within the system.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {

            HandleException(sender, e.Exception);
        }
        /// <summary>
        /// Handles exceptions that can not be caught anywhere else.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UnhandledExceptionHandler(object sender, System.UnhandledExceptionEventArgs e)
        {
            var app = System.Windows.Application.Current;
            // This event can fire on any thread; since HandleException shows dialogs, off-thread
            // calls are sent synchronously to the WPF dispatcher. A non-Exception ExceptionObject
            // arrives as null.
            if (app != null && !app.Dispatcher.CheckAccess())
                app.Dispatcher.Invoke(new Action(() => HandleException(sender, e.ExceptionObject as Exception)));
            else
                HandleException(sender, e.ExceptionObject as Exception);


        }

        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from ending the application for it.
            e.Handled = true;
            HandleException(sender, e.Exception);
        }



        #endregion
    }
}
