/*
 * Code-behind for the capture workspace: a docking layout hosting hot-folder, current-image,
 * subject-record and order-entry panels, each wired to its controller when the matching property
 * is assigned. Once the flow controller is attached, it binds the master data context, saves the
 * initial dock layout as a default, restores a saved user layout that contains the subject-images
 * pane, fills the auto image-flag combo and may show the pre-capture checklist. Keyboard input
 * goes two ways: function keys and Ctrl shortcuts in PreviewKeyUp call CaptureController actions,
 * while text input and raw key presses are offered to scan detection first. Most shortcuts end by
 * clearing the order-entry key map.
 */
using Flow.Controller;
using Flow.Controller.Catalog;
using Flow.Controller.Capture;
using Flow.Lib;
using Flow.Model;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using Flow.View.Project.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using MessageBox = System.Windows.MessageBox;
using System.IO;

namespace Flow.View.Capture {
    /// <summary>
    /// Interaction logic for CaptureDockPanel.xaml
    /// </summary>
    public partial class CaptureDockPanel : ProjectPanelBase {

        /// <summary>
        /// Set after the first layout snapshot so the default file keeps the layout as first built,
        /// before any user layout is restored over it.
        /// </summary>
        private bool savedDefaultLayout = false;

        /// <summary>
        /// Becomes true only when a user layout file was found, so later OnSetFlowController calls
        /// do not restore over changes made in this session.
        /// </summary>
        private bool layoutFileLoaded = false;
        /// <summary>
        /// Time of the last F4 release; a second F4 within half a second counts as a double press.
        /// </summary>
        private DateTime lastF4 = DateTime.Now;
        /// <summary>
        /// Time of the last single F3 release; a second F3 within one second opens the all-projects
        /// search.
        /// </summary>
        private DateTime lastF3 = DateTime.Now;

        public CaptureDockPanel() {
            InitializeComponent();
        }

        #region Controllers
        /// <summary>
        /// The main capture controller; nearly every shortcut below dereferences it without a null
        /// check, so it must be set before keys reach this panel.
        /// </summary>
        public CaptureController CaptureController {
            get;
            set;
        }

        /// <summary>
        /// Write-only: assigning a controller hands it the matching child panel through Main, and a
        /// null value is ignored.
        /// </summary>
        public HotFolderController HotFolderController {
            set {
                if(value != null) {
                    value.Main(this.HotfolderPanel);
                }
            }
        }

        public CurrentImageController CurrentImageController {
            set {
                if(value != null) {
                    value.Main(this.CurrentImagePanel);
                }
            }
        }

        public SubjectRecordController SubjectRecordController {
            set {
                if(value != null) {
                    value.Main(this.SubjectRecordPanel);
                }
            }
        }

        private OrderEntryController _orderEntryController {
            get;
            set;
        }
        /// <summary>
        /// Unlike the other controller setters, this one keeps the reference, including null,
        /// because clearKeyMap needs it later.
        /// </summary>
        public OrderEntryController OrderEntryController {
            get {
                return _orderEntryController;
            }
            set {
                if(value != null) {
                    value.Main(this.OrderEntryPanel);
                }
                _orderEntryController = value;
            }
        }

        #endregion
        /// <summary>
        /// Runs when the flow controller is attached; the layout steps must stay in this order so
        /// the default snapshot is taken before any saved layout replaces it.
        /// </summary>
        protected override void OnSetFlowController() {
            base.OnSetFlowController();
            DataContext = FlowController.ProjectController.FlowMasterDataContext;

            if (!this.savedDefaultLayout) {
                string savePath = System.IO.Path.Combine(FlowContext.FlowConfigDirPath, "DefaultDockSettings.xml");
                DockMgr.SaveLayout(savePath);
                this.savedDefaultLayout = true;
            }

            // The saved layout is only restored when its text names the
            // DockMgrSubjectImagesContent pane, so a saved file without that pane is read but
            // ignored and the XAML layout stays.
            if (!layoutFileLoaded) {
                string saveLayoutPath = System.IO.Path.Combine(FlowContext.FlowConfigDirPath, "DockSettings.xml");
                if (System.IO.File.Exists(saveLayoutPath)) {

                    var needToRestorelayout = false;
                    var saveLayoutFile = System.IO.File.ReadAllLines(saveLayoutPath);
                    var verison = saveLayoutFile.Any(s => s.Contains("DockMgrSubjectImagesContent"));
                    if (verison) {
                        needToRestorelayout = true;
                    }

                    if (needToRestorelayout) {
                        if (System.IO.File.Exists(saveLayoutPath)) {
                            DockMgr.RestoreLayout(saveLayoutPath);
                        }
                    }
                    // Marked loaded even when the restore was skipped, so the file is checked only
                    // once while it exists.
                    this.layoutFileLoaded = true;
                }
            }
            // Reloads the flag list against the now-current project and then prompts for the
            // checklist, which opens a modal dialog.
            this.loadAutoImageFlags();
            this.CheckPreCapture();
        }

        /// <summary>
        /// Clears the order-entry key map; does nothing until an OrderEntryController has been
        /// assigned.
        /// </summary>
        public void clearKeyMap() {
            if(OrderEntryController != null) {
                OrderEntryController.clearKeyMap();
            }
        }
        /// <summary>
        /// Handled on key-up; each branch is tested independently, so one key can trigger more than
        /// one block (for example F3 and F5 below).
        /// </summary>
        private void CaptureDockPanel_PreviewKeyUp(object sender, KeyEventArgs e) {

            // Arrow navigation only applies when the capture preference allows it and the subject
            // record is not being edited; Down moves the current item to the previous record, Up
            // to the next.
            if (e.Key == Key.Down && FlowMasterDataContext.PreferenceManager.Capture.ArrowKeysForSubjects && CaptureController.SubjectRecordController.CollectionNavigator.EditState != Controls.View.RecordDisplay.EditState.Edit ) {
                CaptureController.SubjectRecordController.CollectionNavigator.SourceCollection.MoveCurrentToPrevious();
                clearKeyMap();
            }

            if (e.Key == Key.Up && FlowMasterDataContext.PreferenceManager.Capture.ArrowKeysForSubjects && CaptureController.SubjectRecordController.CollectionNavigator.EditState != Controls.View.RecordDisplay.EditState.Edit) {
                CaptureController.SubjectRecordController.CollectionNavigator.SourceCollection.MoveCurrentToNext();
                clearKeyMap();
            }


            if (e.Key == Key.M && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                CaptureController.DisplayMrGray();
                clearKeyMap();
            }

            if (e.Key == Key.F && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                CaptureController.DisplayFindSubject();
                clearKeyMap();
            }

            #region F Section

            if (e.Key == Key.F1) {
                CaptureController.PrintOneLayout();
                clearKeyMap();
            }

            // Any F3 without Ctrl exactly as the only modifier moves focus to the search box.
            if (e.Key == Key.F3 && Keyboard.Modifiers!= ModifierKeys.Control) {
                CaptureController.SetSearchFocus();
                clearKeyMap();
            }

            // Runs for every F3, including Ctrl+F3: a press within one second of the stored time
            // opens the project view and the cross-project search. The stored time is not
            // refreshed on that path, so e.g. presses at 0.0 s and 0.6 s both open it.
            if (e.Key == Key.F3) {
                if (lastF3 >= DateTime.Now.AddSeconds(-1)) {
                    this.FlowController.Project();
                    this.FlowController.ProjectController.OpenSearchAllProjects();
                } else {
                    lastF3 = DateTime.Now;
                }
            }
  

            // Single F4 assigns the selected hot-folder images; two F4s within 0.5 s select and
            // assign every hot-folder image.
            if (e.Key == Key.F4) {

                if (this.lastF4 >= DateTime.Now.AddSeconds(-0.5)) {
                    this.HotfolderPanel.HotfolderListbox.SelectAllItems();
                    var count = this.HotfolderPanel.HotfolderListbox.GetSelectedItems<HotfolderImage>().Count();
                    // More than six images prompts for confirmation unless the application
                    // preference hides this warning; e.g. 7 images shows the dialog, 6 does not.
                    if (count > 6 && !FlowMasterDataContext.PreferenceManager.Application.HideWarningMassImageAssign) {
                        var confirmDlg = new HotFolderMassAssign("Adding Multiple Images", "You are about to add " + count + " images to the current subject.\n\nAre you sure you want to continue?", this.FlowMasterDataContext);
                        confirmDlg.buttonOkay.Content = "Continue";
                        if (confirmDlg.ShowDialog() == false) {
                            // On cancel the selection is reset to -1 then 0, leaving only the
                            // first image selected; returning here skips clearKeyMap and the
                            // lastF4 update.
                            this.HotfolderPanel.HotfolderListbox.SelectedIndex = -1;
                            this.HotfolderPanel.HotfolderListbox.SelectedIndex = 0;

                            return;
                        }
                    }
                    this.HotfolderPanel.AssignAllImages();

                } else {
                    HotfolderPanel.AssignImages(null);
                }
                clearKeyMap();
                // Updated after both single and double presses, so a third quick F4 is also
                // treated as a double press.
                this.lastF4 = DateTime.Now;
            }

            if (e.Key == Key.F5) {
                CaptureController.AddNewSubject();
                clearKeyMap();
            }

            // With Alt held WPF reports Key.System and puts F5 in SystemKey, so both forms are
            // checked; Alt+F5 deletes the current subject.
            if (e.Key == Key.F5 || (e.Key == Key.System && e.SystemKey == Key.F5)) {
                if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) {
                    CaptureController.DeleteSubject();
                    clearKeyMap();
                }
            }

            // Archiving is skipped when the hot folder is empty, but the key map is still cleared.
            if (e.Key == Key.F6) {
                if (CaptureController.HotfolderController.HotfolderImages.Count > 0) {
                    CaptureController.ArchiveHotFolder();
                }
                clearKeyMap();
            }

            // Order entry (F8) and the selected-image view (F9) only open once the project has at
            // least one subject.
            if (e.Key == Key.F8) {
                if(CaptureController.FlowController.ProjectController.CurrentFlowProject.SubjectCount > 0) {
                    CaptureController.DisplayOrderEntry();
                }
                clearKeyMap();
            }

            if (e.Key == Key.F9) {
                if (CaptureController.FlowController.ProjectController.CurrentFlowProject.SubjectCount > 0) {
                    CaptureController.DisplaySelectedImage();
                }
                clearKeyMap();
            }


            // F10 is also a system key in WPF, so the SystemKey form is checked as with Alt+F5.
            if (e.Key == Key.F10 || (e.Key == Key.System && e.SystemKey == Key.F10)) {
                CaptureController.EditSubject();
                clearKeyMap();
            }
            #endregion F Section
        }

        /// <summary>
        /// Offers each piece of text input to scan detection, with a flag saying whether it ends in
        /// a carriage return; a detected scan is marked handled so the text does not reach the
        /// focused control.
        /// </summary>
        private void ProjectPanelBase_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            var scanBuffer = e.Text;
            var endsWithCR = false;
            if (scanBuffer.EndsWith("\r")) {
                endsWithCR = true;
            }


            if (CaptureController.DetectScan(scanBuffer,endsWithCR)) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// When the gray card panel becomes visible, its view model is pointed at the current
        /// hot-folder image; hiding it changes nothing.
        /// </summary>
        private void GrayCardPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (GrayCardPanel.IsVisible) {
                CaptureController.GrayCardViewModel.MainImage = CaptureController.HotfolderController.CurrentHotfolderImage;
            }
        }

        private void CameraPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }

        /// <summary>
        /// Raw key presses go to the scan controller first; the null checks allow presses before
        /// controllers are wired, and a consumed key is marked handled.
        /// </summary>
        private void _this_KeyDown(object sender, KeyEventArgs e) {
            if (CaptureController != null && CaptureController.FlowController != null && CaptureController.FlowController.ScanController != null &&
                CaptureController.FlowController.ScanController.addKeyStroke(e.Key)) {
                e.Handled = true;

            }
        }

        /// <summary>
        /// Opens the camera dialog with the hot-folder directory from the capture preferences,
        /// modally.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            var cameraDlg = new CameraDialog(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory);
            cameraDlg.ShowDialog();


        }

        private void btnClearHotfolder_Click(object sender, RoutedEventArgs e) {
            CaptureController.ArchiveHotFolder();
        }

        private void btnOpenArchive_Click(object sender, RoutedEventArgs e) {
            // The archive folder lives under the current project's directory and is created on
            // demand before being handed to Process.Start to open.
            string pathArchive = System.IO.Path.Combine(FlowController.ProjectController.CurrentFlowProject.DirPath, "HotFolderArchive");
            if (!System.IO.Directory.Exists(pathArchive)) {
                System.IO.Directory.CreateDirectory(pathArchive);
            }

            System.Diagnostics.Process.Start(pathArchive);
        }

        private void GroupPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {

        }

        private void cmbAutoImageFlag_Initialized(object sender, EventArgs e) {
            this.loadAutoImageFlags();
        }

        /// <summary>
        /// Fills the auto image-flag combo: a placeholder "Individual" entry first, then each
        /// custom image type of the current project. Skipped while FlowController is null, which is
        /// why both Initialized and OnSetFlowController call it.
        /// </summary>
        private void loadAutoImageFlags() {
            if (FlowController != null) {
                cmbAutoImageFlag.Items.Clear();
                ProjectImageType noFlag = new ProjectImageType();
                noFlag.ProjectImageTypeDesc = "Individual";
                cmbAutoImageFlag.Items.Add(noFlag);
                foreach (var item in FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.CustomProjectImageTypes) {
                    // Each type first gets a default flag, "check" for the Primary type, and a
                    // colour from the ImageTypeColors preference overrides either, lower-cased.
                    item.ImageFlag = "grren";
                    if (item.ImageTypeDesc == "Primary")
                        item.ImageFlag = "check";

                    if (FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors.ContainsKey(item.ImageTypeDesc)) {
                        item.ImageFlag = FlowMasterDataContext.PreferenceManager.Application.ImageTypeColors[item.ImageTypeDesc].ToLower();
                    }
                    cmbAutoImageFlag.Items.Add(item);
                }
                // Selecting the placeholder raises SelectionChanged, which resets the capture
                // controller's default image flag to null.
                cmbAutoImageFlag.SelectedIndex = 0;
            }
        }

        private void cmbAutoImageFlag_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // No selection, an empty description or the "Individual" placeholder means no
            // automatic flag; any other entry becomes the default flag for captured images.
            if (cmbAutoImageFlag.SelectedItem == null || (cmbAutoImageFlag.SelectedItem as ProjectImageType).ProjectImageTypeDesc == "" || (cmbAutoImageFlag.SelectedItem as ProjectImageType).ProjectImageTypeDesc == "Individual") {
                FlowController.CaptureController.DefaultImageFlag = null;
                return;
            }

            FlowController.CaptureController.DefaultImageFlag = cmbAutoImageFlag.SelectedItem as ProjectImageType;
        }

        private void PreCapture_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }

        /// <summary>
        /// Binds the subject-images panel to the current project once loaded, only when the whole
        /// controller chain is present.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e) {
            if (this != null && pnlSubjectImages != null && this.FlowController != null && FlowController.ProjectController != null && FlowController.ProjectController.CurrentFlowProject != null) {
                pnlSubjectImages.DataContext = FlowController.ProjectController.CurrentFlowProject;
            }
        }

        public void CheckPreCapture() {
            // The checklist dialog opens modally only when the checklist exists with items, the
            // project's creation date is not in the future, and neither the project nor the
            // checklist is marked complete.
            if (this.ProjectController.PreCaptureCheckList != null && this.ProjectController.PreCaptureCheckList.CheckListItems.Count > 0 && this.CurrentFlowProject.DateCreated <= DateTime.Now && this.CurrentFlowProject.CompletedPreCheck == false && ProjectController.PreCaptureCheckList.IsCompleted == false) {
                var dialog = new PreCaptureCheckListDlg(this.ProjectController);
                dialog.ShowDialog();
            }
        }

        private void _this_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

        }

        private void _this_LostFocus(object sender, RoutedEventArgs e) {

        }

        /// <summary>
        /// Double-clicking the hot-folder pane and Button_Click_1 both hand the hot-folder
        /// directory path to Process.Start.
        /// </summary>
        private void DockMgrHotFolderContent_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            System.Diagnostics.Process.Start(this.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(this.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory);
        }

        private void AllSubjectsPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {

        }

        /// <summary>
        /// Moves the current-subject images pane between the subject split and the selected-image
        /// split, removing and re-adding the sibling panes so the moved pane comes first and the
        /// others keep their order.
        /// </summary>
        private void btnToggleSubjectImageLocation_Click(object sender, RoutedEventArgs e) {
            if (this.DockMgrSubjectRS.Children.Contains(paneCurrentSubjectImages)) {
                this.DockMgrSubjectRS.Children.Remove(paneCurrentSubjectImages);
                this.DockMgrSelectedImageRS.Children.Remove(paneGroupPhoto);
                this.DockMgrSelectedImageRS.Children.Remove(DockMgrSelectedImage);
                this.DockMgrSelectedImageRS.Children.Add(paneCurrentSubjectImages);
                this.DockMgrSelectedImageRS.Children.Add(DockMgrSelectedImage);
                this.DockMgrSelectedImageRS.Children.Add(paneGroupPhoto);
            } else if (this.DockMgrSelectedImageRS.Children.Contains(this.paneCurrentSubjectImages)) {
                this.DockMgrSelectedImageRS.Children.Remove(paneCurrentSubjectImages);
                DockMgrSubjectRS.Children.Remove(DockMgrSubject);
                this.DockMgrSubjectRS.Children.Remove(DockMgrLayout);
                this.DockMgrSubjectRS.Children.Add(paneCurrentSubjectImages);
                this.DockMgrSubjectRS.Children.Add(DockMgrSubject);
                this.DockMgrSubjectRS.Children.Add(DockMgrLayout);
            }
        }

        private void pnlSubjectImages_Loaded(object sender, RoutedEventArgs e) {
        }

        private void grdAllImages_SizeChanged(object sender, SizeChangedEventArgs e) {

        }
    }
}
