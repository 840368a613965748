using System;
using System.Collections.Generic;
using System.Data;

namespace Flow.Lib.Activation
{
    /// <summary>
    /// What the activation file holds: the key and this computer as sent to the activation
    /// service, and what the service granted back (features until ActivatedEnd, the customer,
    /// configuration data).
    /// </summary>
    public class ActivationStore
    {
        public ActivationStore()
        {
            Features = new List<string>();
        }

        public string ActivationKey { get; set; }
        public string ComputerName { get; set; }
        public string ComputerId { get; set; }
        public string FingerPrint { get; set; }

        /// <summary>
        /// The features the activation grants, e.g. "Flow 1 Beta", valid until ActivatedEnd.
        /// </summary>
        public List<string> Features { get; set; }
        public DateTime ActivatedEnd { get; set; }

        /// <summary>
        /// The activation service's signature over the grant (see ActivationValidator).
        /// </summary>
        public string Signature { get; set; }

        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerPhone { get; set; }
        public string ContactName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string ShippingAddress { get; set; }
        public string ShippingCity { get; set; }
        public string ShippingState { get; set; }
        public string ShippingZip { get; set; }

        /// <summary>
        /// Preferences sent with the activation (see PreferenceManager.Load); may be null.
        /// </summary>
        public DataSet ConfigData { get; set; }
    }
}
