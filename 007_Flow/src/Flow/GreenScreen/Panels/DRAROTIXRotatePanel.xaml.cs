using System.Windows.Controls;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Turns the view of the image by quarter turns (DRAROTIXRotatePanelManager).
    /// </summary>
    public partial class DRAROTIXRotatePanel : UserControl
    {
        public DRAROTIXRotatePanel()
        {
            InitializeComponent();
        }
    }
}
