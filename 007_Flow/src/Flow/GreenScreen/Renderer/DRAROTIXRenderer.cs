/*
 * Composites a green-screen foreground onto a background and writes the result to disk. Instances
 * hold the image, background and configuration values, and render to a numbered file in the
 * configured completed folder. The static RenderToFile overloads take explicit paths, and the
 * cache-data overload first rotates the foreground by its recorded orientation. The compositing
 * itself is delegated to IsolatedGreenScreenRenderer. The result is saved as quality-95 JPEG when
 * the save path ends in JPG or JPEG, and otherwise with Bitmap.Save's default.
 */
using System;
using System.Text;
using System.Drawing;
using JalriDex.Util;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.IO;
using RenteLin.Logging;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Util;

namespace Flow.GreenScreen.Renderer
{
	public class DRAROTIXRenderer
	{
		string _bgPath;
		string _imgPath;
		string _configXml;

		public DRAROTIXRenderer(string imgPath, string bgPath, string configXml)
		{
			_bgPath = bgPath;
			_imgPath = imgPath;
			_configXml = configXml;
		}

		public void Render()
		{
			Render(null);
		}
		public void Render(ProgressChangedEventHandler progress)
		{
			// The loaded image is passed on unrotated, unlike in the cache-data overload.
			using (Bitmap img = new Bitmap(_imgPath))
			{
				string savePath = GetSaveRenderedImagePath();
				RenderToFile(img, _configXml, _bgPath, _imgPath, savePath, progress);
			}
		}

		protected string GetSaveRenderedImagePath()
		{
			string saveFolder = DRAROTIXSettings.Instance.CompletedFolder;

			int extraCount = 0;
			// Tries the suffixes _0, _1 and so on until a name is free; for photo.jpg, with
			// photo_0.jpg already present, the result is photo_1.jpg.
			while (System.IO.File.Exists(System.IO.Path.Combine(saveFolder, System.IO.Path.GetFileNameWithoutExtension(_imgPath) + "_" + extraCount.ToString() + System.IO.Path.GetExtension(_imgPath))))
				++extraCount;

			return System.IO.Path.Combine(saveFolder, System.IO.Path.GetFileNameWithoutExtension(_imgPath) + "_" + extraCount.ToString() + System.IO.Path.GetExtension(_imgPath));
		}

		public static void RenderToFile(GreenScreenCacheData gsInfo)
		{
			using (Bitmap bmp = new Bitmap(gsInfo.ForegroundPath))
			{
				//correct orientation
				bmp.RotateFlip(GetRotateFlip(gsInfo.Orientation));
				RenderToFile(bmp, gsInfo.GreenScreenSettings, gsInfo.BackgroundPath, gsInfo.ForegroundPath, gsInfo.RenderPath, null);
			}
		}

		/// <summary>
		/// Only 90, 180 and 270 map to a rotation; any other value, including 0, leaves the image
		/// as loaded.
		/// </summary>
		private static RotateFlipType GetRotateFlip(int orientation)
		{
			switch (orientation)
			{
				case 90:
					return RotateFlipType.Rotate90FlipNone;
				case 180:
					return RotateFlipType.Rotate180FlipNone;
				case 270:
					return RotateFlipType.Rotate270FlipNone;
			}

			return RotateFlipType.RotateNoneFlipNone;
		}
		public static void RenderToFile(Bitmap originalImage, string configXml, string bgPath, string foregroundPath, string savePath, ProgressChangedEventHandler progress)
		{
			// An empty or null background path means nothing is rendered and no file is written.
			if (string.IsNullOrEmpty(bgPath))
				return;

			using (Bitmap rendered = RendererToBitmap(originalImage, configXml, bgPath, foregroundPath, progress))
			{
				// The test is on the upper-cased end of the whole path, so either JPEG extension
				// matches in any letter case.
				if(savePath.ToUpper().EndsWith("JPG") || savePath.ToUpper().EndsWith("JPEG"))
				{
					EncoderParameters ep = new EncoderParameters(1);
					ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
					rendered.Save(savePath, GetImageEncoder("JPEG"), ep);
				}
				else
				{
					rendered.Save(savePath);
				}
			}
		}

		private static ImageCodecInfo GetImageEncoder(string imageType)
		{
			imageType = imageType.ToUpperInvariant();
			foreach (ImageCodecInfo ici in ImageCodecInfo.GetImageEncoders())
			{
				// Matches on the codec's format description, such as "JPEG"; null comes back when
				// no installed encoder matches.
				if (ici.FormatDescription == imageType)
				{
					return ici;
				}
			}

			return null;
		}

		protected static Bitmap RendererToBitmap(Bitmap originalImage, string configXml, string bgPath, string foregroundPath, ProgressChangedEventHandler progress)
		{
			return IsolatedGreenScreenRenderer.IsolatedRenderImage(originalImage, configXml, bgPath, foregroundPath, progress);
		}

		/// <summary>
		/// This functions requires that a external program "JalriDexRenderer.exe" is available to run
		/// the green screen render.
		/// </summary>
		protected static void RendererExternally(Bitmap originalImage, string configXml, string bgPath, string foregroundPath, string savePath, ProgressChangedEventHandler progress)
		{
			// Both temp paths are created before the try block, so the finally block can delete
			// them whether serialization, the executable lookup, the PNG save or the process run
			// fails.
			ExternalGsRenderData renderData = new ExternalGsRenderData();
			renderData.OriginalImageFilename = Path.GetTempFileName();
			renderData.ConfigXml = configXml;
			renderData.BackgroundPath = bgPath;
			renderData.RenderedImageFilename = savePath;

			string renderPath = Path.GetTempFileName();
			try
			{
				ObjectSerializer.SerializeFile(renderData, renderPath);

				string renderExePath = ProcessUtil.GetExePath("JalriDexRenderer.exe");
				if (string.IsNullOrEmpty(renderExePath))
					throw new ApplicationException("Could not find renderer exe: JalriDexRenderer.exe");
					
				// The image is written only after the executable is found, and it goes to the temp
				// file that the serialized render data already names.
				originalImage.Save(renderData.OriginalImageFilename, ImageFormat.Png);

				// The data file path is quoted so that a path with spaces passes as one argument;
				// savePath is left in place, and only the two temp files are removed.
				ProcessUtil.RunProcess(renderExePath, "\"" + renderPath + "\"", true);
			}
			finally
			{
				//cleanup
				FileUtil.SafeDeleteFile(renderData.OriginalImageFilename);
				FileUtil.SafeDeleteFile(renderPath);
			}
		}
	}
}
