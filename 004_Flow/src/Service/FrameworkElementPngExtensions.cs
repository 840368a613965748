using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Flow.Service
{
    public static class FrameworkElementPngExtensions
    {
        /// <summary>
        /// The element drawn one pixel per unit of its size, as PNG file bytes.
        /// </summary>
        public static byte[] ToPngBytes(this FrameworkElement element)
        {
            var width = (int)(element.ActualWidth > 0 ? element.ActualWidth : element.Width);
            var height = (int)(element.ActualHeight > 0 ? element.ActualHeight : element.Height);
            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            target.Render(element);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(target));
            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }
    }
}
