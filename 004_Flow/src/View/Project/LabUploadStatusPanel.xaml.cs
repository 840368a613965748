namespace Flow.View.Project
{
    using booltype = System.Boolean;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Flow.Schema.LinqModel.DataContext;
    using Flow.Controller;
    using Flow.View.Project.Base;

    /// <summary>
    /// Project panel for displaying the Lab upload status information.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="Flow.View.Project.Base.IProjectPanel" />
    public partial class LabUploadStatusPanel : ProjectPanelBase
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets or sets the lab order uploader.
        /// </summary>
        /// <value>
        /// The lab order uploader.
        /// </value>
        public LabOrderUploader LabOrderUploader { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabUploadStatusPanel"/> class.
        /// </summary>
        public LabUploadStatusPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the Click event of the btnDeleteUploadQueueItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnDeleteUploadQueueItem_Click(object sender, RoutedEventArgs e)
        {
            OrderUploadHistory oup = (sender as Button).Tag as OrderUploadHistory;
            logger.Info("Clicked Delete button on upload queue item: type='{0}' project={1}", oup.UploadTypeA, oup.ProjectName);
            LabOrderUploader.CancelOrder(oup);
        }

        /// <summary>
        /// Handles the MouseUp event of the TextBlock control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Lists the queue folders on every click, so a folder created or removed since the
            // panel loaded is seen. A missing queue directory makes GetDirectories throw.
            string[] orderDirs = System.IO.Directory.GetDirectories(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory);
            OrderUploadHistory oup = (sender as TextBlock).DataContext as OrderUploadHistory;

            // A lab order id takes precedence. The history id is tried only when the item has no
            // lab order id.
            if (oup != null && !String.IsNullOrEmpty(oup.LabOrderId))
            {
                foreach (string s in orderDirs)
                {
                    // This is a substring match, not a suffix match. For id 12, folders ending in
                    // "_12" and "_123" both match, and each match opens its own window.
                    if (s.Contains("_" + oup.LabOrderId))
                    {
                        System.Diagnostics.Process.Start(s);
                    }
                }
            }
            else
            {
                // Ids of zero or less are skipped, so an unsaved row with no lab order id opens
                // nothing.
                if (oup != null && oup.OrderUploadHistoryID > 0)
                {
                    foreach (string s in orderDirs)
                    {
                        if (s.Contains("_" + oup.OrderUploadHistoryID.ToString()))
                        {
                            System.Diagnostics.Process.Start(s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the btnRefresh control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Refresh treats a missing folder as a finished upload. This scan decides which
            // pending rows get stamped as uploaded.
            string[] orderDirs = System.IO.Directory.GetDirectories(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory);
            OrderUploadHistory oup;

            // Only rows with no UploadDate are pending and checked. Rows that already have a date
            // are never revisited.
            foreach (OrderUploadHistory uploadHistory in FlowController.ProjectController.FlowMasterDataContext.OrderUploadHistories.Where(o => o.UploadDate == null))
            {
                oup = uploadHistory;
                String p = "";

                if (oup != null && !String.IsNullOrEmpty(oup.LabOrderId))
                {
                    foreach (string s in orderDirs)
                    {
                        // Refresh uses EndsWith, which is stricter than the substring match used
                        // when opening a folder. "_12" does not match a folder ending in "_123".
                        if (s.EndsWith("_" + oup.LabOrderId))
                        {
                            p = s;
                        }
                    }
                }

                // This check runs even when the lab order id matched. A match on the history id
                // therefore also sets p, and the last match wins. p stays empty only when neither
                // id matches any folder.
                if (oup != null && oup.OrderUploadHistoryID > 0)
                {
                    foreach (string s in orderDirs)
                    {
                        if (s.EndsWith("_" + oup.OrderUploadHistoryID.ToString()))
                        {
                            p = s;
                        }
                    }
                }

                // No folder means the queue no longer holds the order. The row is stamped now and
                // saved at once, and the bound list is reloaded for each such row.
                if (p == "")
                {
                    oup.UploadDate = DateTime.Now;
                    FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    FlowController.ProjectController.FlowMasterDataContext.RefreshOrderUploadHistoryList();
                }
            }

        }
    }
}
