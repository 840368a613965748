/*
 * Shows the master list of project templates and handles opening and deleting them. Once the
 * controller is set, the panel binds to the master context's template list. A double-click hands
 * the chosen template, with the master context attached, to the project controller for editing. A
 * delete asks for confirmation first. It then queues deletion of the template's event triggers,
 * subject fields and image types, removes the template from the list and submits everything in one
 * call.
 */
#region

using System.Windows.Input;
using Flow.Controls.View.RecordDisplay;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using Flow.View.Project.Base;

#endregion

namespace Flow.View.Project
{
	/// <summary>
	///     Interaction logic for this panel object
	/// </summary>
	public partial class ViewProjectTemplatesPanel : ProjectPanelBase
	{
		public ViewProjectTemplatesPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		///     Call this method to let the project specific panel get a chance to respond to the controller being set
		/// </summary>
		protected override void OnSetFlowController()
		{
			//get the data context of the master context
			DataContext = FlowMasterDataContext.ProjectTemplateList;
		}

		private void FlowProjectTemplateRecordDisplay_MouseDoubleClick(object sender,
			MouseButtonEventArgs e)
		{
			var recDisplay = sender as FlowProjectTemplateRecordDisplay;

			if (recDisplay != null)
			{
				var flowProjectTemplate = recDisplay.DataContext as Flow.Schema.LinqModel.DataContext.ProjectTemplate;

				// The template gets a reference to the master context before editing begins.
				flowProjectTemplate.FlowMasterDataContext = FlowMasterDataContext;
				ProjectController.EditProjectTemplate(flowProjectTemplate);
			}
		}

		private void DeleteProjectTemplateInvoked(object sender, EventArgs<Flow.Schema.LinqModel.DataContext.ProjectTemplate> e)
		{
			var result = new FlowMessageBox("Delete Project Template",
							"Are you sure you want to delete this project template?")
				{ CancelButtonVisible = true }.ShowDialog();

			// ShowDialog returns a nullable bool, so only an explicit false cancels; a null result
			// goes on to delete.
			if (result == false)
				return;

			var flowProjectTemplate = e.Data;

			// Child rows are removed only when the template is found, by reference, among the
			// context's ProjectTemplates.
			foreach (var projTemplate in FlowMasterDataContext.ProjectTemplates)
			{
				if (projTemplate != flowProjectTemplate)
					continue;

				// Each pass queues the first child for deletion and detaches it from the
				// collection, so the loop stops once the collection is empty.
				while (flowProjectTemplate.ProjectTemplateEventTriggers.Count > 0)
				{
					FlowMasterDataContext.ProjectTemplateEventTriggers.DeleteOnSubmit(
						flowProjectTemplate.ProjectTemplateEventTriggers[0]);
					flowProjectTemplate.ProjectTemplateEventTriggers.RemoveAt(0);
				}

				while (flowProjectTemplate.ProjectTemplateSubjectFields.Count > 0)
				{
					FlowMasterDataContext.ProjectTemplateSubjectFields.DeleteOnSubmit(flowProjectTemplate.ProjectTemplateSubjectFields[0]);
					flowProjectTemplate.ProjectTemplateSubjectFields.RemoveAt(0);
				}

				while (flowProjectTemplate.ProjectTemplateImageTypes.Count > 0)
				{
					FlowMasterDataContext.ProjectTemplateImageTypes.DeleteOnSubmit(
						flowProjectTemplate.ProjectTemplateImageTypes[0]);
					flowProjectTemplate.ProjectTemplateImageTypes.RemoveAt(0);
				}
			}

			// This removal and the submit run whether or not the template was found above. Any
			// queued child deletions are written in the same SubmitChanges call.
			FlowController.ProjectController.FlowMasterDataContext.ProjectTemplateList.Remove(flowProjectTemplate);
			FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
		}
	}
}
