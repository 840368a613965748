using System.Windows.Controls;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// The list of images being adjusted; ImageListController fills it.
    /// </summary>
    public partial class ImageListPanel : UserControl
    {
        public ImageListPanel()
        {
            InitializeComponent();
        }
    }
}
