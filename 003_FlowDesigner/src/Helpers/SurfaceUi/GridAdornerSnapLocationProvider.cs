/*
 * Adapts a GridAdorner to the snap-location interface: on each access the X and Y snap positions
 * are the adorner's current grid line arrays, so snapping follows whatever grid the adorner holds
 * when asked.
 */
using Flow.Designer.Lib.Service.SnapToService;

namespace Flow.Designer.Helpers.SurfaceUi
{
    public class GridAdornerSnapLocationProvider : ISnapLocationProvider
    {
        private GridAdorner GridAdorner { get; set; }

        public GridAdornerSnapLocationProvider(GridAdorner adorner)
        {
            GridAdorner = adorner;
        }

        public double[] XSnapLocations
        {
            get
            {
                return GridAdorner.XGridLines;
            }
        }

        public double[] YSnapLocations
        {
            get
            {
                return GridAdorner.YGridLines;
            }
        }
    }
}
