/*
 * Window that shows a single BitmapSource and closes on any user action, reporting a choice
 * through DialogResult. Clicking grid A, button A or Close, or releasing any key, gives true;
 * clicking grid B or button B gives false.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Flow.Schema.LinqModel.DataContext;
using System.Windows;
using NLog;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ShowAnImage.xaml
    /// </summary>
    public partial class ShowAnImage : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ShowAnImage(BitmapSource newImage)
        {
            InitializeComponent();
            imgNew.Source = newImage;
        }
        /// <summary>
        /// Only the two A/B grids and buttons distinguish a choice; every other way of closing
        /// reports true.
        /// </summary>
        private void GridA_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DialogResult = true;
        }

        private void GridB_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DialogResult = false;
        }

        private void buttonSelectA_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void buttonSelectB_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
        }
        /// <summary>
        /// Releasing any key, Escape included, closes the window with true.
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            DialogResult = true;
        }

        private void buttonClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
