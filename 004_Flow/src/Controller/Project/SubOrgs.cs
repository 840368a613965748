using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a request for the sub-organizations of the user's organization.
    /// </summary>
    public class SubOrgs
    {
        public List<SubOrg> organizations { get; set; }
    }
}
