using System.Windows;
using System.Windows.Controls;
using Flow.Controller;
using NLog;

namespace Flow.View.Preferences
{
    /// <summary>
    /// Preferences section for what the users of this machine may do (the Can* permission gates),
    /// bound to the master data context's preferences; Save writes them to the master database.
    /// </summary>
    public partial class PermissionsPreferencesPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public FlowController FlowController { get; set; }

        public PermissionsPreferencesPanel()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Save button on {0}", GetType().Name);
            FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
        }
    }
}
