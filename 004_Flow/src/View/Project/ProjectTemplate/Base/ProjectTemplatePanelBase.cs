/*
 * Base class for panels that edit a project template through a ProjectController. Assigning the
 * controller subscribes to its PropertyChanged event and calls OnCurrentProjectTemplateChanged
 * once. It then copies the controller's data context and makes the controller the WPF DataContext
 * for bindings. Each later CurrentProjectTemplate change notification calls the hook again, so
 * subclasses rebuild their view by overriding it.
 */
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using System.ComponentModel;
using System.Windows.Controls;

namespace Flow.View.Project.ProjectTemplate.Base
{
	public class ProjectTemplatePanelBase : UserControl
	{
		private ProjectController _projectController;
		internal ProjectController ProjectController 
		{
			get { return _projectController; }
			set
			{
				_projectController = value;
				_projectController.PropertyChanged += ProjectController_PropertyChanged;
				// The hook runs before FlowMasterDataContext is copied, so an override called from
				// this setter sees the previous FlowMasterDataContext value.
				OnCurrentProjectTemplateChanged();
				FlowMasterDataContext = _projectController.FlowMasterDataContext;
				DataContext = ProjectController;
			}
		}
		
		public FlowMasterDataContext FlowMasterDataContext { get; private set; }

		public Flow.Schema.LinqModel.DataContext.ProjectTemplate CurrentProjectTemplate
		{
			get { 
				if(ProjectController != null)
				{
					return ProjectController.CurrentProjectTemplate;
				}
				return null;
			}
		}


		private void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only CurrentProjectTemplate changes reach the hook; nameof keeps the compared string
			// matching the property name.
			if (e.PropertyName == nameof(ProjectController.CurrentProjectTemplate))
			{
				OnCurrentProjectTemplateChanged();
			}
		}

		protected virtual void OnCurrentProjectTemplateChanged()
		{

		}
	}
}
