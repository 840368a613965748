namespace Flow.Controls.View.DataDisplay
{
    /// <summary>
    /// The common subject fields, dragged from here onto a template's subject fields.
    /// </summary>
    public class SubjectFieldListBox : DragSourceListBox
    {
        public SubjectFieldListBox()
        {
            DisplayMemberPath = "SubjectFieldDisplayName";
        }
    }
}
