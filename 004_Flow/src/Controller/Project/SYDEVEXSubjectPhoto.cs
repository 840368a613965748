namespace Flow.Controller.Project
{
    /// <summary>
    /// A photo listed on a SYDEVEX subject.
    /// </summary>
    public class SYDEVEXSubjectPhoto
    {
        public string id { get; set; }
        public string photographer_external_id { get; set; }
    }
}
