// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.Transforms.Crop. Apply returns a new
// bitmap holding the rectangle's part of the source (clipped to the source).
using System;
using System.Drawing;

namespace Aurigma.GraphicsMill.Transforms
{
	public class Crop : IDisposable
	{
		private readonly Rectangle _rectangle;

		public Crop(Rectangle rectangle)
		{
			_rectangle = rectangle;
		}

		public Bitmap Apply(Bitmap bitmap)
		{
			Rectangle part = Rectangle.Intersect(_rectangle, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			return Bitmap.Wrap(Bitmap.Copy(bitmap.Gdi, part));
		}

		public void Dispose()
		{
		}
	}
}
