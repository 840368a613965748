/*
 * When the Bezier tool becomes current, its only action is to put CurvePanelManager's panel into
 * the data canvas; it attaches no mouse handling of its own.
 */
using System.Windows.Controls;
using Flow.GreenScreen.Data;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// Shows the alpha curve panel (CurvePanelManager) while the curve is edited.
    /// </summary>
    public class BezierToolManager : ToolManager
    {
        Image _imageRendered;
        Image _imageBackground;
        Canvas _canvasData;

        public BezierToolManager(Image imageRendered, Image imageBackground, Canvas canvasData, PanelData data)
            : base(ToolType.Bezier, data)
        {
            _imageRendered = imageRendered;
            _imageBackground = imageBackground;
            _canvasData = canvasData;
        }

        protected override void Activate()
        {
            ShowDataPanel(_canvasData, ManagerTracker.CurvePanelManager.Panel);
        }
    }
}
