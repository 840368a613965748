using System.Windows.Controls;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// Contrast, density and sharpen of the current image (its DataContext); LevelsToolController
    /// previews each change.
    /// </summary>
    public partial class ExposureToolPanel : UserControl
    {
        public ExposureToolPanel()
        {
            InitializeComponent();
        }
    }
}
