using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a request for the subjects of a project.
    /// </summary>
    public class SYDEVEXSubjects
    {
        public List<SYDEVEXSubject> subjects { get; set; }
    }
}
