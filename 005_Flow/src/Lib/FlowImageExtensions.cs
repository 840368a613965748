/*
 * Converts a FlowImage into a standalone WPF or GDI+ bitmap of the full file, carrying over the
 * rotation of its ProcessingImage; any failure yields null.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using Flow.Lib.ImageUtils;
using Image = System.Windows.Controls.Image;
using System.Windows.Forms;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Controls;

namespace Flow.Lib
{
	public static class FlowImageExtensions
	{
		public static BitmapImage ToBitmapImage(this FlowImage image)
		{
			try
			{
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				// OnLoad reads the whole file during EndInit, and Freeze makes the result
				// read-only and usable from other threads.
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.UriSource = new Uri(image.ImageFilename);
				// Reading ProcessingImage loads and caches the full-size image if it is not cached
				// yet.
				bitmapImage.Rotation = image.ProcessingImage.Rotation;
				bitmapImage.EndInit();
				bitmapImage.Freeze();
				return bitmapImage;
			}
			catch
			{
			}
			return null;
		}

    public static Bitmap ToBitmap(this FlowImage image)
		{
			try
			{
        using (var stream = ImageLoader.ReadImageToStream(image.ImageFilename))
        {
          Bitmap bitmap;
          using (var source = new Bitmap(stream))
            bitmap = new Bitmap(source);
          // Rotate0 matches no case and leaves the bitmap unrotated.
          switch (image.ProcessingImage.Rotation)
          {
          case Rotation.Rotate90:
            bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
            break;

          case Rotation.Rotate180:
            bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            break;

          case Rotation.Rotate270:
            bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
            break;
          }
          return bitmap;
        }
			}
			catch
			{
			}
      return null;
		}
  }
}
