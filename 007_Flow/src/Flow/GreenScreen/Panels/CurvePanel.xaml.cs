using System.Windows.Controls;
using Flow.GreenScreen.Data;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Edits the two inner control points of the alpha curve (CurvePanelManager); the data panel of
    /// the Bezier tool.
    /// </summary>
    public partial class CurvePanel : UserControl, IToolDataPanel
    {
        public CurvePanel()
        {
            InitializeComponent();
        }

        public string GetName()
        {
            return "BezierTool";
        }
    }
}
