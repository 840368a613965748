/*
 * A left press starts a semi-transparent Polyline preview on the display canvas and captures the
 * mouse. Moves add points and keep the brush-size ellipse centred on the pointer. Release turns
 * the points into a line, widens it with a round pen of the brush size, flattens the result into
 * corner lists, removes the preview and hands the corners to
 * SelectionDataPanelManager.AddSelection. All handlers are attached once in the constructor and
 * check IsActive, as other tools listen to the same canvas.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Managers.Panels;
using RenteLin.CommonWpfControls.Util;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// Paints keep or drop areas: a stroke is drawn while the mouse is held and, when it is let go,
    /// widened by the brush size into an outline and added to the settings.
    /// </summary>
    public class BrushToolManager : ToolManager
    {
        Canvas _canvasImageDisplay;
        Image _imageForeground;
        Image _imageBackground;
        Image _imageRendered;
        Image _imageWorking;
        Canvas _canvasData;
        /// <summary>
        /// Non-null only between press and release; EndStroke sets it back to null.
        /// </summary>
        Polyline _stroke;

        public BrushToolManager(Canvas canvasImageDisplay, Image imageForeground, Image imageBackground, Image imageRendered, Image imageWorking, PanelData data)
            : base(ToolType.Brush, data)
        {
            _canvasImageDisplay = canvasImageDisplay;
            _imageForeground = imageForeground;
            _imageBackground = imageBackground;
            _imageRendered = imageRendered;
            _imageWorking = imageWorking;
            _canvasData = PanelTracker.ISettingPanel.CanvasData;
            _canvasImageDisplay.MouseLeftButtonDown += canvas_MouseLeftButtonDown;
            _canvasImageDisplay.MouseMove += canvas_MouseMove;
            _canvasImageDisplay.MouseLeftButtonUp += canvas_MouseLeftButtonUp;
        }

        static SelectionDataPanelManager Selections
        {
            get { return ManagerTracker.SelectionDataPanelManager; }
        }

        double BrushSize
        {
            get { return Selections.Panel.sliderBrushSize.Value; }
        }

        protected override void Activate()
        {
            ShowDataPanel(_canvasData, Selections.Panel);
            Ellipse cursor = Selections.Panel.CursorEllipse;
            // An element can have only one parent, so the ellipse is added once; it stays hidden
            // until the first mouse move places it.
            if (cursor.Parent == null)
                _canvasImageDisplay.Children.Add(cursor);
            cursor.Visibility = Visibility.Hidden;
        }

        protected override void Deactivate()
        {
            _canvasImageDisplay.Children.Remove(Selections.Panel.CursorEllipse);
            EndStroke();
        }

        void canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Without a working image there is nothing to add the area to, so no stroke starts.
            if (!IsActive || _data.WorkingBitmap == null)
                return;
            // Points are taken against the working image, the space AddSelection expects for its
            // figures.
            Point p = e.GetPosition(_imageWorking);
            _stroke = new Polyline
            {
                Stroke = new SolidColorBrush(Selections.Panel.IsBackgroundMode ? Color.FromArgb(128, 255, 0, 0) : Color.FromArgb(128, 0, 255, 0)),
                StrokeThickness = BrushSize,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                IsHitTestVisible = false
            };
            _stroke.Points.Add(p);
            _canvasImageDisplay.Children.Add(_stroke);
            // Capture keeps move and release events coming when the pointer leaves the canvas, so
            // the stroke still ends.
            _canvasImageDisplay.CaptureMouse();
            e.Handled = true;
        }

        void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsActive)
                return;
            Point p = e.GetPosition(_imageWorking);
            Ellipse cursor = Selections.Panel.CursorEllipse;
            // Centres the ellipse on the pointer: width 20 at x 100 gives left 90.
            Canvas.SetLeft(cursor, p.X - cursor.Width / 2);
            Canvas.SetTop(cursor, p.Y - cursor.Height / 2);
            cursor.Visibility = Visibility.Visible;
            if (_stroke != null)
                _stroke.Points.Add(p);
        }

        void canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsActive || _stroke == null)
                return;
            // The pen's round caps and joins match the preview, so the outline follows what was
            // drawn.
            PathFigure figure = new PathFigure { StartPoint = _stroke.Points[0] };
            // A click without a drag still paints a dot.
            figure.Segments.Add(new PolyLineSegment(_stroke.Points.Count > 1 ? _stroke.Points.Skip(1) : new[] { _stroke.Points[0] + new Vector(0.01, 0) }, true));
            PathGeometry line = new PathGeometry();
            line.Figures.Add(figure);
            Pen pen = new Pen(Brushes.Black, BrushSize) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
            // Widening gives the outline of the stroke at the brush width; GetFigures flattens its
            // round ends into corners.
            var figures = SelectionDataPanelManager.GetFigures(line.GetWidenedPathGeometry(pen));
            bool isBackground = Selections.Panel.IsBackgroundMode;
            // The mode is read first; the preview is removed and capture released before the area
            // is added.
            EndStroke();
            Selections.AddSelection(figures, isBackground, Selections.Opacity);
        }

        void EndStroke()
        {
            // With no stroke in progress, as when Deactivate calls it, nothing happens.
            if (_stroke == null)
                return;
            _canvasImageDisplay.Children.Remove(_stroke);
            _stroke = null;
            _canvasImageDisplay.ReleaseMouseCapture();
        }
    }
}
