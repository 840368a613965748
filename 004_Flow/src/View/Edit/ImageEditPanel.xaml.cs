using System.Windows.Controls;

namespace Flow.View.Edit
{
    /// <summary>
    /// The Image View tab: the current subject's images, the selected one shown large.
    /// </summary>
    public partial class ImageEditPanel : UserControl
    {
        public ImageEditPanel()
        {
            InitializeComponent();
        }
    }
}
