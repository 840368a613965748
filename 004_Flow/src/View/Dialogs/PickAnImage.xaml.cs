using System.Windows;
using System.Windows.Media.Imaging;
using Flow.Controller;
using NLog;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Shown when a subject may hold one image only: the new hot-folder image beside the subject's
    /// current one. True means the new image replaces the current one, false keeps the current one.
    /// </summary>
    public partial class PickAnImage : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public PickAnImage(BitmapSource newImage, BitmapSource origImage, bool useOverlayPng, FlowController flowController)
        {
            InitializeComponent();
            imgNew.Source = newImage;
            imgOriginal.Source = origImage;

            if (useOverlayPng)
            {
                var capture = flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture;
                imgNewOverlay.Source = LoadOverlay(newImage, capture.OverlayPngPath, capture.HorizontalOverlayPngPath);
                imgOriginalOverlay.Source = LoadOverlay(origImage, capture.OverlayPngPath, capture.HorizontalOverlayPngPath);
            }
        }

        /// <summary>
        /// The crop overlay of the image's orientation, as on the current image panel: a square or
        /// portrait image takes the vertical overlay.
        /// </summary>
        private static BitmapImage LoadOverlay(BitmapSource image, string verticalPng, string horizontalPng)
        {
            if (image == null)
                return null;
            string path = (image.Height >= image.Width) ? verticalPng : horizontalPng;
            try
            {
                return string.IsNullOrEmpty(path) ? null : Flow.Lib.ImageUtils.ImageLoader.LoadImage(path);
            }
            catch
            {
                return null;
            }
        }

        private void GridA_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Pick(true);
        }

        private void GridB_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Pick(false);
        }

        private void buttonSelectA_Click(object sender, RoutedEventArgs e)
        {
            Pick(true);
        }

        private void buttonSelectB_Click(object sender, RoutedEventArgs e)
        {
            Pick(false);
        }

        private void Pick(bool useNewImage)
        {
            logger.Info("Picked the {0} image", useNewImage ? "new" : "current");
            DialogResult = useNewImage;
        }
    }
}
