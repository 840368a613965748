using System.Windows.Controls;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// The toolbar manager of the DRAROTIX variant, with its own toolbar.
    /// </summary>
    public class DRAROTIXToolbarManager : DefaultToolbarManager
    {
        public DRAROTIXToolbarManager(Canvas canvasData, Grid gridToolBar, PanelData data)
            : base(canvasData, gridToolBar, data)
        {
        }

        protected override UserControl CreateToolbar()
        {
            return new DRAROTIXToolbar();
        }
    }
}
