/*
 * Softens only the alpha channel of a bitmap in place, using a separable box blur of the given
 * radius and leaving the colour channels untouched. Apply times and logs the work of fastblur.
 * fastblur locks the bits as 32-bit ARGB and copies them to a byte array. It then runs a
 * horizontal pass into an int buffer and a vertical pass back into the bytes, and finally copies
 * the bytes back and unlocks. Both passes keep running window sums, so each pixel costs the same
 * whatever the radius. AllowTransparencyIncrease and StrengthModifier decide, per pixel, whether
 * and how the blurred alpha replaces the original.
 */
using System;
using System.Linq;
using RenteLin.Logging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Flow.GreenScreen.Renderer
{
    /// <summary>
    /// The original function used the GetPixel method which is very very slow so this was refactored using the
    /// following StackOverflow answer: http://stackoverflow.com/questions/13270902/c-sharp-fast-gaussian-blur-on-means-of-pixels
    /// </summary>
    public class DefocusCommand
    {
        int _radius;
        public DefocusCommand(int radius, double strengthModifier)
        {
            AllowTransparencyIncrease = false;
            StrengthModifier = strengthModifier;
            _radius = radius;
        }

        public bool AllowTransparencyIncrease { get; set; }

        public double StrengthModifier { get; set; }

        /// <summary>
        /// The returned bitmap is the same instance as the argument, changed in place.
        /// </summary>
        public Bitmap Apply(Bitmap bitmap)
        {
            DateTime dt = DateTime.Now;
            bitmap = fastblur(bitmap, _radius);

            DateTime dt2 = DateTime.Now;
            
            PlLog.Logger.Info("focus rendering completed: " + (dt2 - dt).TotalMilliseconds.ToString());
            return bitmap;
        }
        Bitmap fastblur(Bitmap img, Int32 radius)
        {
            // A radius below 1 leaves the image untouched.
            if (radius < 1)
            {
                return img;
            }

            Int32 bytesPerPixel = 4;
            Int32 width = img.Width;
            Int32 height = img.Height;
            Int32 widthMinus1 = width - 1;
            Int32 heightMinus1 = height - 1;
            Int32 size = width * height;
            // Holds the window width 2r+1, for example 5 for radius 2.
            Int32 radiusPlus1 = radius + radius + 1;

            int[] bitmap = new Int32[size];
            Int32 @as, i, aj, nextPixelIndex, previousPixelIndex, currentPixel, nextPixel, previousPixel;
            int[] dv = new Int32[Math.Max(width,height)];
            int[] puchY = new Int32[Math.Max(width,height)];

            // Format32bppArgb rows are width·4 bytes with no padding, so pixels are indexed as
            // (row·width+x)·4 without the stride. Alpha is byte 3 of each pixel because the
            // channels sit in memory in B, G, R, A order.
            BitmapData srcBitmapData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Byte[] inPixels = new Byte[srcBitmapData.Stride * srcBitmapData.Height];
            Marshal.Copy(srcBitmapData.Scan0, inPixels, 0, inPixels.Count());

            Byte[] pixels = inPixels;
            Int32 riSum, giSum, biSum, aiSum;

            // Maps a window sum to its average; sums reach at most 255·(2r+1), and for radius 2 a
            // sum of 1000 maps to 200.
            Int32[] divide = new Int32[256 * radiusPlus1];

            for (@as = 0; @as < 256 * radiusPlus1; @as++)
            {
                divide[@as] = (@as / radiusPlus1);
            }

            aj = previousPixelIndex = 0;

            for (Int32 y = 0; y < height; y++)
            {
                aiSum = 0;
                // Seeds the row's sum with the window around x=0, clamping indices to the row so
                // the edge pixel is counted once for each position that falls off the image.
                for (Int32 x = -radius; x <= radius; x++)
                {
                    int pchX = Math.Min(widthMinus1, Math.Max(x, 0));
                    i = (aj + pchX) * bytesPerPixel;
                    aiSum += pixels[i + 3];
                }

                for (Int32 x = 0; x < width; x++)
                {
                    // Horizontal averages go to the int buffer rather than the bytes, so the
                    // vertical pass reads them and not the original alpha.
                    bitmap[aj] = (divide[aiSum]);

                    // The entering and leaving offsets depend only on x, so they are filled on the
                    // first row and reused for every later row.
                    if (y == 0)
                    {
                        dv[x] = (Math.Min(x + radius + 1, widthMinus1));
                        puchY[x] = (Math.Max(x - radius, 0));
                    }

                    nextPixelIndex = (previousPixelIndex + dv[x]) * bytesPerPixel;
                    previousPixel = (previousPixelIndex + puchY[x]) * bytesPerPixel;
                    i = 3;
                    // Slides the window right by adding the pixel at min(x+r+1, w−1) and removing
                    // the one at max(x−r, 0).
                    aiSum += (pixels[nextPixelIndex + i] - pixels[previousPixel + i]);

                    aj++;
                }
                previousPixelIndex += width;
            }
            for (Int32 x = 0; x < width; x++)
            {
                aiSum = 0;
                // Starts r rows above the top as a flat buffer offset; clamping to [0, (h−1)·w]
                // repeats the top or bottom row for rows outside the image.
                int riSumaDiv2 = -radius * width;
                for (Int32 uch = -radius; uch <= radius; uch++)
                {
                    aj = Math.Min(heightMinus1 * width, Math.Max(0, riSumaDiv2)) + x;
                    aiSum += bitmap[aj];

                    riSumaDiv2 += width;
                }
                aj = x;
                for (Int32 uch = 0; uch < height; uch++)
                {
                    // By default only pixels whose blurred alpha is lower than their own are
                    // rewritten, so alpha can only fall; AllowTransparencyIncrease lets every
                    // pixel take the blurred result.
                    if (divide[aiSum] < pixels[aj * bytesPerPixel + 3] || AllowTransparencyIncrease)
                    {
                        if (StrengthModifier != 0)
                        {
                            int current = pixels[aj * bytesPerPixel + 3];
                            int blurred = divide[aiSum];
                            // Pushes the result beyond the blurred value in proportion to the
                            // drop, floored at 0: with alpha 200, blurred 150 and modifier 0.5,
                            // the new alpha is 150 − 25 = 125.
                            pixels[aj * bytesPerPixel + 3] = (byte)Math.Max(divide[aiSum] - ((current - blurred) * StrengthModifier), 0);
                        }
                        else
                        {
                            pixels[aj * bytesPerPixel + 3] = (byte)(divide[aiSum]);
                        }
                    }
                    // The same two arrays, sized to the larger dimension, now hold row offsets
                    // pre-multiplied by width.
                    if (x == 0)
                    {
                        dv[uch] = (Math.Min(uch + radius + 1, heightMinus1) * width);
                        puchY[uch] = (Math.Max(uch - radius, 0) * width);
                    }
                    currentPixel = (x + dv[uch]);
                    nextPixel = (x + puchY[uch]);
                    aiSum += (bitmap[currentPixel] - bitmap[nextPixel]);
                    aj += width;
                }
            }

            // The bytes must be written back before unlocking, or the blurred alpha never reaches
            // the bitmap.
            Marshal.Copy(pixels, 0, srcBitmapData.Scan0, pixels.Count());
            img.UnlockBits(srcBitmapData);
            return img;
        }
    }
}
