/*
 * Publishes the open project's online gallery from this panel. When a project is set, the gallery
 * panel binds to that project's gallery, and the publish button is enabled only when there is a
 * project. A click makes sure a gallery row exists and is saved. It then builds an
 * UploadOnlineGallery from the project's subjects, the API URL preference and the studio key, and
 * runs its Begin on a background worker while the button stays disabled. The completion step
 * enables the button again and rebinds the gallery panel, so the panel shows what publishing
 * changed.
 */
using System;
using System.Linq;
using System.Windows;
using Flow.Controller.OnlineOrdering;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Project.Base;
using NLog;

namespace Flow.UI.Controller.Order
{
    /// <summary>
    /// The open project's gallery on the e-commerce site (Upload.OnlineOrder.EcommerceAPIURL):
    /// its settings and publishing it (UploadOnlineGallery), which creates the gallery and its
    /// subjects and leaves the images in the upload queue. The API key sent is the studio's lab
    /// customer ID.
    /// </summary>
    public partial class OnlineOrdersPanel : ProjectPanelBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public OnlineOrdersPanel()
        {
            InitializeComponent();
        }

        protected override void OnSetFlowController()
        {
            FlowProject project = CurrentFlowProject;
            // With no project the binding is cleared, so the panel never keeps showing the
            // previous project's gallery.
            pnlGallery.DataContext = project == null ? null : project.OnlineGallery;
            btnPublish.IsEnabled = project != null;
        }

        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            FlowProject project = CurrentFlowProject;
            OnlineGallery gallery = project.OnlineGallery;
            // A project's first publish creates its gallery row from the project's GUID and name;
            // the insert is only queued here and is written by the SubmitChanges below.
            if (gallery == null)
            {
                gallery = new OnlineGallery(project.FlowProjectGuid, project.FlowProjectName);
                project.FlowProjectDataContext.OnlineGalleries.InsertOnSubmit(gallery);
            }
            // Runs for new and existing galleries alike, so edits made through the bound panel are
            // stored before publishing starts.
            project.FlowProjectDataContext.SubmitChanges();
            pnlGallery.DataContext = gallery;

            string apiUrl = FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.EcommerceAPIURL;
            // A project without a studio sends a null key.
            string apiKey = project.Studio == null ? null : project.Studio.LabCustomerID;
            UploadOnlineGallery publisher = new UploadOnlineGallery(project, FlowMasterDataContext, gallery,
                project.SubjectList.ToList(), apiUrl, apiKey, chkForceHighRes.IsChecked == true);
            publisher.NotificationInfo = new NotificationProgressInfo("Online Gallery", "Publishing " + gallery.GalleryName);
            publisher.NotificationInfo.Display();

            // Stops a second publish from starting while this one runs; the completion callback
            // enables it again whether or not the work failed.
            btnPublish.IsEnabled = false;
            FlowBackgroundWorkerManager.RunWorker((s, args) =>
            {
                bool done = publisher.Begin();
                logger.Info("Publishing online gallery {0}: {1}", gallery.GalleryName, done ? "done" : "not done");
            }, (s, args) =>
            {
                btnPublish.IsEnabled = true;
                if (args.Error != null)
                    logger.Error("Publishing the online gallery failed: " + args.Error.Message);
                // Setting null first makes the bindings read the gallery again, since assigning
                // the same object would not count as a change.
                pnlGallery.DataContext = null;
                pnlGallery.DataContext = project.OnlineGallery;
            });
        }
    }
}
