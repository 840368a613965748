using System.Windows.Controls;

namespace Flow.View.Edit
{
    /// <summary>
    /// The panel OrganizationEditController is handed; it holds nothing of its own.
    /// </summary>
    public partial class OrganizationEditPanel : UserControl
    {
        public OrganizationEditPanel()
        {
            InitializeComponent();
        }
    }
}
