using Flow.Schema.LinqModel.DataContext;
using Flow.View.Project.Base;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flow.View.Project
{
	/// <summary>
	/// The project list of the Project screen: the projects of the master database, narrowed to
	/// one studio when one is chosen, from which a project is opened, its preferences edited, or
	/// it is exported, archived or deleted.
	/// </summary>
	public partial class ViewProjectsPanel : ProjectPanelBase
	{
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		public ViewProjectsPanel()
		{
			this.InitializeComponent();
		}

		protected override void OnSetFlowController()
		{
			this.DataContext = ProjectController;
			cmbStudioFilter.SelectionChanged -= cmbStudioFilter_SelectionChanged;
			cmbStudioFilter.SelectedValuePath = "Organization";
			cmbStudioFilter.ItemsSource = FlowMasterDataContext.StudioFilterList;
			cmbStudioFilter.SelectedIndex = 0;
			cmbStudioFilter.SelectionChanged += cmbStudioFilter_SelectionChanged;
		}

		/// <summary>
		/// Reads the projects again from the master database, so projects created, imported or
		/// deleted since the last showing are listed as they are now, and selects the current one.
		/// </summary>
		public void RefreshBindings()
		{
			Organization studio = cmbStudioFilter.SelectedValue as Organization;
			FlowMasterDataContext.FilteredFlowProjectList = FlowMasterDataContext.FlowProjects.ToList()
				.Where(p => studio == null || p.StudioID == studio.OrganizationID)
				.OrderBy(p => p.FlowProjectName).ToList();
			lstProjects.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
			lstProjects.SelectedItem = CurrentFlowProject;
		}

		private FlowProject SelectedProject
		{
			get { return lstProjects.SelectedItem as FlowProject; }
		}

		private void cmbStudioFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			RefreshBindings();
		}

		private void lstProjects_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			OpenSelectedProject();
		}

		private void btnOpenProject_Click(object sender, RoutedEventArgs e)
		{
			OpenSelectedProject();
		}

		private void OpenSelectedProject()
		{
			if (SelectedProject == null)
				return;
			logger.Info("Opening project from the project list: name='{0}'", SelectedProject.FlowProjectName);
			ProjectController.Load(SelectedProject);
		}

		private void btnEditProject_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedProject == null)
				return;
			ProjectController.EditProjectPreferences(SelectedProject);
		}

		private void btnExportProject_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedProject == null)
				return;
			ProjectController.ExportProject(SelectedProject, false, "");
		}

		private void btnArchiveProject_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedProject == null)
				return;
			logger.Info("Archiving project from the project list: name='{0}'", SelectedProject.FlowProjectName);
			ProjectController.ArchiveDeleteProject(SelectedProject);
		}

		private void btnDeleteProject_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedProject == null)
				return;
			ProjectController.DeleteProject(SelectedProject, "Do You Really Want To Delete This Project?", true, false);
			RefreshBindings();
		}
	}
}
