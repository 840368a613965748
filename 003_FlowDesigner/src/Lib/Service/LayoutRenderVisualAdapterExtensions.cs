/*
 * Converts layouts to WPF canvases, and canvases to bitmaps or PNG bytes. ToCanvas delegates to a
 * LayoutCanvasAdapter taken from StructureMap and uses High quality unless another quality is
 * given. ToPngBytes renders at 300/300 dpi, so its pixel size equals the canvas Width and Height.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Xaml;
using Flow.Lib.Helpers;
using System.Security.Cryptography;
using System.Windows.Threading;
using Flow.Designer.Model;


namespace Flow.Designer.Lib.Service
{
    public static class LayoutRenderVisualAdapterExtensions
    {
        public static Canvas ToCanvas(this Layout layout, int dpi) {
            return layout.ToCanvas(dpi, LayoutRenderQuality.High);
        }
        public static Canvas ToCanvas(this Layout layout, int dpi, LayoutRenderQuality quality) {
            return StructureMap.ObjectFactory.GetInstance<LayoutCanvasAdapter>().LayoutToCanvas(layout, dpi, quality);
        }

        public static byte[] ToPngBytes(this Canvas canvas)
        {
            RenderTargetBitmap bitmap = canvas.ToRenderTargetBitmap(300);

            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream stream = new MemoryStream())
            {
                enc.Save(stream);
                return stream.ToArray();
            }

        }

        /// <summary>
        /// The canvas is measured with unlimited space and placed in a Viewbox to force a layout
        /// pass. The pixel size is the canvas Width and Height times finalDpi/sourceDpi; for
        /// example, a width of 2400 with source 300 and final 150 gives 1200 pixels.
        /// </summary>
        public static RenderTargetBitmap ToRenderTargetBitmap(this Canvas canvas, int sourceDpi = 300, int finalDpi = 300)
        {
            var viewbox = new Viewbox();
            viewbox.Child = canvas;
            canvas.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            viewbox.Measure(canvas.DesiredSize);
            viewbox.Arrange(new Rect(new Point(), canvas.DesiredSize));
            viewbox.UpdateLayout();

            var dpiScale = (double)finalDpi / (double)sourceDpi;

            var width = (int)(canvas.Width * dpiScale);
            var height = (int)(canvas.Height * dpiScale);

            var bitmap = new RenderTargetBitmap(width, height, finalDpi, finalDpi, PixelFormats.Pbgra32);
            bitmap.Render(viewbox);
            return bitmap;
        }
    }
}
