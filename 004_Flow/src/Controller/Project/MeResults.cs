namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer about the signed-in user.
    /// </summary>
    public class MeResults
    {
        public string organization_id { get; set; }
    }
}
