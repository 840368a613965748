using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Flow.Controller.Project;
using Flow.View.Dialogs;
using Flow.View.Project.Base;
using NLog;

namespace Flow.Controller.WorkFlow
{
    /// <summary>
    /// The open project in SYDEVEX: its SYDEVEX web pages, the auto upload switch
    /// (ProjectController.AutoSYDEVEXIsOn, which the background sync follows), sign-in, linking the
    /// project to an existing SYDEVEX project by ID, and the upload status.
    /// </summary>
    public partial class SYDEVEX : ProjectPanelBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public SYDEVEX()
        {
            InitializeComponent();
        }

        protected override void OnSetFlowController()
        {
            chkAutoSync.SetBinding(CheckBox.IsCheckedProperty, new Binding("AutoSYDEVEXIsOn") { Source = ProjectController, Mode = BindingMode.TwoWay });
            txtAutoSyncStatus.SetBinding(TextBlock.TextProperty, new Binding("AutoSYDEVEXStatus") { Source = ProjectController });
            sydevexIo.FlowController = FlowController;
        }

        /// <summary>
        /// Switching auto upload on signs in first when there is no SYDEVEX session, and starts the
        /// background sync if it is not running; without a session it switches off again.
        /// </summary>
        private void chkAutoSync_Checked(object sender, RoutedEventArgs e)
        {
            FlowController.startSYDEVEXController();
            if (FlowController.PLICAPIController == null)
            {
                ProjectController.AutoSYDEVEXIsOn = false;
                return;
            }
            if (FlowController.AutoSYDEVEXSync == null)
                FlowController.AutoSYDEVEXSync = new AutoSYDEVEXSync(FlowController, FlowController.ApplicationPanel.Dispatcher);
            FlowController.AutoSYDEVEXSync.Begin();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (SydevexController.Login(CurrentFlowProject, FlowController, Window.GetWindow(this)))
            {
                FlowController.PLICAPIController = new PLICAPIController(FlowMasterDataContext.PreferenceManager.Application.SydevexToken, ProjectController.CustomSettings.SydevexApiRoot, FlowController);
            }
        }

        private void btnLinkProject_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentFlowProject == null)
                return;
            SydevexAddProjectID dlg = new SydevexAddProjectID(FlowController);
            dlg.Owner = Window.GetWindow(this);
            if (dlg.ShowDialog() == true)
            {
                logger.Info("Linked project {0} to SYDEVEX project {1}", CurrentFlowProject.FlowProjectName, CurrentFlowProject.SydevexProjectID);
                DataContext = null;
                DataContext = CurrentFlowProject;
            }
        }

        private void btnUploadStatus_Click(object sender, RoutedEventArgs e)
        {
            SydevexUploadStatsDlg dlg = new SydevexUploadStatsDlg(ProjectController);
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }
    }
}
