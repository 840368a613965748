using System.Windows.Controls;
using RenteLin.CommonWpfControls.Util;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Settings of the DRAROTIX variant: the current tool's data panel, the background list and
    /// saving; DRAROTIXSettingsPanelManager wires it.
    /// </summary>
    public partial class DRAROTIXSettingsPanel : UserControl, ISettingPanel
    {
        public DRAROTIXSettingsPanel()
        {
            InitializeComponent();
        }

        public Canvas CanvasData
        {
            get { return canvasData; }
        }
    }
}
