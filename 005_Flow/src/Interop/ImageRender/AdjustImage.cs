/*
 * Adjusts the colour levels of a bitmap's pixels in place. The constructor turns percentage and
 * offset settings into multipliers, and Apply rewrites each 32-bit pixel with them, reporting
 * failures in a message box.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Flow.Interop.ImageRender
{
	public class AdjustImage
	{
		public string ImagePath { get; set; }
		public double R { get; set; }
		public double G { get; set; }
		public double B { get; set; }
		public int Brightness { get; set; }
		public double Contrast { get; set; }

		public AdjustImage ()
		{
		}

		public AdjustImage (double rScale, double gScale, double bScale, int brightnessOffset, double contrastScale, string imagePath)
		{
			this.ImagePath = imagePath;
			// Percentages become factors, so rScale 20 gives R 1.2 and rScale -50 gives 0.5;
			// contrastScale 0.5 likewise gives Contrast 1.5.
			this.R = rScale / 100.0 + 1;
			this.G = gScale / 100.0 + 1;
			this.B = bScale / 100.0 + 1;
			this.Brightness = brightnessOffset;
			this.Contrast = contrastScale + 1;
		}

		public void Apply (BitmapImage image)
		{
			try
			{
				var wicBitmap = new WIC.WICBitmap(image);
				var lck = wicBitmap.Lock();
				var data = lck.Data;
				unsafe
				{
					int* ptr = (int*)data.Buffer.ToPointer();
					// The byte size is rounded down to whole 4-byte pixels so the pointer lands
					// exactly on end.
					var end = (int*)((byte*)ptr + ((data.Size / 4) * 4));
					while (ptr != end)
					{
						var pixel = *ptr;
						// Pixel in BitmapImage is 4 bytes (BGRX)
						var b = ((pixel >> 0) & 0xFF);
						var g = ((pixel >> 8) & 0xFF);
						var r = ((pixel >> 16) & 0xFF);
						// Example: r 100, R 1.2, Brightness 10, Contrast 1.5 gives (120 + 10) *
						// 1.5 = 195; results outside 0..255 are clamped next.
						var radjusted = (int)((r * R + Brightness) * Contrast);
						var gadjusted = (int)((g * G + Brightness) * Contrast);
						var badjusted = (int)((b * B + Brightness) * Contrast);
						var radjclamped = Math.Min(Math.Max(radjusted, 0), 255);
						var gadjclamped = Math.Min(Math.Max(gadjusted, 0), 255);
						var badjclamped = Math.Min(Math.Max(badjusted, 0), 255);
						// Only three channels are reassembled, so the top byte of every pixel is
						// written as zero.
						pixel = (radjclamped << 16) + (gadjclamped << 8) + (badjclamped);
						*ptr = pixel;
						++ptr;
					}
				}
				lck.Dispose();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Could not apply RGB adjustments.\n" + ex.Message);
			}
		}
	}
}
