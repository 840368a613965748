/*
 * Checks SnapToService with a threshold of 10 and two providers: edges and grid. A coordinate
 * within 10 of any provider's location moves to the nearest one, a coordinate farther from all of
 * them is left as it is, and switching IsEnabled off returns every input unchanged.
 */
using Flow.Designer.Lib.Service.SnapToService;
using Xunit;

namespace Flow.Tests.Designer
{
    /// <summary>
    /// Dragging an item on the surface snaps its position to the canvas edges and the grid lines.
    /// </summary>
    public class SnapToServiceTests
    {
        /// <summary>
        /// A bare provider whose arrays the test fills in directly.
        /// </summary>
        private class Locations : ISnapLocationProvider
        {
            public double[] XSnapLocations { get; set; }
            public double[] YSnapLocations { get; set; }
        }

        [Fact]
        public void ACoordinateWithinTheThresholdMovesToTheNearestLocationOfAnyProvider()
        {
            var edges = new Locations { XSnapLocations = new[] { 0d, 800d }, YSnapLocations = new[] { 0d, 1000d } };
            var grid = new Locations { XSnapLocations = new[] { 0d, 20d, 40d }, YSnapLocations = new double[0] };
            var snap = new SnapToService(10, edges, grid);

            // 27 is 7 from 20 and 13 from 40, so it snaps to 20; 33 is 7 from 40 and 13 from 20,
            // so it snaps to 40.
            Assert.Equal(20d, snap.SnapX(27));
            Assert.Equal(40d, snap.SnapX(33));
            Assert.Equal(800d, snap.SnapX(795));
            // 60 is 20 from 40 and 740 from 800, both beyond 10, so it stays.
            Assert.Equal(60d, snap.SnapX(60));
            Assert.Equal(1000d, snap.SnapY(992));
            // The grid has no Y locations, and 27 is 27 from the edge at 0, so it stays.
            Assert.Equal(27d, snap.SnapY(27));

            snap.IsEnabled = false;
            Assert.Equal(27d, snap.SnapX(27));
        }
    }
}
