/*
 * Carries a failed asynchronous email send together with its sender. Handle reports it on the
 * sender's progress display: it sets the title, the error's message and progress -1, then calls
 * Update. Nothing is shown when ProgressInfo is null, and EmailEventArgs.Error must be set.
 */
using System;
using System.Net.Mail;
using Flow.Lib.Net;
using System.ComponentModel;

namespace Flow.Lib.Exceptions
{
    public class EmailException : System.ApplicationException, IRenteLinException
    {
        public AsyncCompletedEventArgs EmailEventArgs { get; set; }
        public Emailer Emailer { get; set; }

        public EmailException(Emailer emailer, AsyncCompletedEventArgs e)
        {
            EmailEventArgs = e;
            Emailer = emailer;
        }

        #region IRenteLinException Members

        public void Handle()
        {
            if (Emailer.ProgressInfo != null)
            {
                Emailer.ProgressInfo.Title = "Could not send email.";

                Emailer.ProgressInfo.Message = EmailEventArgs.Error.Message;

                Emailer.ProgressInfo.Progress = -1;
                Emailer.ProgressInfo.Update();
            }
        }

        #endregion
    }
}
