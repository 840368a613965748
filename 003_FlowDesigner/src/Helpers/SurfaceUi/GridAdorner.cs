/*
 * Draws an optional square grid of thin lines over the adorned element and exposes the line
 * positions it drew. Setting IsGridEnabled or GridSize invalidates the visual and raises
 * PropertyChanged. OnRender records the element's current size in LastDrawRect, then draws one
 * horizontal line per YGridLines value and one vertical line per XGridLines value. Because both
 * line lists are computed from LastDrawRect, they reflect the size seen at the most recent render.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flow.Designer.Helpers.SurfaceUi
{
	public class GridAdorner : Adorner, INotifyPropertyChanged
	{
		/// <summary>
		/// The GridSize setter enforces this lower bound, which also keeps the loops in XGridLines
		/// and YGridLines from stepping by zero.
		/// </summary>
		public static double MIN_GRID_SIZE = .01;

		//isgridenabled - bool - does the grid show
		protected bool _isGridEnabled = false;
		public bool IsGridEnabled
		{
			get
			{
				return _isGridEnabled;
			}
			set
			{
				_isGridEnabled = value;
				this.InvalidateVisual();
				OnPropertyChanged("IsGridEnabled");
			}
		}

		protected double _gridSize;
		public double GridSize
		{
			get
			{
				return _gridSize;
			}
			set
			{
				if (value < MIN_GRID_SIZE)
					throw new ArgumentOutOfRangeException("GridSize", "Grid size must be greater than " + MIN_GRID_SIZE);
				// An equal value returns early, so it causes no redraw and no PropertyChanged
				// event.
				if (_gridSize == value) return;
				_gridSize = value;
				this.InvalidateVisual();
				OnPropertyChanged("GridSize");
			}
		}
		public double ZoomValue { get; set; }


		public GridAdorner(UIElement adornedElement)
			: base(adornedElement)
		{
			IsGridEnabled = true;
			// These assignments go through the setters, so construction already invalidates the
			// visual and raises both change events, though nothing is subscribed yet.
			GridSize = 20;
		}
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		// Grid lines must go within our limits
		protected Rect LastDrawRect { get; set; }

		public double[] XGridLines
		{
			get
			{
				var list = new System.Collections.Generic.List<double>();
				if (IsGridEnabled)
				{
					// Positions start at the left edge and step by GridSize up to and including
					// the right edge: a 100-wide rect with GridSize 20 gives 0, 20, 40, 60, 80,
					// 100. Before the first render, LastDrawRect is the default zero rect, so the
					// result is just 0.
					var x = LastDrawRect.Left;
					while (x <= LastDrawRect.Right)
					{
						list.Add(x);
						x = x + GridSize;
					}
				}
				return list.ToArray();
			}
		}
		public double[] YGridLines
		{
			get
			{
				var list = new System.Collections.Generic.List<double>();
				if (IsGridEnabled)
				{
					var y = LastDrawRect.Top;
					while (y <= LastDrawRect.Bottom)
					{
						list.Add(y);
						y = y + GridSize;
					}
				}
				return list.ToArray();
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (!IsGridEnabled) return;

			// A FrameworkElement is measured by ActualWidth/ActualHeight; any other element falls
			// back to DesiredSize.
			var r = new Rect(this.AdornedElement.DesiredSize);
			if (this.AdornedElement is FrameworkElement)
			{
				var fe = this.AdornedElement as FrameworkElement;
				r = new Rect(new Size(fe.ActualWidth, fe.ActualHeight));
			}
			LastDrawRect = r;

			var aBrush = new SolidColorBrush(Colors.CadetBlue) { Opacity = 0 };
			// Line thickness shrinks as ZoomValue grows; for example, ZoomValue 2 gives 0.125.
			var aPen = new Pen(new SolidColorBrush(Color.FromArgb(0xFF, 0x73, 0x73, 0x73)), (.25 / ZoomValue));

			foreach (var h in YGridLines)
			{
				drawingContext.DrawLine(aPen,
					new Point(r.Left, h),
					new Point(r.Right, h));
			}
			foreach (var v in XGridLines)
			{
				drawingContext.DrawLine(aPen,
					new Point(v, r.Top),
					new Point(v, r.Bottom));
			}
		}
	}
}
