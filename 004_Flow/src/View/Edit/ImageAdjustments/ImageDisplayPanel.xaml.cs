using System.Windows.Controls;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// Shows the image being adjusted with its crop (drawn by the crop tool on CropCanvas) and the
    /// chosen overlay, and the navigation and apply buttons.
    /// </summary>
    public partial class ImageDisplayPanel : UserControl
    {
        public ImageDisplayPanel()
        {
            InitializeComponent();
        }
    }
}
