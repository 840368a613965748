/*
 * Coordinates the capture screen. It wires the hotfolder, current-image, subject-record,
 * order-entry, layout-preview and auto-print controllers to a CaptureDockPanel and reacts to their
 * events. When an image is picked in a hotfolder or list, it is shown through
 * CurrentImageController. When an image is dropped on a subject or group, it is checked against
 * permissions, edit state and per-type limits, moved into the project image directory and recorded
 * in the project data context. Unassigning a non-group subject image or removing a group image
 * moves its file back into the hotfolder directory. The constructor subscribes to hotfolder events
 * and Main wires the panel; FlowController must also be set, because the handlers read it
 * throughout.
 */
using System;
using System.Linq;
using System.Threading;
using AvalonDock;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using Flow;
using Flow.Controller.Catalog;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.ViewModel.Capture;
using Flow.View;
using Flow.View.Capture;
using NLog;
using System.Windows.Controls;
using System.ComponentModel;
using Flow.View.Dialogs;

namespace Flow.Controller
{
    /// <summary>
    /// Most project state is not cached here: handlers read it through
    /// FlowController.ProjectController when they run, so they act on whatever project is current
    /// at that moment. The fields kept locally are controller and panel references, the image type
    /// chosen for the current subject, an order-entry initialization flag and a running group photo
    /// counter.
    /// </summary>
    public class CaptureController
    {
        /// <summary>
        /// Assigned in Main. The FlowController setter and nearly every handler dereference it, so
        /// it must be set before either is used.
        /// </summary>
        public CaptureDockPanel             CaptureDockPanel { get; set; }
        public Flow.Lib.IShowsNotificationProgress Notifier { get; set; }
        /// <summary>
        /// Set in the constructor. Main hands it to the panel after calling SetFlowController, and
        /// all main-image display in this class goes through it.
        /// </summary>
        private Flow.Controller.Capture.CurrentImageController      CurrentImageController  { get; set; }
        private Flow.Controller.Capture.GrayCardController          GrayCardController      { get; set; }
        public Flow.Lib.HotFolderController          HotfolderController     { get; set; }
        public Flow.Lib.SubjectRecordController SubjectRecordController { get; set; }
        public OrderEntryController OrderEntryController { get; set; }
        public Flow.Controller.Capture.LayoutPreviewController LayoutPreviewController { get; set; }
        public Flow.Controller.Capture.AutoPrintController AutoPrintController {get; set;}

        public Flow.Designer.Lib.Service.DisplayableFile CurrentSelectedLayout { get; set; }

        /// <summary>
        /// Built in Main from the current project's scan sequences, so it is null until Main has
        /// run. DetectScan depends on it.
        /// </summary>
        public Flow.Lib.Helpers.BarcodeScan.BarcodeScanDetector BarcodeScanDetector { get; private set; }
        public bool SaveLayoutOnClose { get; set; }

        private FlowController _flowController;
        /// <summary>
        /// Main does not assign this property; the owner sets it separately. Several handlers read
        /// the backing field _flowController directly, so both refer to the same object only
        /// through this setter.
        /// </summary>
        public FlowController FlowController
        {
            get { return _flowController; }
            set
            {
                // The setter also pushes the value into CaptureDockPanel and
                // LayoutPreviewController. CaptureDockPanel must therefore already be assigned by
                // Main, or this line throws.
                _flowController = value;
                CaptureDockPanel.FlowController = _flowController;
                LayoutPreviewController.FlowController = _flowController;

            }
        }

        /// <summary>
        /// The image type applied to images assigned from the hotfolder. Null is treated like an
        /// "Individual" type by the assignment limits. When auto image flags are on, it is reset to
        /// null each time the current subject changes.
        /// </summary>
        public ProjectImageType DefaultImageFlag {get;set;}
        /// <summary>
        /// Becomes true the first time DisplayOrderEntry runs, so the panel receives
        /// OrderEntryController only once.
        /// </summary>
        private bool _orderEntryInitialized;
        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check
        /// even when nothing is subscribed.
        /// </summary>
        public event EventHandler<EventArgs<Subject>> ShowOrderEntryRequested = delegate { };
        public event EventHandler<EventArgs<string>> AutoPrint = delegate { };

        /// <summary>
        /// Stores the injected controllers and subscribes to the five hotfolder events. The
        /// handlers dereference FlowController and CaptureDockPanel, so those events must not fire
        /// until Main has run and FlowController has been set.
        /// </summary>
        public CaptureController(
            Flow.Lib.HotFolderController hfc, Flow.Controller.Capture.CurrentImageController cic, Flow.Lib.SubjectRecordController src, OrderEntryController oec,
            Flow.Controller.Capture.LayoutPreviewController lpc)
        {
            // Notifier stays null unless the owner assigns it later.
            SaveLayoutOnClose = true;
            Notifier = null;

            LayoutPreviewController = lpc;
            CurrentImageController  = cic;
            HotfolderController     = hfc;
            SubjectRecordController = src;
            OrderEntryController = oec;

            HotfolderController.SelectedHotfolderImageChanged += HotfolderController_SelectedHotfolderImageChanged;
            HotfolderController.NewHotfolderImageAdded += HotfolderController_NewHotfolderImageAdded;

            HotfolderController.HotfolderImageAssigned += HotfolderController_HotfolderImageAssigned;

            HotfolderController.HotfolderGroupImageAssigned += HotfolderController_HotfolderGroupImageAssigned;

            HotfolderController.HotfolderImageDeleted += HotfolderController_HotfolderImageDeleted;
        }

        public GrayCardViewModel GrayCardViewModel { get; set; }

        /// <summary>
        /// Performs one-time wiring for a panel and project. It shares the project controller with
        /// the sub-controllers, binds views and attaches this class's handlers to controller and
        /// view events. Because it uses += throughout, calling it twice on the same objects
        /// attaches every handler twice.
        /// </summary>
        public void Main(CaptureDockPanel pnl, FlowController flowController)
        {
            // The hotfolder controller needs the master data context and flow controller before
            // any hotfolder event reaches the handlers below.
            HotfolderController.FlowMasterDataContext = flowController.ProjectController.FlowMasterDataContext;
            HotfolderController.FlowController = flowController;
            // DATA BINDING
            SubjectRecordController.ProjectController = flowController.ProjectController;

            OrderEntryController.ProjectController = flowController.ProjectController;

            // The gray card view model is built around the panel's own gray card view and then
            // bound as that view's DataContext.
            GrayCardViewModel           = new GrayCardViewModel(pnl.GrayCardPanel);
            pnl.GrayCardPanel.DataContext             = GrayCardViewModel;

            // sets the current subject, due to the data context rebind
            flowController.ProjectController.PropertyChanged += SubjectRecordController.ProjectController_PropertyChanged;
            // The subject images panel listens to the same project property changes, so it rebinds
            // alongside the subject record controller.
            flowController.ProjectController.PropertyChanged += pnl.pnlSubjectImages.ProjectController_PropertyChanged;

            // A project-level request to open order entry is routed to DisplayOrderEntry(false),
            // which always shows it.
            flowController.OpenOrderEntryInvoked += ProjectController_OpenOrderEntryInvoked;

            // The panel gets its back-references here, so its code can reach this controller and
            // the sub-controllers from now on.
            CaptureDockPanel = pnl;
            CaptureDockPanel.CaptureController               = this;
            CurrentImageController.SetFlowController(flowController);
            CaptureDockPanel.CurrentImageController          = CurrentImageController;
            CaptureDockPanel.HotFolderController             = HotfolderController;
            CaptureDockPanel.SubjectRecordController        = SubjectRecordController;
            // The group photo list is bound directly to the project's GroupImageList. Adds and
            // removes made later in this class therefore show up in the list without a rebind.
            CaptureDockPanel.pnlGroupPhotos.DataContext      = flowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImageList;
            CaptureDockPanel.pnlGroupPhotos.FlowController   = flowController;

            // HOTFOLDER IMAGE CONTENT
            CaptureDockPanel.SelectedImageDocumentContent.SetAsActive();
            // The selected image document is activated and focused first. SetSearchFocus then
            // moves keyboard focus to the subject search box.
            CaptureDockPanel.SelectedImageDocumentContent.Focus();
            SetSearchFocus();

            // These toggle and unassign requests come from two sources, the subject record
            // controller and the subject images panel (wired below). Both sources go to the same
            // handlers, so the behavior matches wherever the user clicks.
            SubjectRecordController.ToggleGreenscreenInvoked += SubjectRecordController_ToggleGreenscreenInvoked;
            SubjectRecordController.ToggleFlagImageInvoked += SubjectRecordController_ToggleFlagImageInvoked;
            SubjectRecordController.ToggleRemoteImageServiceInvoked += SubjectRecordController_ToggleRemoteImageServiceInvoked;
            SubjectRecordController.ImageUnassigned += SubjectRecordController_ImageUnassigned;
            SubjectRecordController.HotfolderAutoAssignRequested += SubjectRecordController_HotfolderAutoAssignRequested;
            // Group visibility is decided on Loaded rather than here, because the dock layout has
            // to exist before panes can be shown or hidden.
            CaptureDockPanel.Loaded += CaptureDockPanel_Loaded;

            SubjectRecordController.ShowOrderEntryRequested += SubjectRecordController_ShowOrderEntryRequested;
            SubjectRecordController.AutoPrint += SubjectRecordController_AutoPrint;

            // HOTFOLDER PANEL
            CaptureDockPanel.pnlSubjectImages.ToggleGreenscreenInvoked += SubjectRecordController_ToggleGreenscreenInvoked;
            CaptureDockPanel.pnlSubjectImages.ToggleFlagImageInvoked += SubjectRecordController_ToggleFlagImageInvoked;
            CaptureDockPanel.pnlSubjectImages.ToggleRemoteImageServiceInvoked += SubjectRecordController_ToggleRemoteImageServiceInvoked;
            CaptureDockPanel.pnlSubjectImages.ImageUnassigned += SubjectRecordController_ImageUnassigned;
            SubjectRecordController.ShowOrderEntry += ShowOrderEntry;
            SubjectRecordController.ShowSubmitOrders += ShowSubmitOrders;
            SubjectRecordController.ShowAdjustImages += ShowAdjustImages;

            // ORDER ENTRY
            OrderEntryController.CloseOrderEntryRequested += OrderEntryController_CloseOrderEntryRequested;

            var proj = flowController.ProjectController.CurrentFlowProject;
            // The detector is configured from the current project's init sequence, terminating
            // sequence and value length. It is not rebuilt here when the project changes.
            BarcodeScanDetector = new Flow.Lib.Helpers.BarcodeScan.BarcodeScanDetector(proj.BarcodeScanInitSequence,
                                                                      proj.BarcodeScanTermSequence,
                                                                      proj.BarcodeScanValueLength);

            // The auto-print controller gets the panel's dispatcher. When printing stops, the
            // layout preview is told to stop as well.
            AutoPrintController = new Capture.AutoPrintController(pnl.Dispatcher, flowController.ProjectController);
            AutoPrintController.AutoPrintStopped += AutoPrintController_AutoPrintStopped;

            // All three list types raise UpdateMainImage, and each is routed to the
            // CurrentImageController display method that matches its item type.
            pnl.HotfolderPanel.HotfolderListbox.UpdateMainImage += HotFolder_UpdateMainImage;
            pnl.pnlGroupPhotos.GroupPhotoListbox.UpdateMainImage += GroupPhotos_UpdateMainImage;
            pnl.SubjectRecordPanel.SubjectRecordDisplay.SubjectImageList.UpdateMainImage += SubjectRecord_UpdateMainImage;
            pnl.pnlSubjectImages.SubjectImageList.UpdateMainImage += SubjectRecord_UpdateMainImage;
            pnl.pnlGroupPhotos.GroupPhotoListbox.AssignGroupImage += GroupPhotos_AssignGroupImage;
            pnl.pnlGroupPhotos.GroupPhotoListbox.AssignAllGroupImage += GroupPhotos_AssignAllGroupImage;
            pnl.pnlGroupPhotos.GroupPhotoListbox.RemoveGroupImage += GroupPhotos_RemoveGroupImage;
            pnl.pnlSubjectImages.SubjectImageList.ListBoxSelectionChanged += SubjectImageList_ListBoxSelectionChanged;
            
            pnl.pnlGroupPhotos.GroupPhotoListbox.SaveProjectDataContextInvoked += GroupPhotoListbox_SaveProjectDataContextInvoked;

            // Basic mode hides the gray card document. CaptureDockPanel_Loaded hides the group
            // panes as well.
            if (flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.IsBasic)
            {
                CaptureDockPanel.GrayCardDocumentContent.Visibility = Visibility.Hidden;
            }

            // The layout preview is given the flow controller before Main, so it can read project
            // settings while initializing its view.
            LayoutPreviewController.FlowController = flowController;
            LayoutPreviewController.Main(pnl.uxTemplatePreview);
        }

        /// <summary>
        /// Watches the project's subject list for current-item changes. It does nothing when
        /// FlowController or the list is null, and each call adds another subscription.
        /// </summary>
        public void initSubjectChangeWatcher()
        {
            if (FlowController != null && FlowController.ProjectController.CurrentFlowProject.SubjectList != null)
                FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentChanged += SubjectList_CurrentChanged;
        }

        /// <summary>
        /// UpdateGroupBehavior runs first. In basic mode the group document, group pane and dock
        /// content are then hidden, whatever UpdateGroupBehavior chose.
        /// </summary>
        private void CaptureDockPanel_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Info("updating group behavior");
            UpdateGroupBehavior();
            logger.Info("checking for basic");
            // Every link of the preference chain is checked, because Loaded can fire before the
            // project or preferences are in place.
            if (FlowController != null
                && FlowController.ProjectController != null
                && FlowController.ProjectController.FlowMasterDataContext != null
                && FlowController.ProjectController.FlowMasterDataContext.PreferenceManager != null
                && FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application != null
                && FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.IsBasic)
            {
                CaptureDockPanel.GroupDocumentContent.Visibility = Visibility.Hidden;
                CaptureDockPanel.paneGroupPhoto.Visibility = Visibility.Hidden;
                CaptureDockPanel.DockMgr.Hide(CaptureDockPanel.DockMgrGroupContent);
            }
        }

        /// <summary>
        /// Switches between group-object mode (group document shown, group photo pane hidden) and
        /// plain group photo mode, then enables or disables the template preview. Errors are logged
        /// and never propagate.
        /// </summary>
        public void UpdateGroupBehavior()
        {
            try
            {
                // With no project loaded there is nothing to decide, and the panels are left as
                // they are.
                if (FlowController == null || 
                    FlowController.ProjectController == null || 
                    FlowController.ProjectController.FlowMasterDataContext == null ||
                    FlowController.ProjectController.CurrentFlowProject == null)
                
                    return;
                
                logger.Info("updating group behavior A");
                // The application preference is the starting point, but project data can override
                // it below.
                bool groupBehavior = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UseGroupObject;
                logger.Info("updating group behavior B");
                // A project that has subjects and at least one Group record forces group-object
                // mode, even when the preference is off.
                if (FlowController.ProjectController.CurrentFlowProject.HasSubjects
                    && FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups != null
                    && FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.Count() > 0)
                {
                    logger.Info("updating group behavior C true");
                    groupBehavior = true;
                }
                else
                {
                    logger.Info("updating group behavior C false");
                    // Without groups, any existing group photos force plain mode. With neither
                    // groups nor group photos, the preference decides. For example, no groups and
                    // three group photos gives false.
                    if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImageList.Count > 0)
                    {
                        groupBehavior = false;
                    }
                }
                logger.Info("updating group behavior D");

                // In group-object mode the group document is visible and the separate group photo
                // pane and its dock content are hidden. Plain mode does the reverse.
                if (groupBehavior)
                {
                    CaptureDockPanel.GroupDocumentContent.Visibility = Visibility.Visible;
                    CaptureDockPanel.paneGroupPhoto.Visibility = Visibility.Hidden;
                    CaptureDockPanel.DockMgr.Hide(CaptureDockPanel.DockMgrGroupContent);
                }
                else
                {
                    CaptureDockPanel.GroupDocumentContent.Visibility = Visibility.Hidden;
                    CaptureDockPanel.paneGroupPhoto.Visibility = Visibility.Visible;
                    CaptureDockPanel.DockMgr.Show(CaptureDockPanel.DockMgrGroupContent);
                }

                logger.Info("updating group behavior E");
                try
                {
                    // When project event trigger setting 13 is on, the template preview is
                    // disabled and its preview checkbox cleared. Otherwise the preview is
                    // re-enabled.
                    if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(13))
                    {
                        CaptureDockPanel.uxTemplatePreview.IsEnabled = false;
                        CaptureDockPanel.uxTemplatePreview.chkPreviewOn.IsChecked = false;
                    }
                    else
                    {
                        CaptureDockPanel.uxTemplatePreview.IsEnabled = true;
                    }
                }
                catch
                {
                    logger.Info("error updating group behavior");
                }
                logger.Info("updating group behavior Done");
            }
            catch(Exception ex)
            {
               // The whole method is wrapped so that a failure while toggling panels does not stop
               // the Loaded handler or other callers.
               logger.Error("Ignoring an error when calling UpdateGroupBehavior " + ex.Message);
            }

        }

        /// <summary>
        /// The group photo list asks for its edits to be persisted, and the whole project data
        /// context is submitted.
        /// </summary>
        void GroupPhotoListbox_SaveProjectDataContextInvoked(object sender, EventArgs e)
        {
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// Shows the newly selected subject image without the flag that the UpdateMainImage path
        /// passes. It then clears loaded images around the selection in the subject record list.
        /// </summary>
        void SubjectImageList_ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubjectImage                    img = null;
            ListBox                         lb  = null;

            if (e != null) 
                lb = e.Source as ListBox;
            
            if (lb != null)
                img = lb.SelectedItem as SubjectImage;

            if (img == null)
            {
                logger.Info("Current subject image selection changed and is now null");
            }
            else
            {
                logger.Info("Current subject image selection changed to '{0}'", img.ImageFileName);
            }

            // A null selection is passed through, so the main display can clear itself.
            CurrentImageController.DisplaySelectedSubjectImage(img, false);

            if (SubjectRecordController.CurrentSubject != null && SubjectRecordController.CurrentSubject.SubjectImages != null)
            {
                // The index is taken from the subject record panel's list, not from the list that
                // raised the event.
                var index = CaptureDockPanel.SubjectRecordPanel.SubjectRecordDisplay.SubjectImageList.SelectedIndex;

                if (index >= 0)
                {
                    // unload images above our selection
                    var mid = index;
                    var numUnloaded = 5;
                    var delta = 0;
                    // This loop clears at most five images, walking up from the selection itself
                    // and never reaching index 0. For example, index 3 clears 3, 2 and 1, and
                    // index 10 clears 10 down to 6. The bound check skips indices beyond the
                    // current image count.
                    while (mid - delta > 0 && numUnloaded-- > 0)
                    {
                        if (mid - delta < SubjectRecordController.CurrentSubject.SubjectImages.Count)
                        {
                            SubjectRecordController.CurrentSubject.SubjectImages[mid - delta].FlowImage.Clear();
                        }

                        delta++;
                    }

                    // unload images below our selection
                    var numImages = SubjectRecordController.CurrentSubject.SubjectImages.Count();

                    mid = index;
                    numUnloaded = 100;
                    delta = 0;
                    // This loop clears up to 100 images from the selection downward, stopping at
                    // the end of the list. For example, index 2 with 10 images clears 2 through 9.
                    while (mid + delta < numImages && numUnloaded-- > 0)
                    {
                        SubjectRecordController.CurrentSubject.SubjectImages[mid + delta].FlowImage.Clear();
                        delta++;
                    }
                }
            }
        }

        #region Capture UI Event Handlers

        /// <summary>
        /// Accepts null event args and then shows nothing. The true flag differs from the
        /// selection-changed path, which passes false.
        /// </summary>
        private void HotFolder_UpdateMainImage(object sender, EventArgs<Flow.Lib.FlowImage> e)
        {
            Flow.Lib.FlowImage img = null;
            if (e != null) img = e.Data;

            CurrentImageController.DisplaySelectedFlowImage(img, true);
        }

        private void GroupPhotos_UpdateMainImage(object sender, EventArgs<GroupImage> e)
        {
            GroupImage value = null;
            if (e != null) value = e.Data;

            CurrentImageController.DisplaySelectedGroupImage(value, true);
        }

        void SubjectRecord_UpdateMainImage(object sender, EventArgs<SubjectImage> e)
        {
            SubjectImage img = null;
            if (e != null) img = e.Data;

            CurrentImageController.DisplaySelectedSubjectImage(img, true);
        }
        #endregion

        /// <summary>
        /// Assigns one group photo. In group-object mode it goes to the current group; otherwise it
        /// goes to the current saved subject, after which the order-entry and auto-print follow-ups
        /// may fire.
        /// </summary>
        private void GroupPhotos_AssignGroupImage(object sender, EventArgs<GroupImage> e)
        {
            var groupImg = e.Data;

            // Without the assign permission the request is dropped silently, with no message.
            if (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanAssignImagesToSubjects)
                return;

            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UseGroupObject)
            {
                // Group-object mode needs a current group. Without one the user is told and
                // nothing is assigned.
                if (FlowController.ProjectController.CurrentFlowProject.CurrentGroup == null)
                {
                    new Flow.View.Dialogs.FlowMessageBox("Select Group Image", "You must first select a group")
                                           { CancelButtonVisible = false }.ShowDialog();
                    return;
                }

                FlowController.ProjectController.CurrentFlowProject.CurrentGroup.AssignGroupImage(groupImg);
            }
            else
            {
                // A subject that is new or absent gets nothing, with no message.
                if (SubjectRecordController.CurrentSubject != null && !SubjectRecordController.CurrentSubject.IsNew)
                {
                    // verify file exists
                    var fi = new FileInfo(groupImg.ImagePath);
                    if (!fi.Exists)
                    {
                        logger.Warn("Image file didn't exist when trying to assign group image: fileName='{0}'", groupImg.ImagePath);
                        return;
                    }

                    // assign
                    string fileFullPath = SubjectRecordController.AssignGroupImage(groupImg);

                    // When event trigger setting 8 is on, order entry is requested for the current
                    // subject; the event carries a null subject.
                    if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(8))
                    {
                        ShowOrderEntryRequested(this, new EventArgs<Subject>(null));
                    }
                    // Auto-print receives the full path returned by AssignGroupImage. The
                    // hotfolder path passes only a file name.
                    if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout)
                    {
                        AutoPrint(this, new EventArgs<string>(fileFullPath));
                    }
                }
            }
        }

        /// <summary>
        /// Adds one group photo to every subject in the current filter, but only after the user
        /// confirms. The count in the message is the filtered view's count at the time the dialog
        /// opens.
        /// </summary>
        private void GroupPhotos_AssignAllGroupImage(object sender, EventArgs<GroupImage> e)
        {
            int SubjectCount = FlowController.ProjectController.CurrentFlowProject.SubjectList.View.Count;
            string Confirmation = "\nYou are about to add this Image to all Subjects in the current filter.\n\nThis Image will be added to " + SubjectCount.ToString() + " subjects.\n\n This is an irreversible operation!";
            var confirm = new Flow.View.Dialogs.FlowMessageBox("Confirm Bulk Image Add", Confirmation);
            confirm.buttonOkay.Content = "Confirm";
            // ShowDialog returns a nullable bool, so only an explicit true (Confirm) continues.
            // Closing the dialog does nothing.
            if (confirm.ShowDialog() == true)
            {
                var groupImg = e.Data;

                // The permission is checked only after the dialog, so a user without it still sees
                // the confirmation and then nothing happens.
                if (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanAssignImagesToSubjects)
                    return;
                 // A saved current subject is required even for the bulk add, though the work
                 // itself is done by AssignAllGroupImage.
                 if (SubjectRecordController.CurrentSubject != null && !SubjectRecordController.CurrentSubject.IsNew)
                {
                    // verify file exists
                    var fi = new FileInfo(groupImg.ImagePath);
                    if (!fi.Exists)
                    {
                        logger.Warn("Image file didn't exist when trying to assign group image: fileName='{0}'", groupImg.ImagePath);
                        return;
                    }
                    // assign
                    SubjectRecordController.AssignAllGroupImage(groupImg);
                }
            }
        }

        private void GroupPhotos_RemoveGroupImage(object sender, EventArgs<GroupImage> e)
        {
            GroupImage groupImg = e.Data;
            RemoveGroupImage(groupImg);
        }

        /// <summary>
        /// Deletes a group photo from the project and moves its file back to the hotfolder
        /// directory. It refuses while any subject image still uses the photo, or when the user
        /// lacks the unassign permission.
        /// </summary>
        public void RemoveGroupImage(GroupImage img)
        {
            // This check runs before the permission check, so an assigned photo always gets the
            // message.
            if (img.GetSubjectImageList.Count > 0)
            {
                new Flow.View.Dialogs.FlowMessageBox("Remove Group Image", "You may not remove a group image when it is still assigned to a subject") { CancelButtonVisible = false }.ShowDialog();
                return;
            }

            if (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanUnassignImagesFromSubjects)
            {
                logger.Warn("Tried to remove group image without CanUnassignImagesFromSubjects permission");
                return;
            }

            // removes from filesystem, database
            img.DisposeImages();
            // The photo is removed from the bound list, so the view updates, and is deleted from
            // the table. SubmitChanges then commits the delete.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImageList.Remove(img);
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImages.DeleteOnSubmit(img);
            // The file move happens after this commit, so the database no longer references the
            // photo when its file leaves the project directory.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

            // if group image never has been deleted, add a Deleted Group Image entry
            if (!FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.DeletedSubjectImages.Any(ds => ds.SubjectImageGuid == img.GroupImageGuid))
            {
                // A deletion record keyed by the group image guid is queued only if none exists
                // yet. It is written by a later SubmitChanges on the same context, since none
                // follows in this method.
                var deletedGroupImage = new DeletedSubjectImage();
                deletedGroupImage.DeleteDate = DateTime.Now;
                deletedGroupImage.SubjectImageGuid = img.GroupImageGuid;
                deletedGroupImage.FileName = img.ImageFileName;
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.DeletedSubjectImages.InsertOnSubmit(deletedGroupImage);
            }

            // The file goes back under its original name. When the original name is empty, a name
            // is generated as GROUP_PHOTO_ plus a ticket string.
            var fileName = Path.GetFileName(img.ImageOriginalFileName);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "GROUP_PHOTO_" + TicketGenerator.GenerateTicketString();
            }
            // The target is the hotfolder directory from capture preferences. The project
            // controller's MoveFile does the move.
            var newImageFilePath = Path.Combine(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory, fileName);
            FlowController.ProjectController.MoveFile(img.ImagePath, newImageFilePath);

            logger.Info("Moving File to new location: fileName='{0}'", newImageFilePath);
            logger.Info("Removed group image: fileName='{0}'", img.ImagePath);
        }

        /// <summary>
        /// Closing order entry returns focus to the selected image document before hiding order
        /// entry, so some document stays active.
        /// </summary>
        private void OrderEntryController_CloseOrderEntryRequested(object sender, RoutedEventArgs e)
        {
            CaptureDockPanel.SelectedImageDocumentContent.SetAsActive();
            CaptureDockPanel.OrderEntryDocumentContent.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// When the background print worker completes, the layout preview's auto-print state is
        /// stopped to match.
        /// </summary>
        void AutoPrintController_AutoPrintStopped(object sender, RunWorkerCompletedEventArgs e)
        {
            LayoutPreviewController.StopAutoPrint();
        }

        /// <summary>
        /// A newly arrived hotfolder image is shown with true, while a selection change passes
        /// false.
        /// </summary>
        void HotfolderController_NewHotfolderImageAdded(object sender, EventArgs<Flow.Model.HotfolderImage> e)
        {
            Flow.Model.HotfolderImage img = null;
            if (e != null) img = e.Data;
            CurrentImageController.DisplaySelectedImage(img, true);
        }

        /// <summary>
        /// Shows the selected hotfolder image, then clears loaded images around the hotfolder list
        /// selection with the same windows as the subject list: five above, 100 below.
        /// </summary>
        void HotfolderController_SelectedHotfolderImageChanged(object sender, EventArgs<Flow.Model.HotfolderImage> e)
        {
            Flow.Model.HotfolderImage img = null;
            if (e != null) img = e.Data;
            CurrentImageController.DisplaySelectedImage(img, false);

            if (HotfolderController.HotfolderImages != null)
            {
                // The index comes from the hotfolder panel's listbox, and HotfolderImages is
                // indexed by it.
                var index = CaptureDockPanel.HotfolderPanel.HotfolderListbox.SelectedIndex;
                if (index >= 0)
                {
                    // unload images above our selection
                    var mid = index;
                    var numUnloaded = 5;
                    var delta = 0;
                    // This loop clears the selection and up to four images above it, never index
                    // 0. For example, index 7 clears 7, 6, 5, 4 and 3.
                    while (mid - delta > 0 && numUnloaded-- > 0)
                    {
                        HotfolderController.HotfolderImages[mid - delta].Clear();
                        delta++;
                    }

                    // unload images below our selection
                    var numImages = HotfolderController.HotfolderImages.Count();

                    mid = index;
                    numUnloaded = 100;
                    delta = 0;
                    // This loop clears from the selection down to at most 100 images, bounded by
                    // the count read above.
                    while (mid + delta < numImages && numUnloaded-- > 0)
                    {
                        HotfolderController.HotfolderImages[mid + delta].Clear();
                        delta++;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the group approval window modally for the current flow controller.
        /// </summary>
        public void ShowGroupApproval()
        {
            Flow.View.Dialogs.GroupApproval galogwindow = new Flow.View.Dialogs.GroupApproval(FlowController);
            galogwindow.ShowDialog();
        }

        /// <summary>
        /// Assigns dropped hotfolder files to the current subject. It checks permission and edit
        /// mode, may ask the user to choose between the new and last images, and enforces per-type
        /// limits. Each file is then moved into the project, cropped and flagged as needed, and
        /// follow-up requests are raised. When the user keeps the new image, the previous last
        /// image is unassigned at the end.
        /// </summary>
        void HotfolderController_HotfolderImageAssigned(object sender, EventArgs<Collection<string>> e)
        {
            SubjectImage singleImage = null;

            // Without the assign permission the drop is ignored silently.
            if (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanAssignImagesToSubjects)
                return;

            // This reads the subject record controller through FlowController.CaptureController.
            // While a record is being edited, assignment is refused until it is saved.
            if (FlowController.CaptureController.SubjectRecordController.CollectionNavigator.EditState == Flow.Controls.View.RecordDisplay.EditState.Edit)
            {
                FlowMessageBox msg = new FlowMessageBox("Warning!", "You are in Edit mode and cannot assign an image until record is saved.");
                msg.ShowDialog();
                return;
            }

            // ask user to decide how to assign image
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.OneImagePerSubject || FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(11))
            {
                // With one-image-per-subject or event trigger setting 11, and only when the
                // subject already has images, the user picks between the new image and the
                // existing last one.
                if (SubjectRecordController.CurrentSubject != null && SubjectRecordController.CurrentSubject.SubjectImages.Count > 0)
                {
                    // Only the first dropped file is compared. If it no longer exists on disk, the
                    // whole drop is abandoned.
                    string newImageFileName = e.Data[0];
                    if (!System.IO.File.Exists(newImageFileName))
                        return;

                    // The last subject image is the one compared, and it is the one replaced if
                    // the user accepts.
                    BitmapImage origImage = SubjectRecordController.CurrentSubject.SubjectImages.Last().ProcessingImage;
                    BitmapImage newImage;
                    // A hotfolder entry for the file supplies its already loaded intermediate
                    // image. Otherwise the bitmap is loaded from the file.
                    Flow.Model.HotfolderImage hfi = HotfolderController.HotfolderImages.FirstOrDefault(hfi1 => hfi1.ImageFilename == newImageFileName);
                    if (hfi == null)
                        newImage = new BitmapImage(new Uri(newImageFileName));
                    else
                        newImage = hfi.IntermediateImage;
                    // The dialog gets a clone of the new image, together with the panel's overlay
                    // setting.
                    PickAnImage pai = new PickAnImage(newImage.Clone(), origImage, CaptureDockPanel.CurrentImagePanel.UseOverlayPng, FlowController);
                    if (pai.ShowDialog() == true)
                    {
                        // Accepting records the old last image. It is unassigned after the new
                        // file has been added below.
                        singleImage = SubjectRecordController.CurrentSubject.SubjectImages.Last();
                    }
                    else
                    {
                        // Cancelling re-shows the subject's last image and assigns nothing.
                        ShowCurrentSubjectSelectedImage(); return; // don't continue when dialog is canceled
                    }
                    newImage = null;
                }
            }

            // is a subject record
            if (SubjectRecordController != null &&
                SubjectRecordController.CurrentSubject != null &&
                !SubjectRecordController.CurrentSubject.IsNew)
            {
                // Each dropped file is checked and assigned in turn. A limit violation returns and
                // ends the whole drop, while an assign exception only skips that file.
                foreach (var srcFile in e.Data)
                {
                    // add image
                    if (DefaultImageFlag == null || DefaultImageFlag.ImageTypeDesc == "Individual")
                    {
                        // limit to max uses for SOLO images (non category only images)
                        if (FlowController.ProjectController.CurrentFlowProject.MaxImagesWithNoType > 0)
                        {
                            // Counts this subject's non-group images with no assigned type. For
                            // example, if MaxImagesWithNoType is 2 and two such images exist, the
                            // next untyped image is refused.
                            int count = 0;
                            foreach (SubjectImage image in SubjectRecordController.CurrentSubject.SubjectImages)
                            {
                                // An image counts as untyped when none of its type entries is
                                // assigned.
                                if (image.SubjectImageTypes.Count(sit => sit.IsAssigned) == 0 && !image.IsGroupImage)
                                {
                                    count++;
                                }
                            }
                            // The limit is reached when the count equals or exceeds the maximum,
                            // so the maximum is the number of images allowed.
                            if (count >= FlowController.ProjectController.CurrentFlowProject.MaxImagesWithNoType)
                            {
                                new Flow.View.Dialogs.FlowMessageBox("Please select a different Image Type", "You must supply a different image type, the max allowed for this type has already been used") { CancelButtonVisible = false }.ShowDialog();
                                return;
                            }
                        }
                    }
                    // A chosen type other than "Individual" with MaxUses above 0 is limited
                    // separately, and MaxUses 0 means no limit.
                    if (DefaultImageFlag != null && DefaultImageFlag.ImageTypeDesc != "Individual" && DefaultImageFlag.MaxUses > 0)
                    {
                        int count = 0;
                        foreach (SubjectImage image in SubjectRecordController.CurrentSubject.SubjectImages)
                        {
                            // Counts non-group images on which the chosen type is assigned. For
                            // example, MaxUses 1 and one such image already present refuses the
                            // drop.
                            if (image.SubjectImageTypes.Count(sit => sit.ProjectImageTypeID == DefaultImageFlag.ProjectImageTypeID && sit.IsAssigned) > 0 && !image.IsGroupImage)
                            {
                                count++;
                            }
                        }
                        if (count >= DefaultImageFlag.MaxUses)
                        {
                            new Flow.View.Dialogs.FlowMessageBox("Please select a different Image Type", "You must supply a different image type, the max allowed for this type has already been used") { CancelButtonVisible = false }.ShowDialog();
                            return;
                        }

                    }

                    // A file that vanished since the drop is skipped without a message.
                    FileInfo fi = new FileInfo(srcFile);

                    if (fi.Exists)
                    {
                        // copy into project dir
                        string newImageFilePath = "";
                        string fileName = "";

                        try
                        {
                            logger.Info("About to assign Image" + fi.Name);
                            // AssignHotfolderImage returns the file name the image will have in
                            // the project directory. The move below uses it.
                            fileName = SubjectRecordController.AssignHotfolderImage(fi.Name);
                        }
                        catch (Exception ex)
                        {
                            // A failure is shown once per failing file, and the loop goes on to
                            // the next file.
                            logger.Info("ERROR - " + ex.Message);
                            new Flow.View.Dialogs.FlowMessageBox("Error Assigning Image", "There was an error assigning images, please try again") { CancelButtonVisible = false }.ShowDialog();
                            continue;
                        }

                        // The target is built from the backing field _flowController and the
                        // project's image directory.
                        newImageFilePath = Path.Combine(_flowController.ProjectController.CurrentFlowProject.ImageDirPath, fileName);

                        // The file is moved only after AssignHotfolderImage succeeds, so a failed
                        // assign leaves the file in the hotfolder.
                        FlowController.ProjectController.MoveFile(srcFile, newImageFilePath);

                        // Any ForcedCrop value other than "None" auto-crops the subject image
                        // whose full-resolution path matches the moved file.
                        if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.ForcedCrop != "None")
                        {
                            var img = SubjectRecordController.CurrentSubject.SubjectImages.FirstOrDefault(si => si.ImagePathFullRes == newImageFilePath);
                            if (img != null)
                                img.AutoCrop(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.ForcedCrop);
                        }

                        // Marks the type as assigned only if the image already carries an entry
                        // for it. Either way the subject is flagged for merge, and the image is
                        // marked for ReSydevex when it has a SYDEVEX id.
                        if (DefaultImageFlag != null && DefaultImageFlag.ImageTypeDesc != "Individual")
                        {
                            // This lookup expects the newly assigned image to be present with the
                            // matching full-resolution path.
                            var img = SubjectRecordController.CurrentSubject.SubjectImages.FirstOrDefault(si => si.ImagePathFullRes == newImageFilePath);
                            if (img.SubjectImageTypeList.Any(sit => sit.ProjectImageTypeID == DefaultImageFlag.ProjectImageTypeID))
                            {
                                img.SubjectImageTypes.First(sit => sit.ProjectImageTypeID == DefaultImageFlag.ProjectImageTypeID).IsAssigned = true;
                            };

                            img.Subject.FlagForMerge = true;
                            if (!String.IsNullOrEmpty(img.SydevexSubjectImageID))
                            {
                                img.ReSydevex = true;

                            }
                        }
                        // Assigning changes which subjects lack images, so the project's
                        // missing-image state is recomputed.
                        FlowController.ProjectController.CurrentFlowProject.RefreshHasMissingImages();

                        // Trigger setting 8 requests order entry, here with the subject record
                        // controller as sender and a null subject.
                        if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(8))
                        {
                            ShowOrderEntryRequested(SubjectRecordController, new EventArgs<Subject>(null));
                        }
                        // Auto-print gets the bare file name returned by AssignHotfolderImage, not
                        // the full project path.
                        if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout)
                        {
                            AutoPrint(this, new EventArgs<string>(fileName));
                        }
                    }

                }
            }
            // The subject's last image is shown after the drop, whether or not anything was
            // assigned.
            ShowCurrentSubjectSelectedImage();
            if (singleImage != null)
            {
                List<SubjectImage> list = new List<SubjectImage>();
                list.Add(singleImage);
                // The old image goes through the normal unassign handler, so all its checks apply
                // and it can still be refused, for example for an attached order. The first
                // remaining image is then shown.
                SubjectRecordController_ImageUnassigned(this, new EventArgs<IEnumerable<SubjectImage>>(list));
                CurrentImageController.DisplaySelectedSubjectImage(SubjectRecordController.CurrentSubject.SubjectImages.First(), true);
            }
        }

        /// <summary>
        /// A running counter for group photo file names, kept across calls and pre-incremented. The
        /// first name built is therefore GroupPhoto_00001 plus the source extension.
        /// </summary>
        int GroupPhotoNumber = 0;
        /// <summary>
        /// Turns each dropped hotfolder file into a GroupImage. It gives the file a free
        /// GroupPhoto_ name, optionally rejects vertical images, and inserts and submits the record
        /// before moving the file into the project. In group-object mode the image is also assigned
        /// to the selected group.
        /// </summary>
        void HotfolderController_HotfolderGroupImageAssigned(object sender, EventArgs<Collection<string>> e)
        {

            if (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanAssignImagesToSubjects)
                return;

            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UseGroupObject)
            {
                // Group-object mode requires the group document to be active and a current group
                // selected before anything is done.
                if (!CaptureDockPanel.GroupDocumentContent.IsActiveDocument || FlowController.ProjectController.CurrentFlowProject.CurrentGroup == null)
                {
                    new Flow.View.Dialogs.FlowMessageBox("Select Group Image", "You must first select a group") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }
            }


            // Files that no longer exist are skipped. Several return statements below end the
            // whole drop, not just the current file.
            foreach (var srcFile in e.Data)
            {
                // add image
                FileInfo fi = new FileInfo(srcFile);

                if (fi.Exists)
                {
                    // copy into project dir

                    string newImageFileName = "GroupPhoto_" + (++GroupPhotoNumber).ToString("00000") + Path.GetExtension(srcFile);
                    // The candidate name is tested against both the image directory and the
                    // project's GroupImages table.
                    string newImageFilePath = Path.Combine(_flowController.ProjectController.CurrentFlowProject.ImageDirPath, newImageFileName);
                    // The counter keeps increasing until the name is free on disk and in the
                    // table. For example, if GroupPhoto_00004.jpg exists, the next try is
                    // GroupPhoto_00005.jpg.
                    while (File.Exists(newImageFilePath) || _flowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImages.Any(gi => gi.ImageFileName == newImageFileName))
                    {
                        newImageFileName = "GroupPhoto_" + (++GroupPhotoNumber).ToString("00000") + Path.GetExtension(srcFile);
                        newImageFilePath = Path.Combine(_flowController.ProjectController.CurrentFlowProject.ImageDirPath, newImageFileName);
                        // Once the counter passes 99999 the handler returns, leaving this and any
                        // later files unassigned.
                        if (GroupPhotoNumber > 99999)
                        {
                            return;

                        }
                    }

                    // add to Image collection
                    GroupImage image = new GroupImage(FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                    // The record points at the project location the file will be moved to, before
                    // the move happens.
                    image.FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.FlowProject.FlowProjectGuid;
                    image.ImageFileName = newImageFileName;
                    image.ImageOriginalFileName = srcFile;
                    image.DateAssigned = DateTime.Now;
                    image.ImagePath = newImageFilePath;

                    // When vertical group images are not allowed, orientation is tested on a
                    // throwaway GroupImage that points at the source file, since the target file
                    // does not exist yet.
                    if (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.AllowVertGroupImages)
                    {
                        //create a temp image out of group photo to see if it's vert or horiz
                        GroupImage image1 = new GroupImage(FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                        image1.FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.FlowProject.FlowProjectGuid;
                        image1.ImageFileName = newImageFileName;
                        image1.ImageOriginalFileName = srcFile;
                        image1.DateAssigned = DateTime.Now;
                        // The temporary image reads the hotfolder file, so its thumbnail reflects
                        // the real source pixels.
                        image1.ImagePath = srcFile;

                        // A thumbnail narrower than it is tall counts as vertical. Square images
                        // pass.
                        if (image1.FlowImage.Thumbnail.Width < image1.FlowImage.Thumbnail.Height)
                        {
                            // reject it if its vert
                            image1.DisposeImages();
                            // The temporary image releases its resources on both paths before
                            // being dropped.
                            image1.ClearImage();
                            image1 = null;

                            new Flow.View.Dialogs.FlowMessageBox("Wrong Orientation", "Only horizontal images can be used for group image products.\n\nIf this is a vertical image, please rephotograph") { CancelButtonVisible = false }.ShowDialog();
                            // A vertical image ends the drop. The GroupImage built above has not
                            // been added or inserted yet, so nothing is saved.
                            return;
                        }
                        else
                        {
                            // delete the temp image
                            image1.DisposeImages();
                            image1.ClearImage();
                            image1 = null;
                        }
                    }

                    // The image is refreshed after all properties are set and before it is added
                    // to the bound list.
                    image.RefreshImage();

                    // With more than one flag option, the second entry becomes the image's flag.
                    // Index 0 is left as the default.
                    if (FlowController.ProjectController.CurrentFlowProject.SelectedGroupImageFlags.Count > 1)
                    {
                        image.SelectedFlag = FlowController.ProjectController.CurrentFlowProject.SelectedGroupImageFlags[1]; // [1] only choice minus the default state
                    }
                    // The Contains check keeps the bound list free of a duplicate entry.
                    if (!FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImageList.Contains(image))
                    {
                        FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImageList.Add(image);
                    }

                    // The record is inserted and committed before the file move, so a failed move
                    // leaves a record pointing at a missing file rather than an unrecorded file.
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GroupImages.InsertOnSubmit(image);
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                    var newImageFilePath1 = Path.Combine(_flowController.ProjectController.CurrentFlowProject.ImageDirPath, newImageFileName);
                    // The path is rebuilt from the same directory and name as newImageFilePath.
                    FlowController.ProjectController.MoveFile(srcFile, newImageFilePath1);

                    // Force8x10Crop comes from the project controller's custom settings, but the
                    // crop value passed is the capture preference ForcedCrop.
                    if (FlowController.ProjectController.CustomSettings.Force8x10Crop)
                    {
                        image.AutoCrop(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.ForcedCrop);
                    }

                    
                    // In group-object mode the group check is repeated after the image has already
                    // been saved. Failing it here leaves the image in the project but unassigned.
                    if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UseGroupObject)
                    {
                        if (!CaptureDockPanel.GroupDocumentContent.IsActiveDocument || FlowController.ProjectController.CurrentFlowProject.CurrentGroup == null)
                        {
                            new Flow.View.Dialogs.FlowMessageBox("Select Group Image", "You must first select a group") { CancelButtonVisible = false }.ShowDialog();
                            return;
                        }

                        // The current group is taken from the group combo box's selection, then
                        // given the image.
                        FlowController.ProjectController.CurrentFlowProject.CurrentGroup = (Group)CaptureDockPanel.GroupPanel.cmbGroups.SelectedItem;
                        FlowController.ProjectController.CurrentFlowProject.CurrentGroup.AssignGroupImage(image);

                        image.RefreshImage();
                        // Returning here means only the first existing file of a drop is handled
                        // in group-object mode.
                        return;
                    }
                    else
                    {
                        image.RefreshImage();
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the subject list's current item changes, once initSubjectChangeWatcher has
        /// subscribed it.
        /// </summary>
        private void SubjectList_CurrentChanged(object sender, EventArgs<Subject> e)
        {
            // clear auto flags
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.UseAutoImageFlag)
            {
                // With auto image flags on, the chosen image type is cleared and the combo reset
                // to its first entry, so a new subject does not inherit the previous subject's
                // type.
                FlowController.CaptureController.DefaultImageFlag = null;
                CaptureDockPanel.cmbAutoImageFlag.SelectedIndex = 0;
            }
            // The subject image list then selects the new subject's primary image.
            CaptureDockPanel.SubjectRecordPanel.SubjectRecordDisplay.SubjectImageList.SelectPrimary();
        }

        /// <summary>
        /// Deletes files from the hotfolder. If any deletion succeeds, the main image panel is
        /// cleared.
        /// </summary>
        void HotfolderController_HotfolderImageDeleted(object sender, EventArgs<Collection<string>> e)
        {
            bool deletedImage = false;
            foreach (string srcFile in e.Data)
            {
                try
                {
                    // File.Delete on a missing file does not throw, so an already removed file
                    // counts as deleted.
                    File.Delete(srcFile);
                    deletedImage = true;
                }
                catch
                {
                    // After a first failure, fifteen more attempts are made, 200 ms apart, on the
                    // UI thread. Any successful attempt sets deletedImage to true.
                    for (int i = 0; i < 15; i++)
                    {
                        Thread.Sleep(200);
                        try
                        {
                            new FileInfo(srcFile).Delete();
                            deletedImage = true;
                        }
                        catch (Exception ex)
                        {
                            // Only the failure on the fifth pass (i == 4) is logged, and it resets
                            // deletedImage to false. Failures on other passes are not logged.
                            if (i == 4)
                            {
                                logger.ErrorException("Unable to Delete File from Hotfolder", ex);
                                deletedImage = false;
                            }
                        }
                    }
                }

            }

            // for any success, clear display
            if (deletedImage)
            {
                // The flag reflects the last outcome recorded across all files, and a true value
                // clears the displayed image.
                CaptureDockPanel.CurrentImagePanel.DisplaySelectedImage(null);
            }
        }

        /// <summary>
        /// A request from the subject record controller to show order entry always shows it; it
        /// never toggles.
        /// </summary>
        private void ShowOrderEntry(object sender, EventArgs e)
        {
            DisplayOrderEntry(false);
        }

        /// <summary>
        /// The main project panel is shown first, and then order submission starts for the current
        /// project.
        /// </summary>
        private void ShowSubmitOrders(object sender, EventArgs e)
        {
            FlowController.ApplicationPanel.ShowMainProjectPanel();
            FlowController.ProjectController.SubmitOrders(FlowController.ProjectController.CurrentFlowProject);
        }

        /// <summary>
        /// Image adjustment needs a current subject with assigned images. It enters edit mode and
        /// then opens adjustments for the subject's current image.
        /// </summary>
        private void ShowAdjustImages(object sender, EventArgs e)
        {
            if (SubjectRecordController.CurrentSubject != null && SubjectRecordController.CurrentSubject.HasAssignedImages)
            {
                FlowController.Edit();
                FlowController.ImageAdjustmentsCurrentRecord(SubjectRecordController.CurrentSubject.ImageList.CurrentItem);
            }
            else
            {
                new Flow.View.Dialogs.FlowMessageBox("Crop Image", "You must assign an image to a subject before you can crop it") { CancelButtonVisible = false }.ShowDialog();
            }
        }

        /// <summary>
        /// Flips the image's flagged state. For any flag change the subject is marked for merge,
        /// and images with a SYDEVEX id are marked for ReSydevex.
        /// </summary>
        void SubjectRecordController_ToggleFlagImageInvoked(object sender, EventArgs<SubjectImage> e)
        {
            SubjectImage img = e.Data;

            // Both branches flag the subject for merge and mark images with a SYDEVEX id for ReSydevex,
            // so any change to the flag is sent on.
            if (img.ImageFlagged == true)
            {
                img.ImageFlagged = false;

                img.Subject.FlagForMerge = true;
                if (!String.IsNullOrEmpty(img.SydevexSubjectImageID))
                {
                    img.ReSydevex = true;

                }

            }
            else
            {
                img.ImageFlagged = true;

                img.Subject.FlagForMerge = true;
                if (!String.IsNullOrEmpty(img.SydevexSubjectImageID))
                {
                    img.ReSydevex = true;

                }
            }

            // The modification time is stamped and the hold image list rebuilt. No SubmitChanges
            // is issued here.
            img.DateModified = DateTime.Now;
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateHoldImageList();
        }

        /// <summary>
        /// Sets RemoteImageService to false only when it is currently true and the status is null
        /// or "new". In every other case it becomes true. For example, status "sent" with the flag
        /// true leaves it true.
        /// </summary>
        void SubjectRecordController_ToggleRemoteImageServiceInvoked(object sender, EventArgs<SubjectImage> e)
        {
            SubjectImage img = e.Data;

            if ((img.RemoteImageServiceStatus == null || img.RemoteImageServiceStatus == "new") && img.RemoteImageService == true)
            {
                img.RemoteImageService = false;
            }
            else
            {
                img.RemoteImageService = true;
            }

            // Like the flag toggle, this updates the hold image list without submitting changes.
            img.DateModified = DateTime.Now;
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateHoldImageList();
        }

        /// <summary>
        /// Toggles green screen on an image by setting the project's default settings or clearing
        /// them. The change is copied to subject images sharing a group photo, and the project
        /// context is submitted at the end.
        /// </summary>
        void SubjectRecordController_ToggleGreenscreenInvoked(object sender, EventArgs<SubjectImage> e)
        {
            SubjectImage img = e.Data;
            if (String.IsNullOrEmpty(img.GreenScreenSettings))
            {
                // An empty or null setting means green screen is off, so it is turned on with the
                // project's default settings.
                img.GreenScreenSettings = FlowController.ProjectController.CurrentFlowProject.DefaultGSxml;
                logger.Info("Enabled Green Screen for subject image: subjectName='{0}' imageFileName='{1}'", img.Subject.FormalFullName, img.ImageFileName);
            }
            else
            {
                img.GreenScreenSettings = null;
                logger.Info("Disabled Green Screen for subject image: subjectName='{0}' imageFileName='{1}'", img.Subject.FormalFullName, img.ImageFileName);
            }

            img.Subject.FlagForMerge = true;
            if (!String.IsNullOrEmpty(img.SydevexSubjectImageID))
            {
                img.ReSydevex = true;

            }

            // UpdateGS runs after the setting is changed, so it works from the new value.
            img.UpdateGS();

            // For a group image, the setting is copied to every subject image in that group. Here
            // ReSydevex is set on the subject, not on the image.
            if (img.IsGroupImage)
            {
                foreach (SubjectImage siInGroup in img.GroupImage.GetSubjectImageList)
                {
                    siInGroup.GreenScreenSettings = img.GreenScreenSettings;

                    siInGroup.Subject.FlagForMerge = true;
                    if (!String.IsNullOrEmpty(siInGroup.Subject.SydevexSubjectID))
                    {
                        siInGroup.Subject.ReSydevex = true;

                    }
                }
            }
            // Unlike the flag and remote service toggles, this handler commits its changes right
            // away.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// Unassigns images from their subject. A chain of guards refuses the request with a
        /// message for group images in grouped projects, attached orders or image options.
        /// Otherwise the images are detached, thumbnails removed, and non-group files moved back to
        /// the hotfolder under their original names after a short delay.
        /// </summary>
        public void SubjectRecordController_ImageUnassigned(object sender, EventArgs<IEnumerable<SubjectImage>> e)
        {
            // Only the first image's subject is used, so all images in one request are expected to
            // share a subject.
            if (e.Data.FirstOrDefault() == null)
                return;
            var sub = e.Data.FirstOrDefault().Subject;

            // A subject with no images, or a user without the unassign permission, gets no
            // message.
            if (sub.ImageList.Count <= 0)
                return;

            if (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanUnassignImagesFromSubjects)
                return;

            // group image
            if (e.Data.First().IsGroupImage && FlowController.ProjectController.CurrentFlowProject.GroupList != null && FlowController.ProjectController.CurrentFlowProject.GroupList.Count > 0)
            {
                new Flow.View.Dialogs.FlowMessageBox("Remove Image", "You may not remove a group image this way.\n\nIf you want to remove this image, you must remove the subject from the group.") { CancelButtonVisible = false }.ShowDialog();
                return;
            }

            // for order with assigned order nodes
            if (sub.SubjectOrder != null && e.Data.First().OrderProductNodes.Count > 0)
            {
                // Order packages with an empty package list are treated as an order already
                // submitted online. Any other attached order nodes block removal until the order
                // is deleted.
                if (sub.SubjectOrder.OrderPackages.Count > 0 && sub.SubjectOrder.OrderPackageList.Count == 0)
                {
                    // submitted order only
                    new Flow.View.Dialogs.FlowMessageBox("Remove Image", "You may not remove an image when there is an ONLINE order attached to the image.") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }
                // unsubmitted order only
                new Flow.View.Dialogs.FlowMessageBox("Remove Image", "You may not remove an image when there is still an order attached to the image.\nYou must first delete the order") { CancelButtonVisible = false }.ShowDialog();
                return;
            }

            // The image option check looks at the subject's current image, not the images being
            // removed.
            if (sub.ImageList.CurrentItem.OrderImageOptions.Count > 0)
            {
                new Flow.View.Dialogs.FlowMessageBox("Remove Image", "You may not remove an image when there is still an Image Option attached to the image.\nYou must first delete the Image Option in Order Entry") { CancelButtonVisible = false }.ShowDialog();
                return;
            }

            // grab file paths
            List<string> removedList = e.Data.Select(i => i.ImageFileName).ToList();
            // Paths are captured before DetachImage. Images carrying a group image guid are left
            // out, so their files are not moved or cleaned up.
            var removedImagesToCopy = e.Data
                                       .Where(img => !img.GroupImageGuid.HasValue)
                                       .Select(i => new { i.ImagePath, PossibleThumb = System.IO.Path.Combine(_flowController.ProjectController.CurrentFlowProject.ImageDirPath, i.ImageFileName), i.ImageOriginalFileName }).ToList();

            sub.DetachImage(removedList);
            
            foreach (var image in removedImagesToCopy)
            {
                // The candidate thumbnail path is deleted only when it contains "thumbnails". A
                // failed delete is logged and does not stop the rest.
                if (image.PossibleThumb.Contains("thumbnails"))
                {
                    var ThumbFile = new FileInfo(image.PossibleThumb);
                    if (ThumbFile.Exists)
                    {
                        try 
                        {
                            ThumbFile.Delete();
                        }
                        catch (Exception)
                        {
                            logger.Error("Failed to delete thumbnail: " + ThumbFile.FullName);
                        }
                    }
                }

                // The return path is the hotfolder directory plus the image's original file name.
                var originalImagePath = new FileInfo(image.ImagePath);
                var newImageFilePath = System.IO.Path.Combine(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory, image.ImageOriginalFileName);
                // Both controllers record the path as the last unassigned image before the file
                // arrives there.
                HotfolderController.LastUnassignedImage = newImageFilePath;
                CurrentImageController.LastUnassignedImage = newImageFilePath;

                // The move runs on a separate thread after 500 ms, so this handler returns before
                // the file is back in the hotfolder. An exception on that thread is not caught
                // here.
                new Thread(() =>
                {
                    // Wait for transparent image to get converted back....
                    Thread.Sleep(500);
                    this.FlowController.ProjectController.MoveFile(image.ImagePath, newImageFilePath);
                }).Start();
            }
            // After unassigning, the SYDEVEX image numbers shown in capture are refreshed.
            FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(false);
        }

        /// <summary>
        /// Auto-assign is requested only when the hotfolder holds at least one image.
        /// </summary>
        void SubjectRecordController_HotfolderAutoAssignRequested(object sender, EventArgs<Subject> e)
        {
            if (HotfolderController.HotfolderImages.Count > 0)
            {
                HotFolderAutoAssignRequest();
            }
        }

        /// <summary>
        /// Asks the hotfolder controller to assign every image, provided the user has the assign
        /// permission.
        /// </summary>
        public void HotFolderAutoAssignRequest()
        {
            if (!FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanAssignImagesToSubjects)
                return;

            HotfolderController.AssignAllImages();
        }

        /// <summary>
        /// A subject record request to show order entry always shows it; the subject in the event
        /// is not used.
        /// </summary>
        private void SubjectRecordController_ShowOrderEntryRequested(object sender, EventArgs<Subject> e)
        {
            DisplayOrderEntry(false);
        }

        /// <summary>
        /// Queues the current subject for auto-print once it holds exactly the configured number of
        /// images. For example, with a count of 2 the subject is queued when the path of its second
        /// image arrives.
        /// </summary>
        void SubjectRecordController_AutoPrint(object sender, EventArgs<string> e)
        {
            SubjectImage singleImage = null;
            // The subject comes from the project subject list's current item. The last image whose
            // ImagePath equals the event path is used.
            foreach (SubjectImage img in FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SubjectImages)
            {
                if (img.ImagePath == e.Data) singleImage = img;
            }
            // The count must match exactly. A subject that already has more images than the
            // setting is never queued by this check.
            if ((singleImage != null) && (singleImage.Subject.SubjectImages.Count() == FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayoutImageCount))
            {
                // queue it
                AutoPrintController.ImageQueue.Enqueue(singleImage.Subject);
            }
        }

        #region Generic Setters Getters

        /// <summary>
        /// Search focus and search text are delegated to the subject record controller.
        /// </summary>
        internal void SetSearchFocus()
        {
            SubjectRecordController.SetSearchFocus();
        }

        public void SetSearchString(string text)
        {
            SubjectRecordController.SetSearchString(text);
        }

        /// <summary>
        /// Parses the scanText argument using the current serialization logic to extract a barcode
        /// </summary>
        internal bool DetectScan(string scanText, bool endsWithCarriageReturn)
        {
            // This needs the detector built in Main. Only a non-empty barcode is passed on,
            // together with the carriage return flag, and causes a true result.
            var barcode = BarcodeScanDetector.DetectScan(scanText);

            var found = false;
            if (!String.IsNullOrEmpty(barcode))
            {
                SubjectRecordController.InvokeScan(barcode, endsWithCarriageReturn);
                found = true;
            }

            return found;
        }

        /// <summary>
        /// These overloads without arguments never toggle; each always shows its document.
        /// </summary>
        internal void DisplayOrderEntry()
        {
            DisplayOrderEntry(false);
        }
        internal void DisplayMrGray()
        {
            DisplayMrGray(false);
        }

        internal void DisplayFindSubject()
        {
            DisplayFindSubject(false);
        }

        /// <summary>
        /// Adding, editing and deleting subjects only switch the subject record controller into the
        /// matching mode.
        /// </summary>
        internal void AddNewSubject()
        {
            SubjectRecordController.EnableAddNewSubjectMode();
        }

        internal void EditSubject()
        {
            SubjectRecordController.EnableEditSubjectMode();
        }

        internal void DeleteSubject()
        {
            SubjectRecordController.EnableDeleteSubjectMode();
        }
        /// <summary>
        /// With toggle set and the gray card visible, it is hidden and the selected image document
        /// activated. Otherwise the gray card is shown and activated.
        /// </summary>
        internal void DisplayMrGray(bool toggle)
        {
            if (toggle && CaptureDockPanel.GrayCardDocumentContent.Visibility == Visibility.Visible)
            {
                CaptureDockPanel.SelectedImageDocumentContent.SetAsActive();
                CaptureDockPanel.GrayCardDocumentContent.Visibility = Visibility.Hidden;
            }
            else
            {
                CaptureDockPanel.GrayCardDocumentContent.Visibility = Visibility.Visible;
                CaptureDockPanel.GrayCardDocumentContent.SetAsActive();
            }
        }

        /// <summary>
        /// Works the same way as the gray card toggle, for the all-subjects document.
        /// </summary>
        internal void DisplayFindSubject(bool toggle)
        {
            if (toggle && CaptureDockPanel.AllSubjects.Visibility == Visibility.Visible)
            {
                CaptureDockPanel.SelectedImageDocumentContent.SetAsActive();
                CaptureDockPanel.AllSubjects.Visibility = Visibility.Hidden;
            }
            else
            {
                CaptureDockPanel.AllSubjects.Visibility = Visibility.Visible;
                CaptureDockPanel.AllSubjects.SetAsActive();
            }
        }

        /// <summary>
        /// Leaves order entry if it is visible. The selected image document is activated before
        /// order entry is hidden.
        /// </summary>
        internal void DisplaySelectedImage()
        {
            if (CaptureDockPanel.OrderEntryDocumentContent.Visibility == Visibility.Visible)
            {
                CaptureDockPanel.SelectedImageDocumentContent.SetAsActive();
                CaptureDockPanel.OrderEntryDocumentContent.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows or toggles order entry. Showing it also moves focus to order entry's default
        /// field.
        /// </summary>
        internal void DisplayOrderEntry(bool toggle)
        {
            // The panel gets OrderEntryController on the first call, whether or not this call
            // shows order entry.
            if (!_orderEntryInitialized)
            {
                CaptureDockPanel.OrderEntryController = OrderEntryController;
                _orderEntryInitialized = true;
            }

            // Only an explicit toggle while order entry is visible hides it. Every other call
            // shows it, even when it is already visible.
            if (toggle && CaptureDockPanel.OrderEntryDocumentContent.Visibility == Visibility.Visible)
            {
                CaptureDockPanel.SelectedImageDocumentContent.SetAsActive();
                CaptureDockPanel.OrderEntryDocumentContent.Visibility = Visibility.Hidden;
            }
            else
            {
                CaptureDockPanel.OrderEntryDocumentContent.Visibility = Visibility.Visible;
                CaptureDockPanel.OrderEntryDocumentContent.SetAsActive();

                OrderEntryController.SetDefaultFocus();
            }
        }

        /// <summary>
        /// The project-level open request shows order entry without toggling.
        /// </summary>
        private void ProjectController_OpenOrderEntryInvoked(object sender, EventArgs e)
        {
            DisplayOrderEntry(false);
        }

        /// <summary>
        /// Printing one layout is delegated to the layout preview controller.
        /// </summary>
        internal void PrintOneLayout()
        {
            LayoutPreviewController.PrintOneLayout();
        }

        #endregion


        #region Show Selected Image

        /// <summary>
        /// Shows the current subject's last image, which is the most recently added when the list
        /// is in insertion order. With no subject or no images, the display is left as it is.
        /// </summary>
        internal void ShowCurrentSubjectSelectedImage()
        {
            if (SubjectRecordController.CurrentSubject != null && SubjectRecordController.CurrentSubject.SubjectImages.Count > 0)
            {
                CurrentImageController.DisplaySelectedSubjectImage(SubjectRecordController.CurrentSubject.SubjectImages.Last(), true);
            }
        }

        #endregion

        #region Archive Image Files

        /// <summary>
        /// Moves .jpg and .png files from the hotfolder into the project's HotFolderArchive folder.
        /// Each file is renamed with the current subject's ticket code, so a current subject is
        /// required.
        /// </summary>
        internal void ArchiveHotFolder()
        {
            // The archive folder sits inside the project directory and is created on first use.
            var projectDir = Path.Combine(FlowController.ProjectController.CurrentFlowProject.DirPath, "HotFolderArchive");
            var hotfolderDir = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory;
            if (!System.IO.Directory.Exists(projectDir))
            {
                System.IO.Directory.CreateDirectory(projectDir);
            }

            var files = System.IO.Directory.GetFiles(hotfolderDir);
            foreach (var filePath in files)
            {
                // The suffix test is case-insensitive and does not require a dot. For example,
                // "A.JPG" and "photojpg" both match, while ".jpeg" does not.
                if (filePath.ToLower().EndsWith("jpg") || filePath.ToLower().EndsWith("png"))
                {
                    // Each name becomes base_ticket plus the original extension. For example,
                    // IMG_1.jpg with ticket 123 becomes IMG_1_123.jpg.
                    var baseFileName = Path.GetFileNameWithoutExtension(filePath) + "_" + SubjectRecordController.CurrentSubject.TicketCode + (new FileInfo(filePath).Extension);
                    var newFilePath = Path.Combine(projectDir, baseFileName);
                    var j = 0;
                    // On a collision a random four-character ticket is prefixed and the check
                    // repeats. After about 500 tries the loop gives up and attempts the move
                    // anyway.
                    while (File.Exists(newFilePath))
                    {
                        newFilePath = Path.Combine(projectDir, TicketGenerator.GenerateTicketString(4) + "_" + baseFileName);
                        if (j++ > 500)
                            break;
                    }
                    // A failed move is ignored, and the file stays in the hotfolder.
                    try
                    {
                        File.Move(filePath, newFilePath);
                    }
                    catch (Exception) { }
                }
            }
        }
        #endregion

        #region  Data Members
        /// <summary>
        /// A single logger is shared by every instance of this class.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
