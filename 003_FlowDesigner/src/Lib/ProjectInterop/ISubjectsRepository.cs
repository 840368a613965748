/*
 * Gives indexed access to subjects with a count, plus the subject field names and image tags.
 */
using Flow.Designer.Model.Project;

namespace Flow.Designer.Lib.ProjectInterop
{
    public interface ISubjectsRepository
    {
        Subject GetSubject(int ndx);

        int SubjectsCount { get; }

        string[] GetSubjectFields();

        string[] GetImageTags();
    }
}
