/*
 * Holds one gallery's online-order state for data binding and raises PropertyChanged so that bound
 * views refresh. NewOnlineOrders drives the order button. ShowBlankLabel is derived from that
 * button and from ShowDoneLabel, so setters also raise notices for the properties that depend on
 * them. IQOrder pairs an order number with an event id.
 */
using System;
using System.Collections.Generic;

namespace Flow.Schema.LinqModel.DataContext.FlowMaster
{

    public class GalleryMgr : System.ComponentModel.INotifyPropertyChanged
    {
        private int _newOnlineOrders = 0;

        private bool _showGetOrderButton = false;

        private bool _showDoneLabel = false;

        public IEnumerable<IQOrder> newOrders { get; set; }

        public string ProjectName { get; set; }

        public Guid ProjectGuid { get; set; }

        public string EventID { get; set; }

        public string GallerySite { get; set; }

        public int NewOnlineOrders
        {
            get
            {
                return _newOnlineOrders;
            }
            set
            {
                this._newOnlineOrders = value;
                SendPropertyChanged("NewOnlineOrders");
            }
        }

        public bool ShowGetOrderButton
        {
            get
            {
                // Each read replaces the value stored by the setter: a count of 3 shows the
                // button, and 0 hides it.
                if (NewOnlineOrders > 0)
                {
                    _showGetOrderButton = true;
                }
                else
                {
                    _showGetOrderButton = false;
                }

                return _showGetOrderButton;
            }
            set
            {
                _showGetOrderButton = value;
                SendPropertyChanged("ShowGetOrderButton");
                SendPropertyChanged("ShowDoneLabel"); // hide done label when arrow shows
            }
        }

        public bool ShowDoneLabel 
        {
            get
            {
                return _showDoneLabel;
            }
            set
            {
                _showDoneLabel = value;
                SendPropertyChanged("ShowDoneLabel");
                // ShowBlankLabel depends on this flag, so its notice is raised too.
                SendPropertyChanged("ShowBlankLabel");
            }
        }

        private bool _showBlankLabel = true;

        public bool ShowBlankLabel  // used by webview to determine when to show 'loading..' text
        {
            get
            {
                // True only when neither the done label nor the order button shows.
                if (!ShowDoneLabel && !ShowGetOrderButton)
                {
                    _showBlankLabel = true;
                }
                else
                {
                    _showBlankLabel = false;
                }
                return _showBlankLabel;
            }
        }

        public void SendPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        [field: NonSerializedAttribute()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
    }

    public class IQOrder
    {
        public int OrderID { get; set; }

        public string EventID { get; set; }

        public IQOrder(int orderID, string eventID)
        {
            this.OrderID = orderID;
            this.EventID = eventID;
        }
    }

}

namespace Flow.Schema.LinqModel.DataContext
{

    public enum SubjectSearchResult
    {
        HasResults,
        NoResults,
        Cleared
    }

}
