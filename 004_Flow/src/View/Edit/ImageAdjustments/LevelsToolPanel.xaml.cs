using System.Windows.Controls;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// Red, green and blue offsets of the current image (its DataContext); LevelsToolController
    /// previews each change.
    /// </summary>
    public partial class LevelsToolPanel : UserControl
    {
        public LevelsToolPanel()
        {
            InitializeComponent();
        }
    }
}
