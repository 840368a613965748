using Flow.View.Edit.ImageAdjustments;

namespace Flow.Controller.Edit.ImageAdjustments
{
    /// <summary>
    /// Holds the green-screen panel of the adjustment tools for ToolController.
    /// </summary>
    public class GreenScreenToolController
    {
        public GreenScreenToolPanel GreenScreenToolPanel { get; set; }

        public GreenScreenToolController(GreenScreenToolPanel pnl)
        {
            GreenScreenToolPanel = pnl;
        }
    }
}
