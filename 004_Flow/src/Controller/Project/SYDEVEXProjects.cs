using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a project list request (JSON, read with JavaScriptSerializer).
    /// </summary>
    public class SYDEVEXProjects
    {
        public List<SYDEVEXProject> projects { get; set; }
    }
}
