namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a single subject request, or to creating a subject.
    /// </summary>
    public class SYDEVEXSubjectContainer
    {
        public SYDEVEXSubject subject { get; set; }
    }
}
