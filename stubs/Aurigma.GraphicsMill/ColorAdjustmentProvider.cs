// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.ColorAdjustmentProvider, in-place colour
// adjustments of a bitmap done with a System.Drawing colour matrix. Amounts run from -1 to 1, 0
// leaving the picture as it is.
using System.Drawing;
using System.Drawing.Imaging;

namespace Aurigma.GraphicsMill
{
	public class ColorAdjustmentProvider
	{
		private readonly Bitmap _bitmap;

		internal ColorAdjustmentProvider(Bitmap bitmap)
		{
			_bitmap = bitmap;
		}

		/// <summary>Adds the amount (a fraction of full scale) to each colour channel.</summary>
		public void Brightness(float amount)
		{
			Apply(1f, amount);
		}

		/// <summary>Scales each colour channel about mid-grey by 1 + amount.</summary>
		public void Contrast(float amount)
		{
			float scale = 1f + amount;
			Apply(scale, 0.5f * (1f - scale));
		}

		private void Apply(float scale, float offset)
		{
			ColorMatrix matrix = new ColorMatrix(new float[][]
			{
				new float[] { scale, 0, 0, 0, 0 },
				new float[] { 0, scale, 0, 0, 0 },
				new float[] { 0, 0, scale, 0, 0 },
				new float[] { 0, 0, 0, 1, 0 },
				new float[] { offset, offset, offset, 0, 1 }
			});
			System.Drawing.Bitmap gdi = _bitmap.Gdi;
			System.Drawing.Bitmap adjusted = new System.Drawing.Bitmap(gdi.Width, gdi.Height, PixelFormat.Format32bppArgb);
			adjusted.SetResolution(gdi.HorizontalResolution, gdi.VerticalResolution);
			using (ImageAttributes attributes = new ImageAttributes())
			using (Graphics g = Graphics.FromImage(adjusted))
			{
				attributes.SetColorMatrix(matrix);
				g.DrawImage(gdi, new Rectangle(0, 0, gdi.Width, gdi.Height), 0, 0, gdi.Width, gdi.Height, GraphicsUnit.Pixel, attributes);
			}
			_bitmap.Replace(adjusted);
		}
	}
}
