/*
 * Edits one project's settings and saves or discards them. When the flow controller is assigned,
 * the panel subscribes to project changes so it can reset its tabs. Saving copies filename fields,
 * group image flags and organization details onto the project before it is persisted and the
 * project list is shown. Cancelling reverts pending data-context changes instead.
 */
using Flow.Schema.LinqModel.DataContext;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Flow.View.Project
{
    /// <summary>
    /// Holds the display labels of one chosen option together with its group name, set by the
    /// constructor in group, option, name order.
    /// </summary>
    public class OrderOptionSelected
    {
        public string OptionGroupLabel { get; set; }
        public string OptionLabel { get; set; }
        public string OptionGroupName { get; set; }

        public OrderOptionSelected(string grp, string opt, string name)
        {
            OptionGroupLabel = grp;
            OptionLabel = opt;
            OptionGroupName = name;
        }
    }
    /// <summary>
    /// Interaction logic for EditProjectPanel.
    /// </summary>
    public partial class EditProjectPanel
    {

        public EditProjectPanel()
        {
            InitializeComponent();
        }

        protected override void OnSetFlowController()
        {
            // Subscribing here lets the tab selection follow project switches, and the image
            // options panel gets the same controller so it can write filename fields on save.
            FlowController.ProjectController.PropertyChanged += ProjectController_PropertyChanged;
            uxProjectImageOptionsPanel.FlowController= FlowController;
        }

        private void btnSaveProjectPreferences_Click(object sender, RoutedEventArgs e)
        {
            // Runs first so the filename format fields from the image options panel are on the
            // project before it is saved.
            uxProjectImageOptionsPanel.SetProjectFilenameFormatFields();
            // A null selection leaves the stored GroupImageFlags as they were; an empty
            // selection clears the saved value.
            if (ProjectController.CurrentFlowProject.SelectedGroupImageFlags != null)
            {
                ProjectController.CurrentFlowProject.GroupImageFlags
                    = string.Join(";", ProjectController.CurrentFlowProject.SelectedGroupImageFlags);
            }
            // Re-reads the organization by ID so the stored GUID and name match the chosen ID; if
            // no row matches, the project keeps its previous organization values.
            Organization organization = FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationID == ProjectController.CurrentFlowProject.OrganizationID);
            if(organization != null) 
            {
                ProjectController.CurrentFlowProject.OrganizationGuid = organization.OrganizationGuid;
                ProjectController.CurrentFlowProject.OrganizationID = organization.OrganizationID;
                ProjectController.CurrentFlowProject.OrganizationName = organization.OrganizationName;
            } 
            
            if (ProjectController.CurrentFlowProject != null)
            {
                ProjectController.CurrentFlowProject.Save();
                ProjectController.FlowMasterDataContext.SavePreferences();
                ProjectController.MainProjectPanel.ShowViewProjectsPanel();
            }
            // clear the filename formatter if occurences of the field names have been modified
            CurrentFlowProject._imageFileNameFormatter = new Schema.ImageFileNameFormatter(CurrentFlowProject);
        }

        private void btnCancelProjectEdit_Click(object sender, RoutedEventArgs e)
        {
            // Discards unsaved edits in the master data context before the project view is
            // reloaded and the list is shown.
            ProjectController.FlowMasterDataContext.Revert();
            FlowController.Project();
            ProjectController.MainProjectPanel.ShowViewProjectsPanel();
        }

        private void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectController.CurrentFlowProject))
            {
                // Switching to another project returns the editor to its first tab.
                tabEditProjectTemplate.SelectedIndex = 0;
            }
        }
    }
}
