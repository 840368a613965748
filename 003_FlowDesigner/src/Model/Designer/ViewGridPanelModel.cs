/*
 * Holds the grid adorner and graphics units used by the view-grid panel.
 */
using Flow.Designer.Helpers.SurfaceUi;
using Flow.Designer.Model.Settings;

namespace Flow.Designer.Model.Designer
{
    public class ViewGridPanelModel
    {
        public GridAdorner GridAdorner { get; set; }
        public GraphicsUnits GraphicsUnits { get; set; }
    }
}
