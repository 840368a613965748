namespace Flow.Controller.Project
{
    /// <summary>
    /// A subject field of a template: its ID (the key of a subject's properties) and its label.
    /// </summary>
    public class GetProjectTemplateResultsSubjectField
    {
        public string id { get; set; }
        public string effective_label { get; set; }
    }
}
