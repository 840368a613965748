namespace Flow.Controller.Project
{
    /// <summary>
    /// One SYDEVEX project as the SYDEVEX API describes it; field names are the JSON names.
    /// </summary>
    public class SYDEVEXProject
    {
        public string id { get; set; }
        public string name { get; set; }
        public string project_template_id { get; set; }
        public bool chroma_key_enabled { get; set; }
    }
}
