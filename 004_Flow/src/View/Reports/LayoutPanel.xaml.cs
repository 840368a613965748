using System.Windows.Controls;

namespace Flow.View.Reports
{
    /// <summary>
    /// The Layout screen: DesignerController.Main puts the layout designer's surface in as its
    /// content. Its data context is null, so the surface does not inherit the project controller
    /// the main window's frame holds (the surface throws on any data context change).
    /// </summary>
    public partial class LayoutPanel : UserControl
    {
        public LayoutPanel()
        {
            InitializeComponent();
        }
    }
}
