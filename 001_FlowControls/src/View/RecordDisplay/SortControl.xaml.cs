using System.ComponentModel;
using System.Windows.Controls;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// One sort key over the subjects: a field of the project bound as DataContext, and a
    /// direction.
    /// </summary>
    public partial class SortControl : UserControl
    {
        public SortControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sorts on the field's display name; the name is null while no field is chosen.
        /// </summary>
        public SortDescription SortDescription
        {
            get
            {
                return new SortDescription(cmbSortField.SelectedValue as string,
                    cmbSortDirection.SelectedIndex == 1 ? ListSortDirection.Descending : ListSortDirection.Ascending);
            }
        }
    }
}
