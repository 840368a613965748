namespace Flow.Controls.View.DataDisplay
{
    /// <summary>
    /// Subject types, dragged from here into a template's organization structure.
    /// </summary>
    public class SubjectTypeListBox : DragSourceListBox
    {
        public SubjectTypeListBox()
        {
            DisplayMemberPath = "SubjectTypeDesc";
        }
    }
}
