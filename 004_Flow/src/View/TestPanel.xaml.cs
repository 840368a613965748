using System.Windows.Controls;

namespace Flow.View
{
    /// <summary>
    /// The screen behind the header's Test button, a place for trying things out.
    /// </summary>
    public partial class TestPanel : UserControl
    {
        public TestPanel()
        {
            InitializeComponent();
        }
    }
}
