using System.Windows;
using System.Windows.Controls;
using Flow.Controller;
using NLog;

namespace Flow.View.Preferences
{
    /// <summary>
    /// Preferences section for the online ordering settings: the ecommerce API, the lab's NordaTia
    /// account and its order and catalog addresses, bound to the master data context's preferences;
    /// Save writes them to the master database.
    /// </summary>
    public partial class OnlineOrderingPreferencesPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public FlowController FlowController { get; set; }

        public OnlineOrderingPreferencesPanel()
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
