namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a project template request.
    /// </summary>
    public class GetProjectTemplateResults
    {
        public GetProjectTemplateResultsProjectTemplate project_template { get; set; }
    }
}
