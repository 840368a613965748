/*
 * Draws a rubber-band rectangle while the user drags on a panel and reports the final area through
 * AreaSelected. A left-button press on the selection panel shows a zero-size DragRectangle at the
 * press point, and mouse moves over the bounds control stretch it. The release hides the rectangle
 * and raises AreaSelected with its last position and size. The band is a child of the selection
 * panel and is placed with Canvas attached properties, so it is positioned only when that panel is
 * a Canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Flow.Designer.Model.Settings;
using Flow.Designer.View;
using Flow.Lib.Helpers;

namespace Flow.Designer.Lib.SurfaceUi
{
	public class SurfaceSelectionBand
	{
		public event EventHandler<EventArgs<Rect>> AreaSelected;
		protected void OnAreaSelected(Rect rect)
		{
			if (AreaSelected != null)
				AreaSelected(this, new EventArgs<Rect>(rect));
		}

		protected Rectangle DragRectangle { get; set; }
		protected Panel SelectionControl { get; set; }
		protected FrameworkElement BoundsControl { get; set; }

		protected bool _dragInProgress;
		protected Point _startPoint;

		public SurfaceSelectionBand(Surface s) : this(s.uxLayoutCanvas, s)
		{ }

		/// <summary>
		/// Either control may be null. Without a selection panel no drag can start and the band is
		/// never added; without a bounds control, moves and releases are not seen.
		/// </summary>
		public SurfaceSelectionBand(Panel selControl, FrameworkElement bControl)
		{
			if (selControl != null)
			{
				SelectionControl = selControl;
				SelectionControl.MouseLeftButtonDown += uxLayoutCanvas_MouseLeftButtonDown;
			}
			if (bControl != null)
			{
				BoundsControl = bControl;
				BoundsControl.MouseLeftButtonUp += uxLayoutCanvas_MouseLeftButtonUp;
				BoundsControl.MouseMove += uxLayoutCanvas_MouseMove;
			}

			DragRectangle = new Rectangle();
			DragRectangle.Visibility = Visibility.Collapsed;
			DragRectangle.RadiusX = 3;
			DragRectangle.RadiusY = 3;
			DragRectangle.Stroke = new SolidColorBrush(Colors.Black);
			DragRectangle.StrokeThickness = 1;
			DragRectangle.Fill = new SolidColorBrush(Colors.Blue);
			DragRectangle.Fill.Opacity = 0.2;
			if (selControl != null)
				selControl.Children.Add(DragRectangle);
		}

		/// <summary>
		/// The band is normalized so width and height stay positive: start (100,100) and pointer
		/// (60,150) give left 60, top 100, width 40 and height 50. Size is then capped at the
		/// panel's ActualWidth/Height minus the start point; for example, a 500-wide panel, start
		/// 400 and pointer 550 give width 100.
		/// </summary>
		private void uxLayoutCanvas_MouseMove(object sender, MouseEventArgs e)
		{

			if (_dragInProgress)
			{
				Point pos = e.GetPosition(SelectionControl);
				double deltaX = pos.X - _startPoint.X;
				double deltaY = pos.Y - _startPoint.Y;
				double rectX = _startPoint.X;
				double rectY = _startPoint.Y;

				double maxWidth = SelectionControl.ActualWidth - _startPoint.X;
				double maxHeight = SelectionControl.ActualHeight - _startPoint.Y;

				if (deltaX < 0)
				{
					rectX = pos.X;
					deltaX = -deltaX;
				}

				if (deltaX > maxWidth)
				{
					deltaX = maxWidth;
				}

				if (deltaY < 0)
				{
					rectY = pos.Y;
					deltaY = -deltaY;
				}

				if (deltaY > maxHeight)
				{
					deltaY = maxHeight;
				}

				Canvas.SetLeft(DragRectangle, rectX);
				Canvas.SetTop(DragRectangle, rectY);
				DragRectangle.Width = deltaX;
				DragRectangle.Height = deltaY;
			}
		}

		private void uxLayoutCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!_dragInProgress) return;

			_dragInProgress = false;
			// A click without any movement reports a zero-size rect at the press point.
			DragRectangle.Visibility = Visibility.Collapsed;

			OnAreaSelected(
				new Rect(
				 Canvas.GetLeft(DragRectangle),
				 Canvas.GetTop(DragRectangle),
				 DragRectangle.Width,
				 DragRectangle.Height));
		}

		private void uxLayoutCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_dragInProgress = true;
			// Positions are taken relative to the selection panel, matching the coordinates
			// MouseMove uses.
			_startPoint = e.GetPosition(SelectionControl);
			Canvas.SetLeft(DragRectangle, _startPoint.X);
			Canvas.SetTop(DragRectangle, _startPoint.Y);
			DragRectangle.Width = 0;
			DragRectangle.Height = 0;
			DragRectangle.Visibility = Visibility.Visible;
		}

		private void uxLayoutCanvas_MouseDown(object sender, MouseButtonEventArgs e)
		{

		}
	}
}
