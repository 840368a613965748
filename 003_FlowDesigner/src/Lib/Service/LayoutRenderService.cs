/*
 * Turns a Layout into an image file or a printed page. For an image file, the layout is drawn to a
 * canvas at the requested DPI, with a floor of 96, wrapped in a Viewbox, laid out, and written as
 * a JPEG. For printing, barcode-font text items are taken out, the rest of the layout is
 * rasterised at 300 dpi to a JPEG in memory, and that JPEG is shown as one image on a canvas of 96
 * units per layout unit. The barcode items are then added back on top as live elements, and the
 * canvas is passed to PrintVisual. The extension class resolves a LayoutRenderService from
 * StructureMap on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using StructureMap;
using Flow.Designer.Model;
using Flow.Designer.Properties;

namespace Flow.Designer.Lib.Service
{
    public class LayoutRenderService
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public void GenerateImageFile(Model.Layout layout, int dpi, string filename, int JPGQuality, int RenderQuality)
        {
            logger.Info("Starting layout render to file: " + filename);
            //render canvas at a certain DPI
            layout.Dpi = dpi;
            // layout.Dpi keeps the requested value while the canvas uses the clamped one. For
            // example, a request for 72 stores 72 on the layout but draws at 96.
            int renderDpi = dpi;
            if (renderDpi < 96) renderDpi = 96; //don't allow < 96 dpi because defaults elements set to 1 inch wide
            var writableImage = GetCanvas(layout, renderDpi);
    
    
            // The tree is never shown in a window, so the explicit Measure, Arrange and
            // UpdateLayout pass is what gives the elements their sizes before they are rendered.
            var viewbox = new Viewbox() {
                Child = writableImage,
                Width = writableImage.Width,
                Height = writableImage.Height,
            };
            viewbox.Measure(new Size(writableImage.Width, writableImage.Height));
            viewbox.Arrange(new Rect(0, 0, writableImage.Width, writableImage.Height));
            viewbox.UpdateLayout();
    
            // The JPEG quality and render quality are passed on unchanged.
            viewbox.GenerateImageFile( filename, JPGQuality, RenderQuality );

            logger.Info("Finished render to file");
        }

        public void SendToPrinter(Model.Layout layout, PrintDialog dlg)
        {
            SendToPrinter(layout, dlg, false);
        }

        public void SendToPrinter(Model.Layout layout, bool showDialog)
        {
            SendToPrinter(layout, new PrintDialog(), showDialog);
        }

        public void SendToPrinter(Model.Layout layout, PrintDialog dlg, bool showDialog)
        {
            if (showDialog)
            {
                // A cancelled or closed dialog makes ShowDialog return false or null, and then
                // nothing is printed.
                if (!(dlg.ShowDialog() == true))
                {
                    return;
                }
            }
            try
            {
                // The JPEG in this stream backs the bitmap inside the wrapped canvas, so the
                // stream stays open until PrintVisual returns.
                using (MemoryStream ms = new MemoryStream())
                {
                    Canvas writableImage = GetImageWrappedCanvas(layout, ms);
                    dlg.PrintVisual(writableImage, "Flow Layout");
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        protected Canvas GetCanvas(Model.Layout layout, int dpi)
        {
            return layout.ToCanvas(dpi);
        }

        /// <summary>
        /// Printing always goes through the variant that keeps barcode text as separate elements.
        /// </summary>
        protected Canvas GetImageWrappedCanvas(Model.Layout layout, MemoryStream ms)
        {
            return GetImageWrappedCanvasRenderedBarcodes(layout, ms);
        }

        protected Canvas GetImageWrappedCanvasUnRendered(Model.Layout layout, MemoryStream ms)
        {
            
            return layout.ToCanvas(300);
        }
        protected Canvas GetImageWrappedCanvasRenderedBarcodes(Model.Layout layout, MemoryStream ms)
        {
                int dpi = 96;
                List<LayoutText> ltsToAdd = new List<LayoutText>();
                foreach (ILayoutItem li in layout.LayoutItems) {
                
                    // The type must match exactly, so subclasses of LayoutText are not taken. A
                    // text item is pulled out when any of its font family names contains "bar" or
                    // "bc", in any case.
                    if (li.GetType() == typeof(LayoutText)) {
                        var lt = (LayoutText)li;
                        if (!lt.FontFamily.FamilyNames.Any(fn => fn.Value.ToLower().Contains("bar"))) {
                            if (!lt.FontFamily.FamilyNames.Any(fn => fn.Value.ToLower().Contains("bc")))
                                continue;
                        }
                        ltsToAdd.Add(lt);
                    } 
                    
                }

                // Items are removed in a second loop, because removing them while enumerating
                // LayoutItems would break the enumeration. The removed items are not put back into
                // layout.LayoutItems; they only reach the wrapped canvas.
                foreach (var _lt in ltsToAdd) {
                    layout.LayoutItems.Remove(_lt);
                }
               




                // The remaining items are rasterised at 300 dpi into the stream. The position is
                // reset to 0 so that BitmapImage reads the JPEG from its start.
                Canvas writableImage = layout.ToCanvas(300);
                FrameworkElementRenderService s = new FrameworkElementRenderService(null);
                s.RenderToJpegStream(writableImage, 300, ms);
                ms.Position = 0;

                // Layout dimensions are multiplied by 96, so a LayoutWidth of 8 gives a canvas 768
                // units wide.
                Canvas wrappedImage = new Canvas();
                wrappedImage.BeginInit();
                wrappedImage.Width = layout.LayoutWidth * dpi;
                wrappedImage.Height = layout.LayoutHeight * dpi;
                wrappedImage.Background = new SolidColorBrush(layout.BackgroundColor);

                BitmapImage bitmapImageLayoutPng = new BitmapImage();
                bitmapImageLayoutPng.BeginInit();
                bitmapImageLayoutPng.StreamSource = ms;
                bitmapImageLayoutPng.EndInit();

                // The image is stretched over the whole canvas, so the 300-dpi bitmap is scaled
                // down into the 96-unit area.
                Image image = new Image();
                wrappedImage.Children.Add(image);

                image.BeginInit();
                image.Source = bitmapImageLayoutPng;
                image.HorizontalAlignment = HorizontalAlignment.Left;
                image.VerticalAlignment = VerticalAlignment.Top;

                image.SetValue(Canvas.TopProperty, (double)0);
                image.SetValue(Canvas.LeftProperty, (double)0);
                image.SetValue(FrameworkElement.WidthProperty, (double)wrappedImage.Width);
                image.SetValue(FrameworkElement.HeightProperty, (double)wrappedImage.Height);

                image.Measure(new Size(wrappedImage.Width, wrappedImage.Height));
                image.Arrange(new Rect(0, 0, wrappedImage.Width, wrappedImage.Height));

                image.EndInit();
                image.UpdateLayout();

                // The barcode-font text is placed on top of the bitmap as vector elements at each
                // item's own location, so it does not pass through the JPEG.
                foreach (var lt in ltsToAdd)
                {
                    LayoutItemExtensions.AddToCanvas(lt,wrappedImage, LayoutRenderQuality.High, null);
                }

                wrappedImage.EndInit();
                wrappedImage.Measure(new Size(wrappedImage.Width, wrappedImage.Height));
                wrappedImage.Arrange(new Rect(0, 0, wrappedImage.Width, wrappedImage.Height));
                wrappedImage.UpdateLayout();

                return wrappedImage;
        }
        /// <summary>
        /// Does the same as the barcode variant, but rasterises every item, text included, into the
        /// JPEG.
        /// </summary>
        protected Canvas GetImageWrappedCanvasRendered(Model.Layout layout, MemoryStream ms)
        {
            int dpi = 96;
            Canvas writableImage = layout.ToCanvas(300);
            FrameworkElementRenderService s = new FrameworkElementRenderService(null);
            s.RenderToJpegStream(writableImage, 300, ms);
            ms.Position = 0;

            Canvas wrappedImage = new Canvas();
            wrappedImage.BeginInit();
            wrappedImage.Width = layout.LayoutWidth * dpi;
            wrappedImage.Height = layout.LayoutHeight * dpi;
            wrappedImage.Background = new SolidColorBrush(layout.BackgroundColor);

            BitmapImage bitmapImageLayoutPng = new BitmapImage();
            bitmapImageLayoutPng.BeginInit();
            bitmapImageLayoutPng.StreamSource = ms;
            bitmapImageLayoutPng.EndInit();

            Image image = new Image();
            wrappedImage.Children.Add(image);

            image.BeginInit();
            image.Source = bitmapImageLayoutPng;
            image.HorizontalAlignment = HorizontalAlignment.Left;
            image.VerticalAlignment = VerticalAlignment.Top;

            image.SetValue(Canvas.TopProperty, (double)0);
            image.SetValue(Canvas.LeftProperty, (double)0);
            image.SetValue(FrameworkElement.WidthProperty, (double)wrappedImage.Width);
            image.SetValue(FrameworkElement.HeightProperty, (double)wrappedImage.Height);

            image.Measure(new Size(wrappedImage.Width, wrappedImage.Height));
            image.Arrange(new Rect(0, 0, wrappedImage.Width, wrappedImage.Height));

            image.EndInit();
            image.UpdateLayout();

            wrappedImage.EndInit();
            wrappedImage.Measure(new Size(wrappedImage.Width, wrappedImage.Height));
            wrappedImage.Arrange(new Rect(0, 0, wrappedImage.Width, wrappedImage.Height));
            wrappedImage.UpdateLayout();

            return wrappedImage;
        }
    }

    public static class LayoutRenderServiceExtensions
    {
        /// <summary>
        /// Each call fetches a LayoutRenderService from the container and delegates to it.
        /// </summary>
        public static void GenerateImageFile(this Model.Layout layout, int dpi, string filename, int JPGQuality, int RenderQuality) {
            ObjectFactory.GetInstance<LayoutRenderService>().GenerateImageFile(layout, dpi, filename, JPGQuality, RenderQuality );
        }
        public static void SendToPrinter(this Model.Layout layout, PrintDialog dlg)
            { ObjectFactory.GetInstance<LayoutRenderService>().SendToPrinter(layout, dlg); }
        public static void SendToPrinter(this Model.Layout layout, bool showDialog) 
            { ObjectFactory.GetInstance<LayoutRenderService>().SendToPrinter(layout, showDialog); }
    }
}
