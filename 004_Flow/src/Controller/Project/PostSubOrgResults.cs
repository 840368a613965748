namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to creating a sub-organization.
    /// </summary>
    public class PostSubOrgResults
    {
        public SubOrg organization { get; set; }
    }
}
