namespace Flow.Controller.Project
{
    /// <summary>
    /// One SYDEVEX sub-organization (a school or other site under the user's organization).
    /// </summary>
    public class SubOrg
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
