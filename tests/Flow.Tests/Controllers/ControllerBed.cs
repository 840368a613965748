using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Flow.Controller;
using Flow.Controller.Project;
using Flow.Designer;
using Flow.Lib;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Schema;
using Flow.View;
using StructureMap;

namespace Flow.Tests.Controllers
{
	/// <summary>
	/// The program's controllers as App.OnStartup builds them, short of the window and the
	/// activation check: the container's registrations, the controller over the test run's master
	/// database, the application panel joined to it and what FlowController.Main sets up for the
	/// screens (the scan controller, the custom settings).
	/// </summary>
	public static class ControllerBed
	{
		public class NotificationRecorder : IShowsNotificationProgress
		{
			public readonly List<string> Messages = new List<string>();

			public void ShowNotification(NotificationProgressInfo info)
			{
				Messages.Add(info.Message);
			}

			public void UpdateNotification(NotificationProgressInfo info)
			{
				Messages.Add(info.Message);
			}
		}

		/// <summary>
		/// What the program showed in its notification area since the last Start.
		/// </summary>
		public static NotificationRecorder Notifications { get; private set; }

		public static FlowController Start()
		{
			WpfStandIns.Register();
			// The program's background workers (BackgroundWorker) report to the context they start
			// on; xunit's would wait for workers that run as long as the program.
			SynchronizationContext.SetSynchronizationContext(null);
			WpfStandIns.AnswerDialogs(null);
			// The test run's master database, installed as a first start installs it.
			FlowMasterDataContext master = SchemaBed.Master;
			ConfigRepository configRepository = new ConfigRepository();
			ApplicationPanel applicationPanel = new ApplicationPanel();
			ObjectFactory.Initialize(x => x.AddRegistry<DesignerRegistry>());
			ObjectFactory.Inject<ConfigRepository>(configRepository);
			// The panel shows notifications through Dispatcher.Invoke(Action), an overload Mono's
			// WindowsBase lacks; a recorder takes its place.
			Notifications = new NotificationRecorder();
			ObjectFactory.Inject<IShowsNotificationProgress>(Notifications);
			DbVersionManager.CopyNewInstallFlowMaster(Path.Combine(FlowContext.FlowConfigDirPath, "FlowMaster.sdf"));
			FlowController flowController = new FlowController(configRepository);
			ObjectFactory.Inject<FlowController>(flowController);
			flowController.FlowSessionID = Guid.NewGuid().ToString("N");
			// What Main joins and reads, around its activation check.
			flowController.ApplicationPanel = applicationPanel;
			applicationPanel.FlowController = flowController;
			flowController.ScanController = new ScanController { FlowController = flowController };
			flowController.ProjectController.LoadCustomSettings();
			return flowController;
		}

		/// <summary>
		/// The project as the controller's own master context holds it.
		/// </summary>
		public static FlowProject Find(FlowController flowController, FlowProject project)
		{
			return flowController.ProjectController.FlowMasterDataContext.FlowProjects.Single(p => p.FlowProjectGuid == project.FlowProjectGuid);
		}

		/// <summary>
		/// Opens the project as ProjectController.Load leaves it (synched, connected, subjects read)
		/// and makes it the current one. Load itself cannot run here: it hands a step to the panel's
		/// Dispatcher.Invoke, which under Mono never returns.
		/// </summary>
		public static FlowProject Open(FlowController flowController, FlowProject project)
		{
			SchemaBed.Load(project, flowController.ProjectController.FlowMasterDataContext);
			typeof(ProjectController).GetProperty("CurrentFlowProject").SetValue(flowController.ProjectController, project);
			return project;
		}
	}
}
