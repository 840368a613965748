using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// Puts the toolbar in the panel's tool area and joins its buttons (found by name, so a toolbar
    /// may leave some out) to the tools, the fit command and undo/redo. The key colour picker is
    /// the first current tool.
    /// </summary>
    public class DefaultToolbarManager : GenericManager
    {
        protected Canvas _canvasData;

        public DefaultToolbarManager(Canvas canvasData, Grid gridToolBar, PanelData data)
            : base(data)
        {
            _canvasData = canvasData;
            Toolbar = CreateToolbar();
            gridToolBar.Children.Clear();
            gridToolBar.Children.Add(Toolbar);

            WireTool("buttonColorPicker", ToolType.ColorPicker, null);
            WireTool("buttonBackgroundDefinition", ToolType.BackgroundDefinition, null);
            WireTool("buttonBrushDrop", ToolType.Brush, true);
            WireTool("buttonBrushKeep", ToolType.Brush, false);
            WireTool("buttonPolygonDrop", ToolType.PolygonSelection, true);
            WireTool("buttonPolygonKeep", ToolType.PolygonSelection, false);
            WireTool("buttonBezier", ToolType.Bezier, null);
            WireTool("buttonHand", ToolType.Hand, null);
            WireTool("buttonZoom", ToolType.Zoom, null);
            WireButton("buttonFit", () => ManagerTracker.ImageDisplayManager.Fit());
            WireButton("buttonUndo", () => ManagerTracker.SelectionDataPanelManager.Undo());
            WireButton("buttonRedo", () => ManagerTracker.SelectionDataPanelManager.Redo());

            _data.CurrentTool = ToolType.ColorPicker;
        }

        public UserControl Toolbar { get; private set; }

        protected virtual UserControl CreateToolbar()
        {
            return new DefaultToolbar();
        }

        /// <summary>
        /// backgroundMode, when given, sets whether the brush or polygon drops (true) or keeps.
        /// </summary>
        void WireTool(string buttonName, ToolType tool, bool? backgroundMode)
        {
            WireButton(buttonName, () =>
            {
                if (backgroundMode.HasValue)
                    ManagerTracker.SelectionDataPanelManager.Panel.IsBackgroundMode = backgroundMode.Value;
                _data.CurrentTool = tool;
            });
        }

        void WireButton(string buttonName, Action action)
        {
            ButtonBase button = Toolbar.FindName(buttonName) as ButtonBase;
            if (button != null)
                button.Click += (s, e) => action();
        }
    }
}
