using System.Windows;
using NLog;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// The program's message box: a titled message with OK and Cancel. ShowDialog returns true for
    /// OK and false for Cancel or closing the window. Callers relabel the buttons, hide Cancel for
    /// messages that only inform, ask for a typed answer (txtUserMessage) or for a ticked
    /// confirmation before OK can be pressed (setConfirmationText).
    /// </summary>
    public partial class FlowMessageBox : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public FlowMessageBox(string title, string message)
        {
            InitializeComponent();

            Title = title;
            txtMessage.Text = message;
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        public bool CancelButtonVisible
        {
            get { return buttonCancel.Visibility == Visibility.Visible; }
            set { buttonCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void setButtonText(string okayText, string cancelText)
        {
            buttonOkay.Content = okayText;
            buttonCancel.Content = cancelText;
        }

        /// <summary>
        /// OK stays disabled until the user ticks a box with this text.
        /// </summary>
        public void setConfirmationText(string text)
        {
            chkConfirmation.Content = text;
            chkConfirmation.IsChecked = false;
            chkConfirmation.Visibility = Visibility.Visible;
            buttonOkay.IsEnabled = false;
        }

        private void chkConfirmation_Changed(object sender, RoutedEventArgs e)
        {
            buttonOkay.IsEnabled = chkConfirmation.IsChecked == true;
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("{0}: {1}", Title, buttonOkay.Content);
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("{0}: {1}", Title, buttonCancel.Content);
            DialogResult = false;
        }
    }
}
