using System;

using System.Windows;
using System.Windows.Controls;

using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for LoginCheck.xaml
    /// </summary>
    public partial class LoginCheck : Window
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        FlowMasterDataContext FlowMasterDataContext { get; set; }

        public LoginCheck (FlowMasterDataContext fmdc)
        {
            //Make sure we have the correct data context
            FlowMasterDataContext = fmdc;

            // Controls are created here, so the focus call below must come after this line.
            InitializeComponent();

            logger.Info("Login Dialog");

            //Set focus to the login box so they can try to login right away
            txtLoginPW.Focus();
        }

        private void buttonOkay_Click (object sender, RoutedEventArgs e)
        {
            // The empty check uses the untrimmed text, so a password of only spaces passes here
            // and is then trimmed to empty for the comparison below.
            if (txtLoginPW.Password.Length < 1)
            {
                //Show error
                lblRequired.Content = "Password is requred, please type in your password";
                lblRequired.Visibility = System.Windows.Visibility.Visible;
                // Returning without setting DialogResult keeps the dialog open.
                return;
            }
            //Was the correct password typed in?
            if (FlowMasterDataContext.PreferenceManager.Application.FlowStartupPassword == txtLoginPW.Password.Trim())
            {
                //Log
                logger.Info("Password Check is good");
                //Password was correct so continue
                this.DialogResult = true;
            }
            else
            {
                //Show error that password was not correct
                lblRequired.Content = "The password you entered is not correct";
                // DialogResult is not set here, so the dialog stays open and the user can try
                // again.
                lblRequired.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void buttonCancel_Click (object sender, RoutedEventArgs e)
        {
            //They clicked cancel so return false since the password was not correct
            logger.Info("Clicked Cancel button on password box");
            // Setting DialogResult closes a dialog shown with ShowDialog, and the caller sees
            // false.
            this.DialogResult = false;
        }
    }
}
