using System.Windows.Controls;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// The image adjustment screen: the image list, the current image and the tool panels.
    /// ImageAdjustmentsController wires it up and is its DataContext.
    /// </summary>
    public partial class ImageAdjustmentsPanel : UserControl
    {
        public ImageAdjustmentsPanel()
        {
            InitializeComponent();
        }
    }
}
