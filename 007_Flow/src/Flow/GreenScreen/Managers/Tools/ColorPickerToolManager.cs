/*
 * While the tool is current, hovering shows the working image's colour under the pointer in the
 * colour picker panel and leaving the canvas clears it. A click on the image copies that colour
 * into the key colour of Configuration, clears the preview and reports the edit. Both paths read
 * the pixel through ColorAt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flow.GreenScreen.Data;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// Picks the key colour: the colour under the mouse shows in the colour picker panel, and a
    /// click on the image makes it the key colour.
    /// </summary>
    public class ColorPickerToolManager : ToolManager
    {
        Canvas _canvasImageDisplay;
        Canvas _canvasData;
        Image _imageBackground;
        Image _imageRendered;

        public ColorPickerToolManager(Canvas canvasImageDisplay, Canvas canvasData, Image imageBackground, Image imageRendered, PanelData data)
            : base(ToolType.ColorPicker, data)
        {
            _canvasImageDisplay = canvasImageDisplay;
            _canvasData = canvasData;
            _imageBackground = imageBackground;
            _imageRendered = imageRendered;
            _canvasImageDisplay.MouseMove += canvas_MouseMove;
            // Leaving the canvas clears the shown colour, but only while this tool is current.
            _canvasImageDisplay.MouseLeave += (s, e) => { if (IsActive) ManagerTracker.ColorPickerDataPanelManager.ShowColor(null); };
            _canvasImageDisplay.MouseLeftButtonDown += canvas_MouseLeftButtonDown;
        }

        protected override void Activate()
        {
            ShowDataPanel(_canvasData, ManagerTracker.ColorPickerDataPanelManager.Panel);
            ManagerTracker.ColorPickerDataPanelManager.ShowDropColorMode();
            _canvasImageDisplay.Cursor = Cursors.Cross;
        }

        protected override void Deactivate()
        {
            _canvasImageDisplay.Cursor = null;
        }

        /// <summary>
        /// The working image's colour at the mouse; null off the image.
        /// </summary>
        Color? ColorAt(MouseEventArgs e)
        {
            System.Drawing.Bitmap working = _data.WorkingBitmap;
            if (working == null)
                return null;
            // The position against the rendered image is used as the pixel position; the int cast
            // truncates toward zero, so x -0.5 becomes 0 and reads column 0.
            Point p = e.GetPosition(_imageRendered);
            int x = (int)p.X, y = (int)p.Y;
            // GetPixel throws outside the bitmap, so positions off the image give null instead.
            if (x < 0 || y < 0 || x >= working.Width || y >= working.Height)
                return null;
            System.Drawing.Color c = working.GetPixel(x, y);
            // Alpha is dropped; only red, green and blue are kept.
            return Color.FromRgb(c.R, c.G, c.B);
        }

        void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsActive)
                return;
            ManagerTracker.ColorPickerDataPanelManager.ShowColor(ColorAt(e));
        }

        void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsActive)
                return;
            Color? color = ColorAt(e);
            // A click off the image changes nothing and leaves the event unhandled.
            if (color == null)
                return;
            _data.Configuration.KeyRed = color.Value.R;
            _data.Configuration.KeyGreen = color.Value.G;
            _data.Configuration.KeyBlue = color.Value.B;
            // The preview is cleared once the colour has been taken.
            ManagerTracker.ColorPickerDataPanelManager.ShowColor(null);
            _data.NotifyConfigurationEdited();
            e.Handled = true;
        }
    }
}
