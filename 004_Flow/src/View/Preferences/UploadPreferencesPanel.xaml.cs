using System.Windows;
using System.Windows.Controls;
using Flow.Controller;
using NLog;

namespace Flow.View.Preferences
{
    /// <summary>
    /// Preferences section for the upload settings: S3 buckets and keys, the remote connection (FTP
    /// host), Salesforce and SYDEVEX, bound to the master data context's preferences; Save writes
    /// them to the master database.
    /// </summary>
    public partial class UploadPreferencesPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public FlowController FlowController { get; set; }

        public UploadPreferencesPanel()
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
