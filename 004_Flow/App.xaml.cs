using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Flow.Controller;
using Flow.Controller.Exceptions;
using Flow.Designer;
using Flow.Lib;
using Flow.Lib.Exceptions;
using Flow.Schema;
using Flow.View;
using Flow.View.Dialogs;
using NLog;
using StructureMap;

namespace Flow
{
    /// <summary>
    /// The program's start: the container, the controller and its databases, the error handler,
    /// the window with the ApplicationPanel, the start-up password, then FlowController.Main (the
    /// activation check and the background work) and the project screen. On exit the background
    /// workers are told to stop.
    /// </summary>
    public partial class App : Application
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowController flowController;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            logger.Info("Flow {0} starting", FlowContext.GetFlowVersion());

            ConfigRepository configRepository = new ConfigRepository();
            ApplicationPanel applicationPanel = new ApplicationPanel();
            ObjectFactory.Initialize(x =>
            {
                x.AddRegistry<DesignerRegistry>();
            });
            ObjectFactory.Inject<ConfigRepository>(configRepository);
            ObjectFactory.Inject<IShowsNotificationProgress>(applicationPanel);

            // The installed databases must exist before the controller seeds the master from them.
            DbVersionManager.CopyNewInstallFlowMaster(Path.Combine(FlowContext.FlowConfigDirPath, "FlowMaster.sdf"));
            flowController = new FlowController(configRepository);
            ObjectFactory.Inject<FlowController>(flowController);
            flowController.UpdateDatabase(flowController.FlowMasterFile);
            flowController.FlowStartTime = DateTime.Now;
            flowController.FlowSessionID = Guid.NewGuid().ToString("N");

            ObjectFactory.Inject<IExceptionHandler>(new ExceptionController());

            if (!string.IsNullOrEmpty(flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.FlowStartupPassword)
                && new LoginCheck(flowController.ProjectController.FlowMasterDataContext).ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            MainWindow window = new MainWindow(applicationPanel);
            MainWindow = window;
            window.Closing += MainWindow_Closing;
            window.Show();

            // A start without a valid activation ends here: Main shuts the program down.
            if (!flowController.Main(applicationPanel))
                return;

            ShutdownMode = ShutdownMode.OnMainWindowClose;
            flowController.Project();
        }

        /// <summary>
        /// Keeps the Capture screen's layout and sends a changed network project back to its
        /// folder, as F7 does.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (flowController.CaptureController != null && flowController.CaptureController.SaveLayoutOnClose
                && flowController.CaptureController.CaptureDockPanel != null)
            {
                flowController.CaptureController.CaptureDockPanel.DockMgr.SaveLayout(Path.Combine(FlowContext.FlowConfigDirPath, "DockSettings.xml"));
            }
            var project = flowController.ProjectController.CurrentFlowProject;
            if (project != null && project.FlowProjectDataContext.UpdateNetworkProject)
            {
                project.FlowProjectDataContext.UpdateNetworkProject = false;
                flowController.ProjectController.UpdateNetworkParent();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (flowController != null)
            {
                if (flowController.AutoSYDEVEXSync != null)
                    flowController.AutoSYDEVEXSync.Stop();
                if (flowController.AutoLTSync != null)
                    flowController.AutoLTSync.Stop();
                if (flowController.FlowServerCrawler != null)
                    flowController.FlowServerCrawler.Stop();
            }
            logger.Info("Flow closed");
            base.OnExit(e);
        }
    }
}
