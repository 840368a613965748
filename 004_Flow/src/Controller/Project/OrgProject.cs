namespace Flow.Controller.Project
{
    /// <summary>
    /// One project of a SYDEVEX organization.
    /// </summary>
    public class OrgProject
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
