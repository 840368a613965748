/*
 * Tests the keying pieces one by one. CreateDropoutImage drops backdrop greens in light and shade
 * and keeps skin, white and black. BackgroundStrength 0.5 leaves half the alpha with less green.
 * Painted keep and drop areas, given as fractions, hold at two image sizes. DefocusCommand softens
 * an alpha edge, raising transparent pixels only when AllowTransparencyIncrease is on.
 * SelectionConfiguration survives its XML under a comma-decimal culture and falls back to defaults
 * for an empty string.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Threading;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Renderer;
using Xunit;

namespace Flow.Tests.GreenScreen
{
    public class KeyingTests
    {
        /// <summary>
        /// Builds a one-pixel-high 32-bit ARGB bitmap with one pixel for each colour given, left to
        /// right.
        /// </summary>
        static Bitmap Row(params Color[] colors)
        {
            Bitmap bitmap = new Bitmap(colors.Length, 1, PixelFormat.Format32bppArgb);
            for (int x = 0; x < colors.Length; x++)
                bitmap.SetPixel(x, 0, colors[x]);
            return bitmap;
        }

        [Fact]
        public void BackdropInItsLightAndShadeDropsAndSubjectColoursStay()
        {
            // The pixels are the key green, a darker and a lighter green, then a skin tone, near
            // white and near black; only the three greens drop to alpha 0.
            using (Bitmap image = Row(Color.FromArgb(0, 177, 64), Color.FromArgb(0, 140, 50), Color.FromArgb(60, 220, 110), Color.FromArgb(224, 172, 140), Color.FromArgb(240, 240, 240), Color.FromArgb(10, 10, 10)))
            using (Bitmap dropout = GreenScreenAlgorithm.CreateDropoutImage(image, new SelectionConfiguration { SoftenEdges = false }, null))
            {
                Assert.Equal(new[] { 0, 0, 0, 255, 255, 255 }, Enumerable.Range(0, 6).Select(x => (int)dropout.GetPixel(x, 0).A));
            }
        }

        [Fact]
        public void HalfStrengthLeavesHalfTheBackdropWithItsGreenPulledDown()
        {
            using (Bitmap image = Row(Color.FromArgb(0, 177, 64)))
            using (Bitmap dropout = GreenScreenAlgorithm.CreateDropoutImage(image, new SelectionConfiguration { SoftenEdges = false, BackgroundStrength = 0.5 }, null))
            {
                Color c = dropout.GetPixel(0, 0);
                // Half of 255 is 127.5, so either rounding is accepted; green falls from 177 to
                // about 120.
                Assert.InRange(c.A, 127, 128);
                Assert.InRange(c.G, 119, 122);
            }
        }

        [Fact]
        public void PaintedAreasKeepAndDropAtEverySizeAndKeptColourIsUntouched()
        {
            SelectionConfiguration config = new SelectionConfiguration { SoftenEdges = false };
            // Points are fractions of width and height. At scale 1 on a 40-wide image, this keep
            // area covers x 0..20, the whole green half.
            config.Selections.Add(new SelectionArea { IsBackground = false, Points = "0,0 0.5,0 0.5,1 0,1" });
            // A full drop area over x 30..40, on skin tone that would otherwise stay.
            config.Selections.Add(new SelectionArea { IsBackground = true, Points = "0.75,0 1,0 1,1 0.75,1" });
            // A half-opacity drop area over x 20..25.
            config.Selections.Add(new SelectionArea { IsBackground = true, Opacity = 0.5, Points = "0.5,0 0.625,0 0.625,1 0.5,1" });
            // Scale 2 doubles the image and every probe coordinate; the fractional areas land on
            // the same regions.
            foreach (int scale in new[] { 1, 2 })
            {
                using (Bitmap image = new Bitmap(40 * scale, 10 * scale, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        g.Clear(Color.FromArgb(224, 172, 140));
                        using (Brush green = new SolidBrush(Color.FromArgb(0, 177, 64)))
                            g.FillRectangle(green, 0, 0, 20 * scale, 10 * scale);
                    }
                    using (Bitmap dropout = GreenScreenAlgorithm.CreateDropoutImage(image, config, null))
                    {
                        int y = 5 * scale;
                        // Inside the keep area the green stays fully opaque with its exact colour;
                        // nothing is pulled down.
                        Assert.Equal(Color.FromArgb(255, 0, 177, 64), dropout.GetPixel(10 * scale, y));
                        // x=22 lies in the half-opacity drop area, so about half of 255 remains.
                        Assert.InRange(dropout.GetPixel(22 * scale, y).A, 127, 128);
                        // x=27 falls between the drop areas on skin tone and stays opaque.
                        Assert.Equal(255, dropout.GetPixel(27 * scale, y).A);
                        // x=35 lies in the full drop area, so it becomes transparent.
                        Assert.Equal(0, dropout.GetPixel(35 * scale, y).A);
                    }
                }
            }
        }

        [Fact]
        public void SofteningLowersEdgeAlphaOnlyUnlessIncreaseIsAllowed()
        {
            // The 9x9 test image has columns 0 to 3 at alpha 0 and columns 4 to 8 at alpha 255,
            // all in the colour (200,30,30), so a sharp alpha edge runs between columns 3 and 4.
            Func<bool, Bitmap> soften = allowIncrease =>
            {
                Bitmap image = new Bitmap(9, 9, PixelFormat.Format32bppArgb);
                for (int y = 0; y < 9; y++)
                    for (int x = 0; x < 9; x++)
                        image.SetPixel(x, y, Color.FromArgb(x < 4 ? 0 : 255, 200, 30, 30));
                return new DefocusCommand(2, 0) { AllowTransparencyIncrease = allowIncrease }.Apply(image);
            };
            using (Bitmap softened = soften(false))
            {
                // Without the flag, the transparent column 3 stays at 0 and only the opaque side
                // of the edge softens; column 8, far from the edge, stays at 255, and red keeps
                // its 200.
                Assert.Equal(0, softened.GetPixel(3, 4).A);
                Assert.InRange(softened.GetPixel(4, 4).A, 1, 254);
                Assert.Equal(255, softened.GetPixel(8, 4).A);
                Assert.Equal(200, softened.GetPixel(4, 4).R);
            }
            using (Bitmap softened = soften(true))
            {
                // With the flag, column 3 also gains partial alpha.
                Assert.InRange(softened.GetPixel(3, 4).A, 1, 254);
            }
            // an image no taller than the radius
            using (Bitmap strip = new DefocusCommand(2, 0).Apply(Row(Color.Red, Color.Red, Color.Red)))
            {
                Assert.Equal(255, strip.GetPixel(1, 0).A);
            }
        }

        [Fact]
        public void SettingsSurviveTheirXmlInAnyCultureAndEmptyMeansDefaults()
        {
            // The current culture is saved here and restored in finally, so later tests keep
            // theirs. de-DE writes decimals with a comma, so 0.7 and 0.5 survive the round trip
            // only if the XML formatting does not depend on culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                SelectionConfiguration config = new SelectionConfiguration { KeyRed = 10, KeyGreen = 200, KeyBlue = 30, Tolerance = 55, BackgroundStrength = 0.7, SoftenEdges = false };
                config.AlphaCurve.Add(new System.Windows.Point(100, 50));
                config.AlphaCurve.Add(new System.Windows.Point(150, 220));
                // FormatPoints stores pixel points against a 100x40 image as fractions: (50,0)
                // becomes 0.5,0 and (25,20) becomes 0.25,0.5. GetPolygons(200,80) below scales
                // these back to (100,0) and (50,40).
                config.Selections.Add(new SelectionArea
                {
                    IsBackground = true,
                    Opacity = 0.5,
                    Points = SelectionArea.FormatPoints(new[] { new[] { new System.Windows.Point(0, 0), new System.Windows.Point(50, 0), new System.Windows.Point(25, 20) } }, 100, 40)
                });

                SelectionConfiguration back = SelectionConfiguration.FromXmlStr(config.ToXmlStr());
                Assert.Equal(new[] { 10, 200, 30, 55 }, new[] { back.KeyRed, back.KeyGreen, back.KeyBlue, back.Tolerance });
                Assert.Equal(0.7, back.BackgroundStrength);
                Assert.False(back.SoftenEdges);
                Assert.Equal(new System.Windows.Point(150, 220), back.AlphaCurve[1]);
                Assert.True(back.Selections[0].IsBackground);
                Assert.Equal(0.5, back.Selections[0].Opacity);
                // kept in fractions, so they fit an image of another size
                Assert.Equal(new[] { new PointF(0, 0), new PointF(100, 0), new PointF(50, 40) }, back.Selections[0].GetPolygons(200, 80)[0]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // An empty string yields the defaults: KeyGreen 177, SoftenEdges on and no selections.
            SelectionConfiguration defaults = SelectionConfiguration.FromXmlStr("");
            Assert.Equal(177, defaults.KeyGreen);
            Assert.True(defaults.SoftenEdges);
            Assert.Empty(defaults.Selections);
        }
    }
}
