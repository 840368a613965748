/*
 * Connects a preferences panel to the application controller: Main stores the panel and
 * controller, hands the controller to the panel and binds the panel to the project controller's
 * master data context. CurrentFlowProject reads through ProjectController, which Main does not
 * set.
 */
using Flow.Lib;
using Flow.Lib.Helpers;

using Flow.Schema.LinqModel.DataContext;
using Flow.View.Preferences;

namespace Flow.Controller.Preferences
{
    public class PreferencesController
    {
        #region Properties

        public IShowsNotificationProgress Notifier { get; set; }
        public Flow.Controller.Project.ProjectController ProjectController { get; set; }
        public FlowProject CurrentFlowProject
        {
            get
            {
                // ProjectController has to be assigned separately by a caller. Until then this
                // property returns null rather than throwing.
                if (ProjectController != null)
                {
                    return ProjectController.CurrentFlowProject;
                }
                else
                    return null;
            }
        }
        private PreferenceSectionsPanel PreferenceSectionsPanel { get; set; }
        public FlowController FlowController { get; set; }
        #endregion Properties

        #region Constructors
        public PreferencesController()
        { }
        #endregion Constructors

        public void Main(PreferenceSectionsPanel pnl, FlowController flowController)
        {

            PreferenceSectionsPanel = pnl;
            PreferenceSectionsPanel.FlowController = flowController;
            this.FlowController = flowController;
            PreferenceSectionsPanel.DataContext = flowController.ProjectController.FlowMasterDataContext;
        }

    }
}
