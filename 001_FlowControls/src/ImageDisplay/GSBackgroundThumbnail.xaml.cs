/*
 * Hosts the markup-defined thumbnail, built in the constructor. Its Loaded handler runs when the
 * control loads and takes no action.
 */
using System.Windows;
using System.Windows.Controls;

namespace Flow.Controls.ImageDisplay
{
    /// <summary>
    /// Interaction logic for GSBackgroundThumbnail.xaml
    /// </summary>
    public partial class GSBackgroundThumbnail : UserControl
    {
        public GSBackgroundThumbnail()
        {
            InitializeComponent();
        }    

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
