using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Flow.GreenScreen.Renderer;

namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// Makes the drop-out of an image: a 32-bit copy whose key-coloured background is transparent,
    /// following a SelectionConfiguration. Works on System.Drawing bitmaps only, so it runs off the
    /// UI thread and without WPF.
    /// </summary>
    public static class GreenScreenAlgorithm
    {
        /// <summary>
        /// Width of the colour-distance band above the tolerance over which a pixel goes from
        /// transparent to opaque; the alpha curve shapes that ramp.
        /// </summary>
        const double TransitionWidth = 32;
        const int SoftenRadius = 2;

        public static Bitmap RenderDropOutToBitmap(Bitmap image, string configXml, ProgressChangedEventHandler progress)
        {
            return CreateDropoutImage(image, SelectionConfiguration.FromXmlStr(configXml), progress);
        }

        /// <summary>
        /// The source bitmap is left as it is. Steps: key colour, painted areas, alpha curve, spill,
        /// edge softening.
        /// </summary>
        public static Bitmap CreateDropoutImage(Bitmap image, SelectionConfiguration config, ProgressChangedEventHandler progress)
        {
            Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            // An image may carry no resolution (0 dpi), which cannot be set.
            if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
                result.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
            }
            Report(progress, 10);

            BitmapData data = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte[] pixels = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);

            KeyColour(pixels, data.Stride, result.Width, result.Height, config);
            Report(progress, 40);
            foreach (SelectionArea area in config.Selections)
            {
                ApplySelection(pixels, data.Stride, result.Width, result.Height, area);
            }
            Report(progress, 60);
            if (config.AlphaCurve != null && config.AlphaCurve.Count > 0)
            {
                byte[] table = AlphaCurve.CreateTable(config.AlphaCurve.ToArray());
                for (int i = 3; i < pixels.Length; i += 4)
                    pixels[i] = table[pixels[i]];
            }
            Despill(pixels, config);
            Report(progress, 70);

            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            result.UnlockBits(data);

            if (config.SoftenEdges)
            {
                result = new DefocusCommand(SoftenRadius, 0).Apply(result);
            }
            Report(progress, 100);
            return result;
        }

        static double Cb(int r, int g, int b)
        {
            return -0.168736 * r - 0.331264 * g + 0.5 * b;
        }

        static double Cr(int r, int g, int b)
        {
            return 0.5 * r - 0.418688 * g - 0.081312 * b;
        }

        /// <summary>
        /// Alpha from the pixel's distance to the key colour in the Cb/Cr plane (brightness left
        /// out), so lighter and darker parts of the backdrop key like the backdrop itself.
        /// </summary>
        static void KeyColour(byte[] pixels, int stride, int width, int height, SelectionConfiguration config)
        {
            double keyCb = Cb(config.KeyRed, config.KeyGreen, config.KeyBlue);
            double keyCr = Cr(config.KeyRed, config.KeyGreen, config.KeyBlue);
            double strength = Math.Max(0, Math.Min(1, config.BackgroundStrength));
            double tolerance = config.Tolerance;

            for (int y = 0; y < height; y++)
            {
                // Memory order of a 32bpp ARGB pixel is blue, green, red, alpha.
                for (int i = y * stride, end = i + width * 4; i < end; i += 4)
                {
                    int b = pixels[i], g = pixels[i + 1], r = pixels[i + 2];
                    double dCb = Cb(r, g, b) - keyCb;
                    double dCr = Cr(r, g, b) - keyCr;
                    double distance = Math.Sqrt(dCb * dCb + dCr * dCr);
                    double keep = distance <= tolerance ? 0 : (distance >= tolerance + TransitionWidth ? 1 : (distance - tolerance) / TransitionWidth);
                    keep = 1 - (1 - keep) * strength;
                    pixels[i + 3] = (byte)Math.Round(pixels[i + 3] * keep);
                }
            }
        }

        /// <summary>
        /// Spill: in a pixel that is partly transparent, the key's strongest channel is pulled down
        /// towards the other two in the share that is transparent, so edges lose the backdrop's
        /// tint. Opaque pixels, kept areas among them, keep their colour.
        /// </summary>
        static void Despill(byte[] pixels, SelectionConfiguration config)
        {
            int dominant = config.KeyGreen >= config.KeyRed && config.KeyGreen >= config.KeyBlue ? 1 : (config.KeyBlue >= config.KeyRed ? 0 : 2);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                int alpha = pixels[i + 3];
                if (alpha == 255)
                    continue;
                int c = pixels[i + dominant];
                int limit = Math.Max(pixels[i + (dominant + 1) % 3], pixels[i + (dominant + 2) % 3]);
                if (c > limit)
                    pixels[i + dominant] = (byte)(limit + (c - limit) * alpha / 255);
            }
        }

        /// <summary>
        /// Rasterizes the area (anti-aliased) inside its bounds and raises or lowers the alpha there.
        /// </summary>
        static void ApplySelection(byte[] pixels, int stride, int width, int height, SelectionArea area)
        {
            var polygons = area.GetPolygons(width, height);
            if (polygons.Count == 0)
                return;
            using (GraphicsPath path = new GraphicsPath(FillMode.Winding))
            {
                foreach (PointF[] polygon in polygons)
                    path.AddPolygon(polygon);
                RectangleF b = path.GetBounds();
                Rectangle bounds = Rectangle.Intersect(Rectangle.FromLTRB((int)Math.Floor(b.Left) - 1, (int)Math.Floor(b.Top) - 1, (int)Math.Ceiling(b.Right) + 1, (int)Math.Ceiling(b.Bottom) + 1), new Rectangle(0, 0, width, height));
                if (bounds.Width <= 0 || bounds.Height <= 0)
                    return;

                using (Bitmap mask = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(mask))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.TranslateTransform(-bounds.X, -bounds.Y);
                        g.FillPath(Brushes.White, path);
                    }
                    BitmapData maskData = mask.LockBits(new Rectangle(0, 0, mask.Width, mask.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    byte[] maskPixels = new byte[maskData.Stride * maskData.Height];
                    Marshal.Copy(maskData.Scan0, maskPixels, 0, maskPixels.Length);
                    mask.UnlockBits(maskData);

                    double opacity = Math.Max(0, Math.Min(1, area.Opacity));
                    for (int y = 0; y < bounds.Height; y++)
                    {
                        for (int x = 0; x < bounds.Width; x++)
                        {
                            int m = maskPixels[y * maskData.Stride + x * 4 + 3];
                            if (m == 0)
                                continue;
                            double amount = m / 255.0 * opacity;
                            int i = (bounds.Y + y) * stride + (bounds.X + x) * 4 + 3;
                            pixels[i] = (byte)Math.Round(area.IsBackground ? pixels[i] * (1 - amount) : pixels[i] + (255 - pixels[i]) * amount);
                        }
                    }
                }
            }
        }

        static void Report(ProgressChangedEventHandler progress, int percent)
        {
            if (progress != null)
                progress(null, new ProgressChangedEventArgs(percent, null));
        }
    }
}
