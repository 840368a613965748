using System.Windows.Controls;

namespace Flow.Controls.View.DataDisplay
{
    /// <summary>
    /// A template's subject fields; the host adds the fields dropped on it.
    /// </summary>
    public class ProjectTemplateSubjectFieldListBox : ListBox
    {
        public ProjectTemplateSubjectFieldListBox()
        {
            DisplayMemberPath = "ProjectTemplateSubjectFieldDisplayName";
        }
    }
}
