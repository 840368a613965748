using System.Windows.Controls;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// The tools of the DRAROTIX variant, the alpha curve included (DRAROTIXToolbarManager).
    /// </summary>
    public partial class DRAROTIXToolbar : UserControl
    {
        public DRAROTIXToolbar()
        {
            InitializeComponent();
        }
    }
}
