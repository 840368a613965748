using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// A project template: the subject fields a project's subjects carry.
    /// </summary>
    public class GetProjectTemplateResultsProjectTemplate
    {
        public string id { get; set; }
        public List<GetProjectTemplateResultsSubjectField> subject_fields { get; set; }
    }
}
