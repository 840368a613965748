using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.LinqModel.DataContext.FlowMaster;
using Flow.View.Dialogs;
using Flow.View.Project.Base;
using NetServ.Net.Json;
using NLog;

namespace Flow.Controller.WorkFlow
{
    /// <summary>
    /// The NordaTia (IQ) online galleries. Tab 0 lists the galleries of every project with the
    /// orders waiting in each (asked of the gallery service with the online ordering preferences)
    /// and pulls a gallery's orders into its project; tab 1 is the open project's gallery: its
    /// settings, publishing it (SubmitOnlineOrderDataNew) and pulling its orders.
    /// </summary>
    public partial class OnlineGallerySummaryPanel : ProjectPanelBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public OnlineGallerySummaryPanel()
        {
            InitializeComponent();
        }

        protected override void OnSetFlowController()
        {
            lstGalleries.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("LiveFlowProjectGalleries") { Source = FlowMasterDataContext, IsAsync = true });
            ShowProjectGallery();
        }

        /// <summary>
        /// 0 shows the summary of all galleries, 1 the open project's gallery.
        /// </summary>
        public void setTabFocus(int tab)
        {
            tabCtrl.SelectedIndex = tab;
            ShowProjectGallery();
        }

        private void ShowProjectGallery()
        {
            FlowProject project = CurrentFlowProject;
            ((FrameworkElement)((TabItem)tabCtrl.Items[1]).Content).DataContext = project == null ? null : project.Gallery;
            btnPublish.IsEnabled = project != null;
            btnGetProjectOrders.IsEnabled = project != null && project.Gallery != null;
        }

        #region Orders

        private void btnCheckOrders_Click(object sender, RoutedEventArgs e)
        {
            List<ProjectGallerySummary> galleries = FlowMasterDataContext.LiveFlowProjectGalleries;
            btnCheckOrders.IsEnabled = false;
            FlowBackgroundWorkerManager.RunWorker((s, args) =>
            {
                foreach (ProjectGallerySummary gallery in galleries)
                    CheckNewOrders(gallery);
            }, (s, args) => btnCheckOrders.IsEnabled = true);
        }

        /// <summary>
        /// The gallery's orders the service lists that its project does not hold yet.
        /// </summary>
        private void CheckNewOrders(ProjectGallerySummary gallery)
        {
            var onlineOrder = FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder;
            string statsUrl = onlineOrder.NordaTiaPublishURL + "/customer/" + onlineOrder.NordaTiaCustomerID + "/gallery/" + gallery.EventID + "/orders";
            JsonArray stats = new PullOnlineOrder(FlowMasterDataContext).GetGalleryStats(statsUrl, gallery.EventID);
            if (stats == null)
                return;
            List<IQOrder> newOrders = new List<IQOrder>();
            foreach (IJsonType item in stats)
            {
                JsonObject order = item as JsonObject;
                if (order == null || !order.ContainsKey("orderID"))
                    continue;
                int orderID = (int)((JsonNumber)order["orderID"]).Value;
                if (gallery.knownOrderIDs == null || !gallery.knownOrderIDs.Contains(orderID))
                    newOrders.Add(new IQOrder(orderID, gallery.EventID));
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                gallery.newOrders = newOrders;
                gallery.NewOnlineOrders = newOrders.Count;
            }));
        }

        private void btnGetOrders_Click(object sender, RoutedEventArgs e)
        {
            ProjectGallerySummary gallery = (sender as Button).Tag as ProjectGallerySummary;
            if (gallery == null)
                return;
            if (CurrentFlowProject == null || gallery.FlowProject == null || CurrentFlowProject.FlowProjectGuid != gallery.FlowProject.FlowProjectGuid)
            {
                new FlowMessageBox("Get Orders", "Please open the project " + gallery.ProjectName + " first; its orders are pulled into the open project.") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            PullOrders(gallery);
        }

        private void btnGetProjectOrders_Click(object sender, RoutedEventArgs e)
        {
            ProjectGallery projectGallery = CurrentFlowProject.Gallery;
            ProjectGallerySummary gallery = FlowMasterDataContext.LiveFlowProjectGalleries.FirstOrDefault(g => g.EventID == projectGallery.GalleryCode);
            if (gallery == null)
            {
                new FlowMessageBox("Get Orders", "This project's gallery has not been published yet.") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            FlowBackgroundWorkerManager.RunWorker((s, args) => CheckNewOrders(gallery), (s, args) => PullOrders(gallery));
        }

        private void PullOrders(ProjectGallerySummary gallery)
        {
            if (gallery.newOrders == null || gallery.newOrders.Count == 0)
            {
                new FlowMessageBox("Get Orders", "There are no new orders for this gallery.") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            new PullOnlineOrder(FlowMasterDataContext).BeginDownloadOrders(CurrentFlowProject, gallery, Dispatcher, FlowController);
        }

        #endregion

        #region Publish

        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            FlowProject project = CurrentFlowProject;
            if (project.Gallery == null)
                ProjectController.initOnlineGallerySettings();
            ProjectGallery gallery = project.Gallery;
            if (gallery == null)
                return;
            project.FlowProjectDataContext.SubmitChanges();
            ShowProjectGallery();

            SubmitOnlineOrderDataNew publisher = new SubmitOnlineOrderDataNew(project, FlowMasterDataContext, gallery, project.SubjectList.ToList());
            publisher.doCrop = gallery.ApplyCrops == true;
            publisher.SwitchShippingEnabled = gallery.SwitchShipping;
            publisher.allowableYearbookSelections = gallery.YearbookPoses;
            publisher.NotificationInfo = new NotificationProgressInfo("Online Gallery", "Publishing " + gallery.GalleryName);
            publisher.NotificationInfo.Display();

            btnPublish.IsEnabled = false;
            FlowBackgroundWorkerManager.RunWorker((s, args) =>
            {
                bool done = publisher.Begin();
                logger.Info("Publishing gallery {0}: {1}", gallery.GalleryName, done ? "done" : "not done");
            }, (s, args) =>
            {
                btnPublish.IsEnabled = true;
                if (args.Error != null)
                    logger.Error("Publishing the gallery failed: " + args.Error.Message);
                ProjectController.UpdateCurrentFlowProjectGallery();
                ShowProjectGallery();
            });
        }

        #endregion
    }
}
