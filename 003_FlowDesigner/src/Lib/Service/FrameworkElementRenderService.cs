/*
 * Renders a WPF element into a bitmap and writes it either to a file or to a caller-supplied
 * stream. File output goes through GenerateImageFile, which can take the extension and DPI from
 * stored print settings, and then RenderToDisk. RenderToDisk renders with RenderTargetBitmap,
 * encodes PNG or JPEG in memory, and has Graphics Mill attach an sRGB profile and save. The stream
 * paths render at the element's own pixel size through RenderToImageStream with a chosen WPF
 * encoder. A static extension method resolves the service from the StructureMap container so
 * elements can call it directly.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Flow.Designer.Model.Settings;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Transforms;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Flow.Designer.Lib.Service
{
	public class FrameworkElementRenderService
	{
		/// <summary>
		/// This repository is optional; when it is null, file output keeps the given file name and
		/// uses 300 DPI.
		/// </summary>
		public IPrintSettingsRepository PrintSettingsRepository { get; set; }
		public FrameworkElementRenderService(IPrintSettingsRepository repository = null)
		{
			PrintSettingsRepository = repository;
		}

		public void GenerateImageFile(FrameworkElement canvas, string filename, int JPGQuality, int RenderQuality)
		{
			int dpi = 300;
			if (PrintSettingsRepository != null)
			{
				var settings = PrintSettingsRepository.Load();
				// The stored image format replaces the extension; for example, format PNG turns
				// out.jpg into out.png, which then steers RenderToDisk into its PNG branch.
				filename = Path.ChangeExtension(filename, GetExtension(settings.ImageFormat));
				dpi = settings.ImageDPI;
			}

			RenderToDisk(canvas, dpi, filename, JPGQuality, RenderQuality);
		}
		/// <summary>
		/// This overload always writes a 300 DPI JPEG at quality 95, then closes and disposes the
		/// caller's stream. Afterwards, only members that work on a closed MemoryStream, such as
		/// ToArray, remain usable.
		/// </summary>
		public void GenerateImageFile(FrameworkElement canvas, MemoryStream bitmapStream)
		{
			int dpi = 300;
			RenderToImageStream(canvas, dpi, bitmapStream, GetEncoder(".JPG"));

			bitmapStream.Close();
			bitmapStream.Dispose();
		}

		public void RenderToJpegStream(FrameworkElement canvas, int dpi, Stream strm)
		{
			var encoder = new JpegBitmapEncoder { QualityLevel = 95 };
			RenderToImageStream(canvas, dpi, strm, encoder);
		}

		public void RenderToDisk(
			FrameworkElement canvas, 
			int dpi,
			string fileName, 
			int jpgQuality, 
			int RenderQuality)
		{
			// An ActualWidth or ActualHeight of 0, as on an element not yet laid out, falls back
			// to the Width or Height property. The truncated values are written back onto the
			// element.
			var width = (int)(canvas.ActualWidth > 0 ? canvas.ActualWidth : canvas.Width);
			var height = (int)(canvas.ActualHeight > 0 ? canvas.ActualHeight : canvas.Height);
			canvas.Width = width;
			canvas.Height = height;
			var resizeRatio = 1.0;
			var renderScaleDpi = dpi;
			// quick hack to quickly support lower dpi output
			if (dpi < 96) // anything below 96 wont look nice
			{
				// Below 96 DPI the output pixel size is shrunk by dpi/96, so at 72 DPI a 1000x800
				// element becomes 750x600. renderScaleDpi keeps the requested value.
				resizeRatio = dpi / 96.00; //results in the percentage to scale the jpg
				width = (int)((double) width*resizeRatio); //sets the new pixel width to match the percentage
				height = (int) ((double) height*resizeRatio); //sets the new pixel height to match the percentage
			}


			//set rendertarget to match original size
			var target = new RenderTargetBitmap((int)(RenderQuality * width),
				(int)(RenderQuality * height), (RenderQuality * renderScaleDpi), (RenderQuality * renderScaleDpi), PixelFormats.Pbgra32);
			
			// RenderQuality multiplies both the pixel size and the DPI of the target:
			// RenderQuality 2 with 750x600 at 72 DPI gives a 1500x1200 bitmap at 144 DPI.
			target.Render(canvas);


			// make memory stream of preferred filetype only
			var map = new MemoryStream();
			// Only a name ending in png, in any case, takes the PNG branch; every other extension,
			// including .bmp or .tiff, is written as JPEG.
			if (fileName.ToLower().EndsWith("png"))
			{
				var pngEncoder = new PngBitmapEncoder();
				pngEncoder.Frames.Add(BitmapFrame.Create(target));
				pngEncoder.Save(map);

				// PNG output keeps the RenderQuality-scaled pixel size and gets no explicit DPI;
				// only the sRGB profile is set.
				using (var graphicsMillImage = new Bitmap(map))
				{
					graphicsMillImage.ColorManagement.ColorManagementEngine = ColorManagementEngine.LittleCms;
					graphicsMillImage.ColorProfile = ColorProfile.FromSrgb();

					graphicsMillImage.Save(fileName, new PngSettings());
				}
			}
			else
			{
				var encoder = new JpegBitmapEncoder{QualityLevel = jpgQuality};
				encoder.Frames.Add(BitmapFrame.Create(target));
				encoder.Save(map);

				// The JPEG branch scales the RenderQuality-sized render back down to width x
				// height with nearest-neighbour sampling, then stamps the requested DPI.
				using (var graphicsMillImage = new Bitmap(map))
				{
					//set dpi at aurigma level
					graphicsMillImage.Transforms.Resize(width, height, ResizeInterpolationMode.NearestNeighbor);
					graphicsMillImage.DpiX = dpi;
					graphicsMillImage.DpiY = dpi;

					graphicsMillImage.ColorManagement.ColorManagementEngine = ColorManagementEngine.LittleCms;
					graphicsMillImage.ColorProfile = ColorProfile.FromSrgb();
					var jpgSettings = new JpegSettings(jpgQuality, true, false);
					graphicsMillImage.Save(fileName,jpgSettings);
				}
			}

			// Close all the streams
			map.Close();
			target = null;
		}

		/// <summary>
		/// Renders at the element's own pixel size with the given DPI, then appends one frame to
		/// the encoder and saves it. A WPF encoder can be saved only once, so each call needs a
		/// fresh encoder.
		/// </summary>
		public void RenderToImageStream(FrameworkElement canvas, int dpi, Stream strm, BitmapEncoder encoder)
		{
			var width = (int)(canvas.ActualWidth > 0 ? canvas.ActualWidth : canvas.Width);
			var height = (int)(canvas.ActualHeight > 0 ? canvas.ActualHeight : canvas.Height);
			var target = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Pbgra32);
			target.Render(canvas);
			encoder.Frames.Add(BitmapFrame.Create(target));
			encoder.Save(strm);

			target = null;
		}

		/// <summary>
		/// Paints the visual through a VisualBrush into a width x height rectangle at the origin of
		/// a new DrawingVisual. The result can then be rendered at that size regardless of the
		/// visual's own layout.
		/// </summary>
		protected DrawingVisual WrapVisualInVisualBrush(Visual target, int width, int height)
		{
			var dv = new DrawingVisual();
			using (var dc = dv.RenderOpen())
			{
				var vb = new VisualBrush(target);
				dc.DrawRectangle(vb, null, new Rect(new Point(), new Size(width, height)));
			}
			return dv;
		}

		protected string GetExtension(string type)
		{
			// For example, "PNG" gives ".png"; a null type throws.
			return "." + type.ToLower();
		}
		protected BitmapEncoder GetEncoder(string type)
		{
			// The type is accepted with or without a leading dot and in any case. JPEG and JPG
			// both map to a quality-95 JPEG encoder, and unknown types throw.
			if (type.StartsWith(".")) type = type.Substring(1);

			switch (type.ToUpper())
			{
				case "JPEG":
				case "JPG": return new JpegBitmapEncoder() { QualityLevel = 95 };
				case "TIFF": return new TiffBitmapEncoder();
				case "BMP": return new BmpBitmapEncoder();
				case "PNG": return new PngBitmapEncoder();
				default: throw new ApplicationException("GetEncoder: Unknown image type: " + type);
			}
		}
	}

	public static class FrameworkElementRenderServiceExtensions
	{
		public static void GenerateImageFile(this FrameworkElement canvas, string filename, int JPGQuality, int RenderQuality)
		{
			// The service comes from the StructureMap container, so whether print settings apply
			// depends on what that container injects.
			StructureMap.ObjectFactory.GetInstance<FrameworkElementRenderService>()
				.GenerateImageFile(canvas, filename, JPGQuality, RenderQuality);
		}
	}
}
