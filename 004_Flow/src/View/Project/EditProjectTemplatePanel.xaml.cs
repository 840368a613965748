/*
 * Edits a project template through several sub-panels, each given the same project controller when
 * the flow controller is assigned. Saving first checks that the template has a description. It
 * then writes the filename fields, the template and the organization tree before submitting the
 * changes and returning to the template list. Cancelling reverts both the data context and the
 * template, clears the current template and returns to the list. Template changes reset the tab
 * and rebind the event triggers panel.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Flow.View.Dialogs;

namespace Flow.View.Project
{
    /// <summary>
    /// Interaction logic for EditProjectTemplatePanel.
    /// </summary>
    public partial class EditProjectTemplatePanel
    {

        public EditProjectTemplatePanel()
        {
            InitializeComponent();
        }

        protected override void OnSetFlowController()
        {
            FlowController.ProjectController.PropertyChanged += ProjectController_PropertyChanged;
            uxGeneralPanel.ProjectController = FlowController.ProjectController;
            uxSubjectFieldPanel.ProjectController = FlowController.ProjectController;
            uxSubjectPanel.ProjectController = FlowController.ProjectController;
            uxOrganizationPanel.ProjectController = FlowController.ProjectController;
            uxImageOptionsPanel.ProjectController = FlowController.ProjectController;
            uxEventTriggersPanel.ProjectController = FlowController.ProjectController;
            uxBarcodeSettingsPanel.ProjectController = FlowController.ProjectController;
            // The data context is set here and refreshed whenever the current template changes.
            uxEventTriggersPanel.DataContext = FlowController.ProjectController.CurrentProjectTemplate;
        }

        private void btnSaveProjectTemplate_Click(object sender, RoutedEventArgs e)
        {

            if (CurrentProjectTemplate == null)
            {
                return;
            }

            string msg = "";
            // Description is the only required field; if it is missing or empty, a message without
            // a cancel button is shown and the save stops with nothing written.
            if (string.IsNullOrEmpty(CurrentProjectTemplate.ProjectTemplateDesc))
            {
                msg = "You must specify a Description for this project template";
            }

            if (!string.IsNullOrEmpty(msg))
            {
                FlowMessageBox msgbox = new FlowMessageBox("Can't Save", msg) { CancelButtonVisible = false };
                msgbox.ShowDialog();
                return;
            }

            // Order matters: the filename fields, the template and the organization tree are
            // written into the data context before SubmitChanges, so they are all persisted in
            // that one submit.
            uxImageOptionsPanel.SetProjectFilenameFormatFields();
            ProjectController.SaveProjectTemplate();
            uxOrganizationPanel.SaveOrgStructureFromTreeView();
            ProjectController.FlowMasterDataContext.SubmitChanges();
            ProjectController.MainProjectPanel.ShowViewProjectTemplatesPanel();

        }

        private void btnCancelProjectTemplateEdit_Click(object sender, RoutedEventArgs e)
        {
            FlowMasterDataContext.Revert();
            if (CurrentProjectTemplate != null)
            {
                CurrentProjectTemplate.Revert();
            }

            // Clearing the current template after reverting leaves no template selected when the
            // list is shown again.
            ProjectController.CurrentProjectTemplate = null;
            FlowController.Project();
            ProjectController.MainProjectPanel.ShowViewProjectTemplatesPanel();
        }

        private void btnNewProjectFromTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Delegates to the controller; this panel passes no template of its own.
            ProjectController.CreateNewProject();
        }

        private void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectController.CurrentProjectTemplate))
            {
                tabEditProjectTemplate.SelectedIndex = 0;
                // Rebinding keeps the event triggers panel on the new template rather than the one
                // bound in OnSetFlowController.
                uxEventTriggersPanel.DataContext = FlowController.ProjectController.CurrentProjectTemplate;
            }
        }
    }
}
