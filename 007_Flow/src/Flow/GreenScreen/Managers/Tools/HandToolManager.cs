/*
 * Pans the view while the left button is held. A press records the position against
 * ImageDisplayManager.ClipElement and captures the mouse; each move passes the change since the
 * last position to PanBy and stores the new one; release clears it and lets the mouse go.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.GreenScreen.Data;
using RenteLin.CommonWpfControls.Util;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// Moves the view of the image with the mouse.
    /// </summary>
    public class HandToolManager : ToolManager
    {
        Canvas _canvasImageDisplay;
        Image _imageForeground;
        Image _imageBackground;
        Image _imageRendered;
        Canvas _canvasData;
        /// <summary>
        /// The last pointer position while dragging; null when no drag is under way.
        /// </summary>
        Point? _last;

        public HandToolManager(Canvas canvasImageDisplay, Image imageForeground, Image imageBackground, Image imageRendered, PanelData data)
            : base(ToolType.Hand, data)
        {
            _canvasImageDisplay = canvasImageDisplay;
            _imageForeground = imageForeground;
            _imageBackground = imageBackground;
            _imageRendered = imageRendered;
            _canvasData = PanelTracker.ISettingPanel.CanvasData;
            _canvasImageDisplay.MouseLeftButtonDown += (s, e) =>
            {
                if (!IsActive)
                    return;
                _last = e.GetPosition(ManagerTracker.ImageDisplayManager.ClipElement);
                _canvasImageDisplay.CaptureMouse();
                e.Handled = true;
            };
            _canvasImageDisplay.MouseMove += (s, e) =>
            {
                if (!IsActive || _last == null)
                    return;
                Point p = e.GetPosition(ManagerTracker.ImageDisplayManager.ClipElement);
                // From (100, 50) to (110, 45) pans by (10, -5).
                ManagerTracker.ImageDisplayManager.PanBy(p - _last.Value);
                _last = p;
            };
            // No IsActive check, so a drag started before the tool changed still ends and releases
            // capture.
            _canvasImageDisplay.MouseLeftButtonUp += (s, e) =>
            {
                if (_last == null)
                    return;
                _last = null;
                _canvasImageDisplay.ReleaseMouseCapture();
            };
        }

        protected override void Activate()
        {
            // The hand tool has no settings panel, so null is passed.
            ShowDataPanel(_canvasData, null);
            _canvasImageDisplay.Cursor = Cursors.Hand;
        }

        protected override void Deactivate()
        {
            _canvasImageDisplay.Cursor = null;
        }
    }
}
