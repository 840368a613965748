/*
 * Holds one subject's search-result fields for display. Only HasImages raises change notification,
 * and it is derived from ImageCount, so callers update ImageCount and then call Refresh so bound
 * views re-read it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Flow.Schema.LinqModel.DataContext;
using System.Text.RegularExpressions;
using System.ComponentModel;


namespace Flow.View.Capture
{
    public class SubSearch : INotifyPropertyChanged
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string TicketCode { get; set; }
        public string Info { get; set; }
        public string Teacher { get; internal set; }
        public string Coach { get; internal set; }
        public string Homeroom { get; internal set; }
        public string Grade { get; internal set; }
        public string Team { get; internal set; }
        public string Class { get; internal set; }
        public int ImageCount { get; internal set; }

        /// <summary>
        /// True only for a positive count: 0 gives false and 3 gives true.
        /// </summary>
        public bool HasImages { 
            get {
                if (ImageCount > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void SendPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                    new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Setting ImageCount raises no notification itself, so this is how bindings on HasImages
        /// learn of a new count.
        /// </summary>
        internal void Refresh()
        {
            SendPropertyChanged("HasImages");
        }
    }
}
