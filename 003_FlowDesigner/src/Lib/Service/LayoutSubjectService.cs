/*
 * Returns the current subject from an assigned repository and re-raises that repository's
 * SubjectChanged as its own. GetSubject throws until a repository is set.
 */
using System;
using Flow.Designer.Lib.ProjectRepository;
using Flow.Designer.Model.Project;

namespace Flow.Designer.Lib.Service
{
    public class LayoutSubjectService : ILayoutSubjectService
    {
        public event EventHandler SubjectChanged;
        protected void OnSubjectChanged() { if (SubjectChanged != null) SubjectChanged(this, EventArgs.Empty); }

        private ICurrentSubjectRepository _subjectRepository;
        public ICurrentSubjectRepository SubjectRepository { 
            get { return _subjectRepository; }
            set { 
                _subjectRepository = value;
                // Each assignment subscribes again and the previous repository is not
                // unsubscribed. A null assignment throws when the handler is attached.
                _subjectRepository.SubjectChanged += delegate { OnSubjectChanged(); };
            }
        }

        public Subject GetSubject()
        {
            if (SubjectRepository == null)
                throw new ApplicationException("LayoutSubjectService repository never set, can't use service");

            return SubjectRepository.GetSubject();
        }
    }
}
