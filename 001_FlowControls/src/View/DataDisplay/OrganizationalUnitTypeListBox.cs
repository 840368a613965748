namespace Flow.Controls.View.DataDisplay
{
    /// <summary>
    /// Organizational unit types, dragged from here into a template's organization structure.
    /// </summary>
    public class OrganizationalUnitTypeListBox : DragSourceListBox
    {
        public OrganizationalUnitTypeListBox()
        {
            DisplayMemberPath = "OrganizationalUnitTypeDesc";
        }
    }
}
