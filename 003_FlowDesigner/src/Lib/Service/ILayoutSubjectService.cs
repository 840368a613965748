/*
 * Exposes a current subject, a settable current-subject repository and a SubjectChanged event for
 * change listeners.
 */
using System;
using Flow.Designer.Lib.ProjectRepository;
using Flow.Designer.Model.Project;

namespace Flow.Designer.Lib.Service
{
    public interface ILayoutSubjectService
    {
        event EventHandler SubjectChanged;
       ICurrentSubjectRepository SubjectRepository { get; set; }
        Subject GetSubject();
    }
}
