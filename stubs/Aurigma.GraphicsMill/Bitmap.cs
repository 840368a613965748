// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.Bitmap, over a System.Drawing (GDI+)
// 32-bit ARGB bitmap. Loading, the transforms and colour adjustments the program calls, and saving
// as JPEG (with quality) or PNG are done with System.Drawing; colour management is not done (the
// colour profile and engine are kept but the pixels are left as they are).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Aurigma.GraphicsMill.Codecs;

namespace Aurigma.GraphicsMill
{
	public class Bitmap : IDisposable
	{
		public Bitmap(string fileName)
		{
			using (System.Drawing.Bitmap loaded = new System.Drawing.Bitmap(fileName))
			{
				Gdi = Copy(loaded, new Rectangle(0, 0, loaded.Width, loaded.Height));
			}
			Init();
		}

		public Bitmap(Stream stream)
		{
			using (System.Drawing.Bitmap loaded = new System.Drawing.Bitmap(stream))
			{
				Gdi = Copy(loaded, new Rectangle(0, 0, loaded.Width, loaded.Height));
			}
			Init();
		}

		public Bitmap(System.Drawing.Bitmap bitmap)
		{
			Gdi = Copy(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			Init();
		}

		private Bitmap()
		{
		}

		internal System.Drawing.Bitmap Gdi { get; private set; }

		public int Width
		{
			get { return Gdi.Width; }
		}

		public int Height
		{
			get { return Gdi.Height; }
		}

		public float DpiX
		{
			get { return Gdi.HorizontalResolution; }
			set { Gdi.SetResolution(value, Gdi.VerticalResolution); }
		}

		public float DpiY
		{
			get { return Gdi.VerticalResolution; }
			set { Gdi.SetResolution(Gdi.HorizontalResolution, value); }
		}

		public ColorProfile ColorProfile { get; set; }

		public ColorManagementProvider ColorManagement { get; private set; }

		public TransformsProvider Transforms { get; private set; }

		public ColorAdjustmentProvider ColorAdjustment { get; private set; }

		public void Save(string fileName, JpegSettings settings)
		{
			ImageCodecInfo jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
			using (EncoderParameters parameters = new EncoderParameters(1))
			{
				parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)settings.Quality);
				Gdi.Save(fileName, jpeg, parameters);
			}
		}

		public void Save(string fileName, PngSettings settings)
		{
			Gdi.Save(fileName, ImageFormat.Png);
		}

		/// <summary>A GDI+ copy of this bitmap (same size, pixels and resolution).</summary>
		public System.Drawing.Bitmap ToGdiPlusBitmap()
		{
			return Copy(Gdi, new Rectangle(0, 0, Gdi.Width, Gdi.Height));
		}

		public static explicit operator System.Drawing.Bitmap(Bitmap bitmap)
		{
			return bitmap.ToGdiPlusBitmap();
		}

		public void Dispose()
		{
			Gdi.Dispose();
		}

		/// <summary>A bitmap over the given GDI+ bitmap, which it then owns.</summary>
		internal static Bitmap Wrap(System.Drawing.Bitmap gdi)
		{
			Bitmap bitmap = new Bitmap();
			bitmap.Gdi = gdi;
			bitmap.Init();
			return bitmap;
		}

		internal void Replace(System.Drawing.Bitmap gdi)
		{
			Gdi.Dispose();
			Gdi = gdi;
		}

		/// <summary>The given part of an image as a new 32-bit ARGB bitmap of the same resolution.</summary>
		internal static System.Drawing.Bitmap Copy(Image source, Rectangle part)
		{
			System.Drawing.Bitmap copy = new System.Drawing.Bitmap(part.Width, part.Height, PixelFormat.Format32bppArgb);
			copy.SetResolution(source.HorizontalResolution, source.VerticalResolution);
			using (Graphics g = Graphics.FromImage(copy))
			{
				g.DrawImage(source, new Rectangle(0, 0, part.Width, part.Height), part, GraphicsUnit.Pixel);
			}
			return copy;
		}

		private void Init()
		{
			ColorManagement = new ColorManagementProvider();
			Transforms = new TransformsProvider(this);
			ColorAdjustment = new ColorAdjustmentProvider(this);
		}
	}
}
