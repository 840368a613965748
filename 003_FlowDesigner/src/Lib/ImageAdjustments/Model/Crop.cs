using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Flow.Designer.Lib.ImageAdjustments.Model
{
    /// <summary>
    /// A crop as fractions (0..1) of the image: left, top, width and height. A crop with no width
    /// or no height means the whole image.
    /// </summary>
    public class Crop
    {
        public double CropL { get; set; }
        public double CropT { get; set; }
        public double CropW { get; set; }
        public double CropH { get; set; }

        /// <summary>
        /// The crop in pixels of the given image, cut back to stay inside it. Example: width 4000,
        /// CropL 0.1 and CropW 0.95 give left 400 and width 3600.
        /// </summary>
        public Int32Rect ToInt32Rect(BitmapSource source)
        {
            if (source == null || CropW <= 0 || CropH <= 0) return Int32Rect.Empty;

            int imageWidth = source.PixelWidth;
            int imageHeight = source.PixelHeight;
            int left = Math.Max(0, (int)(CropL * imageWidth));
            int top = Math.Max(0, (int)(CropT * imageHeight));
            int width = (int)(CropW * imageWidth);
            int height = (int)(CropH * imageHeight);

            if (left + width > imageWidth) width = imageWidth - left;
            if (top + height > imageHeight) height = imageHeight - top;
            if (width <= 0 || height <= 0) return Int32Rect.Empty;

            return new Int32Rect(left, top, width, height);
        }
    }
}
