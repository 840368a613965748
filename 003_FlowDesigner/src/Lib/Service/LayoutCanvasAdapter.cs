/*
 * Builds a detached Canvas from a Layout: the canvas is sized to the layout's dimensions times dpi
 * and painted with its background color. Each layout item then gets the dpi and adds itself at the
 * requested quality. Every added element and the finished canvas are measured, arranged and
 * updated, so their sizes are set before anything renders them.
 */
using NLog;
using Flow.Designer.Model;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace Flow.Designer.Lib.Service
{
	public class LayoutCanvasAdapter
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public Canvas LayoutToCanvas(
			  Layout layout
			, int dpi
			, LayoutRenderQuality quality
			)
		{

			logger.Info("Converting layout to canvas, dpi: {0}, quality: {1}", dpi, quality);
			var outC = new Canvas();
			outC.BeginInit();
			// For example, LayoutWidth 4 at 300 dpi gives a 1200-unit wide canvas.
			outC.Width = layout.LayoutWidth * dpi;
			outC.Height = layout.LayoutHeight * dpi;
			outC.Background = new SolidColorBrush(layout.BackgroundColor);
			foreach (var item in layout.LayoutItems)
			{
				logger.Info("adding Layout Item: " + item.ItemName);
				item.Dpi = dpi;
				item.AddToCanvas(outC, quality, fe => 
				{
					fe.Measure(new Size(outC.Width, outC.Height));
					fe.Arrange(new Rect(0, 0, outC.Width, outC.Height));
					fe.UpdateLayout();
				});
			}
			logger.Info("Done adding Layout Items");
			outC.EndInit();
			// A canvas outside any window gets no layout pass of its own. This pass fills
			// ActualWidth/ActualHeight, which the render service reads.
			outC.Measure(new Size(outC.Width, outC.Height));
			outC.Arrange(new Rect(0, 0, outC.Width, outC.Height));
			outC.UpdateLayout();
			logger.Info("Done doing LayoutToCanvas");
			return outC;
		}
	}
}
