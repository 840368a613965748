/*
 * Extends the subject repository with a record cursor. It has a settable current index, first,
 * last, next and previous moves, a record count refreshed by UpdateRecordsCount, a preview toggle
 * and a change event.
 */
using System;
using Flow.Designer.Lib.ProjectInterop;
using Flow.Designer.Model.Project;


namespace Flow.Designer.Lib.Service
{
    public interface ILayoutSubjectsPreviewService : ISubjectsRepository
    {
        int CurrentRecordNdx { get; set; }

        Subject GetCurrentSubject();

        bool IsPreviewEnabled { get; set; }

        void MoveFirst();

        void MoveLast();

        void MoveNext();

        void MovePrevious();

        int RecordsCount { get; }

        event EventHandler SubjectChanged;

        void UpdateRecordsCount();
        
    }
}
