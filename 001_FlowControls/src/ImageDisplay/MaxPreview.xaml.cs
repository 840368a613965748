using System.Windows;
using System.Windows.Controls;

namespace Flow.Controls.ImageDisplay
{
    /// <summary>
    /// Interaction logic for MaxPreview.xaml
    /// </summary>
    public partial class MaxPreview : UserControl
    {
        /// <summary>
        /// Only loads the markup, which holds a single image.
        /// </summary>
        public MaxPreview()
        {
            InitializeComponent();
        }
    }
}
