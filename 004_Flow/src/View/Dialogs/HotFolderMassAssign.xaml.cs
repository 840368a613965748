/*
 * Shows a yes/no confirmation with a title, a message and a "don't show again" checkbox. OK with
 * the box ticked sets HideWarningMassImageAssign and saves preferences before returning true.
 * Cancel returns false and stores nothing. Callers can relabel both buttons and hide Cancel.
 */
using NLog;
using System.Windows;

namespace Flow.View.Dialogs
{
    public partial class HotFolderMassAssign : System.Windows.Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used only to store the hide-warning preference when OK is clicked.
        /// </summary>
        private Schema.LinqModel.DataContext.FlowMasterDataContext fm { get; set; }

        public HotFolderMassAssign(string title, string message, Schema.LinqModel.DataContext.FlowMasterDataContext fmdc)
        {
            InitializeComponent();
            Title = title;
            lblTitle.Content = title;
            txtMessage.Text = message;
            fm = fmdc;
            // The message text is written to the log each time the dialog is created.
            logger.Info("Message box shown: {0} - {1}", title, message);
        }

        public void setButtonText(string okayButton, string cancelButton)
        {
            this.buttonOkay.Content = okayButton;
            this.buttonCancel.Content = cancelButton;
        }

        /// <summary>
        /// Hiding uses Hidden, not Collapsed, so the button keeps its layout space. The getter
        /// reports true only for Visible.
        /// </summary>
        public bool CancelButtonVisible
        {
            set
            {
                if (value == true)
                {
                    buttonCancel.Visibility = Visibility.Visible;
                }
                else
                {
                    buttonCancel.Visibility = Visibility.Hidden;
                }
            }
            get
            {
                return (buttonCancel.Visibility == Visibility.Visible);
            }
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Okay button on message box");
            // The preference is stored only on OK. Cancelling with the box ticked does not
            // suppress future warnings.
            if (this.chkHideDialog.IsChecked == true)
            {
                fm.PreferenceManager.Application.HideWarningMassImageAssign = true;
                fm.SavePreferences();
            }
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on message box");
            DialogResult = false;
        }
    }
}
