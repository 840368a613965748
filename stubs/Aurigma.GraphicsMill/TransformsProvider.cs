// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.TransformsProvider, the in-place
// transforms of a bitmap, done with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Aurigma.GraphicsMill.Transforms;

namespace Aurigma.GraphicsMill
{
	public class TransformsProvider
	{
		private readonly Bitmap _bitmap;

		internal TransformsProvider(Bitmap bitmap)
		{
			_bitmap = bitmap;
		}

		/// <summary>
		/// Sharpens with a 3x3 kernel: each colour channel gets (1 + 4s) times itself minus s times
		/// each of its four neighbours, with s = amount / 100. Edge pixels are left as they are.
		/// </summary>
		public void Sharpen(int amount)
		{
			System.Drawing.Bitmap gdi = _bitmap.Gdi;
			int width = gdi.Width, height = gdi.Height;
			if (amount <= 0 || width < 3 || height < 3)
			{
				return;
			}
			double s = amount / 100.0;
			Rectangle all = new Rectangle(0, 0, width, height);
			BitmapData data = gdi.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			try
			{
				int stride = data.Stride;
				byte[] source = new byte[stride * height];
				Marshal.Copy(data.Scan0, source, 0, source.Length);
				byte[] result = (byte[])source.Clone();
				for (int y = 1; y < height - 1; y++)
				{
					for (int x = 1; x < width - 1; x++)
					{
						int i = y * stride + x * 4;
						for (int c = 0; c < 3; c++)
						{
							double v = (1 + 4 * s) * source[i + c]
								- s * (source[i + c - 4] + source[i + c + 4] + source[i + c - stride] + source[i + c + stride]);
							result[i + c] = (byte)Math.Max(0, Math.Min(255, Math.Round(v)));
						}
					}
				}
				Marshal.Copy(result, 0, data.Scan0, result.Length);
			}
			finally
			{
				gdi.UnlockBits(data);
			}
		}

		/// <summary>Turns the bitmap clockwise by a multiple of 90 degrees (other angles are not used).</summary>
		public void Rotate(float angle)
		{
			int quarter = ((int)Math.Round(angle / 90f) % 4 + 4) % 4;
			if (quarter == 1)
			{
				_bitmap.Gdi.RotateFlip(RotateFlipType.Rotate90FlipNone);
			}
			else if (quarter == 2)
			{
				_bitmap.Gdi.RotateFlip(RotateFlipType.Rotate180FlipNone);
			}
			else if (quarter == 3)
			{
				_bitmap.Gdi.RotateFlip(RotateFlipType.Rotate270FlipNone);
			}
		}

		/// <summary>Resizes to the given size (nearest neighbour, the only mode the program asks for).</summary>
		public void Resize(int width, int height, ResizeInterpolationMode interpolationMode)
		{
			System.Drawing.Bitmap gdi = _bitmap.Gdi;
			System.Drawing.Bitmap resized = new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb);
			resized.SetResolution(gdi.HorizontalResolution, gdi.VerticalResolution);
			using (Graphics g = Graphics.FromImage(resized))
			{
				g.InterpolationMode = InterpolationMode.NearestNeighbor;
				g.PixelOffsetMode = PixelOffsetMode.Half;
				g.DrawImage(gdi, new Rectangle(0, 0, width, height));
			}
			_bitmap.Replace(resized);
		}
	}
}
