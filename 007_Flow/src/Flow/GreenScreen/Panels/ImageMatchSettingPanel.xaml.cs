using System.Windows.Controls;
using RenteLin.CommonWpfControls.Util;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Settings of the image match variant: the current tool's data panel and saving for the
    /// selected image; ImageMatchSettingPanelManager wires it.
    /// </summary>
    public partial class ImageMatchSettingPanel : UserControl, ISettingPanel
    {
        public ImageMatchSettingPanel()
        {
            InitializeComponent();
        }

        public Canvas CanvasData
        {
            get { return canvasData; }
        }
    }
}
