/*
 * Hosts the main window's navigation bar and the area under it, where one sub-panel is shown at a
 * time. Header button clicks are logged and handed to FlowController. The public Show methods ask
 * MultipleSubPanelManager for a panel type tied to one header button, and the PanelShown handler
 * refreshes button states and the logo after each switch. Progress notifications come in through
 * IShowsNotificationProgress and are tracked in progressMap, so each NotificationProgressInfo
 * keeps one on-screen control. The other handlers cover project commands, hold images, upload
 * counters, keyboard shortcuts and login. Nearly all of them reach state through
 * FlowController.ProjectController, so FlowController has to be assigned before the user can
 * interact with the panel.
 */
using Flow.Controller;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.View.Dialogs;
using Flow.Controls.ProgressNotificationControl;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Capture;
using Flow.View.Catalog;
using Flow.View.Edit;
using Flow.View.Edit.ImageAdjustments;
using Flow.View.Preferences;
using Flow.View.Project;
using Flow.View.Reports;
using NLog;
using StructureMap;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Flow.View
{
    public partial class ApplicationPanel : UserControl, IShowsNotificationProgress
    {
        /// <summary>
        /// Class-wide NLog logger used for navigation clicks, project commands and the BEGIN/DONE
        /// lines of notifications.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The constructor does not set this, so it has to be assigned from outside before any
        /// handler or Show method that dereferences it runs.
        /// </summary>
        public FlowController FlowController { get; set; }
        /// <summary>
        /// The same button objects are passed later to ShowPanel and KillPanel to say which header
        /// a panel belongs to.
        /// </summary>
        protected List<Button> HeaderButtons = new List<Button>();

        /// <summary>
        /// Created once in the constructor and used by every Show method and by
        /// KillCaptureDockPanel.
        /// </summary>
        protected MultipleSubPanelManager SubPanelManager { get; set; }

        /// <summary>
        /// Keyed by the NotificationProgressInfo instance, so later updates for that info reach the
        /// control data created in ShowNotification rather than a new one.
        /// </summary>
        private Dictionary<NotificationProgressInfo, ProgressNotificationControlData> progressMap = new Dictionary<NotificationProgressInfo, ProgressNotificationControlData>();

        public ApplicationPanel()
        {
            // Must run first, because the named XAML elements used below stay null until
            // InitializeComponent creates them.
            InitializeComponent();

            // All header buttons are added before the manager is built, since the manager is given
            // this list only once, in its constructor.
            HeaderButtons.Add(uxTest);
            HeaderButtons.Add(uxProject);
            HeaderButtons.Add(uxEdit);
            HeaderButtons.Add(uxCapture);
            HeaderButtons.Add(uxLayout);
            HeaderButtons.Add(uxCatalog);
            HeaderButtons.Add(uxReports);
            HeaderButtons.Add(uxPreferences);

            // Panels shown by the manager are placed in uxMainChild.
            SubPanelManager = new MultipleSubPanelManager(HeaderButtons, uxMainChild);
            SubPanelManager.PanelShown += SubPanelManager_PanelShown;

            // The close buttons sit inside the filter and search panels. Closing only hides a
            // panel, so its contents stay as they were for the next time it opens.
            FilterPanel.btnCloseFilter.Click += new RoutedEventHandler(btnCloseFilter_Click);
            SearchPanel.btnCloseSearch.Click += new RoutedEventHandler(btnCloseSearch_Click);

            // Starting footer text. ShowMainProjectPanel later rewrites it with the activation key
            // appended.
            txtFlowVersion.Text = "Version: " + FlowContext.GetFlowVersion() + " - Click for Support";
        }

        private void btnCloseFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterPanel.Visibility = Visibility.Hidden;
        }
        private void btnCloseSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchPanel.Visibility = Visibility.Hidden;
        }

        public void RefreshSubPanelManager()
        {
        }

        private void SubPanelManager_PanelShown(object sender, EventArgs<UIElement> e)
        {
            // Without a saved project the Capture, Edit and Reports buttons are disabled; a
            // project's load enables them again (ProjectController.Load).
            if (FlowController.ProjectController.CurrentFlowProject == null || FlowController.ProjectController.CurrentFlowProject.IsNew)
            {
                uxCapture.IsEnabled = false;
                uxEdit.IsEnabled = false;
                uxReports.IsEnabled = false;
            }
            // Any exception from the logo refresh is swallowed, so a missing, locked or unreadable
            // logo file cannot stop a panel switch.
            try
            {
                UpdateBrandedLogo();
            }
            catch { }

        }

        /// <summary>
        /// Replaces the lab logo with flowlogo.png from the layout graphics directory when that
        /// file exists. Otherwise the current image stays as it is.
        /// </summary>
        public void UpdateBrandedLogo()
        {
            if (File.Exists(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Layout.GraphicsDirectory + "/flowlogo.png"))
            {
                var fileStream = new FileStream(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Layout.GraphicsDirectory + "/flowlogo.png", System.IO.FileMode.Open, System.IO.FileAccess.Read);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = fileStream;
                image.EndInit();
                // BitmapCacheOption.OnLoad makes the CachedBitmap read all pixel data now. That is
                // why the file stream can be closed right after the source is assigned.
                CachedBitmap cachedBitmap = new CachedBitmap(image, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                ImgLabLogo.Source = cachedBitmap;
                // Closed only after the bitmap has been cached. Closing it before the cache is
                // built would leave the image without data to read.
                fileStream.Close();
            }


        }

        private void uxTest_Click(object sender, RoutedEventArgs e)
        {
            FlowController.Test();
        }

        private void uxTest2_Click(object sender, RoutedEventArgs e)
        {
            // Shows a sample notification with placeholder text through the same path that real
            // progress reporting uses.
            ShowNotification(new NotificationProgressInfo("Title", "Message"));
        }


        private void uxProject_Click(object sender, RoutedEventArgs e)
        {

            logger.Info("Project button clicked in main navigation bar");


            // The navigation handlers only log and delegate. FlowController decides what to show
            // for each section.
            FlowController.Project();

        }

        private void uxCapture_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Capture button clicked in main navigation bar");

            FlowController.Capture();
        }

        private void uxEdit_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Edit button clicked in main navigation bar");

            FlowController.Edit();
        }

        private void uxLayout_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Layout button clicked in main navigation bar");

            FlowController.Layout();
        }

        private void uxCatalog_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Catalog button clicked in main navigation bar");

            FlowController.Catalog();
        }

        private void uxReports_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Reports button clicked in main navigation bar");

            FlowController.Reports();
        }

        private void uxPreferences_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Preferences button clicked in main navigation bar");

            FlowController.Preferences();
        }

        private void uxSupportURL_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Support URL button clicked on Flow logo");

            // Opens local help when it is installed, and falls back to the configured support URL
            // otherwise.
            LaunchSupportURL();
        }

        public void ShowTestPanel()
        {
            SubPanelManager.ShowPanel<TestPanel>(uxTest);
        }

        public MainProjectPanel ShowMainProjectPanel()
        {
            // The controller is assigned only when the panel has none, so a controller already set
            // on a reused panel instance is kept.
            MainProjectPanel panel = SubPanelManager.ShowPanel<MainProjectPanel>(uxProject);

            if (panel.FlowController == null)
            {
                panel.FlowController = this.FlowController;
            }

            // Once the project panel has been shown, the footer also shows the activation key.
            txtFlowVersion.Text = "Version: " + FlowContext.GetFlowVersion() + " - Click for Support (" + this.FlowController.ActivationKey + ")"; ;

            return panel;
        }

        public void ShowFlowServerPanel()
        {
            MainProjectPanel panel = SubPanelManager.ShowPanel<MainProjectPanel>(uxProject);

            if (panel.FlowController == null)
            {
                panel.FlowController = this.FlowController;
            }
            // Switches the project panel to its Flow server view. UpdateLayout then forces a
            // synchronous layout pass on the incoming list.
            panel.ShowFlowServerPanel().IncomingList.UpdateLayout();
        }


        public void KillCaptureDockPanel()
        {

            // Asks the manager to remove the CaptureDockPanel registered under the capture button.
            // The Show methods below only switch to a panel.
            SubPanelManager.KillPanel<CaptureDockPanel>(uxCapture);

        }

        public CaptureDockPanel ShowCaptureDockPanel()
        {
            return SubPanelManager.ShowPanel<CaptureDockPanel>(uxCapture);
        }

        public EditDockPanel ShowEditDockPanel()
        {
            return SubPanelManager.ShowPanel<EditDockPanel>(uxEdit);
        }

        public DataImportPanel ShowDataImportPanel()
        {
            // The data import and image adjustments panels are both registered under the Edit
            // button, together with the edit dock.
            return SubPanelManager.ShowPanel<DataImportPanel>(uxEdit);
        }

        public ImageAdjustmentsPanel ShowImageAdjustmentsPanel()
        {
            return SubPanelManager.ShowPanel<ImageAdjustmentsPanel>(uxEdit);
        }

        public LayoutPanel ShowLayoutPanel()
        {
            return SubPanelManager.ShowPanel<LayoutPanel>(uxLayout);
        }

        public CatalogDockPanel ShowFlowCatalogEditor()
        {
            return SubPanelManager.ShowPanel<CatalogDockPanel>(uxCatalog);
        }

        public ReportsDockPanel ShowReports()
        {
            return SubPanelManager.ShowPanel<ReportsDockPanel>(uxReports);
        }
        
        public NordaTiaCatalogPanel ShowNordaTiaCatalogPanel()
        {
            // The NordaTia catalog panel and the product package editor share the Catalog button
            // with the catalog dock.
            return SubPanelManager.ShowPanel<NordaTiaCatalogPanel>(uxCatalog);
        }

        public ProductPackageEditor ShowProductPackageEditor()
        {
            return SubPanelManager.ShowPanel<ProductPackageEditor>(uxCatalog);
        }

        public PreferenceSectionsPanel ShowPreferencesPanel()
        {
            return SubPanelManager.ShowPanel<PreferenceSectionsPanel>(uxPreferences);
        }

        public void ShowNotification(NotificationProgressInfo info)
        {
            var notification = new ProgressNotificationControlData();
            // Any earlier entry for the same info is replaced, so calling this twice for one info
            // creates a second control and the map keeps only the newest.
            progressMap[info] = notification;
            notification.StatusTextTop = info.Title;
            notification.StatusTextBottom = info.Message;
            notification.AllowCancel = info.AllowCancel;
            // A Progress of -1 means no value is given, and the bar keeps its default. A Progress
            // of 40 would set the bar to 40.
            if (info.Progress != -1)
                notification.ProgressBarValue = info.Progress;
            notification.ControlContainer = uxProgNotification;

            // The control changes go through InvokeIfRequired on uxProgNotification. A ZIndex of
            // 100 puts the notification above siblings that have a lower ZIndex.
            uxProgNotification.InvokeIfRequired(() =>
            {
                uxProgNotification.CreateNotification(notification);
                uxProgNotification.Visibility = Visibility.Visible;
                uxProgNotification.SetValue(Panel.ZIndexProperty, 100);
            });

            logger.Info(@"BEGIN {0}", info.Title);
        }

        public void UpdateNotification(NotificationProgressInfo info)
        {
            // An info that has not been seen yet is shown first, so callers may update without
            // showing. Its values are then applied again below.
            if (!progressMap.ContainsKey(info))
                ShowNotification(info);
            var notification = progressMap[info];
            // A user cancel is handled once. The flag is reset, info.Cancel() is called and this
            // update is dropped, so the next update for the same info goes through normally.
            if (notification.IsCanceled)
            {
                notification.IsCanceled = false;
                info.Cancel();

                return;
            }

            notification.StatusTextTop = info.Title;
            notification.StatusTextBottom = info.Message;

            // Unlike ShowNotification, Progress is copied here even when it is -1.
            notification.ProgressBarValue = info.Progress;
            notification.IsComplete = info.IsComplete;
            notification.DoneButtonOn = info.DoneButtonOn;
            uxProgNotification.InvokeIfRequired(() =>
            {
                uxProgNotification.UpdateNotification(notification);
            });


            if (info.IsComplete)
                logger.Info(@"DONE {0}", info.Title);
        }

        private void LaunchSupportURL()
        {
            // A local help file under the app data folder takes precedence over any support URL.
            string helpPath = Path.Combine(FlowContext.FlowAppDataDirPath, "Help", "flow.chm");
            if (File.Exists(helpPath))
            {
                // ShowHelp needs a Windows Forms parent control, so a new Control is created just
                // for this call.
                System.Windows.Forms.Help.ShowHelp(new System.Windows.Forms.Control(), helpPath);
            }
            else
            {
                string supportURL = this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SupportURL;

                // A null or empty URL is logged as a warning, and nothing is launched.
                if (supportURL != null && supportURL != "")
                {
                    logger.Info(@"Launching support URL '{0}'", supportURL);

                    Process process = new Process();

                    // The URL is given as the file name to start, so the shell opens it with its
                    // default handler.
                    process.StartInfo = new ProcessStartInfo(supportURL);

                    process.Start();
                }
                else
                {
                    logger.Warn("Not launching support URL because one has not been specified in Preferences->Application");
                }
            }
        }

        private void EditProjectPreferences_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Edit Project Preferences button");

            // Each project command first brings up the project panel and then acts on
            // CurrentFlowProject.
            this.ShowMainProjectPanel();
            FlowController.ProjectController.EditProjectPreferences(this.FlowController.ProjectController.CurrentFlowProject);
        }

        private void ArchiveProject_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Archive Project button");

            this.ShowMainProjectPanel();
            // Archive and Upload differ only in the second argument to ExportProject: false here,
            // true in UploadProject_Click. The IQ export further down passes "IQ" as the third
            // argument.
            FlowController.ProjectController.ExportProject(FlowController.ProjectController.CurrentFlowProject, false, "");
        }

        private void SubmitOrders_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Submit Orders button");

            this.ShowMainProjectPanel();
            FlowController.ProjectController.SubmitOrders(FlowController.ProjectController.CurrentFlowProject);
        }

        private void UploadProject_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Upload Project button");

            this.ShowMainProjectPanel();
            FlowController.ProjectController.ExportProject(FlowController.ProjectController.CurrentFlowProject, true, "");
        }


        private void SubmitOnlineOrderData_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Submit Online Order Data button");
            // Submitting online order data also hides the online gallery alert button.
            btnOnlineGalleryAlert.Visibility = Visibility.Hidden;
            this.ShowMainProjectPanel();
            FlowController.ProjectController.SubmitOnlineOrderData(FlowController.ProjectController.CurrentFlowProject);
        }

        private void RemoteImageService_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Remote Image Service button");

            this.ShowMainProjectPanel();
            FlowController.ProjectController.ViewRemoteImageServiceStatus(FlowController.ProjectController.CurrentFlowProject);
            // The project's remote image service lists are refreshed after the status view has
            // been opened.
            FlowController.ProjectController.CurrentFlowProject.UpdateRemoteImageServiceLists();

        }

        private void btnDeleteProject_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Delete Project button");

            this.ShowMainProjectPanel();
            FlowController.ProjectController.DeleteProject(FlowController.ProjectController.CurrentFlowProject, "Do You Really Want To Delete This Project?", true, false);
        }

        private void btnArchiveProject_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Archive Project button");

            this.ShowMainProjectPanel();
            FlowController.ProjectController.ArchiveDeleteProject(FlowController.ProjectController.CurrentFlowProject);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Save Project button");
            // This is the same save logic as F7 in UserControl_PreviewKeyUp. The network parent is
            // updated only when UpdateNetworkProject is set, and the flag is cleared before the
            // update.
            if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateNetworkProject)
            {
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateNetworkProject = false;
                FlowController.ProjectController.UpdateNetworkParent();
                NotificationProgressInfo.QuickStatus("Project Saved", "Project Saved");
            }
            else
                NotificationProgressInfo.QuickStatus("Save Project", "Done, no new changes detected");
        }

        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // When Alt is held, WPF reports the real key in SystemKey rather than Key. That is why
            // the image flag shortcuts read SystemKey, while F7 and F12 below read Key.
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.UseAutoImageFlag && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {

                if (FlowController.CaptureController != null && FlowController.CaptureController.CaptureDockPanel != null)
                {
                    // Alt plus a letter selects the first custom image type whose description
                    // starts with that letter, ignoring case. For example, Alt+R selects a type
                    // named "Retouch".
                    if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.CustomProjectImageTypes.Any(p => p.ProjectImageTypeDesc.StartsWith(e.SystemKey.ToString().ToLower(), true, System.Globalization.CultureInfo.CurrentCulture)))
                    {
                        FlowController.CaptureController.CaptureDockPanel.cmbAutoImageFlag.SelectedItem =
                            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.CustomProjectImageTypes.FirstOrDefault(p => p.ProjectImageTypeDesc.StartsWith(e.SystemKey.ToString().ToLower(), true, System.Globalization.CultureInfo.CurrentCulture));
                        FlowController.CaptureController.CaptureDockPanel.clearKeyMap();
                    }

                    if (e.SystemKey.ToString().ToLower() == "i")
                    {
                        FlowController.CaptureController.CaptureDockPanel.cmbAutoImageFlag.SelectedIndex = 0;
                        FlowController.CaptureController.CaptureDockPanel.clearKeyMap();
                    }
                }
            }

            // F7 saves the project. It returns early when no project is open.
            if (e.Key == Key.F7)
            {
                if (FlowController.ProjectController.CurrentFlowProject == null)
                    return;
                if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateNetworkProject)
                {
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateNetworkProject = false;
                    FlowController.ProjectController.UpdateNetworkParent();
                    NotificationProgressInfo.QuickStatus("Project Saved", "Project Saved");
                }
                else
                    NotificationProgressInfo.QuickStatus("Save Project", "Done, no new changes detected");
            }

            // F12 opens the CreateLooks dialog modally, but only when a project is loaded.
            if (e.Key == Key.F12)
            {
                if (FlowController.ProjectController.CurrentFlowProject != null)
                {
                    var CreateLooks = new CreateLooks(FlowController.ProjectController);
                    CreateLooks.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Close the flow application
        /// </summary>
        public void CloseFlow()
        {
            // Shuts down the whole WPF application, not just this panel.
            Application.Current.Shutdown();
        }

        private void Uploading_Button_Click(object sender, RoutedEventArgs e)
        {
            // The project panel is shown first, so it is on screen when its lab upload status view
            // opens.
            this.ShowMainProjectPanel();
            this.FlowController.ProjectController.MainProjectPanel.ShowLabUploadStatusPanel();
        }
        public void UpdateSYDEVEXImageNumbersInCapture(bool ShowDoneMessage = false)
        {
            if (FlowController.ProjectController == null || FlowController.ProjectController.CurrentFlowProject == null)
            {
                return;
            }
              // Removes duplicate images by ImageFileName and keeps the first image with each
              // name. For example, a.jpg, b.jpg, a.jpg give a total of 2.
              List<SubjectImage> sublist = new List<SubjectImage>();
              foreach (SubjectImage si in FlowController.ProjectController.CurrentFlowProject.ImageList)
              {
                  if (!sublist.Any(i => i.ImageFileName == si.ImageFileName))
                  {
                      sublist.Add(si);
                  }
              }
             
              int totalImages = sublist.Count;

              // Only the kept first entry of each file name is tested for IsInSYDEVEX. A later
              // duplicate that is in SYDEVEX does not count when its first entry is not.
              int uploadedImages = sublist.Count(ii => ii.IsInSYDEVEX);
              // Shown as uploaded over total, for example "3/5".
              lblSYDEVEXUploadStats.Content = uploadedImages.ToString() + @"/" + totalImages.ToString();
            
           int totalHotFolderImages = 0;
           int doneHotFolderImages = 0;
              // Archive counts are fetched only when UploadHotFolderArchive is on. Otherwise both
              // stay 0 and the archive label keeps its old text.
              if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UploadHotFolderArchive)
              {
                  totalHotFolderImages = FlowController.ProjectController.GetArchiveImageCount();
                  doneHotFolderImages = FlowController.ProjectController.GetArchiveImageUploadedCount();
                  lblSYDEVEXUploadStatsArchive.Content = doneHotFolderImages.ToString() + @"/" + totalHotFolderImages.ToString();
              }
              // The done message needs every unique image uploaded and, when archive upload is on,
              // every archive image too. For example, 5/5 images with an archive count of 2/3
              // shows nothing.
              if (ShowDoneMessage)
              {
                  if (totalImages == uploadedImages)
                  {
                      if ((FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UploadHotFolderArchive && totalHotFolderImages == doneHotFolderImages) || (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UploadHotFolderArchive))
                      {
                          // The notification target is taken from the ObjectFactory container, not
                          // from this instance directly.
                          NotificationProgressInfo info =
                              new NotificationProgressInfo("Done Uploading", "All Images have been uploaded to SYDEVEX.")
                              {
                                  Count = 100,
                                  Index = 0,
                                  NotificationProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>(),
                                  AllowCancel = true
                              };

                          // Order matters: display, set progress to 100, update the text, mark
                          // complete, then show the done button.
                          info.Display(true);
                          info.Progress = 100;
                          info.Update("All Images have been uploaded to SYDEVEX.");
                          info.Complete("All Images have been uploaded to SYDEVEX.");
                          info.ShowDoneButton();
                      }
                  }
                }
        }
        private void btnHoldItems_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the hold button toggles the hold options dropdown open or closed.
            if (cmbHoldOptions.IsDropDownOpen)
            {
                cmbHoldOptions.IsDropDownOpen = false;
            }
            else
            {
                cmbHoldOptions.IsDropDownOpen = true;
            }

        }

        private void cmbHoldOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbHoldOptions.SelectedValue != null)
            {
                // Only the "Clear Hold Images" item has an action here. It empties the project's
                // hold image list.
                if (((ComboBoxItem)cmbHoldOptions.SelectedValue).Content.Equals("Clear Hold Images"))
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ClearHoldImageList();

                {
                    // The selection is reset after it is handled, so picking the same item again
                    // raises SelectionChanged again. The reset fires this handler once more with
                    // SelectedValue null, and the null check skips that call.
                    cmbHoldOptions.SelectedIndex = -1;
                }
            }
        }

        private void btnOnlineGalleryAlert_Loaded(object sender, RoutedEventArgs e)
        {
        }



        private void lbxHoldImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first newly selected hold image is used. The project jumps to its
                // subject's ticket code.
                SubjectImage si = (SubjectImage)e.AddedItems[0];
                FlowController.ProjectController.GotoTicketID(si.Subject.TicketCode);
            }
        }




        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // The filter and search panels are mutually exclusive. Opening one hides the other,
            // and the DataContext is set again on each open.
            if (FilterPanel.Visibility == Visibility.Visible)
            {
                FilterPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                FilterPanel.DataContext = this.FlowController;
                FilterPanel.Visibility = Visibility.Visible;
                SearchPanel.Visibility = Visibility.Hidden;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (SearchPanel.Visibility == Visibility.Visible)
            {
                SearchPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                SearchPanel.DataContext = this.FlowController;
                SearchPanel.Visibility = Visibility.Visible;
                FilterPanel.Visibility = Visibility.Hidden;
            }
        }

        private void btnOnlineSupport_Click(object sender, RoutedEventArgs e)
        {
            // The online support panel toggles independently of the filter and search panels.
            if (OnlineSupportPanel.Visibility == Visibility.Visible)
            {
                OnlineSupportPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                OnlineSupportPanel.DataContext = this.FlowController;
                OnlineSupportPanel.Visibility = Visibility.Visible;
            }
        }


        private void btnImportData_Click(object sender, RoutedEventArgs e)
        {
            FlowController.DataImport();
        }



        private void SubmitOnlineOrders_Click(object sender, RoutedEventArgs e)
        {
            btnOnlineGalleryAlert.Visibility = Visibility.Hidden;
            logger.Info(@"Clicked Submit Online Order Data button");

            this.ShowMainProjectPanel();

            var onlineOrder = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder;
            var project = FlowController.ProjectController.CurrentFlowProject;

            // Neither an ecommerce URL nor an NordaTia customer ID is set, so the user is sent to
            // the online ordering preferences.
            if (string.IsNullOrEmpty(onlineOrder.EcommerceAPIURL) && string.IsNullOrEmpty(onlineOrder.NordaTiaCustomerID))
            {
                PreferenceSectionsPanel preferencePanel = this.ShowPreferencesPanel();
                preferencePanel.FlowController = this.FlowController;
                preferencePanel.ShowOnlineOrderingPanel();
            }
            else if (project == null && !string.IsNullOrEmpty(onlineOrder.NordaTiaCustomerID))
            {
                // With no project open, a NordaTia customer ID is enough to reach
                // SubmitOnlineOrderData, which is called with a null project.
                this.FlowController.ProjectController.SubmitOnlineOrderData(project);
            }
            else if (project != null && project.OnlineGallery != null && !string.IsNullOrEmpty(project.OnlineGallery.GalleryURL))
            {
                // A project with an OnlineGallery URL goes to SubmitOnlineOrders. This check comes
                // before the Gallery URL check below.
                this.FlowController.ProjectController.SubmitOnlineOrders(project);
            }
            else if (project != null && project.Gallery != null && !string.IsNullOrEmpty(project.Gallery.GalleryURL))
            {
                // A project with only a Gallery URL goes to SubmitOnlineOrderData instead.
                this.FlowController.ProjectController.SubmitOnlineOrderData(project);
            }
            else if (project != null && !string.IsNullOrEmpty(onlineOrder.EcommerceAPIURL) && string.IsNullOrEmpty(onlineOrder.NordaTiaCustomerID))
            {
                // For example, a project is open, there are no gallery URLs, EcommerceAPIURL is
                // set and the customer ID is empty. Orders then go to SubmitOnlineOrders.
                this.FlowController.ProjectController.SubmitOnlineOrders(project);
            }
            else if (!string.IsNullOrEmpty(onlineOrder.NordaTiaCustomerID) && string.IsNullOrEmpty(onlineOrder.EcommerceAPIURL))
            {
                // Reached with a customer ID only and no ecommerce URL, when no earlier branch
                // matched.
                this.FlowController.ProjectController.SubmitOnlineOrderData(project);
            }
            else
            {
                // Reached when no project is open and only an ecommerce URL is set, or when a
                // project has no gallery URL and both settings are filled in.
                PreferenceSectionsPanel preferencePanel = this.ShowPreferencesPanel();
                preferencePanel.FlowController = this.FlowController;
                preferencePanel.ShowOnlineOrderingPanel();
            }
        }

        private void btnExportForRetouch_Click(object sender, RoutedEventArgs e)
        {
            ExportRetouch exportForEditing = new ExportRetouch(FlowController.ProjectController.CurrentFlowProject);
            // Opens the retouch export for the current project as a modal dialog.
            exportForEditing.ShowDialog();
        }

        private void stkProjectName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the project name shows verification stats only when that preference is on.
            // The dialog's cancel button is hidden.
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowVerificationStats)
            {
                ProjectVerificationDialog pvd = new ProjectVerificationDialog(FlowController.ProjectController.CurrentFlowProject);
                pvd.btnCancel.Visibility = Visibility.Hidden;
                pvd.ShowDialog();
            }
        }

        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking anywhere moves keyboard focus onto this control. Key events then route
            // through it, and UserControl_PreviewKeyUp sees the shortcuts.
            this.Focus();
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            this.FlowController.Project();
            // Reloads the current project after switching to the project view.
            this.FlowController.ProjectController.Load(FlowController.ProjectController.CurrentFlowProject, false, true);

            // After the subject data has loaded, the view moves on to Capture. The handler is
            // attached to the data context of CurrentFlowProject as it stands after Load returns.
            this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
            {
                logger.Info(@"Project Loaded, goto Capture");
                this.FlowController.Capture();
            };
        }

        private void btnSydevex_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked SYDEVEX button");

            this.ShowMainProjectPanel();
            // Brings up the project panel and then opens its SYDEVEX view for the current project.
            this.FlowController.ProjectController.ViewSYDEVEXPanel(FlowController.ProjectController.CurrentFlowProject);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Asks the capture controller to show group approval.
            this.FlowController.CaptureController.ShowGroupApproval();
        }

        private void uxLogin_Click(object sender, RoutedEventArgs e)
        {
            string oldLoginID = FlowController.ProjectController.FlowMasterDataContext.LoginID;
            Login loginDialog = new Login(FlowController.ProjectController.FlowMasterDataContext, FlowController.ProjectController.CustomSettings.LoginLength);
            bool? dlgRet = loginDialog.ShowDialog();
            // Only a false result puts the previous login ID back. A true or null result keeps
            // whatever the dialog left in LoginID.
            if (dlgRet == false)
            {
                FlowController.ProjectController.FlowMasterDataContext.LoginID = oldLoginID;
            }
            // UpdateLoginID runs whether the dialog was accepted or cancelled.
            FlowController.ProjectController.FlowMasterDataContext.UpdateLoginID();
            if (FlowController.ProjectController.CurrentFlowProject != null)
            {
                // With a project open, its image file name formatter is rebuilt after the login
                // change, and Capture is shown again.
                FlowController.ProjectController.CurrentFlowProject._imageFileNameFormatter = new ImageFileNameFormatter(FlowController.ProjectController.CurrentFlowProject);
                this.FlowController.Capture();
            }
        }

        private void btnIQ_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the hold button, this only opens the IQ dropdown and never closes it.
            cmbIQButton.IsDropDownOpen = true;
        }

        private void btnExportBP_Click(object sender, RoutedEventArgs e)
        {
            logger.Info(@"Clicked Export BP button");
            // The dropdown is closed before the export starts, and the export passes "IQ" as its
            // third argument.
            cmbIQButton.IsDropDownOpen = false;

            this.ShowMainProjectPanel();
            FlowController.ProjectController.ExportProject(FlowController.ProjectController.CurrentFlowProject, false, "IQ");
        }

        private void btnImportBP_Click(object sender, RoutedEventArgs e)
        {
            cmbIQButton.IsDropDownOpen = false;
            logger.Info(@"Clicked Import BP Data button");
            this.ShowMainProjectPanel();
            // The import also passes "IQ", matching the export above.
            FlowController.ProjectController.ImportProject("IQ");
        }

        private void chkAutoSYDEVEX_Checked(object sender, RoutedEventArgs e)
        {
            // Automatic SYDEVEX sync starts only when ShowSydevexSync is enabled; otherwise the user
            // sees a message box explaining it. The box does not clear the check box.
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowSydevexSync)
            {
                FlowController.startSYDEVEXController();
            }
            else
            {
                FlowMessageBox msg = new FlowMessageBox("Import SYDEVEX Project", "Sorry, this is only available for SYDEVEX Match users.\nIf you are a SYDEVEX Match user, just login to SYDEVEX from Flow."); ;
                msg.CancelButtonVisible = false;
                msg.ShowDialog();
            }
        }

        private void chkAutoLT_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void bntAutoSYDEVEXStatus_Click(object sender, RoutedEventArgs e)
        {
            SydevexUploadStatsDlg dlg = new SydevexUploadStatsDlg(FlowController.ProjectController);
            // Shows SYDEVEX upload stats for the project controller in a modal dialog.
            dlg.ShowDialog();
        }

        private void bntAutoEventStatus_Click(object sender, RoutedEventArgs e)
        {
            LTEventUploadStatsDlg dlg = new LTEventUploadStatsDlg(FlowController.ProjectController);
            // Shows event upload stats in a modal dialog built on the same project controller.
            dlg.ShowDialog();
        }
    }
}
