/*
 * Edits the alpha curve on a square canvas: values from 0 to 255 are scaled onto the canvas with y
 * flipped, and the curve always runs from value (0,0) to (255,255) with the two stored points as
 * Bezier control points. Each mouse move during a drag stores a new two-point AlphaCurve and
 * redraws. Only releasing a handle or pressing reset calls NotifyConfigurationEdited, so the
 * preview is keyed once per drag, not on every move. A newly loaded Configuration redraws the
 * curve.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;

namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// Owns the curve panel: the two handles are the inner control points of the alpha curve, drawn
    /// as the cubic Bezier AlphaCurve.CreateTable samples. The preview is keyed again when a handle
    /// is let go.
    /// </summary>
    public class CurvePanelManager : GenericManager
    {
        const double Side = 200;
        /// <summary>
        /// Used when AlphaCurve does not hold exactly two points: 85 and 170 are one and two thirds
        /// of 255, so the Bezier is the straight line y = x and alpha stays as keyed.
        /// </summary>
        static readonly Point[] StraightLine = { new Point(85, 85), new Point(170, 170) };
        /// <summary>
        /// Index of the handle being dragged, or -1 when none is.
        /// </summary>
        int _dragging = -1;

        public CurvePanelManager(PanelData data)
            : base(data)
        {
            Panel = new CurvePanel();
            WireHandle(Panel.ellipsePoint1, 0);
            WireHandle(Panel.ellipsePoint2, 1);
            Panel.buttonReset.Click += (s, e) =>
            {
                _data.Configuration.AlphaCurve.Clear();
                Draw();
                _data.NotifyConfigurationEdited();
            };
            _data.PropertyChanged += data_PropertyChanged;
            Draw();
        }

        public CurvePanel Panel { get; private set; }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Configuration")
                Draw();
        }

        Point[] GetPoints()
        {
            List<Point> curve = _data.Configuration.AlphaCurve;
            // Cloned because a drag writes into the returned array, which must not change the
            // shared StraightLine.
            return curve != null && curve.Count == 2 ? curve.ToArray() : (Point[])StraightLine.Clone();
        }

        static Point ToCanvas(Point value)
        {
            // Example: value (85,85) becomes (66.7, 133.3), since canvas y grows downward.
            return new Point(value.X * Side / 255, Side - value.Y * Side / 255);
        }

        void Draw()
        {
            Point[] points = GetPoints();
            PathFigure figure = new PathFigure { StartPoint = new Point(0, Side) };
            figure.Segments.Add(new BezierSegment(ToCanvas(points[0]), ToCanvas(points[1]), new Point(Side, 0), true));
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            Panel.pathCurve.Data = geometry;
            PlaceHandle(Panel.ellipsePoint1, ToCanvas(points[0]));
            PlaceHandle(Panel.ellipsePoint2, ToCanvas(points[1]));
        }

        static void PlaceHandle(Ellipse handle, Point at)
        {
            // Offsets by half the ellipse size so its centre sits on the point.
            Canvas.SetLeft(handle, at.X - handle.Width / 2);
            Canvas.SetTop(handle, at.Y - handle.Height / 2);
        }

        void WireHandle(Ellipse handle, int index)
        {
            handle.MouseLeftButtonDown += (s, e) =>
            {
                _dragging = index;
                // Capturing keeps moves and the release coming to this handle after the pointer
                // leaves the small ellipse.
                handle.CaptureMouse();
                e.Handled = true;
            };
            handle.MouseMove += (s, e) =>
            {
                if (_dragging != index)
                    return;
                Point p = e.GetPosition(Panel.canvasCurve);
                Point[] points = GetPoints();
                // The pointer is clamped to the canvas, then scaled back; a pointer at (250, -10)
                // gives value (255, 255).
                points[index] = new Point(Math.Max(0, Math.Min(Side, p.X)) * 255 / Side, (Side - Math.Max(0, Math.Min(Side, p.Y))) * 255 / Side);
                // Dragging one handle off the straight line also stores the other handle's default
                // point.
                _data.Configuration.AlphaCurve = new List<Point>(points);
                Draw();
            };
            handle.MouseLeftButtonUp += (s, e) =>
            {
                if (_dragging != index)
                    return;
                _dragging = -1;
                handle.ReleaseMouseCapture();
                _data.NotifyConfigurationEdited();
            };
        }
    }
}
