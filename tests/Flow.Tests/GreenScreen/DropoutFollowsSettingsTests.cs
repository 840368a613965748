/*
 * Renders and caches a composite with default keying, then asks for a second render of the same
 * foreground. The second render has its own "_3" render path and BackgroundStrength 0. That render
 * must not count as cached and must be keyed anew, keeping the green backdrop. Every file lives in
 * a GUID-named temp folder, which Dispose deletes.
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
    // After the settings change, a composite for another background (SubjectImage's
    // "_<index>" render of an ordered background) is keyed with the new settings, not from the
    // drop-out kept in the cache for the old ones.
    public class DropoutFollowsSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a fresh instance for each test and calls Dispose after it, so each run gets
        /// its own folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "gs-dropout-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Saves a 40x30 image filled with one colour; the foreground goes out as JPEG, the
        /// background as PNG.
        /// </summary>
        static void Save(string path, Color color, ImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(40, 30, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(path, format);
            }
        }

        [Fact]
        public void RenderForANewBackgroundUsesTheChangedSettings()
        {
            Directory.CreateDirectory(_dir);
            string foreground = Path.Combine(_dir, "IMG_1.jpg");
            // The same green that KeyingTests shows dropping under the default settings, so the
            // first render removes all of it.
            Save(foreground, Color.FromArgb(0, 177, 64), ImageFormat.Jpeg);
            string background = Path.Combine(_dir, "sky.png");
            Save(background, Color.FromArgb(20, 40, 200), ImageFormat.Png);
            // The cache is initialized for the foreground before its directory is asked for; both
            // renders are written there.
            GreenScreenCache.Initialize(foreground);
            string cache = GreenScreenCache.GetCacheDirectory(foreground);

            GreenScreenCacheData data = new GreenScreenCacheData
            {
                ForegroundPath = foreground,
                RenderPath = Path.Combine(cache, "IMG_1.jpg"),
                BackgroundPath = background,
                GreenScreenSettings = new SelectionConfiguration { SoftenEdges = false }.ToXmlStr()
            };
            DRAROTIXRenderer.RenderToFile(data);
            // This caches the drop-out keyed with the old settings, the one the second render must
            // not reuse.
            GreenScreenCache.StoreCachedImageRender(data);

            // nothing is removed any more: the green backdrop stays in front of the sky
            GreenScreenCacheData ordered = new GreenScreenCacheData
            {
                ForegroundPath = foreground,
                RenderPath = Path.Combine(cache, "IMG_1_3.jpg"),
                BackgroundPath = background,
                GreenScreenSettings = new SelectionConfiguration { SoftenEdges = false, BackgroundStrength = 0 }.ToXmlStr()
            };
            // A different render path and different settings, so no cached render is found.
            Assert.False(GreenScreenCache.CachedImageRenderExists(ordered));
            DRAROTIXRenderer.RenderToFile(ordered);
            using (Bitmap render = new Bitmap(ordered.RenderPath))
            {
                Color c = render.GetPixel(20, 15);
                // At the centre the green backdrop must still show (G above 120, B below 120); the
                // sky's (20,40,200) would fail both tests.
                Assert.True(c.G > 120 && c.B < 120, "got " + c);
            }
        }
    }
}
