using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Flow.GreenScreen.Data;
using RenteLin.Logging;

namespace Flow.GreenScreen.Renderer
{
    /// <summary>
    /// Renders a composite from the arguments alone, touching no panel or manager state, so it runs
    /// on any thread: the keyed foreground over the background, which is scaled to cover the
    /// foreground's frame and centred.
    /// </summary>
    public static class IsolatedGreenScreenRenderer
    {
        /// <summary>
        /// Without settings the foreground is taken as it is (a PNG that has its own transparency).
        /// The drop-out is taken from, or else kept in, the green-screen cache of foregroundPath.
        /// </summary>
        public static Bitmap IsolatedRenderImage(Bitmap originalImage, string configXml, string bgPath, string foregroundPath, ProgressChangedEventHandler progress)
        {
            PlLog.Logger.Info("Rendering green screen: " + foregroundPath + " over " + bgPath);
            using (Bitmap dropout = GetDropout(originalImage, configXml, foregroundPath, progress))
            using (Bitmap background = new Bitmap(bgPath))
            using (Bitmap fitted = FitBackground(background, dropout.Width, dropout.Height))
            {
                Bitmap result = new Bitmap(dropout.Width, dropout.Height, PixelFormat.Format24bppRgb);
                // An image may carry no resolution (0 dpi), which cannot be set.
                if (originalImage.HorizontalResolution > 0 && originalImage.VerticalResolution > 0)
                    result.SetResolution(originalImage.HorizontalResolution, originalImage.VerticalResolution);
                Rectangle frame = new Rectangle(0, 0, dropout.Width, dropout.Height);
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.DrawImage(fitted, frame);
                    g.DrawImage(dropout, frame);
                }
                return result;
            }
        }

        static Bitmap GetDropout(Bitmap originalImage, string configXml, string foregroundPath, ProgressChangedEventHandler progress)
        {
            if (string.IsNullOrEmpty(configXml))
                return new Bitmap(originalImage);

            string cachedPath = GreenScreenCache.GetDropoutPath(foregroundPath);
            // The drop-out serves only the settings and foreground it was keyed from (kept beside it in .gskey).
            string key = cachedPath == null ? null : configXml + File.GetLastWriteTimeUtc(foregroundPath).Ticks;
            if (cachedPath != null && File.Exists(cachedPath) && File.Exists(cachedPath + ".gskey") && File.ReadAllText(cachedPath + ".gskey") == key)
            {
                using (Bitmap cached = new Bitmap(cachedPath))
                {
                    if (cached.Size == originalImage.Size)
                        return new Bitmap(cached);
                }
            }

            Bitmap dropout = GreenScreenAlgorithm.RenderDropOutToBitmap(originalImage, configXml, progress);
            if (cachedPath != null)
            {
                dropout.Save(cachedPath, ImageFormat.Png);
                File.WriteAllText(cachedPath + ".gskey", key);
            }
            return dropout;
        }

        /// <summary>
        /// The background scaled to cover width x height and cropped to it around its centre. The
        /// green-screen panel draws its preview background the same way.
        /// </summary>
        public static Bitmap FitBackground(Bitmap background, int width, int height)
        {
            double scale = Math.Max((double)width / background.Width, (double)height / background.Height);
            double sourceWidth = width / scale;
            double sourceHeight = height / scale;
            RectangleF source = new RectangleF((float)((background.Width - sourceWidth) / 2), (float)((background.Height - sourceHeight) / 2), (float)sourceWidth, (float)sourceHeight);

            Bitmap fitted = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(fitted))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(background, new RectangleF(0, 0, width, height), source, GraphicsUnit.Pixel);
            }
            return fitted;
        }
    }
}
