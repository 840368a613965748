/*
 * Gives the snap service the canvas's left and right edges and its top and bottom edges as snap
 * locations. The arrays are built on each read, so they follow the canvas's current ActualWidth
 * and ActualHeight.
 */
using System.Windows.Controls;

namespace Flow.Designer.Lib.Service.SnapToService
{
    /// <summary>
    /// Offers the edges of a canvas as snap locations.
    /// </summary>
    public class CanvasSnapLocationProvider : ISnapLocationProvider
    {
        private Canvas Canvas { get; set; }

        public CanvasSnapLocationProvider(Canvas canvas)
        {
            Canvas = canvas;
        }

        public double[] XSnapLocations
        {
            get { return new[] { 0d, Canvas.ActualWidth }; }
        }

        public double[] YSnapLocations
        {
            get { return new[] { 0d, Canvas.ActualHeight }; }
        }
    }
}
