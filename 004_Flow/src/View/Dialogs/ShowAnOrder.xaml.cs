/*
 * Window that shows the IntermediateImage of a subject image, or of an order package's FirstImage,
 * and closes on any user action with a DialogResult. Grid A, button A, Close and any key release
 * give true; grid B and button B give false.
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
    /// Interaction logic for ShowAnOrder.xaml
    /// </summary>
    public partial class ShowAnOrder : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ShowAnOrder(OrderPackage op)
        {
            InitializeComponent();
            // Only the package's first image is shown. The explicit cast means a non-BitmapSource
            // IntermediateImage throws InvalidCastException, while a null passes through as an
            // empty source.
            imgNew.Source = (BitmapSource)op.FirstImage.IntermediateImage;
        }
        public ShowAnOrder(SubjectImage si)
        {
            InitializeComponent();
            imgNew.Source = (BitmapSource)si.IntermediateImage;
        }
        /// <summary>
        /// The A/B grids and buttons are the only handlers that tell a choice apart; all others
        /// report true.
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
