using System.Windows.Controls;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// Crop settings: the preset ratio and whether it is kept when moving to another image.
    /// CropToolController runs it.
    /// </summary>
    public partial class CropToolPanel : UserControl
    {
        public CropToolPanel()
        {
            InitializeComponent();
        }
    }
}
