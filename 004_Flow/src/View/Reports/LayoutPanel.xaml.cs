using System.Windows.Controls;

namespace Flow.View.Reports
{
    /// <summary>
    /// The Layout screen: DesignerController.Main puts the layout designer's surface in as its
    /// content.
    /// </summary>
    public partial class LayoutPanel : UserControl
    {
        public LayoutPanel()
        {
            InitializeComponent();
        }
    }
}
