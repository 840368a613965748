/*
 * Sends exceptions through one replaceable handler that a lazily created singleton holds. By
 * default the handler shows a message box and then writes the same text to the error log. Callers
 * can swap or clear ErrorLogger, and when it is null LogError does nothing.
 */
using System;
using System.Windows;
using RenteLin.Logging;

namespace Flow.GreenScreen.Managers
{
    public class ErrorManager
    {
        protected static ErrorManager _instance;
        public static ErrorManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ErrorManager();
                return _instance;
            }
        }

        protected ErrorManager()
        {
            this.ErrorLogger = new ExceptionDelegate(this.MessageBoxErrorLogger);
        }

        public delegate void ExceptionDelegate(Exception e,string msg);
        public ExceptionDelegate ErrorLogger { get; set; }
        public void LogError(Exception e)
        {
            // An empty message produces text that begins with ": " and then the exception.
            this.LogError(e, "");
        }
        public void LogError(Exception e,string msg)
        {
            if (this.ErrorLogger != null)
                this.ErrorLogger(e, msg);
        }

        protected void MessageBoxErrorLogger(Exception e, string msg)
        {
            MessageBox.Show(msg + ": " + e.ToString(), "Exception");
            PlLog.Logger.Error(msg + ": " + e.ToString());
        }
    }
}
