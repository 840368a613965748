using System.Windows;
using System.Windows.Controls;
using Flow.GreenScreen.Data;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// A tool: it acts only while PanelData.CurrentTool is its own, and is told when it becomes
    /// current and when it stops being current.
    /// </summary>
    public abstract class ToolManager : GenericManager
    {
        readonly ToolType _tool;
        bool _active;

        protected ToolManager(ToolType tool, PanelData data)
            : base(data)
        {
            _tool = tool;
            _data.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "CurrentTool")
                    return;
                if (IsActive)
                {
                    _active = true;
                    Activate();
                }
                else if (_active)
                {
                    _active = false;
                    Deactivate();
                }
            };
        }

        public bool IsActive
        {
            get { return _data.CurrentTool == _tool; }
        }

        protected virtual void Activate()
        {
        }

        protected virtual void Deactivate()
        {
        }

        /// <summary>
        /// Makes panel the only content of the settings panel's data area; null empties it.
        /// </summary>
        protected static void ShowDataPanel(Canvas canvasData, UIElement panel)
        {
            canvasData.Children.Clear();
            if (panel != null)
                canvasData.Children.Add(panel);
        }
    }
}
