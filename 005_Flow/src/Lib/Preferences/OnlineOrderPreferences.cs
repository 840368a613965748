/*
 * Holds the online ordering service's addresses and account values. The four address strings start
 * empty rather than null.
 */
namespace Flow.Lib.Preferences
{
    /// <summary>
    /// The online gallery / ordering service account.
    /// </summary>
    public class OnlineOrderPreferences
    {
        public OnlineOrderPreferences()
        {
            EcommerceAPIURL = "";
            NordaTiaBaseURL = "";
            NordaTiaLoginURL = "";
            NordaTiaPublishURL = "";
        }

        public string EcommerceAPIURL { get; set; }
        public string NordaTiaBaseURL { get; set; }
        public string NordaTiaLoginURL { get; set; }
        public string NordaTiaPublishURL { get; set; }
        /// <summary>
        /// The account values and WelcomeImagePath start null, and NordaTiaEventCounter starts at
        /// 0, until they are set.
        /// </summary>
        public string NordaTiaCustomerID { get; set; }
        public string NordaTiaCustomerPassword { get; set; }
        public string NordaTiaApplicationID { get; set; }
        public int NordaTiaEventCounter { get; set; }
        public string WelcomeImagePath { get; set; }
    }
}
