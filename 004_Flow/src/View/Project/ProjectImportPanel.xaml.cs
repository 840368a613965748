/*
 * Drives the WPF panel that imports projects and exports them. Imports come from .paf archives,
 * uncompressed folders, archives downloaded from Amazon S3, or order CSV files. Exports produce
 * project archives, lab uploads, image-match or blueprint packages, data CSVs or plain image
 * copies. Dependency properties hold the chosen paths and flags, and their CLR setters recompute
 * ImportButtonEnabled or ExportButtonEnabled. OnSetFlowController must run first, because it loads
 * preference defaults into the controls and fills ProjectController's layout lists.
 * btnExport_Click picks an ExportMethod from the tab and radio buttons, runs validation dialogs,
 * then hands off to synchronous CSV writers or to background workers that return to the UI through
 * Dispatcher.Invoke.
 */
using Amazon.S3.Model;
using Flow.Controller.Project;
using Flow.Controller.Reports;
using Flow.Controls;
using Flow.Controls.View.Dialogs;
using Flow.Lib;
using Flow.Lib.Activation;
using Flow.Lib.FlowOrder;
using Flow.Lib.Helpers;
using Flow.Lib.Net;
using Flow.Lib.Preferences;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.Reports;
using Flow.View.Dialogs;
using Flow.View.Project.Base;
using NLog;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.ComponentModel;

using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using Amazon.SQS.Model;
using Amazon.S3;
using Amazon.Runtime;
using Amazon;
using Amazon.SQS;
using System.Threading;



namespace Flow.View.Project
{
    /// <summary>
    /// Interaction logic for ProjectImportPanel.xaml
    /// </summary>
    public partial class ProjectImportPanel : ProjectPanelBase
    {
        #region Protected Fields

        /// <summary>
        /// Holds the .paf path used for import, merge and the existing-project lookup. Only
        /// assignments through the CLR wrapper refresh ImportButtonEnabled; a WPF binding writes
        /// through SetValue and skips that step.
        /// </summary>
        protected static DependencyProperty SelectedProjectFilePathProperty =
            DependencyProperty.Register("SelectedProjectFilePath", typeof(string), typeof(ProjectImportPanel));

        /// <summary>
        /// Holds the CSV read by btnImportIQ_Click. Like the other import paths, its wrapper setter
        /// is what enables the import button.
        /// </summary>
        protected static DependencyProperty SelectedImportFilePathProperty =
            DependencyProperty.Register("SelectedImportFilePath", typeof(string), typeof(ProjectImportPanel));

        /// <summary>
        /// Holds the folder used when the uncompressed-folder radio button is chosen;
        /// btnImport_Click and btnMerge_Click read it instead of the file path in that mode.
        /// </summary>
        protected static DependencyProperty SelectedProjectFolderPathProperty =
            DependencyProperty.Register("SelectedProjectFolderPath", typeof(string), typeof(ProjectImportPanel));

        /// <summary>
        /// Shared by three path setters, so it reflects whichever path was assigned last rather
        /// than any combination of them.
        /// </summary>
        protected static DependencyProperty ImportButtonEnabledProperty =
            DependencyProperty.Register("ImportButtonEnabled", typeof(bool), typeof(ProjectImportPanel));

        /// <summary>
        /// Has no metadata default, so it starts at default(Visibility), which is Visible. The
        /// select handlers always set it together with MergeControlsVisibility, as opposites.
        /// </summary>
        protected static DependencyProperty ImportButtonVisibilityProperty =
           DependencyProperty.Register("ImportButtonVisibility", typeof(Visibility), typeof(ProjectImportPanel));

        /// <summary>
        /// Starts Collapsed, so merge controls appear only after a selected archive or folder
        /// matches a project that already exists.
        /// </summary>
        protected static DependencyProperty MergeControlsVisibilityProperty =
           DependencyProperty.Register("MergeControlsVisibility", typeof(Visibility), typeof(ProjectImportPanel), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Forwarded unchanged to the attach and merge calls on ProjectController. Its meaning
        /// lives there; this panel only stores it, with a default of false.
        /// </summary>
        protected static DependencyProperty forceBlankUpdatingProperty =
           DependencyProperty.Register("forceBlankUpdating", typeof(bool), typeof(ProjectImportPanel), new PropertyMetadata(false));


        /// <summary>
        /// Also only forwarded to ProjectController's attach and merge calls, defaulting to false.
        /// </summary>
        protected static DependencyProperty ImportAfterOpenProperty =
            DependencyProperty.Register("ImportAfterOpen", typeof(bool), typeof(ProjectImportPanel), new PropertyMetadata(false));


        /// <summary>
        /// Set by btnSelectImageMatchExportPath_Click to the chosen folder plus the project's
        /// file-safe name, and overwritten by the blueprint tab in btnExport_Click.
        /// ExportForImageMatch writes here when not uploading.
        /// </summary>
        protected static DependencyProperty SelectedImageMatchExportPathProperty =
            DependencyProperty.Register("SelectedImageMatchExportPath", typeof(string), typeof(ProjectImportPanel));

        /// <summary>
        /// The callback keeps FlowProjectSelected in step with this value, so bindings that need a
        /// plain bool can use FlowProjectSelected.
        /// </summary>
        protected static DependencyProperty SelectedFlowProjectProperty =
            DependencyProperty.Register("SelectedFlowProject", typeof(FlowProject), typeof(ProjectImportPanel),new FrameworkPropertyMetadata(SelectedFlowProjectPropertyChanged));

        /// <summary>
        /// Derived only: written solely by SelectedFlowProjectPropertyChanged.
        /// </summary>
        protected static DependencyProperty FlowProjectSelectedProperty =
            DependencyProperty.Register("FlowProjectSelected", typeof(bool), typeof(ProjectImportPanel));

        /// <summary>
        /// Target folder for project archive exports; ExportAfterPrepare replaces it with the temp
        /// directory when uploading.
        /// </summary>
        protected static DependencyProperty SelectedExportPathProperty =
            DependencyProperty.Register("SelectedExportPath", typeof(string), typeof(ProjectImportPanel));

        /// <summary>
        /// Folder for the data-only and ExportDataOnlyJumpSeat CSV files.
        /// </summary>
        protected static DependencyProperty SelectedExportPathDataFileProperty =
            DependencyProperty.Register("SelectedExportPathDataFile", typeof(string), typeof(ProjectImportPanel));

        /// <summary>
        /// Parent folder for ExportImages; a subfolder named after the project is created inside
        /// it.
        /// </summary>
        protected static DependencyProperty SelectedExportPathImagesProperty =
            DependencyProperty.Register("SelectedExportPathImages", typeof(string), typeof(ProjectImportPanel));

        /// <summary>
        /// Its setter does not touch ExportButtonEnabled; btnSelectSaveOrderExportPath_Click
        /// enables the button itself after assigning it.
        /// </summary>
        protected static DependencyProperty SaveOrderExportPathProperty =
            DependencyProperty.Register("SaveOrderExportPath", typeof(string), typeof(ProjectImportPanel));

        /// <summary>
        /// Written by the path setters, the folder-select handlers and SetExportMethod; the last
        /// writer wins.
        /// </summary>
        protected static DependencyProperty ExportButtonEnabledProperty =
            DependencyProperty.Register("ExportButtonEnabled", typeof(bool), typeof(ProjectImportPanel));

        #endregion

        #region Public Properties

        public string SelectedProjectFilePath
        {
            get { return (string)GetValue(SelectedProjectFilePathProperty); }
            set
            {
                this.SetValue(SelectedProjectFilePathProperty, value);
                // Clearing this path disables import even when a folder path is still set, because
                // the flag follows only the path just assigned.
                ImportButtonEnabled = !String.IsNullOrEmpty(SelectedProjectFilePath);
            }
        }

        public string SelectedImportFilePath
        {
            get { return (string)GetValue(SelectedImportFilePathProperty); }
            set
            {
                this.SetValue(SelectedImportFilePathProperty, value);
                // An empty or cancelled CSV selection turns the import button off through this
                // line.
                ImportButtonEnabled = !String.IsNullOrEmpty(SelectedImportFilePath);
            }
        }

        public string SelectedProjectFolderPath
        {
            get { return (string)GetValue(SelectedProjectFolderPathProperty); }
            set
            {
                this.SetValue(SelectedProjectFolderPathProperty, value);
                // A cancelled folder dialog returns null, which disables import here before the
                // handler returns early.
                ImportButtonEnabled = !String.IsNullOrEmpty(SelectedProjectFolderPath);
            }
        }

        public bool ImportButtonEnabled
        {
            get { return (bool)GetValue(ImportButtonEnabledProperty); }
            set { this.SetValue(ImportButtonEnabledProperty, value); }
        }

        public Visibility ImportButtonVisibility
        {
            get { return (Visibility)GetValue(ImportButtonVisibilityProperty); }
            set { this.SetValue(ImportButtonVisibilityProperty, value); }
        }

        public Visibility MergeControlsVisibility
        {
            get { return (Visibility)GetValue(MergeControlsVisibilityProperty); }
            set { this.SetValue(MergeControlsVisibilityProperty, value); }
        }
        public bool forceBlankUpdating
        {
            get { return (bool)GetValue(forceBlankUpdatingProperty); }
            set { this.SetValue(forceBlankUpdatingProperty, value); }
        }

        public bool ImportAfterOpen
        {
            get { return (bool)GetValue(ImportAfterOpenProperty); }
            set { this.SetValue(ImportAfterOpenProperty, value); }
        }

        public string SelectedImageMatchExportPath
        {
            get { return (string)GetValue(SelectedImageMatchExportPathProperty); }
            set { this.SetValue(SelectedImageMatchExportPathProperty, value); }
        }

        public FlowProject SelectedFlowProject
        {
            get { return (FlowProject)GetValue(SelectedFlowProjectProperty); }
            set { this.SetValue(SelectedFlowProjectProperty, value); }
        }

        /// <summary>
        /// Runs for every value change, including those made by bindings. A non-null project sets
        /// FlowProjectSelected to true; null sets it to false. The cast guards against other
        /// owners, though only this type registers the property.
        /// </summary>
        public static void SelectedFlowProjectPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ProjectImportPanel importPanel = o as ProjectImportPanel;
            if (importPanel != null)
            {
                importPanel.FlowProjectSelected = (e.NewValue != null);
            }
        }

        public bool FlowProjectSelected
        {
            get { return (bool)GetValue(FlowProjectSelectedProperty); }
            set { this.SetValue(FlowProjectSelectedProperty, value); }
        }

        public string SelectedExportPath
        {
            get { return (string)GetValue(SelectedExportPathProperty); }
            set 
            {
                this.SetValue(SelectedExportPathProperty, value);
                // Each export path setter enables Export only for its own non-empty value;
                // SetExportMethod may later override this for the active tab.
                ExportButtonEnabled = !String.IsNullOrEmpty(SelectedExportPath);
            }
        }
        public string SelectedExportPathDataFile
        {
            get { return (string)GetValue(SelectedExportPathDataFileProperty); }
            set
            {
                this.SetValue(SelectedExportPathDataFileProperty, value);
                ExportButtonEnabled = !String.IsNullOrEmpty(SelectedExportPathDataFile);
            }
        }
        public string SelectedExportPathImages
        {
            get { return (string)GetValue(SelectedExportPathImagesProperty); }
            set
            {
                this.SetValue(SelectedExportPathImagesProperty, value);
                ExportButtonEnabled = !String.IsNullOrEmpty(SelectedExportPathImages);
            }
        }

        public string SaveOrderExportPath
        {
            get { return (string)GetValue(SaveOrderExportPathProperty); }
            set { this.SetValue(SaveOrderExportPathProperty, value); }
        }

        public bool ExportButtonEnabled
        {
            get { return (bool)GetValue(ExportButtonEnabledProperty); }
            set { this.SetValue(ExportButtonEnabledProperty, value); }
        }

        /// <summary>
        /// showExport copies this into cmbFlowProjects.SelectedItem, which is how the project
        /// chosen elsewhere becomes the export target.
        /// </summary>
        public FlowProject DefaultProject { get; set; }

        /// <summary>
        /// Filled only by tabs 4 and 5 in btnExport_Click from their size boxes. ExportAfterPrepare
        /// forces resizing whenever it is non-empty, and it keeps its value between clicks.
        /// </summary>
        public string resizeValue { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Result of looking the chosen archive or folder up among existing projects. Non-null
        /// means the project already exists, which switches the UI into merge mode and makes this
        /// project the merge target.
        /// </summary>
        FlowProject RootProject { get; set; }

        /// <summary>
        /// Set from the CommandParameter of the checked image-type radio button, and passed to
        /// GetExportData and GetExportDataBluePrint.
        /// </summary>
        ProjectImageType SelectedImageType { get; set; }

        /// <summary>
        /// Only the value "Pose" matters: ExportForImageMatch turns it into groupPhoto = true.
        /// </summary>
        string SelectedImageGroupType { get; set; }

        /// <summary>
        /// Written both by SetExportMethod when the choice changes and again by btnExport_Click
        /// from the live control state at click time.
        /// </summary>
        ExportMethod SelectedExportMethod { get; set; }

        /// <summary>
        /// Re-entry guard for btnExport_Click. Every early return inside the export switch clears
        /// it along with re-enabling the application panel.
        /// </summary>
        bool exportInProgress = false;

        NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// Controls exist after InitializeComponent, but preference values are applied only later,
        /// in OnSetFlowController.
        /// </summary>
        public ProjectImportPanel()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Called when a flow controller is assigned. It runs the base handling first, because
        /// ProjectController and the preference manager read below come through it.
        /// </summary>
        protected override void OnSetFlowController()
        {
            base.OnSetFlowController();

            // The upload tab shows the project-transfer host address as its destination.
            txtUploadDestination.Text = ProjectController.FlowMasterDataContext.PreferenceManager.Upload.ProjectTransfer.HostAddress;

            // The image-match destination adds the remote directory when one is configured;
            // Path.Combine inserts the Windows separator, so "host" and "im" give "host\im".
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Upload.ProjectTransfer.RemoteImageMatchDirectory != null)
            {
                txtUploadIMDestination.Text = System.IO.Path.Combine(ProjectController.FlowMasterDataContext.PreferenceManager.Upload.ProjectTransfer.HostAddress, ProjectController.FlowMasterDataContext.PreferenceManager.Upload.ProjectTransfer.RemoteImageMatchDirectory);
            }
            else
            {
                txtUploadIMDestination.Text = ProjectController.FlowMasterDataContext.PreferenceManager.Upload.ProjectTransfer.HostAddress;
            }

            // Setting DataContext to the controller makes unqualified XAML bindings resolve
            // against ProjectController rather than this panel's own dependency properties.
            this.DataContext = ProjectController;

            // The green-screen options panel appears only for green-screen projects. IsGreenScreen
            // is nullable, and .Value requires it to hold a value.
            if (CurrentFlowProject != null)
            {
                if (CurrentFlowProject.IsGreenScreen.Value == true)
                {
                    this.pnlGreenOptions.Visibility = Visibility.Visible;
                }
                else
                {
                    this.pnlGreenOptions.Visibility = Visibility.Collapsed;
                }
            }
            // Preferences pick the starting export tab in precedence order: project export (0),
            // then image match (1), then data (2). If none is set, the tab chosen in XAML stays.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportDefaultProjectExport == true)
            {
                ExportTabControl.SelectedIndex = 0;
            }
            else if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportDefaultImageMatchExport == true)
            {
                ExportTabControl.SelectedIndex = 1;
            }
            else if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportDefaultDataExport == true)
            {
                ExportTabControl.SelectedIndex = 2;
            }

            // Each tab branch first clears all six export radio buttons and then re-checks only
            // the ones its preferences ask for, so no choice from another tab leaks through.
            if (ExportTabControl.SelectedIndex == 0)
            {
                rdoExportFile.IsChecked = false;
                rdoExportServer.IsChecked = false;
                rdoImageMatchExport.IsChecked = false;
                rdoExportIMServer.IsChecked = false;
                rdoExportDataFile.IsChecked = false;
                rdoExportDataFileJumpSeat.IsChecked = false;

                if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportSaveLocally == true)
                {
                    rdoExportFile.IsChecked = true;
                }
                // If both the save-locally and upload-to-lab preferences are true, both are
                // checked, with the upload option set last.
                if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportUploadToLab == true)
                {
                    rdoExportServer.IsChecked = true;
                }

                // Checkbox IsChecked is a nullable bool, so the preference values are assigned
                // directly.
                chkFullProjectIncludeImages.IsChecked = ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportIncludeImages;
                chkFullProjectUncompressed.IsChecked = ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportUncompressed;
            }
            else if (ExportTabControl.SelectedIndex == 1)
            {
                // The image-match tab reuses the same save-locally and upload-to-lab preferences
                // to choose between its local export and server upload buttons.
                rdoExportFile.IsChecked = false;
                rdoExportServer.IsChecked = false;
                rdoImageMatchExport.IsChecked = false;
                rdoExportIMServer.IsChecked = false;
                rdoExportDataFile.IsChecked = false;
                rdoExportDataFileJumpSeat.IsChecked = false;
                if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportSaveLocally == true)
                {
                    rdoImageMatchExport.IsChecked = true;
                }
                if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportUploadToLab == true)
                {
                    rdoExportIMServer.IsChecked = true;
                }
            }
            else if (ExportTabControl.SelectedIndex == 2)
            {
                // The data tab starts with nothing checked, so SetExportMethod keeps Export
                // disabled until the user picks a data format.
                rdoExportFile.IsChecked = false;
                rdoExportServer.IsChecked = false;
                rdoImageMatchExport.IsChecked = false;
                rdoExportIMServer.IsChecked = false;
                rdoExportDataFile.IsChecked = false;
                rdoExportDataFileJumpSeat.IsChecked = false;
            }

            // One preference drives both cropping boxes: WithCroppingCheckBox for the image-match
            // tab and WithCroppingCheckBox2, which ExportForImageMatch reads for blueprint
            // exports.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportApplyCrops == true)
            {
                WithCroppingCheckBox.IsChecked = true;
                WithCroppingCheckBox2.IsChecked = true;
            }
            else
            {
                WithCroppingCheckBox.IsChecked = false;
                WithCroppingCheckBox2.IsChecked = false;
            }
            // This box is read by ExportForImageMatch to decide whether rendered images get their
            // green screen replaced and their CSV names changed from .png to .jpg.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportRenderGreenScreen == true)
            {
                chkRenderGreenScreen.IsChecked = true;
            }
            else
            {
                chkRenderGreenScreen.IsChecked = false;
            }

            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportUseOriginalFileName == true)
            {
                chkOriginalFileNames.IsChecked = true;
            }
            else
            {
                chkOriginalFileNames.IsChecked = false;
            }

            if (!String.IsNullOrEmpty(ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportJpgQuality))
            {
                // Every item must be a ComboBoxItem, because the foreach casts each one. Items
                // whose string Content matches the saved quality become selected; with no match,
                // the selection from XAML stays.
                foreach (ComboBoxItem item in cmbJpgQuality.Items)
                {

                    string IQuality = item.Content as string;
                    if (IQuality == ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportJpgQuality)
                    {
                        cmbJpgQuality.SelectedItem = item;
                    }
                }
            }

            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportGroupPhoto == true)
            {
                chkGroupPhoto.IsChecked = true;
            }
            else
            {
                chkGroupPhoto.IsChecked = false;
            }

            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportPose == true)
            {
                chkPose.IsChecked = true;
            }
            else
            {
                chkPose.IsChecked = false;
            }

            // The two image-scope radio buttons are set independently. ExportForImageMatch reads
            // rdoAllImages as useAllImages and rdoPrimaryImage as primaryOnly.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportAllImages == true)
            {
                rdoAllImages.IsChecked = true;
            }
            else
            {
                rdoAllImages.IsChecked = false;
            }

            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExportOnlyPrimaryImage == true)
            {
                rdoPrimaryImage.IsChecked = true;
            }
            else
            {
                rdoPrimaryImage.IsChecked = false;
            }

            // Collects every path returned by DirSearch that ends in ".lyt" (case-sensitive) from
            // the layouts directory. The layout add and remove handlers use this list as their
            // source.
            ProjectController.AllLayouts = IOUtil.DirSearch(FlowContext.FlowLayoutsDirPath).Where(s => s.EndsWith(".lyt")).ToList();

            // List<string>.Sort uses the current culture's comparer, so the drop-down lists
            // layouts in culture order.
            ProjectController.AllLayouts.Sort();
            // Selected layouts reset to an empty list each time a controller is set.
            // ExportAfterPrepare copies layouts only when this list is non-empty.
            ProjectController.SelectedLayouts = new List<string>();

            // When the remote-import preference is on, the S3 download tab opens first.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.DefaultToRemoteImport == true)
            {
                tabRemoteImport.IsSelected = true;
            }
        }

        #region EventHandlers

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // The folder radio button chooses the uncompressed attach using
            // SelectedProjectFolderPath; otherwise the .paf path is attached.
            if (rdoImportProjectFolder.IsChecked == true)
            {
                ProjectController.AttachProjectUncompressed(SelectedProjectFolderPath, ImportAfterOpen, FlowController, forceBlankUpdating);   
            }
            else
            {
                ProjectController.AttachProject(SelectedProjectFilePath, ImportAfterOpen, FlowController, forceBlankUpdating);
            }

            // Clearing the file path also sets ImportButtonEnabled to false through its setter, in
            // folder mode as well.
            SelectedProjectFilePath = null;
        }

        private void btnMerge_Click(object sender, RoutedEventArgs e)
        {
            // Merges into RootProject, the existing project found when the archive or folder was
            // selected. The literal arguments are passed unchanged to ProjectController.
            if (rdoImportProjectFolder.IsChecked == true)
            {
                ProjectController.MergeProjectUncompressed(SelectedProjectFolderPath, RootProject, ImportAfterOpen, FlowController, false, forceBlankUpdating);
            }
            else
            {
                ProjectController.MergeProject(SelectedProjectFilePath, RootProject, ImportAfterOpen, FlowController, false, forceBlankUpdating, false);
            }
            // After a merge the panel returns to plain import mode, hiding the merge controls.
            MergeControlsVisibility = System.Windows.Visibility.Collapsed;
            ImportButtonVisibility = System.Windows.Visibility.Visible;
            SelectedProjectFilePath = null;
        }

        private void SelectedImportFormat_Changed(object sender, RoutedEventArgs e)
        {

        }

        private void btnSelectProjectFolder_Click(object sender, RoutedEventArgs e)
        {
            // The folder dialog opens in the last browsed folder. On cancel the method returns
            // before that preference or the import and merge visibility change.
            string favoriteFolder = FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder;

            SelectedProjectFolderPath = DialogUtility.SelectFolder(favoriteFolder, "Select Source Folder");

            if (string.IsNullOrEmpty(SelectedProjectFolderPath))
            {
                return;
            }
            // Only a successful pick is remembered as the next starting folder.
            FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = SelectedProjectFolderPath;
            try
            {
                // A folder that fails to load shows an error, clears the file path rather than the
                // folder path, and logs the exception. RootProject then keeps whatever it held
                // before.
                RootProject = ProjectController.FlowMasterDataContext.GetExistingProjectUncompressed(SelectedProjectFolderPath);
            }
            catch (Exception ex)
            {
                new FlowMessageBox("Error Opening Project", "There is an error with the project folder you slected, please choose again") { CancelButtonVisible = false }.ShowDialog();
                SelectedProjectFilePath = "";
                logger.ErrorException("Exception occured while trying to import project: ", ex);
            }

            // No existing project means a fresh import, so only Import shows. An existing one
            // swaps to the merge controls so the user can merge into it.
            if (RootProject == null)
            {
                ImportButtonVisibility = System.Windows.Visibility.Visible;
                MergeControlsVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ImportButtonVisibility = System.Windows.Visibility.Collapsed;
                MergeControlsVisibility = System.Windows.Visibility.Visible;
            }
        }

        private void btnSelectProjectFile_Click(object sender, RoutedEventArgs e)
        {
            string favoriteFolder = SelectedProjectFilePath; 
            // The dialog always opens in the project archive directory preference and filters to
            // .paf files.
            favoriteFolder = FlowMasterDataContext.PreferenceManager.Application.ProjectArchiveDirectory;
            SelectedProjectFilePath = DialogUtility.SelectFile("Select Source File", favoriteFolder, "Project Archive File (*.paf)|*.paf");

            if (string.IsNullOrEmpty(SelectedProjectFilePath))
            {
                return;
            }

            try
            {
                // GetExistingProject returns the already-attached project for this archive, or
                // null for a new one. The branch below relies on that null to choose between
                // import and merge.
                RootProject = ProjectController.FlowMasterDataContext.GetExistingProject(SelectedProjectFilePath);
            }
            catch (Exception ex)
            {
                new FlowMessageBox("Error Opening Project", "There is an error with the projectFile you slected, please choose again") { CancelButtonVisible = false }.ShowDialog();
                SelectedProjectFilePath = "";
                logger.ErrorException("Exception occured while trying to import project: ", ex);
            }

            if (RootProject == null)
            {
                ImportButtonVisibility = System.Windows.Visibility.Visible;
                MergeControlsVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ImportButtonVisibility = System.Windows.Visibility.Collapsed;
                MergeControlsVisibility = System.Windows.Visibility.Visible;
            }
        }
        private void btnSelectImportFile_Click(object sender, RoutedEventArgs e)
        {
            // CSV order imports never merge, so a successful pick always restores the Import
            // button.
            string favoriteFolder = FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder;
            SelectedImportFilePath = DialogUtility.SelectFile("Select Import File", favoriteFolder, "(*.csv)|*.csv");
            if (string.IsNullOrEmpty(SelectedImportFilePath))
            {
                return;
            }

            ImportButtonVisibility = System.Windows.Visibility.Visible;
            MergeControlsVisibility = System.Windows.Visibility.Collapsed;
        }

        private void btnSelectExportFilePath_Click(object sender, RoutedEventArgs e)
        {
            // The chosen folder becomes the new LastExportedFolder, and the setter enables Export
            // only for a non-empty path.
            SelectedExportPath = DialogUtility.SelectFolder(ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder, "Select destination folder.");
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder = SelectedExportPath;
        }

        private void btnSelectImageMatchExportPath_Click(object sender, RoutedEventArgs e)
        {
            // The path is kept local first so the project subfolder can be appended. For example
            // "D:\out" with a project whose FileSafeProjectName is "Fall_Team" gives
            // "D:\out\Fall_Team".
            string path = DialogUtility.SelectFolder(ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder, "Select destination folder.");
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder = path;
            bool bEnabled = !String.IsNullOrEmpty(path);
            if (!String.IsNullOrEmpty(path))
            {
                // SelectedFlowProject must be set here, because its name is read as soon as a
                // folder is chosen.
                SelectedImageMatchExportPath = System.IO.Path.Combine(path, SelectedFlowProject.FileSafeProjectName);

                // A project other than the open one has to be connected and its subjects loaded
                // before its image types exist. The image-type panel therefore appears only when
                // SubjectDataLoaded fires.
                if (SelectedFlowProject != ProjectController.CurrentFlowProject)
                {
                    //Connect to a dataContext
                    SelectedFlowProject.Connect(FlowMasterDataContext);
                    SelectedFlowProject.FlowProjectDataContext.InitSubjectList();

                    SelectedFlowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                    {
                        // The refreshed binding is on CurrentFlowProject's ProjectImageTypeList,
                        // which the image-type radio buttons are built from.
                        ProjectController.CurrentFlowProject.RefreshPropertyBinding("ProjectImageTypeList");

                        ImageTypePanel.Visibility = System.Windows.Visibility.Visible;
                    };
                }
                else
                {
                    ProjectController.CurrentFlowProject.RefreshPropertyBinding("ProjectImageTypeList");

                    ImageTypePanel.Visibility = System.Windows.Visibility.Visible;
                }

            }
            // Export is enabled purely from whether a folder was chosen, regardless of which radio
            // button is checked.
            ExportButtonEnabled = bEnabled;
        }

        private void btnSelectSaveOrderExportPath_Click(object sender, RoutedEventArgs e)
        {
            // Stores the chosen folder for order saving and remembers it as LastExportedFolder.
            SaveOrderExportPath = DialogUtility.SelectFolder(ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder, "Select destination folder.");
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder = SaveOrderExportPath;
            // SaveOrderExportPath's setter does not touch the button, so it is enabled here.
            ExportButtonEnabled = !String.IsNullOrEmpty(SaveOrderExportPath);
        }

        private void SelectedExportMethod_Changed(object sender, RoutedEventArgs e)
        {
            // Checked and SelectionChanged events fire while InitializeComponent is still building
            // the XAML, before the named controls SetExportMethod reads are all assigned. The
            // IsInitialized check skips them.
            if (!IsInitialized)
            {
                return;
            }
            // Only radio-button events recompute the method; other senders routed to this handler
            // are ignored.
            if (sender is RadioButton)
            {
                SetExportMethod();
            }
        }
        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!IsInitialized)
            {
                return;
            }
            // A tab switch recomputes the method and button caption for the newly visible tab.
            if (sender is TabControl)
            {                
                SetExportMethod();
            }
        }
        /// <summary>
        /// Maps the active tab and its radio buttons to an ExportMethod, the button caption and its
        /// enabled state. Upload choices enable at once because ExportAfterPrepare or
        /// ExportForImageMatch supplies a temp folder; file choices need their path.
        /// IsChecked.Value requires two-state radio buttons. Tabs 3 to 5 are not handled here, so
        /// the button keeps its previous state on them.
        /// </summary>
        private void SetExportMethod()
        {
            if (ExportTabControl.SelectedIndex == 0)
            {
                // Tab 0: upload is tested first, so if both radio buttons are checked the upload
                // wins.
                if (rdoExportServer.IsChecked.Value)
                {
                    SelectedExportMethod = ExportMethod.UploadProject;
                    ExportButtonEnabled = true;
                    btnExport.Content = "Upload";
                }
                else if (rdoExportFile.IsChecked.Value)
                {
                    SelectedExportMethod = ExportMethod.ExportToPaf;
                    ExportButtonEnabled = !String.IsNullOrEmpty(SelectedExportPath);
                    btnExport.Content = "Export";
                }
                else
                {
                    ExportButtonEnabled = false;
                }
            }

            // Tab 1 mirrors tab 0 with the image-match upload and the local image-match export,
            // which needs SelectedImageMatchExportPath.
            if (ExportTabControl.SelectedIndex == 1)
            {
                if (rdoExportIMServer.IsChecked.Value)
                {
                    SelectedExportMethod = ExportMethod.UploadIMProject;
                    ExportButtonEnabled = true;
                    btnExport.Content = "Upload";
                }
                else if (rdoImageMatchExport.IsChecked.Value)
                {
                    SelectedExportMethod = ExportMethod.ExportForImageMatch;
                    ExportButtonEnabled = !String.IsNullOrEmpty(SelectedImageMatchExportPath);
                    btnExport.Content = "Export";
                }
                else
                {
                    ExportButtonEnabled = false;
                }
            }
            // Tab 2: both data formats write into SelectedExportPathDataFile, so either one needs
            // that folder.
            if (ExportTabControl.SelectedIndex == 2)
            {
                if (rdoExportDataFile.IsChecked.Value)
                {
                    SelectedExportMethod = ExportMethod.ExportDataOnly;
                    ExportButtonEnabled = !String.IsNullOrEmpty(SelectedExportPathDataFile);
                    btnExport.Content = "Export";
                }
                else if (rdoExportDataFileJumpSeat.IsChecked.Value)
                {
                    SelectedExportMethod = ExportMethod.ExportDataOnlyJumpSeat;
                    ExportButtonEnabled = !String.IsNullOrEmpty(SelectedExportPathDataFile);
                    btnExport.Content = "Export";
                }
                else
                {
                    ExportButtonEnabled = false;
                }
            }

            // Without a selected project nothing can be exported, whatever the tab branches
            // decided above.
            if (SelectedFlowProject == null)
            {
                ExportButtonEnabled = false;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {

            // Unapproved groups only prompt when the project has more than 5 images. With 5 images
            // and an unapproved group, the export goes ahead without asking.
            if (FlowMasterDataContext.PreferenceManager.Application.ApproveGroups == true)
            {
                if (CurrentFlowProject.GroupList.Any(g => g.IsApproved == false) && CurrentFlowProject.ImageList.Count > 5)
                {
                    // Only an explicit "Yes" (ShowDialog returning true) continues. Cancel or
                    // closing the box aborts.
                    if (new Flow.View.Dialogs.FlowMessageBox("Groups Not Approved", "This Job has groups that are not approved, do you want to upload anyway?") { buttonCancel = { Content = "Cancel" }, buttonOkay = { Content = "Yes" } }.ShowDialog() != true)
                    {
                        return;
                    }
                }
            }

            // Connectivity is checked only for the full-project upload radio button. The upload is
            // refused only when both the general check and the ping to PingTestURL fail, and
            // urlAddress stays null if reading the preference threw.
            if (rdoExportServer.IsChecked == true)
            {
                //check for internet connection first.
                string urlAddress = null;
                try
                {
                    urlAddress = this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.PingTestURL;
                }
                catch(Exception ex)
                {
                    logger.Error("Cant get pingTestURL: " + ex.StackTrace);
                }

                if (Emailer.CheckForInternetConnection() == false && Emailer.PingServer(urlAddress) == false)
                {
                    new FlowMessageBox("Can't Upload", "Make sure you have an internet connection before you try and upload.") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }
            }

            // The method is re-derived from the live controls at click time, so a stale value from
            // SetExportMethod is replaced whenever the tab's radio buttons decide it.
            if (ExportTabControl.SelectedIndex == 0)
            {
                if (rdoExportFile.IsChecked == true)
                {
                    SelectedExportMethod = ExportMethod.ExportToPaf;
                }
                else if (rdoExportFile.IsChecked == true)
                {
                    SelectedExportMethod = ExportMethod.UploadProject;
                }
            }

            if (ExportTabControl.SelectedIndex == 1)
            {
                if (rdoImageMatchExport.IsChecked == true)
                {
                    SelectedExportMethod = ExportMethod.ExportForImageMatch;
                }
                else if (rdoExportIMServer.IsChecked == true)
                {
                    SelectedExportMethod = ExportMethod.UploadIMProject;
                }
            }
            if (ExportTabControl.SelectedIndex == 2)
            {
                if (rdoExportDataFile.IsChecked == true)
                {
                    SelectedExportMethod = ExportMethod.ExportDataOnly;
                }
                else if (rdoExportDataFileJumpSeat.IsChecked == true)
                {
                    SelectedExportMethod = ExportMethod.ExportDataOnlyJumpSeat;
                }
            }
            // Tabs 3, 4 and 5 have no radio buttons and map straight to one method each.
            if (ExportTabControl.SelectedIndex == 3)
            {
                SelectedExportMethod = ExportMethod.ExportImagesAlpha;
            }
            // Tab 4 is a project archive export with resized images: resizeValue later makes
            // ExportAfterPrepare turn resizing on with this size.
            if (ExportTabControl.SelectedIndex == 4)
            {
                SelectedExportMethod = ExportMethod.ExportToPaf;
                resizeValue = txtReducedImageSize.Text;
            }
            if (ExportTabControl.SelectedIndex == 5)
            {
                // Blueprint output goes to a subfolder of the chosen destination. For example
                // "D:\out" with project "Fall_Team" gives "D:\out\BlueprintExport_Fall_Team".
                SelectedExportMethod = ExportMethod.ExportForBluePrint;
                SelectedImageMatchExportPath = System.IO.Path.Combine(txtFileDestination3.Text, "BlueprintExport_" + CurrentFlowProject.FileSafeProjectName);
                resizeValue = txtReducedImageSize2.Text;
            }
            // The guard sits after method selection, so a click during a running export updates
            // the stored choice but starts nothing.
            if(exportInProgress)
            {
                return;
            }


            // The whole application panel is disabled for the export. Synchronous methods
            // re-enable it right after running, and asynchronous ones re-enable it when they
            // finish.
            FlowController.ApplicationPanel.IsEnabled = false;
            exportInProgress = true;
                // The export works on the selected project, which may differ from the open one.
                // The checks below on image counts, groups and order forms read
                // CurrentFlowProject.
                FlowProject flowProject = SelectedFlowProject;
                switch (SelectedExportMethod)
                {
                    case ExportMethod.ExportToPaf:
                    case ExportMethod.UploadProject:


                    // When uploading as a new project while an S3 access key is configured, the
                    // project must have no images. Otherwise the user is told to clear the
                    // new-project checkbox.
                    if (rdoExportServer.IsChecked == true)
                    {
                        //this is set if n ew job checkbox is checked
                        if (chkAddToNewProjectFolder.IsChecked == true && !String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AccessKey))
                        {
                            if (CurrentFlowProject.ImageList.Count > 0)
                            {
                                new FlowMessageBox("Completed Project", "You may not upload a project with images as a  new project. You must uncheck the new projects folder checkbox.") { CancelButtonVisible = false }.ShowDialog();
                                FlowController.ApplicationPanel.IsEnabled = true;
                                exportInProgress = false;
                                return;
                            }
                        }
                    }

                    // Every subject needs a last name, first name and ticket code, and the first
                    // gap aborts the export. A DBNull cell prints as an empty string, so it counts
                    // as missing.
                    foreach (Subject sub in flowProject.SubjectList)
                    {
                        if(string.IsNullOrEmpty(sub.SubjectDataRow["Last Name"].ToString()))
                        {
                            new FlowMessageBox("Export Error", "You may not export when you have a Subject with a missing Last Name.") { CancelButtonVisible = false }.ShowDialog();
                            FlowController.ApplicationPanel.IsEnabled = true;
                            exportInProgress = false;
                            return;
                        }
                        if (string.IsNullOrEmpty(sub.SubjectDataRow["First Name"].ToString()))
                        {
                            new FlowMessageBox("Export Error", "You may not export when you have a Subject with a missing First Name.") { CancelButtonVisible = false }.ShowDialog();
                            FlowController.ApplicationPanel.IsEnabled = true;
                            exportInProgress = false;
                            return;
                        }
                        if (string.IsNullOrEmpty(sub.TicketCode))
                        {
                            new FlowMessageBox("Export Error", "You may not export when you have a Subject with a missing Ticket Code") { CancelButtonVisible = false }.ShowDialog();
                            FlowController.ApplicationPanel.IsEnabled = true;
                            exportInProgress = false;
                            return;
                        }
                    }

                    // Uploading into the existing-projects area with an S3 key configured is
                    // refused for a project with 0 images, the reverse of the rule at 791.
                    if (rdoExportServer.IsChecked == true)
                    {
                        if (chkAddToNewProjectFolder.IsChecked == false)
                        {
                            if (chkAddToNewProjectFolder.IsChecked == false && !String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AccessKey) && CurrentFlowProject.ImageList.Count == 0)
                            {
                                new FlowMessageBox("Empty Project", "You may not upload a project with 0 images to the Lab. You must select the new projects folder checkbox.") { CancelButtonVisible = false }.ShowDialog();
                                FlowController.ApplicationPanel.IsEnabled = true;
                                exportInProgress = false;
                                return;
                            }

                            // With the preference on, the order form repeats until every required
                            // field has a value. Cancelling the form aborts the export and
                            // restores the panel.
                            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowOrderFormUploadProject == true)
                            {
                                bool acceptOrder = false;

                                while (!acceptOrder)
                                {
                                    LabOrderFormDialog orderDialog = new LabOrderFormDialog(CurrentFlowProject.FlowProjectDataContext);

                                    if (orderDialog.ShowDialog() == true)
                                    {
                                        bool accepted = true;
                                        // A required field with an empty SelectedValue fails the
                                        // form. One failure is enough to show the message and
                                        // reopen the dialog.
                                        foreach (OrderFormFieldLocal oform in CurrentFlowProject.FlowProjectDataContext.OrderFormFieldLocalList)
                                        {
                                            if (oform.IsRequired == true && String.IsNullOrEmpty(oform.SelectedValue))
                                            {
                                                new FlowMessageBox("Complete the Order Form", "Please Complete the required fields in the order form before you upload the project") { CancelButtonVisible = false }.ShowDialog();
                                                accepted = false;
                                                break;
                                            }
                                        }
                                        acceptOrder = accepted;
                                    }
                                    else
                                    {
                                        FlowController.ApplicationPanel.IsEnabled = true;
                                        exportInProgress = false;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    
                    // On false, CanExportProcede has already shown its message, re-enabled the
                    // panel and cleared exportInProgress.
                    if (!CanExportProcede()) { return; }

                    if ((ProjectController.ExportCheckList != null) && (ProjectController.ExportCheckList.CheckListItems.Count > 0))
                    {
                        // The checklist dialog appears only when items exist, the project's
                        // creation date is not in the future, and the list is incomplete. Only a
                        // false result aborts; a null result from ShowDialog lets the export
                        // continue.
                        if ((CurrentFlowProject.DateCreated <= DateTime.Now) && (!ProjectController.ExportCheckList.IsCompleted))
                        {
                            ExportCheckListDlg dlg = new ExportCheckListDlg(this.ProjectController);
                            if (dlg.ShowDialog() == false)
                            {
                                FlowController.ApplicationPanel.IsEnabled = true;
                                exportInProgress = false;
                                return;
                            }
                        }
                    }

                    if(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowVerificationStats == true)
                    {
                        // Here anything other than true, including closing the dialog, aborts the
                        // export.
                        ProjectVerificationDialog dlg = new ProjectVerificationDialog(CurrentFlowProject);
                        if (dlg.ShowDialog() != true)
                        {
                            FlowController.ApplicationPanel.IsEnabled = true;
                            exportInProgress = false;
                            return;
                        }
                    }

                    // The open project is prepared and exported at once. Another project is first
                    // connected and its subjects loaded, and it is prepared and exported inside
                    // the SubjectDataLoaded handler.
                    if (flowProject == CurrentFlowProject)
                    {
                        // JSON export data is generated only for the open project and only when
                        // the custom setting asks for it; the other-project branch skips it.
                        if (ProjectController.CustomSettings.PafIncludeJsonData == true)
                        {
                            flowProject.GenerateExportData();
                        }
                        flowProject.PrepareForExport();
                        ExportAfterPrepare(flowProject);
                    }
                    else
                    {
                        flowProject.Connect(FlowMasterDataContext);
                        flowProject.FlowProjectDataContext.InitSubjectList();
                        flowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                        {
                            flowProject.PrepareForExport();

                            ExportAfterPrepare(flowProject);
                        };
                    }

                    break;

                // Image-match uploads always require a completed order form, without the
                // preference check used for full-project uploads.
                case ExportMethod.UploadIMProject:


                    if (!CanExportProcede()) { return; }

                    bool done = false;

                    while (!done)
                    {
                        LabOrderFormDialog fm = new LabOrderFormDialog(CurrentFlowProject.FlowProjectDataContext);

                        if (fm.ShowDialog() == true)
                        {
                            bool accepted = true;
                            foreach (OrderFormFieldLocal oform in CurrentFlowProject.FlowProjectDataContext.OrderFormFieldLocalList)
                            {
                                if (oform.IsRequired == true && String.IsNullOrEmpty(oform.SelectedValue))
                                {
                                    new FlowMessageBox("Complete the Order Form", "Please Complete the required fields in the order form before you submit your order") { CancelButtonVisible = false }.ShowDialog();
                                    accepted = false;
                                    break;
                                }
                            }
                            done = accepted;
                        }
                        else
                        {
                            FlowController.ApplicationPanel.IsEnabled = true;
                            exportInProgress = false;
                            return;
                        }
                    }

                    // forUpload true makes ExportForImageMatch build in a temp folder, then zip it
                    // and queue it for the lab instead of writing to SelectedImageMatchExportPath.
                    if (flowProject == CurrentFlowProject)
                    {
                        ExportForImageMatch(flowProject, true);
                    }
                    else
                    {
                        flowProject.Connect(FlowMasterDataContext);
                        flowProject.FlowProjectDataContext.InitSubjectList();
                        flowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                        {
                            ExportForImageMatch(flowProject, true);
                        };
                    }
                    break;
                case ExportMethod.ExportForImageMatch:

                    if (!CanExportProcede()) { return; }


                    // A local image-match export writes straight into
                    // SelectedImageMatchExportPath.
                    if (flowProject == CurrentFlowProject)
                    {
                        ExportForImageMatch(flowProject, false );
                    }
                    else
                    {
                        flowProject.Connect(FlowMasterDataContext);
                        flowProject.FlowProjectDataContext.InitSubjectList();
                        flowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                        {
                            ExportForImageMatch(flowProject,false);
                        };
                    }
                    break;

                case ExportMethod.ExportForBluePrint:

                    if (!CanExportProcede()) { return; }

                    // The third argument switches ExportForImageMatch to blueprint column headers,
                    // the second cropping checkbox and the second filter checkbox.
                    if (flowProject == CurrentFlowProject)
                    {
                        ExportForImageMatch(flowProject, false, true);
                    }
                    else
                    {
                        flowProject.Connect(FlowMasterDataContext);
                        flowProject.FlowProjectDataContext.InitSubjectList();
                        flowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                        {
                            ExportForImageMatch(flowProject, false, true);
                        };
                    }
                    break;

                case ExportMethod.ExportDataOnly:
                    // These exports run synchronously on the UI thread, so the panel can be
                    // re-enabled right after each call returns.
                    ExportDataOnly();
                    FlowController.ApplicationPanel.IsEnabled = true;
                    break;
                case ExportMethod.ExportDataOnlyJumpSeat:
                    ExportDataOnlyJumpSeat();
                    FlowController.ApplicationPanel.IsEnabled = true;
                    break;
                case ExportMethod.ExportImagesAlpha:
                    ExportImages(false);
                    FlowController.ApplicationPanel.IsEnabled = true;
                    break;
                case ExportMethod.ExportImagesShotOrder:
                    ExportImages(true);
                    FlowController.ApplicationPanel.IsEnabled = true;
                    break;
                case ExportMethod.SaveOrder:
                case ExportMethod.SubmitOrder:

                    // Only SaveOrder writes to a folder; SubmitOrder passes null. Each method
                    // reads its own sort control. cmbOrderFilter must have a selected value,
                    // because SelectedValue is converted with ToString.
                    string saveOrderExportPath = (SelectedExportMethod == ExportMethod.SaveOrder) ? SaveOrderExportPath : null;
                    bool includeAllSubjects = SubmitOrderIncludeAllSubjectsCheckBox.IsChecked.Value;
                    string sortField1 = (SelectedExportMethod == ExportMethod.SaveOrder) ? SaveOrderSortControl.SortField1 : SubmitOrderSortControl.SortField1;
                    string sortField2 = (SelectedExportMethod == ExportMethod.SaveOrder) ? SaveOrderSortControl.SortField2 : SubmitOrderSortControl.SortField2;
                    string orderFilter = cmbOrderFilter.SelectedValue.ToString();

                    if (flowProject == CurrentFlowProject)
                    {
                        SubmitOrder(flowProject, includeAllSubjects, saveOrderExportPath, sortField1, sortField2, orderFilter, false);
                    }
                    else
                    {
                        flowProject.Connect(FlowMasterDataContext);
                        flowProject.FlowProjectDataContext.InitSubjectList();
                        flowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                        {
                            SubmitOrder(flowProject, includeAllSubjects, saveOrderExportPath, sortField1, sortField2, orderFilter, false);
                        };
                    }
                    break;
                default:
                    break;

            }
            // The flag covers only this handler's synchronous part. Background workers and
            // SubjectDataLoaded handlers started above keep running after it is cleared, while the
            // disabled application panel blocks input.
            exportInProgress = false;
        }

        /// <summary>
        /// Applies the project's export event triggers, each only when its setting is on and the
        /// project has images. Both can fire in one call, showing two messages. On false it has
        /// already re-enabled the panel, cleared exportInProgress and switched to capture.
        /// </summary>
        private bool CanExportProcede()
        {
            bool blnRet = true;

            if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(EventTriggers.ExportTriggerOnMissingGroup) && FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectImages.Count() > 0)
            {
                // Blocks when there are no groups at all or any subject has no group. It then
                // opens the capture screen at dock tab index 2 and expands the no-group list so
                // those subjects are visible.
                if (FlowController.ProjectController.CurrentFlowProject.GroupList == null || FlowController.ProjectController.CurrentFlowProject.GroupList.Count == 0 || FlowController.ProjectController.CurrentFlowProject.SubjectsNoGroup.Count > 0)
                {
                    new FlowMessageBox("Subjects Not In Group", "You have some subjects that are not in a group, please correct this before you export") { CancelButtonVisible = false }.ShowDialog();
                    FlowController.ApplicationPanel.IsEnabled = true;
                    exportInProgress = false;
                    FlowController.Capture();
                    FlowController.CaptureController.CaptureDockPanel.DockMgrSelectedImage.SelectedIndex = 2;
                    FlowController.CaptureController.CaptureDockPanel.GroupPanel.ExpanderNoGroup.IsExpanded = true;
                    blnRet = false;
                                        
                }
            }
            if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(EventTriggers.ExportTriggerOnMultipleImages) && FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectImages.Count() > 0)
            {
                // Subjects with more than one image are collected, and the subject list is
                // filtered to just them before switching to capture, so the user lands on the
                // offenders.
                List<Subject> subsMultipleImages = FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.Where(s => s.SubjectImages.Count > 1).ToList();
                if (subsMultipleImages.Count > 0)
                {
                    new FlowMessageBox("Subjects with Mulitple Images", "You have " + subsMultipleImages.Count + " subject(s) That have multiple images, please ensure each subject only has 1 image before you export.") { CancelButtonVisible = false }.ShowDialog();
                    FlowController.ApplicationPanel.IsEnabled = true;
                    exportInProgress = false;
                    FlowController.ProjectController.CurrentFlowProject.SubjectList.FilterOnTheseSubjects(subsMultipleImages);
                    FlowController.Capture();
                    blnRet = false;
                }
            }
            return blnRet;
        }
        #endregion

        #region Image Match Export functions
        /// <summary>
        /// Copies each current-project image with an existing full-resolution file into
        /// SelectedExportPathImages\&lt;project&gt; and writes a CSV of subject data beside them.
        /// With shotOrder, images are sorted by DateAssigned and given a 5-digit sequence prefix.
        /// This reads CurrentFlowProject, not SelectedFlowProject.
        /// </summary>
        private void ExportImages(bool shotOrder)
        {
            bool includePackageInformation = false;
            logger.Info("Exporting Images...");
            string subDir = FlowContext.Combine(SelectedExportPathImages, CurrentFlowProject.FileSafeProjectName);
            // The per-project subfolder is created on demand; an existing one is reused and its
            // files are kept.
            if (!Directory.Exists(subDir))
            {
                Directory.CreateDirectory(subDir);
            }

            // The progress notice is shown through the IShowsNotificationProgress instance
            // resolved from StructureMap.
            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Image Export", "Initializing...");
            progressInfo.NotificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
            progressInfo.Display(true);

            List<SubjectImage> imgList1 = CurrentFlowProject.FlowProjectDataContext.SubjectImages.ToList();
            if(shotOrder)
            {
                // OrderBy is stable, so images with equal DateAssigned keep their original
                // relative order.
                imgList1 = imgList1.OrderBy(i => i.DateAssigned).ToList();
            }

            List<string> headerStructure = new List<string>();
            headerStructure.Add("Image Name");

            // The header comes from the first image's subject; with no images it names the image
            // column alone. Every subject must have the same fields in the same order.
            if (imgList1.Count > 0)
            foreach (SubjectDatum svc in imgList1[0].Subject.SubjectData)
            {
                // PackageSummary is left out of the header and out of every row, so the header and
                // rows keep the same columns.
                if (svc.FieldDesc != "PackageSummary")
                {
                    headerStructure.Add(svc.FieldDesc);
                }
            }
            if (includePackageInformation)
            {
                headerStructure.Add("Packages");
            }

            var header = string.Join(",", headerStructure);

            var csv = new StringBuilder();
            csv.AppendLine(header);

            int p = 0;
            foreach (SubjectImage si in imgList1)
            {

                // Images whose full-resolution file is missing are skipped and do not advance p.
                // For example, with three images where the second is missing, the files become
                // 00001_a.jpg and 00002_c.jpg.
                if (File.Exists(si.ImagePathFullRes))
                {
                    p++;
                    string filenameExport = si.ImageFileName;
                    string seperator = "_";
                    // The project's separator replaces "_" only when it is non-empty; an empty
                    // string keeps the default.
                    if (!String.IsNullOrEmpty(FlowController.ProjectController.CurrentFlowProject.ImageFormatSeparatorChar))
                    {
                        seperator = FlowController.ProjectController.CurrentFlowProject.ImageFormatSeparatorChar;
                    }
                    if (shotOrder)
                    {
                        // p.ToString("00000") pads to five digits, so image 7 with separator "_"
                        // becomes "00007_name.jpg".
                        filenameExport = p.ToString("00000") + seperator + si.ImageFileName;
                    }
                    // An existing file with the same name is not overwritten, but its CSV row is
                    // still written.
                    if (!File.Exists(Path.Combine(subDir, filenameExport)))
                    {
                        File.Copy(si.ImagePathFullRes, Path.Combine(subDir, filenameExport));
                    }

                    List<string> packageStructure = new List<string>();
                    // The first column holds the exported file name, which includes any shot-order
                    // prefix, so the CSV matches the copied files.
                    packageStructure.Add(filenameExport);

                    foreach (SubjectDatum svv in si.Subject.SubjectData)
                    {
                        if (svv.FieldDesc != "PackageSummary")
                        {
                            // A value never set (null) is written empty, so every column
                            // stays under its header.
                            if (svv.Value != null)
                            {
                                packageStructure.Add(svv.Value.ToString());
                            }
                            else
                            {
                                packageStructure.Add("");
                            }
                        }
                    }

                    if (includePackageInformation)
                    {
                        string packageSummary = "";
                        if (si.Subject.SubjectOrder.OrderPackages.Any(op => op.FirstImage.ImageFileName == si.ImageFileName))
                        {
                            foreach (OrderPackage op in si.Subject.SubjectOrder.OrderPackages.Where(op => op.FirstImage.ImageFileName == si.ImageFileName))
                            {
                                if (op.ProductPackage == null)
                                {
                                    packageSummary += "??-" + op.Qty.ToString() + ";";
                                }
                                else
                                {
                                    packageSummary += op.ProductPackage.Map + "-" + op.Qty.ToString() + ";";
                                }
                            }
                        }

                        packageStructure.Add(packageSummary);
                    }

                    var tempLine = string.Join(",", packageStructure);
                    csv.AppendLine(
                       tempLine

                        );
                }
            }
            // Encoding.Default is the system ANSI code page on .NET Framework, so non-ASCII values
            // are written in that code page.
            File.WriteAllText(FlowContext.Combine(subDir, CurrentFlowProject.FileSafeProjectName + ".csv"), csv.ToString(), Encoding.Default);

            logger.Info("Data Export complete.");
            progressInfo.Update("Data Export complete.");
            progressInfo.ShowDoneButton();
        }

        /// <summary>
        /// Writes the project's basic data table as a fully quoted CSV into
        /// SelectedExportPathDataFile. It runs synchronously and shows a progress notice with a row
        /// counter.
        /// </summary>
        private void ExportDataOnly()
        {
            logger.Info("Exporting Data Only...");



            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Data Export", "Initializing...");
            progressInfo.NotificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
            progressInfo.Display(true);


            List<Subject> subjectsToExport = null;

            // With the filter box checked only the filtered subjects are exported; otherwise null
            // is passed to GetBasicDataExport.
            if (chkExportDataFilteredData.IsChecked == true)
            {
                //Only filtered
                subjectsToExport = CurrentFlowProject.GetFilteredSubjectList();
            }
            if (chkIMFilteredData.IsChecked == true || chkIMFilteredData2.IsChecked == true)
            {
                CurrentFlowProject.GetFilteredSubjectList();
            }
            DataTable dt = CurrentFlowProject.GetBasicDataExport(subjectsToExport);

            // Columns are copied to an array so the header can be built with LINQ from their
            // names.
            DataColumn[] dcs = new DataColumn[dt.Columns.Count];

            dt.Columns.CopyTo(dcs, 0);

            StringBuilder csv = new StringBuilder();

            // Every header name and cell value is wrapped in double quotes. A value of Smith is
            // written as "Smith", and a DBNull cell as "".
            string header = string.Join(",", dcs.Select(c => "\"" + c.ColumnName + "\""));
            csv.AppendLine(header);

            // The format, start value, total row count and step of 1 set up the "n of m" counter
            // that progressInfo++ advances.
            progressInfo.Update("Processing subject data {0} of {1}", 0, dt.Rows.Count, 1, true);

            foreach (DataRow dr in dt.Rows)
            {
                var fields = dr.ItemArray.Select(i => "\"" + i.ToString() + "\"").ToArray();

                var tempLine = string.Join(",", fields);
                csv.AppendLine(
                   tempLine

                    );

                progressInfo++;
            }

            // The file is named after the project, so exporting the same project twice into one
            // folder replaces the earlier CSV.
            File.WriteAllText(FlowContext.Combine(SelectedExportPathDataFile, CurrentFlowProject.FileSafeProjectName + ".csv"), csv.ToString(), Encoding.Default);

            logger.Info("Data Export complete.");
            progressInfo.Update("Data Export complete.");
            progressInfo.ShowDoneButton();
        }

        /// <summary>
        /// Writes a three-column CSV with one row per subject: the configured online-order customer
        /// ID, the subject's TicketCode under the Password header, and the project's gallery event
        /// ID. The event ID is reused or created first, which may fetch and save an install ID.
        /// </summary>
        private void ExportDataOnlyJumpSeat()
        {
            logger.Info("Exporting JumpSeat Data...");

            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Data Export for JumpSeat", "Initializing...");
            progressInfo.NotificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
            progressInfo.Display(true);

            // The JumpSeat export needs the NordaTia customer ID and password. Without them
            // nothing is written, though the progress notice stays open.
            if (String.IsNullOrEmpty(FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerID) || String.IsNullOrEmpty(FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerPassword))
            {
                new FlowMessageBox("Missing NordaTia Account Info", "Missing username and password in NordaTia Account Info.") { CancelButtonVisible = false }.ShowDialog();
                return;
            }

            string NordaTiaCustomerID = FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerID;
            
            // initOnlineGallerySettings is asked to build a gallery when the project has none, so
            // an event ID can be stored on it.
            if (CurrentFlowProject.Gallery == null)
            {
                ProjectController.initOnlineGallerySettings();
            }

            string iqEventID = null;
            // An existing event ID is reused, so repeated exports of a project share one ID.
            if (CurrentFlowProject.Gallery != null && CurrentFlowProject.Gallery.EventID != null)
            {
                iqEventID = CurrentFlowProject.Gallery.EventID;
            }
            else
            {
                SubmitOnlineOrderDataNew dataPost = new SubmitOnlineOrderDataNew(CurrentFlowProject, FlowMasterDataContext, CurrentFlowProject.Gallery, CurrentFlowProject.SubjectList.ToList());
                string NordaTiaLoginURL = this.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaLoginURL;
                string NordaTiaCustomerPassword = this.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerPassword;
                string iqInstallID = this.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaApplicationID;
                int iqEventCounter = this.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaEventCounter;

                // The install-code URL is "<login URL>/<customer ID>/installcode".
                string InstallCodeURL = NordaTiaLoginURL + "/" + NordaTiaCustomerID + "/" + "installcode";

                //Get InstallID if we don't have it                                        
                if (iqInstallID == null || iqInstallID == "")
                {
                    // The install ID is fetched once and saved to preferences, so later exports
                    // skip this request. An empty reply stops the export with a message.
                    iqInstallID = dataPost.GetInstallID(InstallCodeURL, NordaTiaCustomerID, NordaTiaCustomerPassword);
                    if (String.IsNullOrEmpty(iqInstallID))
                    {
                        new FlowMessageBox("Failed to get Install ID", "Failed to get IQ Install ID") { CancelButtonVisible = false }.ShowDialog();
                        return;
                    }
                    this.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaApplicationID = iqInstallID;
                    this.FlowMasterDataContext.SavePreferences();
                }

                //Create EventID if we don't have one
                if (CurrentFlowProject.Gallery.EventID == null)
                {
                    //We do not have an event ID. We need to make one now.
                    //This is the first time we are uploading this project.

                    //Increment EventCounter                           
                    this.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaEventCounter = ++iqEventCounter;
                    // The incremented counter is saved before the ID is built, so each new event
                    // gets its own counter value even if later steps fail.
                    this.FlowMasterDataContext.SavePreferences();

                    //Make a new EventID
                    string EventCounterPad = iqEventCounter.ToString().PadLeft(5, '0');
                    // For install ID "ABCD1234" and counter 7: the pad gives "00007", and the
                    // result is "ABCD-1234" + "0" + "-" + "0007" = "ABCD-12340-0007". The install
                    // ID needs at least 4 characters; PadLeft never shortens, so 123456 splits as
                    // "1" and "23456".
                    string newEventID = iqInstallID.Substring(0, 4) + "-" + iqInstallID.Substring(4) + EventCounterPad.Substring(0, 1) + "-" + EventCounterPad.Substring(1);
                    CurrentFlowProject.Gallery.EventID = newEventID;
                }
                iqEventID = CurrentFlowProject.Gallery.EventID;
            }


            StringBuilder csv = new StringBuilder();


            string header = string.Join(",", new string[] { "CustomerID", "Password", "EventID"});
            csv.AppendLine(header);

            // All subjects are the default; the filtered list replaces them when the filter box is
            // checked.
            List<Subject> subjectsToExport = CurrentFlowProject.SubjectList.ToList();

            if (chkExportDataFilteredData.IsChecked == true)
            {
                //Only filtered
                subjectsToExport = CurrentFlowProject.GetFilteredSubjectList();
            }
            foreach (Subject sub in subjectsToExport)
            {
                csv.AppendLine(NordaTiaCustomerID + "," + sub.TicketCode + "," + iqEventID);
            }
            

            // The "_JumpSeatData" suffix keeps this file apart from the plain data export in the
            // same folder.
            File.WriteAllText(FlowContext.Combine(SelectedExportPathDataFile, CurrentFlowProject.FileSafeProjectName + "_JumpSeatData.csv"), csv.ToString(), Encoding.Default);

            logger.Info("Done Creating JumpSeat Data Export.");
            progressInfo.Update("Done Creating JumpSeat Data Export.");
            progressInfo.ShowDoneButton();
        }

        /// <summary>
        /// Zips a finished image-match folder to ImageMatch_&lt;project&gt;.zip in the temp
        /// directory, deleting any older zip of that name first. The passed progressInfo is
        /// replaced by a new notice, and the caller moves the returned zip into the upload queue.
        /// </summary>
        private string ZipImFiles(string location, string projectName, NotificationProgressInfo progressInfo)
        {

            //Zips the im files into a temp archive
            string tempFile = System.IO.Path.Combine(FlowContext.FlowTempDirPath, "ImageMatch_" + projectName + ".zip");

            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            progressInfo = new NotificationProgressInfo("Creating zip file", "Initializing...");
            progressInfo.NotificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
            progressInfo.Display(true);

            ZipUtility.CreateArchive(tempFile, location, true);
            progressInfo.Complete("Zip file created.");

            return tempFile;
        }

        /// <summary>
        /// This method is called after the flowProject is prepared for export
        /// So its showing any progress after the images have been validated and prepared for export
        /// </summary>
        /// <param name="flowProject"></param>
        private void ExportAfterPrepare(FlowProject flowProject)
        {
            // For uploads the archive is built in the temp directory rather than the chosen
            // folder. FullName gives the absolute temp path, and Directory.Create makes its parent
            // if missing.
            if (rdoExportServer.IsChecked == true)
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(FlowContext.FlowTempDirPath);
                if (!fileInfo.Exists)
                {
                    fileInfo.Directory.Create();
                }

                string fullFileName = fileInfo.FullName;

                SelectedExportPath = fullFileName;
            }

            // The check compares the size of the project's image directory with free bytes on the
            // target drive. For example, 2 GB of images and 1.5 GB free stops the export with a
            // warning.
            ulong size = IOUtil.GetDirectorySize(flowProject.ImageDirPath);

            if (IOUtil.DriveFreeBytesAvailable(SelectedExportPath) < size)
            {
                string message = "There is insufficient free space on the destination disk. Export cannot continue.";

                new FlowMessageBox("Export Error", message) { CancelButtonVisible = false }.ShowDialog();

                logger.Warn(message);

                FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }

            //Remove any existing layouts and copy the new selected ones.

            if (ProjectController.SelectedLayouts.Count > 0)
            {
                // The project's Layouts and Graphics folders are deleted and rebuilt only when the
                // user picked at least one layout. With none, the project's current layouts stay
                // as they are.
                string layoutDir = Path.Combine(flowProject.DirPath, "Layouts");
                string gfxDir = Path.Combine(flowProject.DirPath, "Graphics");

                if (Directory.Exists(layoutDir))
                {
                    Directory.Delete(layoutDir, true);
                }

                if (Directory.Exists(gfxDir))
                {
                    Directory.Delete(gfxDir, true);
                }
                Directory.CreateDirectory(layoutDir);
                Directory.CreateDirectory(gfxDir);

                foreach (string layout in ProjectController.SelectedLayouts)
                {
                    FileInfo layoutInfo = new FileInfo(layout);

                    // File.Copy does not overwrite, so picking two layouts with the same file
                    // name, or one layout twice, throws here.
                    File.Copy(layout, Path.Combine(layoutDir, layoutInfo.Name));

                    //Get the layout graphics

                    XmlDocument doc = new XmlDocument();
                    doc.Load(layout);

                    // Each ImageFilename element holds a graphic path. Files are copied flat into
                    // Graphics by name; missing sources are skipped, and the first file with a
                    // given name wins.
                    XmlNodeList fsg = doc.GetElementsByTagName("ImageFilename");

                    foreach (XmlNode node in fsg)
                    {
                        string filepath = node.InnerText;

                        if (!string.IsNullOrEmpty(filepath))
                        {
                            FileInfo graphicInfo = new FileInfo(filepath);

                            string destFilePath = Path.Combine(gfxDir, graphicInfo.Name);

                            if (!File.Exists(destFilePath) && File.Exists(filepath))
                            {
                                File.Copy(filepath, destFilePath);
                            }
                        }
                    }

                }

            }

            // The exporter receives the project, the target folder (temp for uploads) and the
            // master data context. The settings below are read from the controls on the UI thread
            // before the export starts.
            ProjectExporter exporter = new ProjectExporter(flowProject, SelectedExportPath, FlowMasterDataContext);

            exporter.ExportToServer = rdoExportServer.IsChecked;
            exporter.ResizeImages = WithReducedImagesCheckBox.IsChecked.Value;

            exporter.ResizeSize = txtReducedSize.Text;

            // A size typed on tab 4 or 5 overrides the reduced-images checkbox and its text box.
            if (!string.IsNullOrEmpty(resizeValue))
            {
                exporter.ResizeImages = true;
                exporter.ResizeSize = resizeValue;
            }

            if (chkFullProjectUncompressed.IsChecked == true)
            {
                exporter.IsUncompressed = true;
            }

            // Clean slate always exports without images, whatever the include-images box says.
            if (chkFullProjectCleanSlate.IsChecked == true)
            {
                exporter.IncludeImages = false;
                exporter.CleanSlate = true;
            }
            else
            {
                if (chkFullProjectIncludeImages.IsChecked == true)
                {
                    exporter.IncludeImages = true;
                }
                else
                {

                    exporter.IncludeImages = false;
                }

                exporter.CleanSlate = false;
            }

            // Delegates run in subscription order. The detach-and-navigate handler runs first,
            // then the lambda that re-enables the panel and starts the upload.
            exporter.ExportComplete += new ProjectExporter.ExportCompleteDelegate(exporter_ExportComplete);

            exporter.ExportComplete += new ProjectExporter.ExportCompleteDelegate((project, msg, showMessage, abortDelete) =>
            {
                ProjectController.IsExporting = false;

                FlowController.ApplicationPanel.IsEnabled = true;

                //If we are uploading and the exporter created the archive, go ahead and upload
                if (rdoExportServer.IsChecked == true && File.Exists(exporter.FinalPafFilePath))
                {
                    ProjectController.UploadProject(flowProject, 
                        chkDetachOnImport.IsChecked.Value, WithReducedImagesCheckBox.IsChecked.Value, txtReducedSize.Text,
                        chkAddToNewProjectFolder.IsChecked == true, exporter.FinalPafFilePath);
                }
            });            

            // The export runs asynchronously; this method returns at once, and completion arrives
            // through the ExportComplete handlers above.
            exporter.BeginAsyncExportProject();
        }

        void exporter_ExportComplete(FlowProject project, string msg, bool showMessage, bool abortDelete)
        {
            // With detach checked, the project is detached and its folder deleted; any error from
            // the delete is ignored.
            if (chkDetachOnImport.IsChecked.Value)
            {
                FlowMasterDataContext.DetachProject(project);
                try
                {
                    Directory.Delete(project.DirPath, true);
                }
                catch (Exception)
                {
 

                }
            }

            // The return to the project view is marshalled through the Dispatcher so it runs on
            // the UI thread even when the event is raised elsewhere.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => FlowController.Project()));
        }

        /// <summary>
        /// Builds an image-match or blueprint package: a quoted CSV, optional CropData.txt,
        /// green-screen backgrounds, hot-folder archive files, rendered images and catalog files.
        /// All control values are read on the UI thread first, then the work runs on a background
        /// worker. For uploads the folder is zipped, moved into the lab queue, and recorded. The
        /// returned path is known before the worker finishes.
        /// </summary>
        private string ExportForImageMatch( FlowProject flowProject, bool forUpload, bool BluePrintColumnHeaders = false)
        {
            NotificationProgressInfo progressInfo;
            FlowContext.ClearTempDirectory();
            // Checkbox and combo values are captured here, before RunWorker, because WPF controls
            // can only be read on the UI thread.
            bool useDefaultBG = (bool)chkDefaultBG.IsChecked;
            bool renderGreenScreen = false;
            bool exportPngFiles = false;
            bool shotOrder = (bool)chkIMShotOrder.IsChecked;
            bool shotOrderGroupByCaptureStation = (bool)chkIMShotOrderGroupByComputerName.IsChecked;
            bool doCropData = (bool)chkIncludeCropData.IsChecked;
            // Quality strings starting with "High" use DefaultJpegCompression when it is above 50,
            // otherwise 100; anything else uses 70. A preference of 40 therefore still yields 100.
            bool jpg_compressed = cmbJpgQuality.Text.StartsWith("High");
            bool primaryOnly = (bool)rdoPrimaryImage.IsChecked;
            long jpgQuality = 70;
            if (jpg_compressed)
            {
                long defJpegCompression = 100;
                if(FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression>50)
                {
                    defJpegCompression=FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression;
                }
                jpgQuality = defJpegCompression;
            }

            string imgNamePrefix = txtImageNamePrefix.Text;
            if ((bool)chkRenderGreenScreen.IsChecked)
            {
                renderGreenScreen = true;
            }
            if ((bool)chkPngGreenScreen.IsChecked)
            {
                exportPngFiles = true;
            }
            progressInfo = new NotificationProgressInfo("ImageMatch Export", "Initializing...");
            progressInfo.NotificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();

            // A fresh temp folder named "IMTemp_" plus a 12-character ticket string holds upload
            // builds. For local exports the variable is switched to SelectedImageMatchExportPath
            // below, though the temp folder is still created.
            string selectedImageMatchExportPath = FlowContext.CombineDir(FlowContext.FlowTempDirPath, "IMTemp_" + TicketGenerator.GenerateTicketString(12));

            if (!Directory.Exists(selectedImageMatchExportPath))
            {
                Directory.CreateDirectory(selectedImageMatchExportPath);
            }
            

            if (forUpload == false)
            {
                selectedImageMatchExportPath = this.SelectedImageMatchExportPath;
            }

            // The local variable shares the checkbox's name; blueprint exports take the second
            // cropping checkbox instead.
            bool WithCroppingCheckBox = (bool)this.WithCroppingCheckBox.IsChecked;
            if (BluePrintColumnHeaders == true)
            {
                WithCroppingCheckBox = (bool)this.WithCroppingCheckBox2.IsChecked;
            }

            // Regular exports read chkIMFilteredData and blueprint exports read
            // chkIMFilteredData2; either way a checked box passes only the filtered subjects.
            List<Subject> FilteredSubjectList = null; //null== full set
            if (!BluePrintColumnHeaders)
            {
                if (chkIMFilteredData.IsChecked == true)
                {
                    //Only Filtered
                    FilteredSubjectList = flowProject.GetFilteredSubjectList();
                }
            }
            if(BluePrintColumnHeaders)
            {
                if (chkIMFilteredData2.IsChecked == true)
                {
                    //Only Filtered
                    FilteredSubjectList = flowProject.GetFilteredSubjectList();
                }
            }
            bool useAllImages = rdoAllImages.IsChecked.Value;

            FlowBackgroundWorkerManager.RunWorker(new DoWorkEventHandler((a, b) =>
            {
                //Create the export file and populate it
                progressInfo.Display(true);

                int waitTry = 0;
                string dots = ".";
                // Waits while subjects are still initialising, polling every 3 s. After 240 polls,
                // about 12 minutes, it clears the flag itself and carries on.
                while (CurrentFlowProject.initingSubjects == true)
                {
                    dots += ".";
                    progressInfo.Update("Waiting for subjects to initialize." + dots);
                    waitTry++;
                    System.Threading.Thread.Sleep(3000);
                    if (waitTry == 240)
                    {
                        CurrentFlowProject.initingSubjects = false;
                    }
                }

                progressInfo.Update("Building Export File...");

                bool groupPhoto = false;
                if (SelectedImageGroupType != null)
                {
                    if (SelectedImageGroupType == "Pose")
                    {
                        groupPhoto = true;
                    }
                }
                // Package summaries are refreshed before the export table is built, so the
                // exported data reflects current orders.
                foreach (Subject sub in flowProject.SubjectList)
                {
                    sub.UpdatePackageSummary();
                }

                DataTable dt = null;

                IEnumerable<string> imageFileNames;

                List<string> greenScreenBgs;

                if (BluePrintColumnHeaders == true)
                {

                    // Both builders return the data table plus, through out parameters, the image
                    // file names to export and the green-screen background paths to copy.
                    dt = flowProject.GetExportDataBluePrint(SelectedImageType, groupPhoto, out imageFileNames, out greenScreenBgs, useAllImages, FilteredSubjectList);
                }
                else
                {
                    dt = flowProject.GetExportData(SelectedImageType, groupPhoto, out imageFileNames, out greenScreenBgs, useAllImages, FilteredSubjectList);
                }

                //sort it if shot order
                Dictionary<string, string> newShotOrderImageNames = new Dictionary<string, string>();

                // Shot order sorts the view by Date Assigned, grouped first by Source Computer
                // when requested. Both columns must exist in the table for the sort to apply.
                if (shotOrder)
                {
                    if (shotOrderGroupByCaptureStation)
                    {
                        dt.DefaultView.Sort = "Source Computer, Date Assigned ASC";
                    }
                    else
                    {
                        dt.DefaultView.Sort = "Date Assigned ASC";
                    }
                }

                // Column names are copied to an array to build the quoted header row.
                DataColumn[] dcs = new DataColumn[dt.Columns.Count];

                dt.Columns.CopyTo(dcs, 0);

                StringBuilder csv = new StringBuilder();

                string header = string.Join(",", dcs.Select(c => "\"" + c.ColumnName + "\""));
                csv.AppendLine(header);

                progressInfo.Update("Processing subject data {0} of {1}", 0, dt.Rows.Count, 1, true);
                int p = 0;

                string lastComputer = "";
                // alpha supplies letters a to z for computerIndex 0 to 25 as the per-computer name
                // prefix.
                string[] alpha = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" };
                int computerIndex = -1;

                foreach (DataRowView drv in dt.DefaultView)
                {

                    // The image-name column is "Image Name" in regular exports and "imageName" in
                    // blueprint exports.
                    string key = "Image Name";
                    if (BluePrintColumnHeaders == true)
                    {
                        key = "imageName";
                    }

                    if (BluePrintColumnHeaders == false)
                    {
                        //Split Images out by computer if needed
                        string computerName = drv["Source Computer"].ToString();
                        // computerIndex moves up whenever the Source Computer changes between
                        // consecutive rows. Sorted rows give one letter per computer, while
                        // unsorted rows A, B, A get 0, 1, 2.
                        if (computerName != lastComputer)
                        {
                            computerIndex++;
                            lastComputer = computerName;
                        }
                    }


                    //Convert PNG to JPG
                    if (renderGreenScreen)
                    {
                        // Rendered green-screen files are JPEGs, so .png names in the CSV become
                        // .jpg. p is shared with the shot-order counter, so on this path each
                        // named row advances it twice.
                        string name = drv[key].ToString();
                        if (!string.IsNullOrEmpty(name))
                        {
                            p++;
                            string newName = name.Replace(".png", ".jpg").Replace(".PNG", ".jpg");
                            drv[key] = newName;
                        }
                    }

                    //Convert to png
                    if (exportPngFiles)
                    {
                        // PNG export renames .jpg entries to .png to match the rendered files.
                        string name = drv[key].ToString();
                        if (!string.IsNullOrEmpty(name))
                        {
                            p++;
                            string newName = name.Replace(".jpg", ".png").Replace(".JPG", ".png");
                            drv[key] = newName;
                        }
                    }

                    // The separator is trimmed, and a null separator falls back to "_".
                    if (shotOrder)
                    {
                        string separator = "_";
                        if (flowProject.ImageFormatSeparatorChar != null)
                        {
                            separator = flowProject.ImageFormatSeparatorChar.Trim();
                        }

                        string name = drv[key].ToString();

                        if (!string.IsNullOrEmpty(name))
                        {
                            string newName2 = "";
                            // Repeated image names reuse their first new name, so a file shared by
                            // several rows keeps one number.
                            if (newShotOrderImageNames.ContainsKey(name))
                            {
                                newName2 = newShotOrderImageNames[name];
                            }
                            else
                            {
                                p++;
                                if (shotOrderGroupByCaptureStation && computerIndex >= 0)
                                {
                                    // With prefix "S", p = 3, separator "_" and name "a.jpg", the
                                    // result is "S000003_a.jpg". When grouped by capture station,
                                    // the second computer's file becomes "bS000003_a.jpg".
                                    newName2 = alpha[computerIndex] + imgNamePrefix + p.ToString("000000") + separator + name;
                                }
                                else
                                {
                                    newName2 = imgNamePrefix + p.ToString("000000") + separator + name;
                                }
                                newShotOrderImageNames.Add(name, newName2);
                            }
                            drv["Image Name"] = newName2;
                        }
                    }

                    // Values come from the underlying row in table column order, so the edits made
                    // through drv above are included.
                    var fields = drv.Row.ItemArray.Select(i => "\"" + i.ToString() + "\"").ToArray();

                    var tempLine = string.Join(",", fields);
                    csv.AppendLine(
                       tempLine

                        );

                    progressInfo++;
                }

                string exportFilePath = FlowContext.Combine(selectedImageMatchExportPath, flowProject.FileSafeProjectName + ".csv");

                // A locked CSV shows a message on the UI thread, marks the progress as failed and
                // ends the worker. Any other IOException is rethrown.
                try
                {
                    File.WriteAllText(exportFilePath, csv.ToString(), Encoding.Default);
                }
                catch (IOException ex)
                {
                    if (ex.Message.Contains("another process"))
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            new FlowMessageDialog("Export Error",
                                "The CSV file at this location already exists and is open in another application. Please close the file first or choose a different export destination.\n\n" +
                                 exportFilePath)
                            { CancelButtonVisible = false }.ShowDialog();

                            FlowController.ApplicationPanel.IsEnabled = true;
                        }));

                        progressInfo.Update("ImageMatch Export failed.");
                        progressInfo.ShowDoneButton();

                        return;
                    }
                    else
                    {
                        throw;
                    }
                }

                StreamWriter file = null;
                if (doCropData)
                {
                    logger.Info("Creating CropData file");
                    // CropData.txt is tab-separated; each row repeats the file name and then lists
                    // the left, top, width and height crop values.
                    file = new StreamWriter(FlowContext.Combine(selectedImageMatchExportPath, "CropData.txt"));
                    file.WriteLine("ImageName\tImagePath\tCropL\tCropT\tCropW\tCropH\tCropErrors\tRotation");
                }

                // Crop rows are written only for images the export table selected.
                foreach (SubjectImage si in flowProject.FlowProjectDataContext.SubjectImages)
                {
                    if (imageFileNames.Contains(si.ImageFileName))
                    {
                        if (doCropData)
                        {
                            file.WriteLine(si.ImageFileName + "\t" + si.ImageFileName + "\t" + si.CropL + "\t" + si.CropT + "\t" + si.CropW + "\t" + si.CropH);
                        }
                    }
                }
                if (doCropData)
                {
                    file.Close();
                }

                // Backgrounds used by the export are copied once into a GreenScreenBackgrounds
                // subfolder; existing files are kept.
                if (greenScreenBgs != null && greenScreenBgs.Count > 0)
                {
                    string gsBgDir = Path.Combine(selectedImageMatchExportPath, "GreenScreenBackgrounds");
                    Directory.CreateDirectory(gsBgDir);
                    foreach (string s in greenScreenBgs)
                    {
                        string dest = Path.Combine(gsBgDir, new FileInfo(s).Name);
                        if (!File.Exists(dest))
                        {
                            File.Copy(s, dest);
                        }
                    }
                }


                // If the project has a HotFolderArchive folder, its top-level files are copied
                // into the package, skipping names already there.
                string hotFolderArchiveDir = Path.Combine(flowProject.DirPath, "HotFolderArchive");
                if (Directory.Exists(hotFolderArchiveDir))
                {
                    string hfaDirPath = Path.Combine(selectedImageMatchExportPath, "HotFolderArchive");

                    Directory.CreateDirectory(hfaDirPath);
                    foreach (string s in Directory.GetFiles(hotFolderArchiveDir))
                    {
                        string dest = Path.Combine(hfaDirPath, Path.GetFileName(s));

                        if (!File.Exists(dest))
                        {
                            File.Copy(s, dest);
                        }
                    }
                }

                // The counter steps once per subject, not once per image.
                progressInfo.Update("Processing Subject Images: {0} of {1} Subjects", 0, flowProject.SubjectList.Count, 1, true);

                foreach (Subject subject in flowProject.SubjectList)
                {

                    progressInfo.Step();

                    foreach (SubjectImage image in subject.SubjectImages)
                    {
                        if (imageFileNames.Contains(image.ImageFileName))
                        {
                            // Primary-only mode keeps primary images and group images; otherwise
                            // every listed image is rendered.
                            if ((primaryOnly == false) || (primaryOnly && ((image.IsPrimary == true) || (image.IsGroupImage == true))))
                            {
                                // Images render into temp\<project>, using the project's default
                                // background unless the default-background box is off and the
                                // image has an ordered background.
                                string targetDir = Path.Combine(FlowContext.FlowTempDirPath, CurrentFlowProject.FileSafeProjectName);
                                string greenScreenBgPath = flowProject.DefaultGreenScreenBackground;
                                if (!useDefaultBG)
                                {
                                    string selectedBG = image.GetOrderedBackground(false);
                                    if (!String.IsNullOrEmpty(selectedBG))
                                    {
                                        greenScreenBgPath = selectedBG;
                                    }
                                }

                                string renderedFile = "";
                                if (exportPngFiles)
                                {
                                    // The PNG branch passes true where the JPEG branch passes
                                    // renderGreenScreen and false.
                                    renderedFile = image.RenderTempImage(targetDir, WithCroppingCheckBox, true, greenScreenBgPath, true, jpgQuality, 300f, false, "");
                                }
                                else
                                {
                                    renderedFile = image.RenderTempImage(targetDir, WithCroppingCheckBox, renderGreenScreen, greenScreenBgPath, false, jpgQuality, 300f, false, "");
                                }


                                // A missing rendered file is skipped without a message. Otherwise
                                // its name is looked up in the shot-order map; for example, a
                                // rendered "a.jpg" mapped to "000002_a.jpg" is copied under that
                                // name, replacing any existing file.
                                if (File.Exists(renderedFile))
                                {
                                    string selectedImageMatchExportPathImageFile = Path.Combine(selectedImageMatchExportPath + "/", new FileInfo(renderedFile).Name);

                                    string selectedImageMatchExportPathImageFileName = new FileInfo(selectedImageMatchExportPathImageFile).Name;

                                    if (newShotOrderImageNames.ContainsKey(selectedImageMatchExportPathImageFileName))
                                    {
                                        selectedImageMatchExportPathImageFileName = newShotOrderImageNames[selectedImageMatchExportPathImageFileName];
                                    }


                                    selectedImageMatchExportPathImageFile = selectedImageMatchExportPath + "/" + selectedImageMatchExportPathImageFileName;

                                    if (File.Exists(selectedImageMatchExportPathImageFile))
                                    {
                                        File.Delete(selectedImageMatchExportPathImageFile);
                                    }
                                    File.Copy(renderedFile, selectedImageMatchExportPathImageFile);
                                }

                            }

                        }
                    }

                }

                // Configurations where IsPUDConfiguration is true also get FlowCatalog.prm written
                // from the project catalog and PUDCatalog.pud copied in, when that file exists and
                // is not already there.
                if (this.FlowMasterDataContext.IsPUDConfiguration && flowProject.FlowCatalog != null)
                {
                    string prmExportPath = Path.Combine(selectedImageMatchExportPath, "FlowCatalog.prm");
                    flowProject.FlowCatalog.WritePRMData(prmExportPath, false);
                    string pudExportPath = Path.Combine(selectedImageMatchExportPath, "PUDCatalog.pud");
                    string pudPath = Path.Combine(FlowContext.FlowProductCatalogsDirPath, "PUDCatalog.pud");
                    if (File.Exists(pudPath) && !File.Exists(pudExportPath))
                    {
                        File.Copy(pudPath, pudExportPath);
                    }
                }

                ProjectExporter exporter2 = new ProjectExporter(flowProject, selectedImageMatchExportPath, FlowMasterDataContext);

                // ValidateExport gets the UI Dispatcher so it can marshal back from this worker
                // thread.
                exporter2.ValidateExport(selectedImageMatchExportPath, this.Dispatcher);

                if (forUpload)
                {
                    // The history row is inserted first so SubmitChanges assigns its ID. The queue
                    // folder is named from it, for example "ImageMatch_exp_42", and the same ID is
                    // appended to the mail file.
                    OrderUploadHistory history = new OrderUploadHistory();
                    history.LabOrderId = "0";
                    FlowController.ProjectController.FlowMasterDataContext.OrderUploadHistories.InsertOnSubmit(history);
                    FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    int orderUploadHistoryID = history.OrderUploadHistoryID;

                    progressInfo.Complete("Finished Preparing Image Match files. Adding to upload queue");

                    string tempZip = ZipImFiles(selectedImageMatchExportPath, flowProject.FileSafeProjectName, progressInfo);

                    string newDirPath = Path.Combine(flowProject.FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory, "ImageMatch_exp_" + orderUploadHistoryID);
                    if (!Directory.Exists(newDirPath))
                    {
                        Directory.CreateDirectory(newDirPath);
                    }

                    // File.Move throws if the queue folder already holds a zip with this name.
                    File.Move(tempZip, Path.Combine(newDirPath, flowProject.FileSafeProjectName + ".zip"));

                    //Write the mail file
                    string nmailFilePath = Path.Combine(newDirPath, flowProject.FileSafeProjectName + "_mail.txt");

                    string ccEmailAddress = null;

                    // First throws if no organisation matches the project's StudioID. A contact
                    // email is used as CC only when it is longer than one character.
                    if (flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == flowProject.StudioID).OrganizationContactEmail != null)
                    {
                        if (flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == flowProject.StudioID).OrganizationContactEmail.Length > 1)
                        {
                            ccEmailAddress = flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == flowProject.StudioID).OrganizationContactEmail;
                        }
                    }

                    string orgname = flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == flowProject.StudioID).OrganizationName;

                    // The mail file and order-form PDF are created only when LabEmail is longer
                    // than two characters. The report is generated on the UI thread through
                    // Dispatcher.Invoke.
                    if (flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail != null && flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail.Length > 2)
                    {

                        string orderFormFileName = Path.Combine(newDirPath, flowProject.FileSafeProjectName + "_OrderForm.pdf");


                        using (StreamWriter outputFile = File.CreateText(nmailFilePath))
                        {
                            outputFile.WriteLine("To: " + flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail);
                            outputFile.WriteLine("From: noreply@lab-mailer.example");
                            outputFile.WriteLine("CC: " + ccEmailAddress);
                            outputFile.WriteLine("Subject: Flow Image Match Export Uploaded - " + orgname + " -- DO NOT REPLY");
                            outputFile.WriteLine("Attatchment: " + orderFormFileName);
                            outputFile.WriteLine("New Image Match Export Uploaded" + "\n\n" + "Studio: " + orgname + "\nProject: " + flowProject.FlowProjectName + "\n\n");
                        }

                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            this.FlowController.ProjectController.CurrentFlowProject.SelectedReportName = "Order Form";

                            FlowReportView fflowReportView = new FlowReportView("Order Form", this.FlowController.ProjectController.CurrentFlowProject);

                            ReportDataDefinitions.GetReportData(fflowReportView, this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.FilteredOrderPackages.ToList(), this.FlowController.ProjectController.CurrentFlowProject);
                            FlowReport fReport = new FlowReport(fflowReportView);
                            fReport.OrderNumber = "None";
                            fReport.Generate();

                            ReportDataDefinitions.ExportReport(this.FlowController.ProjectController.CurrentFlowProject.SelectedReportName + " - " + this.FlowController.ProjectController.CurrentFlowProject.FileSafeProjectName, fReport.C1Document, new KeyValuePair<string, string>("PDF", "Adobe PDF (*.pdf)|*.pdf"), orderFormFileName, false);
                        }));
                    }

                    // The order summary is posted with the activation key and computer name loaded
                    // from the activation file, along with subject, image and package counts.
                    FlowOrderStore order = new FlowOrderStore();

                    order.OrderID = 0;
                    order.OrderDate = DateTime.Now;

                    ActivationStore activationKey = new ActivationValidator(FlowController.ActivationKeyFile).Repository.Load();

                    order.ActivationKey = activationKey.ActivationKey;

                    order.ProjectName = flowProject.FlowProjectName;
                    order.ComputerName = activationKey.ComputerName;
                    order.StudioName = orgname;

                    order.FlowVersion = FlowContext.GetFlowVersion();
                    order.IsImageMatchExport = true;

                    order.SubjectCount = flowProject.SubjectList.Count;
                    order.ImageCount = flowProject.ImageList.Count;
                    order.PackageCount = flowProject.OrderPackageCount;
                    new FlowOrderPost().Post(order);

                    // The earlier history row is filled in and saved, and the history list is
                    // refreshed so the UI shows it.
                    history.LabOrderId = "0";
                    history.CreateDate = DateTime.Now;
                    history.ProjectName = flowProject.FlowProjectName;
                    history.ProjectGuid = flowProject.FlowProjectGuid.ToString();
                    history.ComputerName = activationKey.ComputerName;
                    history.FlowVersion = FlowContext.GetFlowVersion();
                    history.IsImageMatchExport = true;
                    history.SubjectCount = flowProject.SubjectList.Count;
                    history.ImageCount = flowProject.ImageList.Count;
                    history.PackageCount = flowProject.OrderPackageCount;
                    FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    FlowController.ProjectController.FlowMasterDataContext.RefreshOrderUploadHistoryList();


                    // File.AppendText creates the mail file if the LabEmail branch did not write
                    // it, so the history ID is always recorded.
                    using (StreamWriter outputFile = File.AppendText(nmailFilePath))
                    {
                        outputFile.WriteLine("HistoryID: " + orderUploadHistoryID);
                    }

                    progressInfo.Update("ImageMatch Export complete. Files have been queued for upload");
                }
                else
                {
                    progressInfo.Update("ImageMatch Export complete.");
                }

                progressInfo.ShowDoneButton();

                // When the create-project order form setting is off, each order-form field is
                // reset to its FieldValue after the export.
                if (!ProjectController.CustomSettings.CreateNewProjectShowOrderForm)
                {
                    foreach (OrderFormFieldLocal field in CurrentFlowProject.FlowProjectDataContext.OrderFormFieldLocalList)
                    {
                        field.SelectedValue = field.FieldValue;
                    }
                }

                CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                // Returning to the project view and re-enabling the panel are marshalled to the UI
                // thread, once all work above has finished.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this.FlowController.Project();
                    FlowController.ApplicationPanel.IsEnabled = true;
                }));
            }));

            // Returns as soon as the worker is queued; callers in this panel ignore the value.
            return selectedImageMatchExportPath;
        }
        #endregion
        /// <summary>
        /// Returns the codec from GetImageDecoders whose FormatID equals the format's Guid, or null
        /// when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        private Rectangle getCropArea(System.Drawing.Image iSrc, double CropL, double CropT, double CropH, double CropW)
        {

            // Iheight holds the image width and Iwidth the height. Offsets are fractions of them:
            // on a 1200 x 800 image, CropL 0.1 and CropW 0.95 give x = 120 and w = 1140. Since 120
            // + 1140 > 1200, w is clamped to 1080.
            double Iheight = iSrc.Width;
            double Iwidth = iSrc.Height;

            int x = (int)(CropL * Iheight);
            int y = (int)(CropT * Iwidth);
            int w = (int)(CropW * Iheight);
            int h = (int)(CropH * Iwidth);

            if (x + w > Iheight)
            {
                w = (int)Iheight - x;
            }
            if (y + h > Iwidth)
            {
                h = (int)Iwidth - y;
            }

            return new Rectangle(x, y, w, h);
        }


        private static System.Drawing.Image cropImage(System.Drawing.Image img, Rectangle cropArea)
        {
            // The source is copied into a new Bitmap, the region is cloned with the same pixel
            // format, and the copy is disposed. The caller owns the returned bitmap.
            Bitmap bmpImage = new Bitmap(img);
            Bitmap bmpCrop;
            // cropArea examples: CropM at 1200 x 800 - (x,y, width, height) = (30, 640,1300, 32)
            bmpCrop = bmpImage.Clone(cropArea, bmpImage.PixelFormat);
            bmpImage.Dispose();
            return bmpCrop;
        }

        #region Submit Order
        private void SubmitOrder(FlowProject flowProject, bool includeAllSubjects, string saveOrderExportPath, string sortField1, string sortField2, string orderFilter, bool useOriginalFileNames)
        {


            // Orders with incomplete products or missing images are not submitted; the user is
            // sent to the capture screen instead.
            if (flowProject.HasIncompleteProducts || flowProject.HasMissingImages)
            {
                ProjectController.OpenCapture();
                return;
            }

            //Create the export file and populate it

            FlowBackgroundWorkerManager.RunWorker(new DoWorkEventHandler((a, b) =>
            {
                bool result;

                String message = "";
                // The order is submitted on a background worker. On failure, the returned message
                // is shown on the UI thread.
                if (!flowProject.SubmitOrder(includeAllSubjects, saveOrderExportPath, sortField1, sortField2, orderFilter, null, null, null, null, null, false, useOriginalFileNames, ref message))
                {
                    result = false;


                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        FlowMessageBox msg = new FlowMessageBox("Problem With Order", message);

                        if (msg.ShowDialog() == true)
                        {
                            result = true;
                        }
                    }));
                    return;
                }

            }));
        }
        #endregion

        /// <summary>
        /// Cancel simply returns to the project view without changing any export settings.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.FlowController.Project();
        }


        public void showExport(bool forUpload, string tabName = "")
        {
            // Pre-selects DefaultProject as the export target, which also sets FlowProjectSelected
            // through the property callback.
            cmbFlowProjects.SelectedItem = DefaultProject;

            this.tabExport.IsSelected = true;
            // The new-project checkbox is hidden when new-project upload is disallowed or no
            // new-projects bucket is configured.
            if (!this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AllowNewProjectUpload)
            {
                this.chkAddToNewProjectFolder.Visibility = Visibility.Hidden;

            }
            else if (String.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketNameNewProjects))
            {
                this.chkAddToNewProjectFolder.Visibility = Visibility.Hidden;
            }
            // When new-project upload is allowed, the box starts checked for projects with no
            // images and unchecked otherwise, matching the upload rules in btnExport_Click.
            if (this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AllowNewProjectUpload && CurrentFlowProject.FlowProjectDataContext.SubjectImages.Count() == 0)
            {
                this.chkAddToNewProjectFolder.IsChecked = true;
            }
            else
            {
                this.chkAddToNewProjectFolder.IsChecked = false;
            }

            // The remote import tab needs the new-projects bucket, so it is collapsed without one.
            if (String.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketNameNewProjects))
            {
                this.tabRemoteImport.Visibility = Visibility.Collapsed;
            }

            // tabName "IQ" opens the blueprint export tab.
            if (tabName == "IQ")
            {
                this.tabBluePrint.IsSelected = true;
            }
        }

        /// <summary>
        /// Opens the import tab; tabName "IQ" selects the order CSV import tab. Without a
        /// new-projects bucket, the remote tab and new-project checkbox are hidden.
        /// </summary>
        public void showImport(string tabName = "")
        {
            this.tabImport.IsSelected = true;

            if (tabName == "IQ")
            {
                this.tabBluePrintImport.IsSelected = true;
            }
            if (String.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketNameNewProjects))
            {
                this.chkAddToNewProjectFolder.Visibility = Visibility.Hidden;
                this.tabRemoteImport.Visibility = Visibility.Collapsed;
            }
        }

        private void btnConfigUpload_Click(object sender, RoutedEventArgs e)
        {
            // Opens the preferences panel at its upload section, after giving it the flow
            // controller it needs.
            Preferences.PreferenceSectionsPanel preferencesPanel = this.FlowController.ApplicationPanel.ShowPreferencesPanel();
            
            preferencesPanel.FlowController = this.FlowController;

            preferencesPanel.ShowUploadPanel();
        }

        private void ImageTypeOption_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton option = sender as RadioButton;

            if (option != null)
            {
                // The radio button's CommandParameter carries the image type; a parameter of
                // another type leaves null.
                SelectedImageType = option.CommandParameter as ProjectImageType;
            }
        }

        private void ImageGroupTypeOption_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton option = sender as RadioButton;

            if (option != null)
            {
                // CommandParameter is expected to be a string such as "Pose".
                SelectedImageGroupType = option.CommandParameter as string;
            }
        }

        private void btnExport_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnSelectExportDataFilePath_Click(object sender, RoutedEventArgs e)
        {
            // Remembers the chosen data folder and, through the setter, enables Export for a
            // non-empty path.
            SelectedExportPathDataFile = DialogUtility.SelectFolder(ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder, "Select destination folder.");
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder = SelectedExportPathDataFile;            
        }

        private void ExportTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void btnSelectExportImagesPath_Click(object sender, RoutedEventArgs e)
        {
            // Remembers the chosen images folder; ExportImages creates the project subfolder
            // inside it.
            SelectedExportPathImages = DialogUtility.SelectFolder(ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder, "Select destination folder.");
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder = SelectedExportPathImages;

        }
        private void btnAddLayout_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the layout path from AllLayouts. The same path can be
            // added twice, and ExportAfterPrepare would then copy it twice.
            string selectedLayout = (sender as Button).DataContext as string;
            ProjectController.SelectedLayouts.Add(selectedLayout);

            cmbAllLayouts.IsDropDownOpen = false;

            // SelectedLayouts is a plain List<string> that raises no change notifications, so
            // ItemsSource is cleared and reassigned to force a refresh.
            cmbSelectedLayouts.ItemsSource = null;
            cmbSelectedLayouts.ItemsSource = ProjectController.SelectedLayouts;
        }

        private void btnShowLayouts_Click(object sender, RoutedEventArgs e)
        {
            cmbAllLayouts.IsDropDownOpen = !cmbAllLayouts.IsDropDownOpen;
        }

        private void btnRemoveLayout_Click(object sender, RoutedEventArgs e)
        {
            string selectedLayout = (sender as Button).DataContext as string;
            // List.Remove drops only the first occurrence of a path added more than once.
            ProjectController.SelectedLayouts.Remove(selectedLayout);
            cmbSelectedLayouts.ItemsSource = null;
            cmbSelectedLayouts.ItemsSource = ProjectController.SelectedLayouts;
        }
        /// <summary>
        /// Clicking a layout's text works like its add button.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var selectedLayout = (sender as TextBlock).DataContext as string;
            ProjectController.SelectedLayouts.Add(selectedLayout);
            cmbAllLayouts.IsDropDownOpen = false;
            cmbSelectedLayouts.ItemsSource = null;
            cmbSelectedLayouts.ItemsSource = ProjectController.SelectedLayouts;
        }

        /// <summary>
        /// The "b" controls sit on the second export tab but edit the same SelectedLayouts list, so
        /// a choice made on either tab applies to both.
        /// </summary>
        private void btnAddLayoutb_Click(object sender, RoutedEventArgs e)
        {
            string selectedLayout = (sender as Button).DataContext as string;
            ProjectController.SelectedLayouts.Add(selectedLayout);

            cmbAllLayoutsb.IsDropDownOpen = false;

            cmbSelectedLayoutsb.ItemsSource = null;
            cmbSelectedLayoutsb.ItemsSource = ProjectController.SelectedLayouts;
        }

        private void btnShowLayoutsb_Click(object sender, RoutedEventArgs e)
        {
            cmbAllLayoutsb.IsDropDownOpen = !cmbAllLayoutsb.IsDropDownOpen;
        }

        private void btnRemoveLayoutb_Click(object sender, RoutedEventArgs e)
        {
            string selectedLayout = (sender as Button).DataContext as string;
            ProjectController.SelectedLayouts.Remove(selectedLayout);
            cmbSelectedLayoutsb.ItemsSource = null;
            cmbSelectedLayoutsb.ItemsSource = ProjectController.SelectedLayouts;
        }
        private void TextBlockb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var selectedLayout = (sender as TextBlock).DataContext as string;
            ProjectController.SelectedLayouts.Add(selectedLayout);
            cmbAllLayoutsb.IsDropDownOpen = false;
            cmbSelectedLayoutsb.ItemsSource = null;
            cmbSelectedLayoutsb.ItemsSource = ProjectController.SelectedLayouts;
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Index 0 lists the new-projects bucket and index 1 the main bucket. If the chosen bucket
        /// is not configured, the list is left unchanged.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {

            if (cmbSelectSource.SelectedIndex == 0 && String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketNameNewProjects)) { return; }
            if (cmbSelectSource.SelectedIndex == 1 && String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketName)) { return; }

            bool NewProjects = false;
            if(cmbSelectSource.SelectedIndex == 0)
            {
                NewProjects = true;
            }

            // Null means the listing failed; the previous search results stay.
            List<S3Object> projectList = S3GetProjectList(NewProjects);
            if (projectList == null)
            {
                return;
            }

            // Keys are matched against the search text case-insensitively and must end in "paf"
            // (case-sensitive). For example, search "spring" matches "jobs/Spring.paf".
            var S3Files = projectList.Where(x => x.Key.ToLower().Contains(txtSearchNewProjects.Text.ToLower())).Where(x => x.Key.EndsWith("paf"));

           
            List<S3ObjectWrapper> wrapperList = new List<S3ObjectWrapper>();
            foreach(S3Object s3Obj in S3Files)
            {
                wrapperList.Add(new S3ObjectWrapper(s3Obj));
            }
            // Wrappers give the combo box a FileName property to display instead of the full key.
            cmbAllRemoteProjects.ItemsSource = wrapperList;
            cmbAllRemoteProjects.DisplayMemberPath = "FileName";
            cmbAllRemoteProjects.UpdateLayout();
        }

        /// <summary>
        /// Downloads the chosen remote .paf into the temp directory, resuming partial files, for up
        /// to 12 attempts. The result is attached as a new project if it does not already exist. It
        /// is async so the UI thread stays free while each attempt runs.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the user is prompted and the result list is reopened if it
            // has entries.
            if (cmbAllRemoteProjects.SelectedIndex == -1)
            {
                new Flow.View.Dialogs.FlowMessageBox("Select a Project", "You must first select a project from the drop down search results") { CancelButtonVisible = false }.ShowDialog();
                if (cmbAllRemoteProjects.Items.Count > 0)
                {
                    cmbAllRemoteProjects.IsDropDownOpen = true;
                }
                return;
            }

            S3ObjectWrapper wrapperSelected = (S3ObjectWrapper)cmbAllRemoteProjects.SelectedItem;

            S3Object FileToDownload = wrapperSelected.S3Object;

            if (FileToDownload == null)
            {
                return;
            }
            if (!FileToDownload.Key.EndsWith("paf"))
            {
                return;
            }

            bool newProject = false;
            if (cmbSelectSource.SelectedIndex == 0)
            {
                newProject = true;
            }

            // The local file is named after the key's last segment, so a partial file from an
            // earlier attempt is found and resumed.
            string tempFullPath = Path.Combine(FlowContext.FlowTempDirPath, Path.GetFileName(FileToDownload.Key));

            string AccessKey = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AccessKey;
            string SecretAccessKey = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3SecretKey;
            // The bucket matches the source picked in cmbSelectSource, as in S3GetProjectList.
            string BucketName = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketNameNewProjects;
            if (newProject == false)
            {
                BucketName = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketName;
            }

            string s3Region = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3Region;

            //Get Remote Region
            RegionEndpoint regEndPoint = Amazon.RegionEndpoint.USEast1;

            // Only USEast2, USWest1 and USWest2 are recognised; any other value, including null,
            // keeps USEast1.
            if (s3Region == "USEast2")
            {
                regEndPoint = Amazon.RegionEndpoint.USEast2;
            }
            else
                if (s3Region == "USWest1")
            {
                regEndPoint = Amazon.RegionEndpoint.USWest1;
            }
            else
                if (s3Region == "USWest2")
            {
                regEndPoint = Amazon.RegionEndpoint.USWest2;
            }

            int tryCount = 0;

            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Downloading Project", "Downloading Project From Remote Server");
            progressInfo.NotificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();

            progressInfo.Display(true);

            // tryCount++ < 12 allows 12 attempts; a complete file ends the loop early.
            while(tryCount++ < 12)
            {
                logger.Info("about to download a file from s3, try: " + tryCount);
                // A new client config is built each attempt, with 10 SDK retries, a 30 s request
                // timeout and a 10 min read/write timeout for large archives.
                BasicAWSCredentials basicCredentials = new BasicAWSCredentials(AccessKey, SecretAccessKey);
                AmazonS3Config configurationClient = new AmazonS3Config();
                configurationClient.RegionEndpoint = regEndPoint;
                configurationClient.MaxErrorRetry = 10;
                configurationClient.Timeout = new TimeSpan(0, 0, 30);
                configurationClient.ReadWriteTimeout = new TimeSpan(0, 10, 0);

                long fileSize = wrapperSelected.S3Object.Size;

                logger.Info("File Name: " + wrapperSelected.FileName);
                logger.Info("File Size: " + fileSize);

                // Polls the local file once a second until it reaches the remote size. For
                // example, 25 MB of 100 MB gives 25 percent; any exception ends the polling
                // silently.
                Task taskCheckForFileProgress = Task.Run(() =>
               {
                   try
                   {
                       FileInfo info = new FileInfo(tempFullPath);
                       long currSize = 0;
                       if(File.Exists(tempFullPath))
                       {
                           currSize = info.Length;
                       }

                       while (currSize < fileSize)
                       {
                           info = new FileInfo(tempFullPath);

                           if (File.Exists(tempFullPath))
                           {
                               currSize = info.Length;
                           }

                           if (currSize > 0)
                           {

                               progressInfo.Progress = (int)(((float)currSize / (float)fileSize) * 100.00f);

                               progressInfo.Update();
                           }

                           Thread.Sleep(1000);
                       }
                   }
                   catch (Exception)
                   {
                       
                   }
               });

               Task.WhenAll(new Task[]
                   {
                    taskCheckForFileProgress
                   });

                    // The application panel stays disabled during the download and is re-enabled
                    // after the retry loop.
                    FlowController.ApplicationPanel.IsEnabled = false;
                    Task taskDownloadFile = Task.Run(() =>
                    {
                        try
                        {
                            using (AmazonS3Client s3Client = new AmazonS3Client(basicCredentials, configurationClient))
                            {
                                // Create a GetObject request
                                GetObjectRequest getObjectRequest = new GetObjectRequest
                                {
                                    BucketName = BucketName,
                                    Key = FileToDownload.Key
                                };

                                // A file left by an interrupted attempt is resumed by requesting
                                // bytes from its current length onward and appending them to it.
                                if (File.Exists(tempFullPath))
                                {
                                    //File exists from an interrupted download, request only the remaining bytes
                                    long currentSize = new FileInfo(tempFullPath).Length;
                                    long fullSize = wrapperSelected.S3Object.Size;

                                    getObjectRequest.ByteRange = new ByteRange(currentSize, fullSize);


                                }

                                // Issue request and remember to dispose of the response
                                using (GetObjectResponse getObjectResponse = s3Client.GetObject(getObjectRequest))
                                {
                                        // The true argument appends to the existing file, which is
                                        // what makes the byte-range resume work.
                                        getObjectResponse.WriteResponseStreamToFile(tempFullPath,true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are only logged; the size check below decides whether another
                            // attempt runs.
                            logger.Error("Error on S3 download " + ex.Message);
                        }
                    });

                await Task.WhenAll(new Task[]
                    {
                        taskDownloadFile
                    });


                // Success means the local length equals the remote object size exactly.
                if (File.Exists(tempFullPath) && new FileInfo(tempFullPath).Length == wrapperSelected.S3Object.Size)
                {
                    progressInfo.Complete("Finished downloading project");
                    tryCount = 100;
                    break;
                }
            }
            FlowController.ApplicationPanel.IsEnabled = true;

            // If no file exists after the loop, the method ends with no message.
            if(File.Exists(tempFullPath))
            {
                if (new FileInfo(tempFullPath).Length != wrapperSelected.S3Object.Size)
                {
                    new FlowMessageBox("File Not Downloaded", "The project did not finish downloading, please try again") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }
                // Only an archive not already attached is imported; an existing project is
                // reported instead of merged.
                RootProject = FlowController.ProjectController.FlowMasterDataContext.GetExistingProject(tempFullPath);
                if (RootProject == null)
                {
                    ProjectController.AttachProject(tempFullPath, ImportAfterOpen, FlowController, forceBlankUpdating);
                    return;
                }
                else
                {
                    new FlowMessageBox("Project Exists", "The project you are trying to import already exists") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }
            }
        }

        /// <summary>
        /// Lists every object under the configured prefix of the new-projects or main bucket, 500
        /// keys per request, while responses keep supplying a NextMarker. Any exception returns
        /// null, which callers treat as no result.
        /// </summary>
        public List<S3Object> S3GetProjectList(bool NewProjects)
        {            
            string AccessKey = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AccessKey;
            string SecretAccessKey = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3SecretKey;
            string BucketName = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketNameNewProjects;
            string SubDir = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3SubDirNewProjects;
            if (NewProjects == false)
            {
                BucketName = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3BucketName;
                SubDir = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3SubDir;
            }

            string s3Region = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3Region;

            //Get Remote Region
            RegionEndpoint regEndPoint = Amazon.RegionEndpoint.USEast1;

            if (s3Region == "USEast2")
            {
                regEndPoint = Amazon.RegionEndpoint.USEast2;
            }
            else
                if (s3Region == "USWest1")
            {
                regEndPoint = Amazon.RegionEndpoint.USWest1;
            }
            else
                if (s3Region == "USWest2")
            {
                regEndPoint = Amazon.RegionEndpoint.USWest2;
            }

            // AWS credentials
            BasicAWSCredentials basicCredentials = new BasicAWSCredentials(AccessKey, SecretAccessKey);

            AmazonS3Config configurationClient = new AmazonS3Config();
            configurationClient.RegionEndpoint = regEndPoint;

            List<S3Object> objects = new List<S3Object>();
            string marker = null;
            try
            {
                using (AmazonS3Client s3Client = new AmazonS3Client(basicCredentials, configurationClient))
                {
                    do
                    {
                        ListObjectsRequest listObjectsRequest = new ListObjectsRequest();

                        listObjectsRequest.BucketName = BucketName;
                        listObjectsRequest.Prefix = SubDir;
                        listObjectsRequest.MaxKeys = 500;
                        if (marker != null)
                        {
                            listObjectsRequest.Marker = marker;
                        }

                        ListObjectsResponse respon = s3Client.ListObjects(listObjectsRequest);
                        marker = respon.NextMarker;
                        objects.AddRange(respon.S3Objects);
                    }
                    while (marker != null);

                    return objects;
                }

            }
            catch (System.Exception)
            {
                return null;
            }

        }

        private void tabBluePrint_Loaded(object sender, RoutedEventArgs e)
        {
            // The blueprint tab always shows "Export" as the button caption.
            this.btnExport.Content = "Export";
        }

        private void tabBluePrintImport_Loaded(object sender, RoutedEventArgs e)
        {

        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        private void btnImportIQ_Click(object sender, RoutedEventArgs e)
        {
            
            List<string> ImportErrors = new List<string>();
            string importFile = SelectedImportFilePath;


            int newPackageCount = 0;

            // A file that does not exist is ignored without a message.
            if (File.Exists(importFile))
            {
                try
                {
                    // Opening a reader is a lock probe: a file held open elsewhere throws, and the
                    // user is asked to close it.
                    var fileStream = new StreamReader(importFile);
                    fileStream.Close();
                    fileStream.Dispose();
                }
                catch
                {
                    new Flow.View.Dialogs.FlowMessageBox("File In Use", "File is in use, close it and try again") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }


                new System.Threading.Thread(() =>
                {
                    DataTable dt = new DataTable();

                    using (var rd = new StreamReader(importFile))
                    {
                        try
                        {
                            // The first entry gives the column names, trimmed of quotes and
                            // spaces. A duplicate name throws DuplicateNameException, which is
                            // caught below as an invalid file.
                            foreach (string s in SplitCSV(rd.ReadEntry()))
                            {
                                dt.Columns.Add(s.Trim('"').Trim());
                            }


                            while (!rd.EndOfStream)
                            {
                                var splits = SplitCSV(rd.ReadEntry());
                                DataRow dr = dt.NewRow();
                                // Fields are assigned by position. A row with more fields than
                                // header columns throws and is reported as invalid; missing
                                // trailing fields stay DBNull.
                                for (int i = 0; i < splits.Length; i++)
                                {
                                    dr[i] = splits[i].Trim('"').Trim();
                                }

                                dt.Rows.Add(dr);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Info("ERROR: " + ex.Message);
                            this.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                new Flow.View.Dialogs.FlowMessageBox("File Not Valid", "The data file you are importing is not valid.") { CancelButtonVisible = false }.ShowDialog();
                                return;
                            }));
                            // Returns after the message is queued to the UI; nothing is imported
                            // from an unparsable file.
                            return;
                        }
                    }

                    int rc = 0;
                    // The progress notice is sized to the row count and stepped once per row.
                    NotificationProgressInfo progressInfo = new NotificationProgressInfo("Importing Order Line Items (products)", "Importing Order Line Items (products)", 0, dt.Rows.Count, 1);
                    IShowsNotificationProgress notificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();

                    progressInfo.NotificationProgress = notificationProgress;
                    notificationProgress.ShowNotification(progressInfo);

                    foreach (DataRow dr in dt.Rows)
                    {
                        progressInfo.Step();
                        rc++;
                        // Every column read below must exist, or the DataRow indexer throws. Order
                        // ID must be an integer, since int.Parse runs outside the parsing try
                        // block.
                        int OrderID = int.Parse(dr["Order ID"].ToString());
                        string OrderDate = dr["Order Date"].ToString();                        
                        string Name = dr["Customer Name"].ToString();
                        string Email = dr["Email"].ToString();
                        string Phone = dr["Phone"].ToString();
                        string Notes = dr["Notes"].ToString();
                        string Address = dr["Address"].ToString();
                        string ShipFirstName = dr["Ship First Name"].ToString();
                        string ShipLastName = dr["Ship Last Name"].ToString();
                        string ShipAddress = dr["Ship Address"].ToString();
                        string ShipAddress2 = dr["Ship Address 2"].ToString();
                        string ShipCity = dr["Ship City"].ToString();
                        string ShipState = dr["Ship ST"].ToString();
                        string ShipZip = dr["Ship Zip"].ToString();
                        string ShipCountry = dr["Ship Country"].ToString();
                        string ShipEmail = dr["Ship Email"].ToString();
                        string Custom1 = dr["Custom 1"].ToString();
                        string Custom2 = dr["Custom 2"].ToString();
                        string Custom3 = dr["Custom 3"].ToString();
                        string Custom4 = dr["Custom 4"].ToString();
                        string Custom5 = dr["Custom 5"].ToString();
                        string Custom6 = dr["Custom 6"].ToString();
                        string Custom7 = dr["Custom 7"].ToString();
                        string Custom8 = dr["Custom 8"].ToString();
                        string TicketCode = dr["Online Code"].ToString();
                        string OrderType = dr["Order Type"].ToString();
                        string ProductName = dr["Product Name"].ToString();
                        string NodeName = dr["Node Name"].ToString();
                        string ShipmentType = dr["Shipment Type"].ToString();
                        string Quantity = dr["Quantity"].ToString();
                        string PackageName = dr["Package Name"].ToString();
                        string ImageName = dr["Image Name"].ToString();
                        string BackgroundImageName = dr["Background Image Name"].ToString();

                        string PathToGSBackground = null;

                        //Group line items are skipped
                        if (!String.IsNullOrEmpty(NodeName) && NodeName.Trim().ToLower().Contains("group"))
                        {
                            continue;
                        }

                        //Convert...       
                        string ImageNamePNG = ImageName;
                        string ImageNameJPG = ImageName;

                        if (!String.IsNullOrEmpty(ImageName))
                        {
                            // Both extension variants are tried when matching, so "IMG_1.tif" is
                            // also looked up as "IMG_1.png" and "IMG_1.jpg".
                            ImageNamePNG = Path.GetFileNameWithoutExtension(ImageName) + ".png";
                            ImageNameJPG = Path.GetFileNameWithoutExtension(ImageName) + ".jpg";
                        }


                        if (!String.IsNullOrEmpty(BackgroundImageName))
                        {
                            // A background is used only when a file with that name exists in the
                            // backgrounds folder; otherwise it stays null.
                            PathToGSBackground = Path.Combine(FlowContext.FlowBackgroundsDirPath, BackgroundImageName);

                            if(!File.Exists(PathToGSBackground))
                            {
                                PathToGSBackground = null;
                            }
                        }
                        bool PackageWasNull = false;
                        if(String.IsNullOrEmpty(PackageName))
                        {
                            // With no package name, the product name stands in, and PackageWasNull
                            // later forces a new package instead of reusing one.
                            PackageWasNull = true;
                            PackageName = ProductName;
                        }
                        
                        
                        string Package_Map = "";
                        string Product_Map = "";
                        // Reference IDs are optional columns; the package reference falls back to
                        // the product reference when only that one is given.
                        if (dr.Table.Columns.Contains("Package Reference ID"))
                        {
                            Package_Map = dr["Package Reference ID"].ToString();
                        }
                        if(dr.Table.Columns.Contains("Product Reference ID"))
                        {
                            Product_Map = dr["Product Reference ID"].ToString();
                        }
                        if(String.IsNullOrEmpty(Package_Map) && !String.IsNullOrEmpty(Product_Map))
                        {
                            Package_Map = Product_Map;
                        }

                        //Set up crops
                        string _CropX = "50";
                        string _CropY = "50";
                        string _CropW = "100";
                        string _CropH = "100";

                        // Crop columns are optional. A missing column keeps the full-frame
                        // default. An empty cell leaves an empty string, which skips the parse and
                        // keeps the full-frame centre 0.5,0.5 and size 1,1.
                        if (dr.Table.Columns.Contains("Crop X") && dr["Crop X"]!=null) { _CropX = dr["Crop X"].ToString(); }
                        if (dr.Table.Columns.Contains("Crop Y") && dr["Crop Y"] != null) { _CropY = dr["Crop Y"].ToString(); }
                        if (dr.Table.Columns.Contains("Crop Width") && dr["Crop Width"] != null) { _CropW = dr["Crop Width"].ToString(); }
                        if (dr.Table.Columns.Contains("Crop Height") && dr["Crop Height"] != null) { _CropH = dr["Crop Height"].ToString(); }

                        double CropX = 0.5;
                        double CropY = 0.5;
                        double CropW = 1;
                        double CropH = 1;

                        // Percentages are divided by 100 and rounded to 5 decimals. For example,
                        // Crop X "50" and Crop Width "80" give 0.5 and 0.8.
                        if (!String.IsNullOrEmpty(_CropX) && !String.IsNullOrEmpty(_CropY) && !String.IsNullOrEmpty(_CropW) && !String.IsNullOrEmpty(_CropH))
                        {
                            //Convert incoming numbers into proper numbers                            
                            double crop = double.Parse(_CropX) / 100;                            
                            CropX = double.Parse(crop.ToString("N5"));

                            crop = double.Parse(_CropY) / 100;                            
                            CropY = double.Parse(crop.ToString("N5"));

                            crop = double.Parse(_CropW) / 100;                            
                            CropW = double.Parse(crop.ToString("N5"));

                            crop = double.Parse(_CropH) / 100;
                            CropH = double.Parse(crop.ToString("N5"));
                        }


                        // Centre coordinates become top-left ones: 0.5 - 0.8 / 2 = 0.1. The
                        // full-frame default gives 0.5 - 1 / 2 = 0.
                        CropX = CropX - (CropW / 2);

                        CropY = CropY - (CropH / 2);

                        string ImageTone = dr["Image Tone"].ToString();

                        //Order Options
                        string POptions = dr["Product Options"].ToString();
                        string IOptions = dr["Image Options"].ToString();
                        string OptionsOptions = dr["Order Options"].ToString();

                        // Subjects are matched by ticket code first, then by any of the three
                        // image-name variants, compared case-insensitively.
                        Subject sub = CurrentFlowProject.SubjectList.FirstOrDefault(s => s.TicketCode == TicketCode);

                        if (sub == null)
                        {
                            if (!String.IsNullOrEmpty(ImageName))
                            {
                                sub = CurrentFlowProject.SubjectList.FirstOrDefault(s => s.ImageList.Any(i => i.ImageFileName.ToLower() == ImageName.ToLower() || i.ImageFileName.ToLower() == ImageNameJPG.ToLower() || i.ImageFileName.ToLower() == ImageNamePNG.ToLower()));
                            }
                        }

                        if (sub == null)
                        {
                            //Ticket code did not match any subject
                            //Lets check to see if we can find a similar name or something
                            string rFName = Custom1.Trim().Split(' ')[0].ToLower();
                            string rLName = Custom2.Trim().Split(' ')[0].ToLower();
                            sub = CurrentFlowProject.SubjectList.FirstOrDefault(s => s.SubjectData["First Name"].Value.ToString().Trim().Split(' ')[0].ToLower() == rFName && s.SubjectData["Last Name"].Value.ToString().Trim().Split(' ')[0].ToLower() == rLName);
                        }

                        // Unmatched rows are logged and skipped; identical error lines are
                        // recorded only once.
                        if (sub == null)
                        {
                            logger.Error("Unable to find subject: " + TicketCode + " - " + Name);
                            if (!ImportErrors.Contains("Unable to find subject: " + TicketCode + " - " + Name + " - " + PackageName + " - " + BackgroundImageName))
                            {
                                ImportErrors.Add("Unable to find subject: " + TicketCode + " - " + Name + " - " + PackageName + " - " + BackgroundImageName);
                            }
                            continue;
                        }

                        // Image lookup tries the name variants, then the subject's only image,
                        // then its primary image.
                        SubjectImage img = sub.SubjectImages.FirstOrDefault(i => i.ImageFileName.ToLower() == ImageName.ToLower() || i.ImageFileName.ToLower() == ImageNameJPG.ToLower() || i.ImageFileName.ToLower() == ImageNamePNG.ToLower());
                        if (img == null && sub.SubjectImages.Count == 1)
                        {
                            img = sub.SubjectImages.FirstOrDefault();
                        }

                        //See if we can just find the only image if there is 1, instead of looking for Primary image.
                        //Some profiles use pose as primary, and will make it fail in production
                        if (img == null && sub.SubjectImages.Count > 1)
                        {
                            img = sub.SubjectImages.FirstOrDefault(si => si.IsPrimary);
                        }

                        // A still-missing image is an error only when the name has more than 3
                        // characters; blank or very short names continue with img left null.
                        if (img == null && ImageName.Trim().Length > 3)
                        {
                            logger.Error("Unable to find image: " + ImageName + " - " + TicketCode);
                            ImportErrors.Add("Unable to find image: " + ImageName + " - " + TicketCode);
                            continue;
                        }
                        // Every column is also gathered as a "Name:Value" option so mappings can
                        // target any of them.
                        List<string> opts = new List<string>();
                        opts.Add("Order Type:" + OrderType);
                        opts.Add("Ship Email:" + ShipEmail);
                        opts.Add("Email:" + Email);
                        opts.Add("Phone:" + Phone);
                        opts.Add("Notes:" + Notes);


                        opts.Add("Custom 1:" + Custom1);
                        opts.Add("Custom 2:" + Custom2);
                        opts.Add("Custom 3:" + Custom3);
                        opts.Add("Custom 4:" + Custom4);
                        opts.Add("Custom 5:" + Custom5);
                        opts.Add("Custom 6:" + Custom6);
                        opts.Add("Custom 7:" + Custom7);
                        opts.Add("Custom 8:" + Custom8);

                        opts.Add("Order ID:" + OrderID);
                        opts.Add("Order Date:" + OrderDate);
                        opts.Add("Customer Name:" + Name);
                        opts.Add("Address:" + Address);
                        opts.Add("Ship First Name:" + ShipFirstName);
                        opts.Add("Ship Last Name:" + ShipLastName);
                        opts.Add("Ship Address:" + ShipAddress);
                        opts.Add("Ship Address 2:" + ShipAddress2);
                        opts.Add("Ship City:" + ShipCity);
                        opts.Add("Ship State:" + ShipState);
                        opts.Add("Ship Zip:" + ShipZip);
                        opts.Add("Ship Country:" + ShipCountry);
                        opts.Add("Online Code:" + TicketCode);
                        opts.Add("Product Name:" + ProductName);
                        opts.Add("Shipment Type:" + ShipmentType);
                        opts.Add("Quantity:" + Quantity);
                        opts.Add("Package Name:" + PackageName);
                        opts.Add("Image Name:" + ImageName);
                        opts.Add("Background Image Name:" + BackgroundImageName);

                        // Each options column is added only when it contains a colon, split on ';'
                        // into separate "Name:Value" entries.
                        if (!String.IsNullOrEmpty(POptions) && POptions.Length > 1 && POptions.Contains(":"))
                        {
                            opts.AddRange(POptions.Split(';').ToList());
                        }

                        if (!String.IsNullOrEmpty(IOptions) && IOptions.Length > 1 && IOptions.Contains(":"))
                        {
                            opts.AddRange(IOptions.Split(';').ToList());
                        }
                        if (!String.IsNullOrEmpty(OptionsOptions) && OptionsOptions.Length > 1 && OptionsOptions.Contains(":"))
                        {
                            opts.AddRange(OptionsOptions.Split(';').ToList());
                        }

                        if (FlowMasterDataContext.PreferenceManager.Application.OptionMappingList != null)
                        {
                            foreach (string option in opts)
                            {
                                // Each option splits on ':' and only the first two pieces are
                                // used, so "Time:10:30" maps to the value "10".
                                string optionName = option.Split(':')[0].Trim();
                                string optionValue = option.Split(':')[1].Trim();

                                // Mappings match option names case-insensitively. A mapped subject
                                // field is written to both the data row and SubjectData and saved
                                // immediately.
                                OptionMapping om = FlowMasterDataContext.PreferenceManager.Application.OptionMappingList.FirstOrDefault(o => o.OptionName.ToLower() == optionName.ToLower());

                                if (om != null)
                                {
                                    if (om.SubjectField != null && om.SubjectField.Length > 0)
                                    {
                                        sub.SubjectDataRow[om.SubjectField] = optionValue;
                                        sub.SubjectData[om.SubjectField].Value = optionValue;

                                        sub.SaveSubjectData();
                                    }

                                    //Add the mapped package
                                    if (om.PackageMap != null && om.PackageMap.Length > 0)
                                    {
                                        // A mapped package is added once per web order; if the
                                        // subject already has one with this order ID and map,
                                        // nothing is added. New packages are created on the UI
                                        // thread with quantity 1.
                                        ProductPackage ppOpt = CurrentFlowProject.FlowCatalog.ProductPackageList.FirstOrDefault(p => p.Map.ToLower() == om.PackageMap.ToLower());
                                        OrderPackage optt = sub.SubjectOrder.OrderPackageList.FirstOrDefault(p => p.WebOrderID == OrderID && p.ProductPackage.Map.ToLower() == om.PackageMap.ToLower());
                                        if (optt == null && ppOpt != null)
                                        {
                                            this.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                                            {
                                                optt = sub.AddOrderPackage(ppOpt, img, true);
                                                optt.WebOrderID = OrderID;
                                                optt.WebOrderDate = DateTime.Parse(OrderDate);
                                                optt.IsOnlineOrder = true;

                                                optt.IQOrderID = OrderID;
                                                optt.IQOrderDate = DateTime.Parse(OrderDate);
                                                optt.ShippingFirstName = ShipFirstName;
                                                optt.ShippingLastName = ShipLastName;
                                                optt.ShippingAddress = ShipAddress + " " + ShipAddress2;
                                                optt.ShippingCity = ShipCity;
                                                optt.ShippingState = ShipState;
                                                optt.ShippingZip = ShipZip;
                                                optt.ShippingCountry = ShipCountry;
                                                // Any shipment type other than "pickup" satisfies
                                                // the last test, so only "pickup" with a differing
                                                // ship address keeps the package's default shipment
                                                // type.
                                                if (ShipAddress == Address || ShipmentType == "direct" || ShipmentType != "pickup")
                                                {
                                                    optt.ShipmentType = "direct";
                                                }
                                            }));

                                            if (PathToGSBackground != null)
                                            {
                                                optt.GreenScreenBackground = PathToGSBackground;

                                                OrderProduct op = optt.OrderProducts.FirstOrDefault();
                                                if (op != null)
                                                {
                                                    op.GreenScreenBackground = PathToGSBackground;
                                                }
                                            }



                                            optt.Qty = 1;
                                        }
                                    }
                                }
                            }
                        }
                        // With no catalog the thread returns here, skipping the remaining rows,
                        // the summary message and the final SubmitChanges.
                        if (null == CurrentFlowProject.FlowCatalog)
                        {
                            return;

                        }

                        // Packages are matched by description, ignoring case and spaces, and then
                        // by map code.
                        ProductPackage pp = CurrentFlowProject.FlowCatalog.ProductPackageList.FirstOrDefault(p => p.ProductPackageDesc.ToLower().Replace(" ","") == PackageName.ToLower().Replace(" ", ""));
                        if (pp == null)
                        {
                            pp = CurrentFlowProject.FlowCatalog.ProductPackageList.FirstOrDefault(p => p.Map.ToLower().Replace(" ", "") == Package_Map.ToLower().Replace(" ", ""));
                        }

                        if (pp == null)
                        {
                            logger.Warn("Unable to find package: " + PackageName + " - " + TicketCode);
                            ImportErrors.Add("Unable to find package: " + PackageName + " - " + TicketCode);
                            continue;
                        }

                        // Order changes run on the UI thread through MainDispatcher because they
                        // touch project collections. A package is reused when it has the same web
                        // order ID, matches by map or description, and has no products or some not
                        // yet populated by hand.
                        this.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {

                            OrderPackage op = sub.SubjectOrder.OrderPackageList.FirstOrDefault(p =>
                            p.WebOrderID == OrderID
                            && ( 
                                p.ProductPackage.Map == Package_Map || p.ProductPackage.ProductPackageDesc.ToLower().Replace(" ","") == PackageName.ToLower().Replace(" ","")
                                ) 
                            && (p.OrderProducts.Count == 0 || p.OrderProducts.Count(oprod => oprod.ManuallyPopulated == false ) > 0 ));
                            if(PackageWasNull)
                            {
                                op = null;
                            }
                            // Each new package counts toward the summary, gets the order's dates
                            // and shipping details, and takes its quantity from the row; int.Parse
                            // requires a whole number.
                            if (op == null)
                            {
                                newPackageCount++;
                                op = sub.AddOrderPackage(pp, img, true);
                                op.WebOrderID = OrderID;
                                op.WebOrderDate = DateTime.Parse(OrderDate);
                                op.IsOnlineOrder = true;
                                op.IQOrderID = OrderID;
                                op.IQOrderDate = DateTime.Parse(OrderDate);
                                op.ShippingFirstName = ShipFirstName;
                                op.ShippingLastName = ShipLastName;
                                op.ShippingAddress = ShipAddress + " " + ShipAddress2;
                                op.ShippingCity = ShipCity;
                                op.ShippingState = ShipState;
                                op.ShippingZip = ShipZip;
                                op.ShippingCountry = ShipCountry;
                                if (ShipAddress == Address || ShipmentType == "direct" || ShipmentType != "pickup")
                                {
                                    op.ShipmentType = "direct";
                                }

                                if (PathToGSBackground != null)
                                {
                                    op.GreenScreenBackground = PathToGSBackground;

                                    OrderProduct op1 = op.OrderProducts.FirstOrDefault();
                                    if (op1 != null)
                                    {
                                        op1.GreenScreenBackground = PathToGSBackground;
                                    }
                                }

                                op.Qty = int.Parse(Quantity);
                            }
                            // Any-X and BYOP packages get an extra package for the specific
                            // product, found by product reference and then by product name, with
                            // the outer package's quantity.
                            if (op.ProductPackage.IsAnyXPackage || op.ProductPackage.Map.ToUpper().StartsWith("BYOP") || op.ProductPackage.ProductPackageDesc.ToUpper().StartsWith("BYOP") ) 
                            {
                                ProductPackage byopSelected = null;
                                foreach (ProductPackage pack in CurrentFlowProject.FlowCatalog.ProductPackageList)
                                {
                                    if (pack.Map.ToLower().Replace(" ", "") == Product_Map.ToLower().Replace(" ", ""))
                                    {
                                        byopSelected = pack;
                                        break;
                                    }
                                }
                                if (byopSelected == null)
                                {
                                    foreach (ProductPackage pack in CurrentFlowProject.FlowCatalog.ProductPackageList)
                                    {
                                        if (pack.ProductPackageDesc.ToLower().Replace(" ", "") == ProductName.ToLower().Replace(" ", ""))
                                        {
                                            byopSelected = pack;
                                            break;
                                        }
                                    }
                                }

                                if( byopSelected != null)
                                {
                                    byopSelected.Map.Trim();
                                    OrderPackage newOp = null;
                                    if (newOp == null)
                                    {
                                        newOp = sub.AddOrderPackage(byopSelected, img, true);
                                        newOp.WebOrderID = OrderID;
                                        newOp.WebOrderDate = DateTime.Parse(OrderDate);
                                        newOp.IsOnlineOrder = true;
                                        newOp.IQOrderID = OrderID;
                                        newOp.IQOrderDate = DateTime.Parse(OrderDate);
                                        newOp.ShippingFirstName = ShipFirstName;
                                        newOp.ShippingLastName = ShipLastName;
                                        newOp.ShippingAddress = ShipAddress + " " + ShipAddress2;
                                        newOp.ShippingCity = ShipCity;
                                        newOp.ShippingState = ShipState;
                                        newOp.ShippingZip = ShipZip;
                                        newOp.ShippingCountry = ShipCountry;
                                        newOp.Qty = op.Qty;
                                        if (ShipAddress == Address || ShipmentType == "direct" || ShipmentType != "pickup")
                                        {
                                            newOp.ShipmentType = "direct";
                                        }

                                        if (PathToGSBackground != null)
                                        {
                                            newOp.GreenScreenBackground = PathToGSBackground;

                                            OrderProduct op1 = newOp.OrderProducts.FirstOrDefault();
                                            if (op1 != null)
                                            {
                                                op1.GreenScreenBackground = PathToGSBackground;
                                            }
                                        }
                                    }
                                }
                            }                            

                            else if (op != null)
                            {
                                // Fills the first product that is not yet populated by hand and
                                // matches by label, reference or catalog product. Marking it
                                // ManuallyPopulated makes the next row for the same package fill
                                // the next product.
                                bool foundProdPop = false;

                                foreach (OrderProduct opr in op.OrderProducts)
                                {
                                    if (opr.ManuallyPopulated) { continue; }

                                    if (opr.Label.ToLower().Replace(" ", "") == ProductName.ToLower().Replace(" ", "") || opr.Label.ToLower().Replace(" ", "") == Product_Map.ToLower().Replace(" ", "") || opr.ProductPackageComposition.NordaTiaProduct.Label.ToLower().Replace(" ","") == ProductName.ToLower().Replace(" ", "") || (opr.ProductPackageComposition.NordaTiaProduct.Map != null && opr.ProductPackageComposition.NordaTiaProduct.Map.Trim().Length > 0 && opr.ProductPackageComposition.NordaTiaProduct.Map.ToLower().Replace(" ", "") == Product_Map.ToLower().Replace(" ", "")))
                                    {
                                        // Only the first node that already has an image receives
                                        // the new image and crop.
                                        OrderProductNode opn = opr.OrderProductNodes.FirstOrDefault(n => n.SubjectImage != null);
                                        if (opn != null)
                                        {
                                            foundProdPop = true;
                                            opn.SubjectImage = img;
                                            opn.CropL = CropX;
                                            opn.CropT = CropY;
                                            opn.CropW = CropW;
                                            opn.CropH = CropH;
                                        }

                                        if (PathToGSBackground != null)
                                        {
                                            opr.GreenScreenBackground = PathToGSBackground;
                                        }
                                        opr.ManuallyPopulated = true;

                                        break;
                                    }
                                }

                                // The fallback match is a case-sensitive prefix of the product
                                // label.
                                if (!foundProdPop)
                                {
                                    foreach (OrderProduct opr in op.OrderProducts)
                                    {
                                        if (opr.Label.StartsWith(ProductName))
                                        {
                                            OrderProductNode opn = opr.OrderProductNodes.FirstOrDefault(n => n.SubjectImage != null);
                                            if (opn != null)
                                            {
                                                foundProdPop = true;
                                                opn.SubjectImage = img;
                                                opn.CropL = CropX;
                                                opn.CropT = CropY;
                                                opn.CropW = CropW;
                                                opn.CropH = CropH;
                                            }
                                            if (PathToGSBackground != null)
                                            {
                                                opr.GreenScreenBackground = PathToGSBackground;
                                            }
                                            opr.ManuallyPopulated = true;
                                            break;
                                        }
                                    }
                                }

                                if (!foundProdPop)
                                {
                                    logger.Warn("Unable to find product: " + ProductName + " in " + PackageName + " - " + TicketCode);
                                }
                            }

                            // The subject is stamped as modified and flagged for merge so the
                            // imported orders are picked up later.
                            sub.DateModified = DateTime.Now;
                            sub.FlagForMerge = true;

                        }));

                    }

                    // The error list is written to a temp file with a random 5-character name and
                    // opened through the shell, after a summary with the imported package count.
                    progressInfo.Complete("Done Importing Orders");

                    if (ImportErrors.Count > 0)
                    {
                        this.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            new Flow.View.Dialogs.FlowMessageBox("Import Complete", "Import Complete with " + ImportErrors.Count + " errors.\n" + newPackageCount + " Packages were imported\n\n Hit OK to see the errors in a text file.") { CancelButtonVisible = false }.ShowDialog();
                        }));
                        string tempFile = Path.Combine(FlowContext.FlowTempDirPath, TicketGenerator.GenerateTicketString(5) + ".txt");
                        using (TextWriter tw = new StreamWriter(tempFile))
                        {
                            foreach (string l in ImportErrors)
                            {
                                tw.WriteLine(l);
                            }
                        }
                        if (File.Exists(tempFile))
                        {
                            System.Diagnostics.Process.Start(tempFile);
                        }
                        
                    }


                    else
                    {

                        this.CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            new Flow.View.Dialogs.FlowMessageBox("Import Complete", "Import Complete with " + 0 + " errors.\n" + newPackageCount + " Packages were imported\n") { CancelButtonVisible = false }.ShowDialog();
                        }));
                    }


                    //finish the pack
                    CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                }).Start();

            }
        }



        /// <summary>
        /// Returns one string per field, with surrounding quotes kept for the caller to trim. For
        /// example "a,\"b,c\",d" gives a, "b,c" and d, and a trailing comma adds an empty field.
        /// </summary>
        public static string[] SplitCSV(string input)
        {
            //Returns a splitted string
            List<string> list = new List<string>();
            string curr = null;
            foreach (Match match in csvSplit.Matches(input))
            {
                curr = match.Value;
                list.Add(curr.TrimStart(','));
            }

            return list.ToArray();
        }
        /// <summary>
        /// Each match is a field that begins the line or follows a comma: either a quoted field
        /// (with "" as an escaped quote) or a run of non-comma characters.
        /// </summary>
        private static Regex csvSplit = new Regex("(?<=^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)",RegexOptions.Compiled);

        /// <summary>
        /// The list is rebound after the dialog closes, since OptionMappingList raises no change
        /// notifications that the list view picks up.
        /// </summary>
        private void btnAddOptionMap_Click(object sender, RoutedEventArgs e)
        {
            AddOptionMapping option = new AddOptionMapping(this.FlowMasterDataContext);
            option.ShowDialog();
            lsvOptionMapping.ItemsSource = null;
            lsvOptionMapping.ItemsSource = FlowMasterDataContext.PreferenceManager.Application.OptionMappingList;
            FlowMasterDataContext.PreferenceManager.Application.RefreshOptionMappingList();
            lsvOptionMapping.UpdateLayout();
        }

        private void btnDeleteOption_Click(object sender, RoutedEventArgs e)
        {
            
            OptionMapping om = (sender as Button).DataContext as OptionMapping;
            // The mapping to delete is found by matching option name, package map and subject
            // field. Only the first match is removed, and preferences are saved at once.
            OptionMapping toBeDeleted = FlowMasterDataContext.PreferenceManager.Application.OptionMappingList.FirstOrDefault(omp => omp.OptionName == om.OptionName && omp.PackageMap == om.PackageMap && omp.SubjectField == om.SubjectField);
            if (toBeDeleted != null)
            {
                FlowMasterDataContext.PreferenceManager.Application.OptionMappingList.Remove(toBeDeleted);
                FlowMasterDataContext.SavePreferences();
            }

            lsvOptionMapping.ItemsSource = null;
            lsvOptionMapping.ItemsSource = FlowMasterDataContext.PreferenceManager.Application.OptionMappingList;
            FlowMasterDataContext.PreferenceManager.Application.RefreshOptionMappingList();
            lsvOptionMapping.UpdateLayout();
        }

        /// <summary>
        /// Values that the export handlers switch on; SetExportMethod and btnExport_Click choose
        /// among them from the tab and radio buttons.
        /// </summary>
        private enum ExportMethod
        {
            ExportToPaf = 0,
            ExportForImageMatch = 1,
            SaveOrder = 2,
            UploadProject = 3,
            UploadIMProject = 4,
            SubmitOrder = 5,
            ExportDataOnly = 6,
            ExportDataOnlyJumpSeat = 7,
            ExportImagesAlpha = 8,
            ExportImagesShotOrder = 9,
            ExportForBluePrint = 10,
        }
    }
}
