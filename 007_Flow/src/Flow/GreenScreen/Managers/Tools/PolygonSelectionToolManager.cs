/*
 * Collects corners at left clicks, in the rendered image's coordinates, and shows them as a
 * polyline whose last point follows the pointer. A double click, or a click within CloseDistance
 * of the first corner once there are three corners, closes the area, and Close hands the corners
 * to SelectionDataPanelManager.AddSelection if at least three exist. The right button and
 * Deactivate call Cancel, which drops the outline and the corners.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Managers.Panels;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// Draws a keep or drop area corner by corner; a double click, or a click on the first corner,
    /// closes it and adds it to the settings. The right button throws the unfinished area away.
    /// </summary>
    public class PolygonSelectionToolManager : ToolManager
    {
        /// <summary>
        /// Measured in the rendered image's units: with a first corner at (10, 10), a click at (13,
        /// 14) is 5 away and closes the area.
        /// </summary>
        const double CloseDistance = 5;
        Canvas _canvasImageDisplay;
        Canvas _canvasData;
        Image _imageBackground;
        Image _imageRendered;
        List<Point> _corners = new List<Point>();
        Polyline _outline;

        public PolygonSelectionToolManager(Canvas canvasImageDisplay, Canvas canvasData, Image imageBackground, Image imageRendered, PanelData data)
            : base(ToolType.PolygonSelection, data)
        {
            _canvasImageDisplay = canvasImageDisplay;
            _canvasData = canvasData;
            _imageBackground = imageBackground;
            _imageRendered = imageRendered;
            _canvasImageDisplay.MouseLeftButtonDown += canvas_MouseLeftButtonDown;
            _canvasImageDisplay.MouseMove += canvas_MouseMove;
            _canvasImageDisplay.MouseRightButtonDown += (s, e) => { if (IsActive) Cancel(); };
        }

        static SelectionDataPanelManager Selections
        {
            get { return ManagerTracker.SelectionDataPanelManager; }
        }

        protected override void Activate()
        {
            ShowDataPanel(_canvasData, Selections.Panel);
            _canvasImageDisplay.Cursor = Cursors.Cross;
        }

        protected override void Deactivate()
        {
            Cancel();
            _canvasImageDisplay.Cursor = null;
        }

        void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsActive || _data.WorkingBitmap == null)
                return;
            e.Handled = true;
            Point p = e.GetPosition(_imageRendered);
            // WPF raises the first press of a double click with ClickCount 1, so that press has
            // already added a corner when the second one closes.
            if (e.ClickCount == 2 || (_corners.Count >= 3 && (p - _corners[0]).Length <= CloseDistance))
            {
                Close();
                return;
            }
            // The outline is made at the first corner, and its colour is fixed then; Close reads
            // the mode again when the area is finished.
            if (_outline == null)
            {
                _outline = new Polyline
                {
                    Stroke = Selections.Panel.IsBackgroundMode ? Brushes.Red : Brushes.LimeGreen,
                    StrokeThickness = 1,
                    IsHitTestVisible = false
                };
                _canvasImageDisplay.Children.Add(_outline);
            }
            _corners.Add(p);
            ShowOutline(p);
        }

        void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsActive && _outline != null)
                ShowOutline(e.GetPosition(_imageRendered));
        }

        void ShowOutline(Point mouse)
        {
            // A new collection with the pointer as a trailing point that is not stored in
            // _corners.
            PointCollection points = new PointCollection(_corners);
            points.Add(mouse);
            _outline.Points = points;
        }

        void Close()
        {
            // Cancel puts a new list in _corners rather than clearing the old one, so this
            // reference keeps the corners.
            List<Point> corners = _corners;
            bool isBackground = Selections.Panel.IsBackgroundMode;
            Cancel();
            // Fewer than three corners, as with a double click after one corner, are discarded.
            if (corners.Count >= 3)
                Selections.AddSelection(new[] { corners }, isBackground, Selections.Opacity);
        }

        void Cancel()
        {
            if (_outline != null)
                _canvasImageDisplay.Children.Remove(_outline);
            _outline = null;
            _corners = new List<Point>();
        }
    }
}
