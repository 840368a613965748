using System.Windows.Controls;
using Flow.Controller;
using NLog;

namespace Flow.View.Preferences
{
    /// <summary>
    /// The Preferences screen: one tab per section. Every section works on the master data
    /// context (this panel's DataContext) through the FlowController handed to it; the
    /// organization and user lists are bound once that context is known.
    /// </summary>
    public partial class PreferenceSectionsPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowController _flowController;

        public PreferenceSectionsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by PreferencesController.Main, or directly by the screens that open a section of
        /// their own (ShowUploadPanel, ShowOnlineOrderingPanel). The sections get it once.
        /// </summary>
        public FlowController FlowController
        {
            get { return _flowController; }
            set
            {
                if (value == null || value == _flowController)
                    return;
                _flowController = value;

                ApplicationPreferencesPanel.FlowController = value;
                CapturePreferencesPanel.FlowController = value;
                EditPreferencesPanel.FlowController = value;
                OrdersPreferencesPanel.FlowController = value;
                UploadPreferencesPanel.FlowController = value;
                OnlineOrderingPreferencesPanel.FlowController = value;
                PermissionsPreferencesPanel.FlowController = value;
                OrganizationPanel.FlowController = value;
                UserPanel.FlowController = value;
                UtilitiesPanel.FlowController = value;

                DataContext = value.ProjectController.FlowMasterDataContext;
                OrganizationPanel.InitButtonStrip();
                UserPanel.InitButtonStrip();
            }
        }

        public void ShowUploadPanel()
        {
            logger.Info("Showing upload preferences");
            tabUpload.IsSelected = true;
        }

        public void ShowOnlineOrderingPanel()
        {
            logger.Info("Showing online ordering preferences");
            tabOnlineOrdering.IsSelected = true;
        }
    }
}
