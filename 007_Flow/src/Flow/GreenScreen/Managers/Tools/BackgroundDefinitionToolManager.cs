using System.Windows.Controls;
using Flow.GreenScreen.Data;
using RenteLin.CommonWpfControls.Util;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// Shows the colour picker panel in background mode: how strongly the keyed background is
    /// removed, and edge softening.
    /// </summary>
    public class BackgroundDefinitionToolManager : ToolManager
    {
        Canvas _canvasData;

        public BackgroundDefinitionToolManager(PanelData data)
            : base(ToolType.BackgroundDefinition, data)
        {
            _canvasData = PanelTracker.ISettingPanel.CanvasData;
        }

        protected override void Activate()
        {
            ShowDataPanel(_canvasData, ManagerTracker.ColorPickerDataPanelManager.Panel);
            ManagerTracker.ColorPickerDataPanelManager.ShowBackgroundMode();
        }
    }
}
