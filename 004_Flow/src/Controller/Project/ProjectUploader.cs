#define CLIENT_VERSION // this is for the detach and move code. Project uploads are same // server or client 

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Flow.Controller.Reports;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib;
using Flow.Lib.FlowOrder;
using Flow.Lib.ImageUtils;
using Flow.Schema.Reports;
using Microsoft.VisualBasic.FileIO;            
using Microsoft.Win32;
using System.Web;
using Flow.Lib.Helpers;
using StructureMap;
using System.Net.Http;
using Flow.Lib.Web;

namespace Flow.Controller.Project
{
    //Uploads a .zip of the project to the server.
    public class ProjectUploader
    {
        string _existingPaf;
        FlowProject _flowProject;

        bool _withDetach;
        bool _withReducedImages;

        bool _isNewProject;

        bool _isRedo;

        string _comments;

        int _reducedSize;

        public NotificationProgressInfo ProgressInfo { get; set; }
        FlowMasterDataContext _flowMasterDataContext;
        FlowController _flowController;
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private Dispatcher dispatcher;

        public ProjectUploader(FlowController fctrl, Schema.LinqModel.DataContext.FlowMasterDataContext flowMasterDataContext, FlowProject flowProject, bool withDetach, bool withReducedImages, System.Windows.Threading.Dispatcher disp, string newSize, string existingPaf = null, bool isNewProject = false, bool isRedo = false, string comments = "")
        {
            _existingPaf = existingPaf;
            dispatcher = disp;
            _flowMasterDataContext = flowMasterDataContext;
            _flowProject = flowProject;
            _withDetach = withDetach;
            _withReducedImages = withReducedImages;
            _isNewProject = isNewProject;
            _isRedo = isRedo;
            _comments = comments;
            _flowController = fctrl;
            try
            {
                _reducedSize = Int32.Parse(newSize);
            }
            catch
            {
                _reducedSize = 400;
            }
        }

        void UploadProject_Worker(object sender, DoWorkEventArgs e)
        {
            logger.Info("start background upload worker");
            var waitCount = 0;
            var dots = ".";
            while (_flowProject.initingSubjects)
            {
                dots += ".";
                if (ProgressInfo != null)
                    ProgressInfo.Update("Waiting for subjects to initialize." + dots);
                waitCount += 1;
                System.Threading.Thread.Sleep(3000);
                // wait for 12 minutes then say that we are not initing the subjects
                if (waitCount == 240)
                    _flowProject.initingSubjects = false;
            }

            var orderUploadHistory = new Schema.LinqModel.DataContext.OrderUploadHistory();

            orderUploadHistory.LabOrderId = "0";
            orderUploadHistory.FlowVersion = FlowContext.GetFlowVersion();

            if (ProgressInfo != null)
                ProgressInfo.Update("Preparing Project for Upload");

            string destinationFilePath = _existingPaf;// this is with project reducer
            if (_existingPaf == null)
                destinationFilePath = PrepareUpload();

            if (!String.IsNullOrEmpty(_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AccessKey))
            {
                if (_isNewProject)
                    orderUploadHistory.UploadType += ("S3 - New Project");
                else
                    orderUploadHistory.UploadType += ("S3 - Lab");
            }

            _flowController.ProjectController.FlowMasterDataContext.OrderUploadHistories.InsertOnSubmit(orderUploadHistory);
            _flowController.ProjectController.FlowMasterDataContext.SubmitChanges();
            var jobId = orderUploadHistory.OrderUploadHistoryID;

            var labUploadPath = Path.Combine(
                                    _flowProject.FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory,
                                    "Project_exp_" + jobId);

            if (!Directory.Exists(labUploadPath))
                Directory.CreateDirectory(labUploadPath);

            var clientString = destinationFilePath;
            var together = Path.Combine(labUploadPath, Path.GetFileName(clientString));

            File.Move(clientString, together);

            var mailFileName = Path.Combine(labUploadPath, Path.GetFileNameWithoutExtension(clientString) + "_mail.txt");

            string studioEmail = null;
            if (_flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == (int)_flowProject.StudioID).OrganizationContactEmail != null)
                if (_flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == (int)_flowProject.StudioID).OrganizationContactEmail.Length > 1)
                    studioEmail = _flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == (int)_flowProject.StudioID).OrganizationContactEmail;

            var studioName = _flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == (int)_flowProject.StudioID).OrganizationName;

            // if the lab email exists then try to render the project export pdf.
            // if this fails for some reason both the client and server versions will fail to upload.
            if (_flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail != null && _flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail.Length > 2)
            {
                if (ProgressInfo != null)
                    ProgressInfo.Update("Rendering Order Form");

                var orderFormFileName = Path.Combine(labUploadPath, Path.GetFileNameWithoutExtension(clientString) + "_OrderForm.pdf");

                using (var writer = File.CreateText(mailFileName))
                {
                    writer.WriteLine("To: " + _flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail); // all mail goes to the lab.
                    writer.WriteLine("From: noreply@mailer.example");
                    writer.WriteLine("CC: " + studioEmail);
                    writer.WriteLine("Subject: Flow Project Export Uploaded - " + studioName + " -- DO NOT REPLY");
                    writer.WriteLine("Attatchment: " + orderFormFileName);
                    writer.WriteLine("New Flow Project Export Uploaded\n\nStudio: " + studioName + "\nProject: " + _flowProject.FlowProjectName + "\n\n");
                }

                // must be run on the main thread (caused by wpf)
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    _flowController.ProjectController.CurrentFlowProject.SelectedReportName = "Order Form";

                    var FlowReportView = new FlowReportView(
                      "Order Form", _flowController.ProjectController.CurrentFlowProject);
                    ReportDataDefinitions.GetReportData(FlowReportView, _flowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.FilteredOrderPackages.ToList(), _flowProject);

                    var orderFormReport = new FlowReport(FlowReportView);
                    orderFormReport.OrderNumber = "None";
                    orderFormReport.Generate();

                    ReportDataDefinitions.ExportReport(
                      _flowController.ProjectController.CurrentFlowProject.SelectedReportName + " - " + Path.GetFileNameWithoutExtension(destinationFilePath),
                      orderFormReport.C1Document,
                      new KeyValuePair<string, string>("PDF", "Adobe PDF (*.pdf)|*.pdf"),
                      orderFormFileName,
                      false);
                }));
            }


            if (ProgressInfo != null)
                ProgressInfo.Update("Preparing export for upload.");

            var order = new FlowOrderStore();
            order.OrderID = 0;
            order.OrderDate = DateTime.Now;

            var activationStore = new Flow.Lib.Activation.ActivationValidator(_flowController.ActivationKeyFile).Repository.Load();
            order.ActivationKey = activationStore.ActivationKey;
            order.ProjectName = _flowProject.FlowProjectName;
            order.ComputerName = activationStore.ComputerName;
            order.StudioName = studioName;
            order.FlowVersion = FlowContext.GetFlowVersion();
            order.IsImageMatchExport = false;
            order.SubjectCount = _flowProject.SubjectList.Count;
            order.ImageCount = _flowProject.ImageList.Count;
            order.PackageCount = _flowProject.OrderPackageCount;

            var orderPost = new FlowOrderPost();
            orderPost.Post(order);

            orderUploadHistory.LabOrderId = "0";
            orderUploadHistory.CreateDate = DateTime.Now;
            orderUploadHistory.ProjectName = _flowProject.FlowProjectName;
            orderUploadHistory.ProjectGuid = _flowProject.FlowProjectGuid.ToString();
            orderUploadHistory.ComputerName = activationStore.ComputerName;
            orderUploadHistory.FlowVersion = FlowContext.GetFlowVersion();
            orderUploadHistory.IsImageMatchExport = false;
            orderUploadHistory.SubjectCount = _flowProject.SubjectList.Count;
            orderUploadHistory.ImageCount = _flowProject.ImageList.Count;
            orderUploadHistory.PackageCount = _flowProject.OrderPackageCount;
            orderUploadHistory.IsRedo = _isRedo;
            orderUploadHistory.Comments = _comments;
            _flowController.ProjectController.FlowMasterDataContext.SubmitChanges();
            _flowController.ProjectController.FlowMasterDataContext.RefreshOrderUploadHistoryList();

            if (File.Exists(mailFileName))
            {
                using (var writer = File.AppendText(mailFileName))
                {
                    writer.WriteLine("HistoryID: " + jobId.ToString());
                }
            }

            dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                _flowController.ApplicationPanel.IsEnabled = true;
            }));

#if CLIENT_VERSION

            if (_withDetach)
            {
                _flowMasterDataContext.DetachProject(_flowProject);
                // also delete the local proj that has just been uploaded.
                try
                {

                    Directory.Delete(_flowProject.DirPath, true);

                }
                catch(Exception ex)
                {
                    logger.WarnException("Problem deleting project directory, ignoring", ex);
                }
            }

#endif


            if (ProgressInfo != null)
                ProgressInfo.Complete("Done Preparing Export. Upload has been queued.");

            ProgressInfo = null;
        }

        void UploadProject_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            _flowController.ApplicationPanel.IsEnabled = true;

            if (_flowController.ProjectController.CustomSettings.CreateNewProjectShowOrderForm == false)
            {
                foreach (OrderFormFieldLocal field in _flowProject.FlowProjectDataContext.OrderFormFieldLocalList)
                {
                    field.SelectedValue = field.FieldValue;
                }
            }

            _flowProject.FlowProjectDataContext.SubmitChanges();
        }


        public void BeginAsyncUploadProject()
        {
            System.Threading.Thread.Sleep(3000);

            ProgressInfo = new NotificationProgressInfo("Upload Project", "Initializing...");
            ProgressInfo.AllowCancel = true;
            IShowsNotificationProgress notif = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            notif.ShowNotification(ProgressInfo);
            ProgressInfo.NotificationProgress = notif;

            try
            {
                FlowBackgroundWorkerManager.RunWorker(UploadProject_Worker, UploadProject_Completed);
            }
            catch (Exception)
            {
            }
        }

        public string PrepareUpload()
        {
            var finfo = new FileInfo(FlowContext.FlowTempDirPath);
            if (!finfo.Exists)
                finfo.Directory.Create();


            var destinationFilePath = Path.Combine(finfo.FullName, _flowProject.FileSafeProjectName + ".paf");


            var srcDir = _flowProject.DirPath;


            if (_withReducedImages)
            {
                //We need to put the original project into a temp for modification
                srcDir = FlowContext.CombineDir(FlowContext.FlowTempDirPath, Guid.NewGuid().ToString());

                //Reduce the images
                var dirImagePath = FlowContext.CombineDir(srcDir, "Image");
                var srcImgDir = new DirectoryInfo(_flowProject.ImageDirPath);

                //also copy the project localdb file since it will be needed for import
                var dbinf = new FileInfo(_flowProject.LocalDBPath);
                Flow.Lib.Helpers.IOUtil.CopyFile(_flowProject.LocalDBPath, Path.Combine(srcDir, dbinf.Name));

                //Copy the Images and Reduce them
                var images = srcImgDir.GetFiles("*.jpg");

                // prime the progress bar with values
                ProgressInfo.Update("Reducing image", 0, images.Length, 1, false);
                foreach (var imgFile in images)
                {
                    ProgressInfo++;
                    ProgressInfo.Update("Reducing image " + imgFile.Name);

                    ImageLoader.SaveReducedImage(imgFile.FullName, dirImagePath,
                                                            _reducedSize);
                }
            }

            var zipFile = destinationFilePath;

            var fastZip = new FastZip(new FastZipEvents { Progress = UploadProject_OnZipProgress });
            fastZip.CreateZip(zipFile, srcDir, true, null);

            return zipFile;
        }
        void UploadProject_OnZipProgress(object o, ProgressEventArgs args)
        {
            if (ProgressInfo != null)
            {
                ProgressInfo.Progress = (int)Math.Floor(args.PercentComplete);
                ProgressInfo.Update();
            }
        }
    }
}
