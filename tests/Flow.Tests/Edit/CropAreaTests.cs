using System.Windows;
using Flow.Controller.Edit.ImageAdjustments;
using Xunit;

namespace Flow.Tests.Edit
{
	/// <summary>
	/// Cropping: the crop tool's arithmetic between an image's crop fractions and the
	/// rectangle drawn on the image as shown.
	/// </summary>
	public class CropAreaTests
	{
		[Fact]
		public void CropFractionsAndTheShownRectangleConvertBothWays()
		{
			Rect shown = CropArea.CropToCanvas(0.1, 0.2, 0.5, 0.5, 400, 300);
			Assert.Equal(new Rect(40, 60, 200, 150), shown);
			Assert.Equal(new[] { 0.1, 0.2, 0.5, 0.5 }, CropArea.CanvasToCrop(shown, 400, 300));

			// No crop shows the whole image; a crop reaching past the edge is cut at it.
			Assert.Equal(new Rect(0, 0, 400, 300), CropArea.CropToCanvas(0, 0, 0, 0, 400, 300));
			Assert.Equal(new Rect(200, 0, 200, 300), CropArea.CropToCanvas(0.5, 0, 0.8, 1, 400, 300));
		}

		[Fact]
		public void ADrawnCropKeepsThePresetRatioAndStaysInsideTheImage()
		{
			Size image = new Size(400, 300);
			double portrait8x10 = CropArea.PresetRatio("8x10 | 10x8", false);
			Assert.Equal(0.8, portrait8x10);
			Assert.Equal(1.25, CropArea.PresetRatio("8x10 | 10x8", true));
			Assert.Equal(0, CropArea.PresetRatio("None", true));

			// The wider drag sets the size, the ratio the other side.
			Assert.Equal(new Rect(300, 100, 100, 125), CropArea.DragRect(new Point(300, 100), new Point(500, 150), portrait8x10, image));
			// Dragged past the top left corner: held at the image's edge, still 4:5.
			Assert.Equal(new Rect(20, 0, 80, 100), CropArea.DragRect(new Point(100, 100), new Point(-50, -50), portrait8x10, image));
			// Free ratio follows the pointer.
			Assert.Equal(new Rect(50, 20, 100, 40), CropArea.DragRect(new Point(150, 60), new Point(50, 20), 0, image));

			Assert.Equal(new Rect(300, 200, 100, 100), CropArea.MoveRect(new Rect(250, 150, 100, 100), 80, 90, image));
		}
	}
}
