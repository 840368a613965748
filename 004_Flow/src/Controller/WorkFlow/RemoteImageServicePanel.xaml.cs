using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using Flow.View.Project.Base;
using NLog;

namespace Flow.Controller.WorkFlow
{
    /// <summary>
    /// The images of the open project marked for the remote image service (retouching). Send puts
    /// the marked images not sent yet into the lab order queue as one batch
    /// (RemoteImageService_&lt;history id&gt;, sent by the uploader) and marks them "inprogress";
    /// Import takes the PNGs that came back from a folder into the project in place of their
    /// originals and marks them "done".
    /// </summary>
    public partial class RemoteImageServicePanel : ProjectPanelBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public RemoteImageServicePanel()
        {
            InitializeComponent();
        }

        public void setTabFocus(int tab)
        {
            tabCtrl.SelectedIndex = tab;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            CurrentFlowProject.UpdateRemoteImageServiceLists();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            FlowProject project = CurrentFlowProject;
            project.UpdateRemoteImageServiceLists();
            List<SubjectImage> images = project.RemoteImageServiceImageList.Where(i => i.RemoteImageServiceStatus == null || i.RemoteImageServiceStatus == "new").ToList();
            if (images.Count == 0)
            {
                new FlowMessageBox("Remote Image Service", "There are no marked images to send.") { CancelButtonVisible = false }.ShowDialog();
                return;
            }

            OrderUploadHistory history = new OrderUploadHistory();
            history.LabOrderId = "0";
            history.IsRemoteImageServiceUpload = true;
            history.ProjectName = project.FlowProjectName;
            history.ProjectGuid = project.FlowProjectGuid.ToString();
            history.FlowVersion = FlowContext.GetFlowVersion();
            history.ImageCount = images.Count;
            FlowMasterDataContext.OrderUploadHistories.InsertOnSubmit(history);
            FlowMasterDataContext.SubmitChanges();

            string dir = Path.Combine(FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory, "RemoteImageService_" + history.OrderUploadHistoryID);
            Directory.CreateDirectory(dir);
            foreach (SubjectImage image in images)
            {
                File.Copy(image.ImagePathFullRes, Path.Combine(dir, image.ImageFileName), true);
                image.RemoteImageServiceStatus = "inprogress";
                image.DateModified = DateTime.Now;
            }
            project.FlowProjectDataContext.SubmitChanges();

            // The batch is complete: the uploader may take it from now on.
            history.CreateDate = DateTime.Now;
            FlowMasterDataContext.SubmitChanges();
            FlowMasterDataContext.RefreshOrderUploadHistoryList();
            project.UpdateRemoteImageServiceLists();
            logger.Info("Queued {0} image(s) for the remote image service in {1}", images.Count, dir);
        }

        private void btnImportReturned_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "The folder with the returned images";
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            FlowProject project = CurrentFlowProject;
            foreach (string png in Directory.GetFiles(dlg.SelectedPath, "*.png"))
            {
                string dest = Path.Combine(project.ImageDirPath, Path.GetFileName(png));
                File.Copy(png, dest, true);
                ProjectController.JpgPngSwap(dest, "done");
            }
            project.UpdateRemoteImageServiceLists();
        }
    }
}
