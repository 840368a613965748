using System;
using System.ComponentModel;
using System.Linq;
using Flow.Designer.Lib.ProjectRepository;
using Flow.Designer.Model.Project;
using Flow.Schema.LinqModel.DataContext;
using Subject = Flow.Designer.Model.Project.Subject;

namespace Flow.Designer.Lib.Service
{
    /// <summary>
    /// The subjects in view of the current project, with a preview record that the designer
    /// draws its layout for. While preview is off there is no current subject. Moving the record
    /// or switching preview raises SubjectChanged.
    /// </summary>
    public class LayoutSubjectsPreviewService : ILayoutSubjectsPreviewService, ICurrentSubjectRepository, INotifyPropertyChanged
    {
        public event EventHandler SubjectChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnSubjectChanged()
        {
            if (SubjectChanged != null) SubjectChanged(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }

        private FlowProject _flowProject;
        /// <summary>
        /// The project whose subjects are previewed; setting it starts again at the first record.
        /// </summary>
        public FlowProject FlowProject
        {
            get { return _flowProject; }
            set
            {
                _flowProject = value;
                _currentRecordNdx = 0;
                UpdateRecordsCount();
                OnPropertyChanged("CurrentRecordNdx");
                OnSubjectChanged();
            }
        }

        private bool _isPreviewEnabled;
        public bool IsPreviewEnabled
        {
            get { return _isPreviewEnabled; }
            set
            {
                if (_isPreviewEnabled == value) return;
                _isPreviewEnabled = value;
                OnPropertyChanged("IsPreviewEnabled");
                OnSubjectChanged();
            }
        }

        private int _currentRecordNdx;
        /// <summary>
        /// The 0-based preview record, kept within the records counted.
        /// </summary>
        public int CurrentRecordNdx
        {
            get { return _currentRecordNdx; }
            set
            {
                var ndx = Math.Max(0, Math.Min(value, RecordsCount - 1));
                if (ndx == _currentRecordNdx) return;
                _currentRecordNdx = ndx;
                OnPropertyChanged("CurrentRecordNdx");
                OnSubjectChanged();
            }
        }

        private int _recordsCount;
        public int RecordsCount
        {
            get { return _recordsCount; }
        }

        public void UpdateRecordsCount()
        {
            _recordsCount = SubjectsCount;
            OnPropertyChanged("RecordsCount");
        }

        public void MoveFirst()
        {
            CurrentRecordNdx = 0;
        }

        public void MoveLast()
        {
            CurrentRecordNdx = RecordsCount - 1;
        }

        public void MoveNext()
        {
            CurrentRecordNdx = CurrentRecordNdx + 1;
        }

        public void MovePrevious()
        {
            CurrentRecordNdx = CurrentRecordNdx - 1;
        }

        public Subject GetCurrentSubject()
        {
            if (!IsPreviewEnabled || CurrentRecordNdx >= SubjectsCount) return null;
            return GetSubject(CurrentRecordNdx);
        }

        public Subject GetSubject()
        {
            return GetCurrentSubject();
        }

        public int SubjectsCount
        {
            get { return FlowProject == null ? 0 : OnProjectThread(() => FlowProject.SubjectList.View.Count); }
        }

        /// <summary>
        /// The subject at the given place in the project's current view.
        /// </summary>
        public Subject GetSubject(int ndx)
        {
            return OnProjectThread(() => ((Flow.Schema.LinqModel.DataContext.Subject)FlowProject.SubjectList.View.GetItemAt(ndx)).ToDesignerSubject());
        }

        public string[] GetSubjectFields()
        {
            if (FlowProject == null) return new string[0];
            return FlowProjectDataContext.GetProjectSubjectFieldList(FlowProject).Select(f => f.SubjectFieldDisplayName).ToArray();
        }

        public string[] GetImageTags()
        {
            return ImageTypes.Build(null, FlowProject).Fields.Keys.ToArray();
        }

        /// <summary>
        /// The project's data belongs to its dispatcher thread; batch rendering asks from its own
        /// thread.
        /// </summary>
        private T OnProjectThread<T>(Func<T> read)
        {
            var dispatcher = FlowProject.MainDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess()) return read();
            return (T)dispatcher.Invoke(read);
        }
    }
}
