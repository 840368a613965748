/*
 * Base class for project-view user controls that hold a FlowController and reach project state
 * through it. Each derived property walks from FlowController to ProjectController to the
 * requested object and returns null as soon as a link is missing. Panels can therefore read these
 * properties safely before a controller is assigned. Assigning a non-null controller calls
 * OnSetFlowController, which subclasses override to load their data.
 */
using Flow.Controller;
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using System.Windows.Controls;

namespace Flow.View.Project.Base
{
	public class ProjectPanelBase : UserControl
	{
		private FlowController _flowController;

		public FlowController FlowController { 
			get { return _flowController; }
			// Assigning null clears the controller without calling the hook, so the derived
			// properties all return null afterwards.
			set{
				_flowController = value;
				if(_flowController != null)
				{
					OnSetFlowController();
				}
			}
		}

		public ProjectController ProjectController 
		{ 
			get { 
				if(_flowController == null)
				{
					return null;
				}
				return _flowController.ProjectController;
			} 
		}

		public FlowMasterDataContext FlowMasterDataContext 
		{
			get
			{
				if (ProjectController == null)
				{
					return null;
				}
				return ProjectController.FlowMasterDataContext;
			}
		}

		public FlowProject CurrentFlowProject
		{
			get { 
				if (ProjectController == null)
				{
					return null; 
				}
				return ProjectController.CurrentFlowProject;
			}
		}

		public FlowProject NewFlowProject
		{
			get
			{
				if (ProjectController == null)
				{
					return null;
				}
				return ProjectController.NewFlowProject;
			}
		}

		public Flow.Schema.LinqModel.DataContext.ProjectTemplate CurrentProjectTemplate
		{
			get
			{
				if (ProjectController == null)
				{
					return null;
				}
				return ProjectController.CurrentProjectTemplate;
			}
		}

		/// <summary>
		/// Runs after the new controller is stored, so an override can already use
		/// ProjectController and the properties that depend on it.
		/// </summary>
		protected virtual void OnSetFlowController() { }
	}
}
