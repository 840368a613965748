/*
 * Renders one composite end to end through DRAROTIXRenderer.RenderToFile and the green-screen
 * cache. The input is a 60x40 JPEG with a red square on the green backdrop, a 30x30 blue sky
 * behind it, Orientation 90 and SoftenEdges off. The test checks the turned size and the colours
 * of the render. It then checks that after StoreCachedImageRender the render counts as cached and
 * a transparent PNG sits beside it. Finally, changing the settings must make the render uncached
 * and its file gone. The constructor creates a GUID-named temp folder, and Dispose deletes it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Renderer;
using Xunit;

namespace Flow.Tests.GreenScreen
{
    // A composite is rendered from a foreground with its settings and a background, the
    // way SubjectImage renders through DRAROTIXRenderer and the green-screen cache.
    public class GreenScreenRenderTests : IDisposable
    {
        /// <summary>
        /// The backdrop, subject and sky colours are far apart in every channel, so the loose
        /// AssertNear still tells them apart.
        /// </summary>
        static readonly Color Backdrop = Color.FromArgb(0, 177, 64);
        static readonly Color Subject = Color.FromArgb(200, 30, 30);
        static readonly Color Sky = Color.FromArgb(20, 40, 200);
        readonly string _dir = Path.Combine(Path.GetTempPath(), "gs-render-" + Guid.NewGuid().ToString("N"));

        public GreenScreenRenderTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }

        /// <summary>
        /// A difference below 24 per channel allows for JPEG loss in the foreground and the render.
        /// </summary>
        static void AssertNear(Color expected, Color actual)
        {
            Assert.True(Math.Abs(expected.R - actual.R) < 24 && Math.Abs(expected.G - actual.G) < 24 && Math.Abs(expected.B - actual.B) < 24,
                "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void CompositeIsRenderedTurnedAndCachedUntilItsSettingsChange()
        {
            // The red square covers 20..39 by 10..29, so its centre is (30,20).
            string foreground = Path.Combine(_dir, "IMG_1.jpg");
            using (Bitmap image = Filled(60, 40, Backdrop))
            {
                using (Graphics g = Graphics.FromImage(image))
                using (Brush brush = new SolidBrush(Subject))
                    g.FillRectangle(brush, 20, 10, 20, 20);
                image.Save(foreground, ImageFormat.Jpeg);
            }
            string background = Path.Combine(_dir, "sky.png");
            using (Bitmap sky = Filled(30, 30, Sky))
                sky.Save(background, ImageFormat.Png);

            GreenScreenCache.Initialize(foreground);
            GreenScreenCacheData data = new GreenScreenCacheData
            {
                ForegroundPath = foreground,
                RenderPath = Path.Combine(GreenScreenCache.GetCacheDirectory(foreground), "IMG_1.jpg"),
                Orientation = 90,
                BackgroundPath = background,
                GreenScreenSettings = new SelectionConfiguration { SoftenEdges = false }.ToXmlStr()
            };
            // Before any render, the cache has nothing for these settings.
            Assert.False(GreenScreenCache.CachedImageRenderExists(data));

            DRAROTIXRenderer.RenderToFile(data);
            using (Bitmap render = new Bitmap(data.RenderPath))
            {
                // turned a quarter clockwise: the subject's centre (30,20) lands at (19,30)
                Assert.Equal(new Size(40, 60), render.Size);
                // The corner of the turned image lies on the dropped backdrop, so the sky shows
                // there.
                AssertNear(Sky, render.GetPixel(2, 2));
                // A quarter turn clockwise of a 40-high image maps (x,y) to (39-y, x): (30,20)
                // goes to (39-20, 30) = (19,30).
                AssertNear(Subject, render.GetPixel(19, 30));
            }

            // After storing, the render counts as cached for exactly these settings.
            GreenScreenCache.StoreCachedImageRender(data);
            Assert.True(GreenScreenCache.CachedImageRenderExists(data));
            // the transparent foreground beside the composite, for layouts and galleries
            using (Bitmap png = new Bitmap(Path.ChangeExtension(data.RenderPath, ".png")))
            {
                // The PNG shares the render's turned coordinates: alpha 0 where the backdrop was
                // dropped, 255 on the subject.
                Assert.Equal(0, png.GetPixel(2, 2).A);
                Assert.Equal(255, png.GetPixel(19, 30).A);
            }

            // New settings (Tolerance 10, with SoftenEdges left at its default) no longer match
            // the stored render.
            data.GreenScreenSettings = new SelectionConfiguration { Tolerance = 10 }.ToXmlStr();
            Assert.False(GreenScreenCache.CachedImageRenderExists(data));
            // After the check with changed settings, the old render file is gone as well.
            Assert.False(File.Exists(data.RenderPath));
        }
    }
}
