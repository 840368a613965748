namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a single project request.
    /// </summary>
    public class GetProjectResults
    {
        public SYDEVEXProject project { get; set; }
    }
}
