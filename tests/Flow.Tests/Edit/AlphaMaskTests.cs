using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using Flow.Controller;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Flow.View.Dialogs;
using Xunit;

namespace Flow.Tests.Edit
{
	/// <summary>
	/// Applying alpha masks: the dialog cuts each image out with the mask stored after
	/// it, the mask's red channel becoming the PNG's alpha. The dialog's worker hands each image
	/// to the project's dispatcher through Dispatcher.Invoke(Action), which Mono's WindowsBase
	/// lacks, so the cut-out step is called as the worker calls it.
	/// </summary>
	[Collection("Schema")]
	public class AlphaMaskTests
	{
		public AlphaMaskTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void TheMasksRedChannelBecomesTheAlphaOfTheImage()
		{
			FlowController fc = ControllerBed.Start();
			ApplyAlphaMasks dialog = new ApplyAlphaMasks(fc.ProjectController);
			Bitmap image = new Bitmap(3, 1, PixelFormat.Format24bppRgb);
			Bitmap mask = new Bitmap(3, 1, PixelFormat.Format24bppRgb);
			Color[] colours = { Color.FromArgb(200, 10, 20), Color.FromArgb(30, 150, 60), Color.FromArgb(5, 6, 250) };
			int[] reds = { 255, 128, 0 };
			for (int x = 0; x < 3; x++)
			{
				image.SetPixel(x, 0, colours[x]);
				mask.SetPixel(x, 0, Color.FromArgb(reds[x], 77, 99));
			}

			Bitmap cutOut = (Bitmap)typeof(ApplyAlphaMasks).GetMethod("ApplyMask", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { image, mask });
			for (int x = 0; x < 3; x++)
			{
				// Mono's GDI+ keeps 32-bit pixels premultiplied: a half-transparent colour may come
				// back one off, a transparent one is gone.
				Color pixel = cutOut.GetPixel(x, 0);
				Assert.Equal(reds[x], pixel.A);
				Assert.True(reds[x] == 0 || Math.Abs(pixel.R - colours[x].R) + Math.Abs(pixel.G - colours[x].G) + Math.Abs(pixel.B - colours[x].B) <= 3);
			}
		}
	}
}
