using System.Windows.Controls;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// The tools of the image match variant (DefaultToolbarManager wires the buttons by name).
    /// </summary>
    public partial class DefaultToolbar : UserControl
    {
        public DefaultToolbar()
        {
            InitializeComponent();
        }
    }
}
