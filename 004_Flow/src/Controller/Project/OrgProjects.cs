using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a request for the projects of one organization.
    /// </summary>
    public class OrgProjects
    {
        public List<OrgProject> projects { get; set; }
    }
}
