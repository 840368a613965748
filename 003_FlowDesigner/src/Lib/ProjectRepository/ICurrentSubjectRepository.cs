/*
 * Supplies a current subject and an event signalling that it has changed.
 */
using System;

namespace Flow.Designer.Lib.ProjectRepository
{
    public interface ICurrentSubjectRepository
    {
        event EventHandler SubjectChanged;
        Model.Project.Subject GetSubject();
    }
}
