using System;
using System.Windows;
using Flow.Lib.Helpers;

namespace Flow.View.Exceptions
{
    /// <summary>
    /// Tells the user of an unhandled error and asks whether to send a report to support, with a
    /// description of what they were doing. ShowDialog returns true when the report is to be sent.
    /// The ErrorID names the report (and its uploaded files) for support.
    /// </summary>
    public partial class ExceptionNotification : Window
    {
        public string ErrorID { get; private set; }

        public ExceptionNotification(Exception e)
        {
            InitializeComponent();

            ErrorID = TicketGenerator.GenerateTicketString(8);
            txtError.Text = e == null ? "" : e.Message;
            txtErrorID.Text = "Error ID: " + ErrorID;
            textBoxDescription.Focus();
        }

        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void buttonDontSend_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
