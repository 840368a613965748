using System.Windows.Controls;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Which image of how many is shown, with previous/next (the Visible variant); MainDisplayManager
    /// fills and wires it.
    /// </summary>
    public partial class RecordsetInfoPanel : UserControl
    {
        public RecordsetInfoPanel()
        {
            InitializeComponent();
        }
    }
}
