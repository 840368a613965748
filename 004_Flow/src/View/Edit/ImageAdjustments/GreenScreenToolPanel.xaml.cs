using System.Windows.Controls;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// The green-screen place of the adjustment tools; green-screen keying itself is edited on
    /// the Edit screen's Green Screen tab.
    /// </summary>
    public partial class GreenScreenToolPanel : UserControl
    {
        public GreenScreenToolPanel()
        {
            InitializeComponent();
        }
    }
}
