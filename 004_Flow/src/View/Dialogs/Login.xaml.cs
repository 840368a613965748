/*
 * Collects a login ID in a modal window and checks its length against the configured value. An
 * accepted ID is stored on the shared master data context, and the window closes with a true
 * dialog result; Cancel closes it with false.
 */
using System.Windows;
using System.Windows.Controls;
using Flow.Schema.LinqModel.DataContext;

using NLog;


namespace Flow.View.Dialogs
{
    public partial class Login : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowMasterDataContext FlowMasterDataContext { get; set; }
        /// <summary>
        /// A value of zero or less turns the length check off; a positive value allows exactly that
        /// length or three more.
        /// </summary>
        private int LoginLength { get; set; }


        public Login(FlowMasterDataContext fmdc, int loginlength)
        {
            FlowMasterDataContext = fmdc;
            LoginLength = loginlength;

            InitializeComponent();

            logger.Info("Login Dialog");

            txtLoginID.Focus();
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            if (txtLoginID.Text.Length < 1)
            {
                lblRequired.Content = "Login ID is requred, please type in your ID";
                lblRequired.Visibility = Visibility.Visible;
                return;
            }

            // Example: with LoginLength 6, IDs of 6 or 9 characters pass, and an ID of 7 shows
            // "Invalid Login".
            if (LoginLength > 0 && txtLoginID.Text.Length != LoginLength && txtLoginID.Text.Length != (LoginLength + 3))
            {
                lblRequired.Content = "Invalid Login";
                lblRequired.Visibility = Visibility.Visible;
                return;
            }

            // LoginID is written only after both checks pass, so a caller that sees a true result
            // reads an ID that has passed them.
            FlowMasterDataContext.LoginID = txtLoginID.Text;

            logger.Info("Clicked Okay button on login box");

            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on login box");

            DialogResult = false;
        }
    }
}
