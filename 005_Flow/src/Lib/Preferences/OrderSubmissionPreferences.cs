/*
 * Holds the order submission address, which is an empty string rather than null until it is set.
 */
namespace Flow.Lib.Preferences
{
    public class OrderSubmissionPreferences
    {
        public OrderSubmissionPreferences()
        {
            NordaTiaOrderSubmissionUrl = "";
        }

        public string NordaTiaOrderSubmissionUrl { get; set; }
    }
}
