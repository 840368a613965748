using System.Windows.Controls;

namespace Flow.View.Capture
{
    /// <summary>
    /// The layout preview pane of the capture screen; LayoutPreviewController drives it.
    /// </summary>
    public partial class TemplatePreviewPanel : UserControl
    {
        public TemplatePreviewPanel()
        {
            InitializeComponent();
        }
    }
}
