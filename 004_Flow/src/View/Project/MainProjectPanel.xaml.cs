/*
 * Runs the main project screen: a sidebar of buttons whose clicks either hand work to the project
 * controller or swap sub-panels into one shared content area through a MultipleSubPanelManager.
 * Each Show method asks the manager for a panel of a given type keyed to a sidebar button (or to
 * another key), then gives it the flow controller, a data context or defaults, and refreshes its
 * bindings. Whenever the manager reports a shown panel, this class copies its own flow controller
 * onto it and reapplies the preference-driven visibility and permission locks on the sidebar.
 * Setting the flow controller registers this panel with the project controller and opens the
 * project list. On load it logs any broken link in the preference chain, records the running
 * version when online, and opens the server panel on server installs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

using Flow.Controller.WorkFlow;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.View.Dialogs;
using Flow.Lib.Net;
using Flow.Lib.Persister;
using Flow.View.Project.Base;
using Flow.UI.Controller.Order;

using DataContext = Flow.Schema.LinqModel.DataContext;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.View.Project {
    /// <summary>Interaction logic for MainProjectPanel.xaml</summary>
    public partial class MainProjectPanel : ProjectPanelBase {
        /// <summary>
        /// Shared by all instances; the Loaded handler uses it to report which link of the
        /// controller and preference chain is null, and to report a failed read of the ping URL.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        #region Properties
        // SubPanelManager
        protected MultipleSubPanelManager SubPanelManager { get; set; }
        /// <summary>
        /// Filled in the constructor with the five project and template buttons, then passed to the
        /// sub-panel manager as it is created.
        /// </summary>
        protected List<Button> SidebarButtons = new List<Button>();
        #endregion Properties

        #region Init
        public MainProjectPanel() {
            // This must run first: the button fields and uxContentPanel stay null until the XAML
            // has built them, so adding them to the list earlier would store nulls.
            this.InitializeComponent();

            // Add all buttons to a list
            SidebarButtons.Add(this.btnViewProjects);
            SidebarButtons.Add(this.btnCreateNewProject);
            SidebarButtons.Add(this.btnViewProjectTemplates);
            SidebarButtons.Add(this.btnCreateNewProjectTemplate);
            SidebarButtons.Add(this.btnImportProject);

            // Create SubPanelManager
            SubPanelManager = new MultipleSubPanelManager(SidebarButtons, this.uxContentPanel);
            // Attached once here, so the handler runs for every panel shown later through the
            // manager, whichever Show method or click caused it.
            SubPanelManager.PanelShown += new EventHandler<EventArgs<UIElement>>(SubPanelManager_PanelShown);
        }

        /// <summary>
        /// The cast means every panel shown through the manager must derive from ProjectPanelBase,
        /// or an InvalidCastException is thrown. The preference and permission checks rerun on
        /// every show, so a changed preference takes effect the next time any panel appears.
        /// </summary>
        private void SubPanelManager_PanelShown(object sender, EventArgs<UIElement> e) {
            ProjectPanelBase ppb = (ProjectPanelBase)e.Data;

            // The comparison skips the assignment when the panel already holds this same
            // controller.
            if (ppb.FlowController != this.FlowController) {
                ppb.FlowController = this.FlowController;
            }

            // Show the Flow Server button
            if (this.FlowMasterDataContext.PreferenceManager.Application.IsFlowServer) {
                // No branch here sets it back to hidden, so once a server preference shows this
                // panel it stays visible for the life of the control.
                FlowServerPanel.Visibility = Visibility.Visible;
            }

            // Show the Remote Image Service
            if (this.FlowMasterDataContext.PreferenceManager.Application.EnableRemoteImageService) {
                RemoteImageService.Visibility = Visibility.Visible;
            } else {
                RemoteImageService.Visibility = Visibility.Collapsed;
            }

            if (FlowController.allowLTProjectCreate) {
                pnlAddLTProject.Visibility = Visibility.Visible;
            } else {
                pnlAddLTProject.Visibility = Visibility.Collapsed;
            }

            // Each permission maps to a pair of settings: denied means a disabled button with its
            // lock image Visible; granted means an enabled button with the lock Hidden, which
            // keeps its layout space instead of collapsing it.
            if (this.FlowMasterDataContext.PreferenceManager.Permissions.CanCreateNewProjects == false) {
                this.btnCreateNewProject.IsEnabled = false;
                this.imgCreateNewProjectLock.Visibility = Visibility.Visible;
            } else {
                this.btnCreateNewProject.IsEnabled = true;
                this.imgCreateNewProjectLock.Visibility = Visibility.Hidden;
            }

            if (this.FlowMasterDataContext.PreferenceManager.Permissions.CanImportMergeProjects == false) {
                this.btnImportProject.IsEnabled = false;
                this.imgImportProjectLock.Visibility = Visibility.Visible;
            } else {
                this.btnImportProject.IsEnabled = true;
                this.imgImportProjectLock.Visibility = Visibility.Hidden;
            }

            if (this.FlowMasterDataContext.PreferenceManager.Permissions.CanViewProjectTemplates == false) {
                this.btnViewProjectTemplates.IsEnabled = false;
                this.imgViewProjectTemplatesLock.Visibility = Visibility.Visible;
            } else {
                this.btnViewProjectTemplates.IsEnabled = true;
                this.imgViewProjectTemplatesLock.Visibility = Visibility.Hidden;
            }

            if (this.FlowMasterDataContext.PreferenceManager.Permissions.CanAddEditDeleteProjectTemplates == false) {
                this.btnCreateNewProjectTemplate.IsEnabled = false;
                this.imgCreateProjectTemplatesLock.Visibility = Visibility.Visible;
            } else {
                this.btnCreateNewProjectTemplate.IsEnabled = true;
                this.imgCreateProjectTemplatesLock.Visibility = Visibility.Hidden;
            }   
        }

        /// <summary>
        /// Runs when the flow controller is assigned. Registering this panel first lets the project
        /// controller call back into the Show methods, and the project list then becomes the first
        /// panel shown.
        /// </summary>
        protected override void OnSetFlowController() {
            this.ProjectController.MainProjectPanel = this;
            this.ShowViewProjectsPanel();
        }
        #endregion Init

        #region Load Panel Buttons
        private void btnViewProjects_Click(object sender, RoutedEventArgs e) {
            this.ShowViewProjectsPanel();
        }
        private void btnCreateNewProject_Click(object sender, RoutedEventArgs e) {
            this.ProjectController.CreateNewProject();
        }
        /// <summary>
        /// SYDEVEX import is only for users with automatic SYDEVEX sync; other users get an OK-only
        /// message and nothing is added.
        /// </summary>
        private void btnAddSYDEVEXProject_Click(object sender, RoutedEventArgs e) {

            // Is this for SYDEVEX Match?
            if (!this.FlowController.doAutoSYDEVEXSync) {
                FlowMessageBox fmb = new FlowMessageBox("Import SYDEVEX Project", "Sorry, this is only available for SYDEVEX Match users.\nIf you are a SYDEVEX Match user, just login to SYDEVEX from Flow.");
                fmb.CancelButtonVisible = false;
                fmb.ShowDialog();
                return;
            }

            this.ProjectController.AddSYDEVEXProject();
        }
        private void btnSearchAllTheProjects_Click(object sender, RoutedEventArgs e) {
            this.ProjectController.OpenSearchAllProjects();
        }
        private void btnImportProject_Click(object sender, RoutedEventArgs e) {
            this.ProjectController.ImportProject("");
        }
        private void btnViewProjectTemplates_Click(object sender, RoutedEventArgs e) {
            this.ShowViewProjectTemplatesPanel();
        }
        private void btnCreateNewProjectTemplate_Click(object sender, RoutedEventArgs e) {
            this.ProjectController.CreateNewProjectTemplate();
        }

        // Flow Catalogs
        private void btnViewFlowCatalogs_Click(object sender, RoutedEventArgs e) {
            this.ShowViewFlowCatalogsPanel();
        }
        private void btnCreateNewFlowCatalog_Click(object sender, RoutedEventArgs e) {
            this.ProjectController.CreateNewFlowCatalog();
        }

        // Import NordaTia Product Catalogs
        private void btnImportNordaTiaCatalogs_Click(object sender, RoutedEventArgs e) {
            this.ProjectController.ImportNordaTiaCatalogs();
        }
        #endregion Load Panel Buttons

        #region Show Panels
        #region Show Panels to Work with Projects
        /// <summary>
        /// The panel is keyed to the project list button, and its bindings are refreshed on every
        /// call, so returning to the list reloads it. The instance is returned so callers can work
        /// with it further.
        /// </summary>
        public ViewProjectsPanel ShowViewProjectsPanel() {
            ViewProjectsPanel viewProjectsPanel =
                this.SubPanelManager.ShowPanel<ViewProjectsPanel>(this.btnViewProjects);


            viewProjectsPanel.RefreshBindings();
            return viewProjectsPanel;
        }
        public void ShowNewProjectPanel() {
            // Removing the panel first makes the following ShowPanel build a new NewProjectPanel,
            // so each new project starts without the entries from the last one.
            this.SubPanelManager.KillPanel<NewProjectPanel>(this.btnCreateNewProject);
            NewProjectPanel newProjectPanel =
                this.SubPanelManager.ShowPanel<NewProjectPanel>(this.btnCreateNewProject);

            newProjectPanel.RefreshBindings();
        }
        public void ShowAddSYDEVEXProjectPanel() {
            // This removes the NewProjectPanel keyed to the SYDEVEX button, not the SYDEVEX panel
            // itself, so an AddSYDEVEXProjectPanel already shown is reused.
            this.SubPanelManager.KillPanel<NewProjectPanel>(this.btnAddSYDEVEXProject);
            AddSYDEVEXProjectPanel addSydevexProjectPanel =
                this.SubPanelManager.ShowPanel<AddSYDEVEXProjectPanel>(this.btnAddSYDEVEXProject);

            addSydevexProjectPanel.RefreshBindings();
        }
        public void ShowAddLTProjectPanel() {
            // Like the SYDEVEX case, this removes only a NewProjectPanel keyed to the LT button,
            // so an AddLTProjectPanel already shown is reused and just has its bindings refreshed.
            this.SubPanelManager.KillPanel<NewProjectPanel>(this.btnAddLTProject);
            AddLTProjectPanel addLTProjectPanel =
                this.SubPanelManager.ShowPanel<AddLTProjectPanel>(this.btnAddLTProject);

            addLTProjectPanel.RefreshBindings();
        }
        /// <summary>
        /// The data context is assigned only while it is null. The first show binds the flow
        /// controller, and later shows keep whatever context the panel already has.
        /// </summary>
        public FlowServerPanel ShowFlowServerPanel() {
            FlowServerPanel flowServerPanel =
                this.SubPanelManager.ShowPanel<FlowServerPanel>(this.btnFlowServerPanel);

            if (flowServerPanel.DataContext == null) {
                flowServerPanel.DataContext = this.FlowController;
            }

            return flowServerPanel;
        }

        public void ShowBluePrintManager() {
            // This removes the NewProjectPanel keyed to the search button. The blueprint panel
            // itself is keyed to btnBluePrint, so an existing one is reused.
            this.SubPanelManager.KillPanel<NewProjectPanel>(this.btnSearchAllTheProjects);
            BluePrintManagerPanel bluePrintManager = this.SubPanelManager.ShowPanel<BluePrintManagerPanel>(this.btnBluePrint);
            bluePrintManager.RefreshBindings();
        }

        public void ShowSearchAllProjects() {
            this.SubPanelManager.KillPanel<NewProjectPanel>(this.btnSearchAllTheProjects);
            SearchAllProjectsPanel searchAllProjectsPanel =
                this.SubPanelManager.ShowPanel<SearchAllProjectsPanel>(this.btnSearchAllTheProjects);

            searchAllProjectsPanel.RefreshBindings();
        }
        public void ShowEditProjectPanel() {
            // A null key ties this panel to no sidebar button. The flow controller is reassigned
            // whenever it differs. The data context is always replaced with the project
            // controller, so bindings follow the project the controller currently holds.
            EditProjectPanel editProjectPanel = this.SubPanelManager.ShowPanel<EditProjectPanel>(null);
            if (editProjectPanel.FlowController == null || editProjectPanel.FlowController != this.FlowController) {
                editProjectPanel.FlowController = this.FlowController;
            }
            editProjectPanel.DataContext = this.ProjectController;

            // Project General Panel
            editProjectPanel.uxProjectGeneralPanel.FlowController = this.FlowController;
            // Each child panel is given the same flow controller before its bindings refresh. The
            // events panel only gets the controller and no refresh.
            editProjectPanel.uxProjectGeneralPanel.RefreshBindings();

            // Image Options Panel
            editProjectPanel.uxProjectImageOptionsPanel.FlowController = this.FlowController;
            editProjectPanel.uxProjectImageOptionsPanel.RefreshBindings();

            // Events Panel
            editProjectPanel.uxEventTriggersPanel.FlowController = this.FlowController;
        }
        /// <summary>
        /// Import and export share one ProjectImportPanel keyed to the import button. The export
        /// path is cleared on every show, so a path chosen earlier does not carry over into the
        /// next import.
        /// </summary>
        public void ShowProjectImportPanel(String tabName = "") {
            ProjectImportPanel projectEditPanel = this.SubPanelManager.ShowPanel<ProjectImportPanel>(this.btnImportProject);
            projectEditPanel.SelectedImageMatchExportPath = "";
            projectEditPanel.showImport(tabName); // default to "Import" tab
        }
        public void ShowProjectExportPanel(FlowProject fp, bool forUpload, String tabName = "") {
            ProjectImportPanel projectEditPanel = this.SubPanelManager.ShowPanel<ProjectImportPanel>(this.btnImportProject);
            projectEditPanel.SelectedImageMatchExportPath = "";
            // The default project is set before showExport, so the export view can use it as soon
            // as it opens. forUpload and tabName are passed on unchanged.
            projectEditPanel.DefaultProject = fp;
            projectEditPanel.showExport(forUpload, tabName); // default to "Export" tab
        }
        public OrderPanel OrderPanel { get; set; }
        public void ShowOrderPanel(FlowProject fp) {
            // The order panel is also keyed to the import button, and it is stored in a property
            // so other code can reach the live instance. Its steps run in a fixed order: default
            // project, showOrder, ApplyDefaults, then LoadAgain.
            this.OrderPanel = this.SubPanelManager.ShowPanel<OrderPanel>(this.btnImportProject);
            this.OrderPanel.DefaultProject = fp;
            this.OrderPanel.showOrder();
            this.OrderPanel.ApplyDefaults();
            this.OrderPanel.LoadAgain();
        }
        public void ShowOnlineOrderPanel(FlowProject fp) {

            // Can the user see Online Orders, but not have a project?
            if (fp != null) {
                // Yep, so show Online Orders for the project
                this.ShowOnlineGallerySummaryPanel(1);
            } else {
                // Nop they cant, so show Online Gallery.
                this.ShowOnlineGallerySummaryPanel(0);
            }
            
        }
        /// <summary>
        /// This resolves to the private int overload below with tab index 1, which binds only the
        /// flow controller.
        /// </summary>
        public void ShowOnlineOrdersPanel(FlowProject fp) {
            this.ShowOnlineOrdersPanel(1); // default to orders tab
        }
        /// <summary>
        /// This calls the private int overload with tab 0. That overload binds the panel to
        /// CurrentFlowProject rather than to the argument.
        /// </summary>
        public void ShowRemoteImageServiceStatus(FlowProject fp) {
            this.ShowRemoteImageServiceStatus(0); // default to "Status" tab
        }
        /// <summary>
        /// This calls the private parameterless overload, which binds the panel to
        /// CurrentFlowProject.
        /// </summary>
        public void ShowSYDEVEXPanel(FlowProject fp) {
            this.ShowSYDEVEXPanel();
        }
        public void ShowProjectImportPanel(FlowProject flowProject, bool forUpload) {
            ProjectImportPanel projectEditPanel = this.SubPanelManager.ShowPanel<ProjectImportPanel>(this.btnImportProject);
            projectEditPanel.SelectedImageMatchExportPath = "";
        }
        #endregion Show Panels to Work with Projects

        #region Show Panels to Work with Project Templates
        /// <summary>
        /// Unlike the project list, this panel is shown without a binding refresh.
        /// </summary>
        public void ShowViewProjectTemplatesPanel() {
            ViewProjectTemplatesPanel viewProjectTemplatesPanel =
                    this.SubPanelManager.ShowPanel<ViewProjectTemplatesPanel>(this.btnViewProjectTemplates);
        }
        public void ShowEditProjectTemplatePanel() {
            EditProjectTemplatePanel editProjectTemplatePanel =
                this.SubPanelManager.ShowPanel<EditProjectTemplatePanel>(this.btnCreateNewProjectTemplate);
            // The event triggers bind to the controller's CurrentProjectTemplate, so the
            // controller must have set that template before calling. The image options then reload
            // their defaults.
            editProjectTemplatePanel.uxEventTriggersPanel.DataContext = this.ProjectController.CurrentProjectTemplate;
            editProjectTemplatePanel.uxImageOptionsPanel.UpdateDefaults();
        }
        public void ShowEditProjectTemplatePanel(DataContext.ProjectTemplate projectTemplate) {
            // The template is stored on the controller before the panel is shown, so the panel can
            // read it. This overload does not rebind the event triggers or reload image defaults
            // the way the parameterless one does.
            this.ProjectController.CurrentProjectTemplate = projectTemplate;
            EditProjectTemplatePanel editProjectTemplatePanel =
                this.SubPanelManager.ShowPanel<EditProjectTemplatePanel>(this.btnCreateNewProjectTemplate);
        }
        #endregion Show Panels to Work with Project Templates

        #region Show Panels to Work with Flow Catalogs
        public void ShowViewFlowCatalogsPanel() {
            ViewFlowCatalogsPanel viewProjectTemplatesPanel =
                    this.SubPanelManager.ShowPanel<ViewFlowCatalogsPanel>(this.btnViewFlowCatalogs);
        }
        /// <summary>
        /// The value returned by Catalog() is not used here. The NordaTia method below uses that
        /// same call to reach a document pane.
        /// </summary>
        internal void ShowFlowCatalogEditor() {
            FlowController.Catalog();
        }
        #endregion Show Panels to Work with Flow Catalogs

        #region Show Panels to Work NordaTia Product Catalogs
        internal void ShowImportNordaTiaCatalogs() {
            // This walks from the Catalog() result through its dock panel to the NordaTia document
            // and makes that document the active one.
            FlowController.Catalog().CatalogDockPanel.NordaTiaCatalogDocumentContent.SetAsActive();
        }
        #endregion Show Panels to Work NordaTia Product Catalogs
        #endregion Show Panels


        // Online Gallery Summary
        private void btnOpenOnlineGallerySummary_Click(object sender, RoutedEventArgs e) {
            this.ShowOnlineGallerySummaryPanel(0); // default to "online gallery summary" tab
        }

        // Online Gallery

        private OnlineGallerySummaryPanel ShowOnlineGallerySummaryPanel(int defaultTab){
            // A new Button is created as the key on each call, so this panel is tied to no sidebar
            // button. After it is wired, the requested tab index gets focus.
            OnlineGallerySummaryPanel onlineGallerySummaryPanel =
                this.SubPanelManager.ShowPanel<OnlineGallerySummaryPanel>(new Button());
            onlineGallerySummaryPanel.FlowController = this.FlowController; // magic!  this hooks up the panel to FlowController events and commands
            onlineGallerySummaryPanel.setTabFocus(defaultTab);

            return onlineGallerySummaryPanel;
        }

        // Online Orders

        public OnlineOrdersPanel OnlineOrdersPanel { get; set; }
        /// <summary>
        /// The shown instance is kept in OnlineOrdersPanel so other code can reach it. defaultTab
        /// is not read in this method.
        /// </summary>
        private OnlineOrdersPanel ShowOnlineOrdersPanel(int defaultTab) {
            this.OnlineOrdersPanel =
                this.SubPanelManager.ShowPanel<OnlineOrdersPanel>(new Button());
            this.OnlineOrdersPanel.FlowController = this.FlowController;

            return this.OnlineOrdersPanel;
        }

        // RIS

        private RemoteImageServicePanel ShowRemoteImageServiceStatus(int defaultTab) {
            RemoteImageServicePanel remoteImageServicePanel =
                this.SubPanelManager.ShowPanel<RemoteImageServicePanel>(this.btnOpenRemoteImageService);

            remoteImageServicePanel.FlowController = this.FlowController; // magic!  this hooks up the panel to FlowController events and commands
            // The panel binds to the current project of this panel, not to a project argument. The
            // tab index is applied last, after the controller and context are in place.
            remoteImageServicePanel.DataContext = this.CurrentFlowProject;
            remoteImageServicePanel.setTabFocus(defaultTab);

            return remoteImageServicePanel;
        }

        // SYDEVEX
        private SYDEVEX ShowSYDEVEXPanel() {
            // The key is btnFakeButton rather than a visible sidebar entry.
            SYDEVEX sydevexPanel =
                this.SubPanelManager.ShowPanel<SYDEVEX>(this.btnFakeButton);

            sydevexPanel.FlowController = this.FlowController; // magic!  this hooks up the panel to FlowController events and commands
            sydevexPanel.DataContext = this.CurrentFlowProject;

            return sydevexPanel;
        }


        /// <summary>
        /// These checks only log the first null link, from the outermost object inward. None of
        /// them returns, so the method carries on afterwards.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e) {
            if (FlowController == null) {
                logger.Error("FlowController is null");
            } else if (FlowController.ProjectController == null) {
                logger.Error("FlowController ProjectController is null");
            } else if (FlowController.ProjectController.FlowMasterDataContext == null) {
                logger.Error("FlowController.ProjectController.FlowMasterDataContext is null");
            } else if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager == null) {
                logger.Error("FlowController.ProjectController.FlowMasterDataContext.PreferenceManager is null");
            } else if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application == null) {
                logger.Error("this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application is null");
            }

            //
            // check for updates
            //
            String url = null;
            // Reading the ping URL walks the whole preference chain, so a missing link throws
            // here; the catch leaves no URL to ping, and the general check alone decides.
            try {
                // If the read fails, url stays null. Connectivity then rests on the general
                // internet check, and the URL is passed to PingServer as is.
                url = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.PingTestURL;
            } catch (Exception ex) {
                logger.Error($"Cant get pingTestURL: {ex.StackTrace}");
            }

            // Either test passing counts as online: the general connectivity check is tried first,
            // and the ping to the preference URL is tried only if it fails.
            if (Emailer.CheckForInternetConnection() || Emailer.PingServer(url)) {
                if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.IsNotBasic) { 
                    //Check for upgrades to Flow
                    if (this.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastCurrentVersion == "" || 
                        this.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastCurrentVersion != FlowContext.GetFlowVersion()) {
                        // The running version is stored and saved when the stored value is empty
                        // or differs. For example, an empty stored value is replaced and
                        // SavePreferences runs. A matching value leaves preferences untouched and
                        // skips the save.
                        this.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastCurrentVersion = FlowContext.GetFlowVersion();
                        this.ProjectController.FlowMasterDataContext.SavePreferences();
                    }
                }
            }

            // On server installs the server panel opens on load, keyed to this panel itself, the
            // same way the server button click shows it.
            if (this.ProjectController.FlowMasterDataContext.PreferenceManager.Application.IsFlowServer) {
                // Show the Flow Server button
                FlowServerPanel flowServerPanel = this.SubPanelManager.ShowPanel<FlowServerPanel>(this);
                if (flowServerPanel.DataContext == null) {
                    flowServerPanel.DataContext = this.FlowController;
                }
            }
        }

        private void btnFlowChangesWebPage_Click(object sender, RoutedEventArgs e) {
            // Unlike the Loaded handler, this read is not wrapped in a try, so a null link in the
            // preference chain throws here.
            String url = this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.PingTestURL;
            if (Emailer.CheckForInternetConnection() || Emailer.PingServer(url)) {

                // show the Change Log
                FlowChangeLogPanel changeLogPanel = this.SubPanelManager.ShowPanel<FlowChangeLogPanel>(this);
                // The change log binds to this panel rather than to the flow controller, and only
                // the first time it is shown.
                if (changeLogPanel.DataContext == null) {
                    changeLogPanel.DataContext = this;
                }
            } else {
                FlowMessageBox fmb = new FlowMessageBox("Not Connected", "You need to be connected to the Internet to see the change log");
                fmb.CancelButtonVisible = false;
                fmb.ShowDialog();
            }
        }

        private void btnFlowServerPanel_Click(object sender, RoutedEventArgs e) {
            // Show the Flow Server Panel
            FlowServerPanel flowServerPanel = this.SubPanelManager.ShowPanel<FlowServerPanel>(this);
            if (flowServerPanel.DataContext == null) {
                flowServerPanel.DataContext = this.FlowController;
            }
        
        }
        private void btnLabUploadStatusPanel_Click(object sender, RoutedEventArgs e) {
            this.ShowLabUploadStatusPanel();
        }
        /// <summary>
        /// Both the data context and the lab order uploader are assigned only while null. Later
        /// calls reuse the values from the first show, even if the flow controller's uploader
        /// changes.
        /// </summary>
        internal void ShowLabUploadStatusPanel() {
            // Show the Lab Uploader
            LabUploadStatusPanel labUploadStatusPanel = this.SubPanelManager.ShowPanel<LabUploadStatusPanel>(this);
            if (labUploadStatusPanel.DataContext == null) {
                labUploadStatusPanel.DataContext = this.FlowController;
            }
            if (labUploadStatusPanel.LabOrderUploader == null) {
                labUploadStatusPanel.LabOrderUploader = this.FlowController.LabOrderUploader;
            }
        }

        private void btnOpenRemoteImageService_Click(object sender, RoutedEventArgs e) {

        }

        private void btnBluePrint_Click(object sender, RoutedEventArgs e) {
            this.ProjectController.OpenBluePrintManager();
        }

        private void btnAddLTProject_Click(object sender, RoutedEventArgs e) {
            this.ProjectController.AddLTProject();
        }
    }
}
