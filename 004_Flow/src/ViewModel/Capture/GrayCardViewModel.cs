using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Flow.Lib;
using Flow.View.Capture;
using NLog;

namespace Flow.ViewModel.Capture
{
    /// <summary>
    /// The gray card ("Mr Gray") check: the image in view is shown on the gray card panel, and the
    /// mean brightness of the area marked on it (the gray card) is compared with 18% gray. The
    /// difference, in thirds of a stop, lights the panel's -4..4 indicator.
    /// </summary>
    public class GrayCardViewModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private const double MiddleGray = 0.18;
        private const double Gamma = 2.2;

        private GrayCardPanel GrayCardPanel { get; set; }

        public GrayCardViewModel(GrayCardPanel pnl)
        {
            GrayCardPanel = pnl;
        }

        private FlowImage _mainImage;
        public FlowImage MainImage
        {
            get { return _mainImage; }
            set
            {
                _mainImage = value;
                GrayCardPanel.imgCurrentImage.Source = (value == null) ? null : value.IntermediateImage;
                MeasureSelectedArea();
            }
        }

        private Rect _imageAreaSelected = Rect.Empty;
        /// <summary>
        /// The marked area as fractions of the image's width and height.
        /// </summary>
        public Rect ImageAreaSelected
        {
            get { return _imageAreaSelected; }
            set
            {
                _imageAreaSelected = value;
                MeasureSelectedArea();
            }
        }

        private void MeasureSelectedArea()
        {
            BitmapSource image = GrayCardPanel.imgCurrentImage.Source as BitmapSource;
            Rect area = _imageAreaSelected;
            if (image == null || area.IsEmpty || !IsFinite(area.X) || !IsFinite(area.Y) || !IsFinite(area.Width) || !IsFinite(area.Height))
                return;

            int left = Clamp((int)(area.X * image.PixelWidth), 0, image.PixelWidth - 1);
            int top = Clamp((int)(area.Y * image.PixelHeight), 0, image.PixelHeight - 1);
            int width = Clamp((int)Math.Ceiling(area.Width * image.PixelWidth), 1, image.PixelWidth - left);
            int height = Clamp((int)Math.Ceiling(area.Height * image.PixelHeight), 1, image.PixelHeight - top);

            var pixels = new byte[width * height * 4];
            new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0)
                .CopyPixels(new Int32Rect(left, top, width, height), pixels, width * 4, 0);

            double sum = 0;
            for (int i = 0; i < pixels.Length; i += 4)
            {
                sum += 0.114 * pixels[i] + 0.587 * pixels[i + 1] + 0.299 * pixels[i + 2];
            }
            double luminance = sum / (width * height);
            int steps = ExposureSteps(luminance);
            logger.Info("Gray card measured: luminance={0:0.0} steps={1}", luminance, steps);
            GrayCardPanel.UpdateBarPosGumballs(steps);
        }

        /// <summary>
        /// Thirds of a stop between a mean 8-bit luminance and 18% gray (about 118): 0 is right,
        /// negative is under-exposed, positive over-exposed.
        /// </summary>
        public static int ExposureSteps(double luminance)
        {
            double linear = Math.Pow(Math.Max(luminance, 0.5) / 255.0, Gamma);
            return (int)Math.Round(3 * Math.Log(linear / MiddleGray, 2));
        }

        private static bool IsFinite(double d)
        {
            return !double.IsNaN(d) && !double.IsInfinity(d);
        }

        private static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
