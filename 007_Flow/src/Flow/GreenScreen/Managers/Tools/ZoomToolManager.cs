using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;
using RenteLin.CommonWpfControls.Util;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// A click zooms the view in at the mouse, a right click zooms out; meanwhile the zoom panel
    /// magnifies the unkeyed image under the mouse.
    /// </summary>
    public class ZoomToolManager : ToolManager
    {
        const double Step = 1.25;
        Image _imageForeground;
        Image _imageBackground;
        Image _imageRendered;
        Image _imageWorking;
        Canvas _canvasImageDisplay;
        Canvas _canvasData;
        ZoomPanel _zoomPanel;

        public ZoomToolManager(Image imageForeground, Image imageBackground, Image imageRendered, Image imageWorking, Canvas canvasImageDisplay, PanelData data)
            : base(ToolType.Zoom, data)
        {
            _imageForeground = imageForeground;
            _imageBackground = imageBackground;
            _imageRendered = imageRendered;
            _imageWorking = imageWorking;
            _canvasImageDisplay = canvasImageDisplay;
            _canvasData = PanelTracker.ISettingPanel.CanvasData;
            _zoomPanel = new ZoomPanel();
            _canvasImageDisplay.MouseLeftButtonDown += (s, e) => Zoom(e, Step);
            _canvasImageDisplay.MouseRightButtonDown += (s, e) => Zoom(e, 1 / Step);
            _canvasImageDisplay.MouseMove += canvas_MouseMove;
        }

        protected override void Activate()
        {
            ShowDataPanel(_canvasData, _zoomPanel);
            _canvasImageDisplay.Cursor = Cursors.Cross;
        }

        protected override void Deactivate()
        {
            _canvasImageDisplay.Cursor = null;
        }

        void Zoom(MouseButtonEventArgs e, double factor)
        {
            if (!IsActive)
                return;
            ManagerTracker.ImageDisplayManager.ZoomAt(e.GetPosition(ManagerTracker.ImageDisplayManager.ClipElement), factor);
            e.Handled = true;
        }

        /// <summary>
        /// The magnified square is kept inside the image.
        /// </summary>
        void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsActive)
                return;
            BitmapSource source = _imageForeground.Source as BitmapSource;
            int side = _zoomPanel.ZoomDimension;
            if (source == null || side <= 0 || side > source.PixelWidth || side > source.PixelHeight)
                return;
            bool newSource = !ReferenceEquals(source, _zoomPanel.SourceImage);
            if (newSource)
                _zoomPanel.SourceImage = source;
            Point p = e.GetPosition(_imageForeground);
            _zoomPanel.ZoomOrigin = new Point(Math.Max(0, Math.Min(source.PixelWidth - side, (int)p.X - side / 2)),
                Math.Max(0, Math.Min(source.PixelHeight - side, (int)p.Y - side / 2)));
            if (newSource)
                _zoomPanel.Refresh();
        }
    }
}
