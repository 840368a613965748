namespace Flow.Lib.Preferences
{
    /// <summary>
    /// The lab's and the online gallery's services; their addresses and accounts are entered by
    /// the user (empty by default).
    /// </summary>
    public class UploadPreferences
    {
        public UploadPreferences()
        {
            CatalogRequest = new CatalogRequestPreferences();
            OnlineOrder = new OnlineOrderPreferences();
            OrderSubmission = new OrderSubmissionPreferences();
            ProjectTransfer = new ProjectTransferPreferences();
        }

        public CatalogRequestPreferences CatalogRequest { get; set; }
        public OnlineOrderPreferences OnlineOrder { get; set; }
        public OrderSubmissionPreferences OrderSubmission { get; set; }
        public ProjectTransferPreferences ProjectTransfer { get; set; }
    }
}
