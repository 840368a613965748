using System.Windows.Controls;

namespace Flow.Controls.ImageDisplay
{
    /// <summary>
    /// Interaction logic for FilmstripThumbs.xaml
    /// </summary>
    public partial class FilmstripThumbs : UserControl
    {
        /// <summary>
        /// Only loads the markup; the layout holds an empty grid.
        /// </summary>
        public FilmstripThumbs()
        {
            InitializeComponent();
        }
    }
}
