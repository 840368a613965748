using System.Windows;

namespace Flow.Controls.View.Dialogs
{
    /// <summary>
    /// A titled message with OK and Cancel; ShowDialog returns true for OK and false for Cancel or
    /// closing the window.
    /// </summary>
    public partial class FlowMessageDialog : Window
    {
        public FlowMessageDialog(string title, string message)
        {
            InitializeComponent();

            Title = title;
            txtMessage.Text = message;
        }

        /// <summary>
        /// Hiding Cancel leaves OK as the only answer, for messages that only inform.
        /// </summary>
        public bool CancelButtonVisible
        {
            get { return buttonCancel.Visibility == Visibility.Visible; }
            set { buttonCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
