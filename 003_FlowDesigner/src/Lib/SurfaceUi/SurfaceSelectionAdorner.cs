/*
 * Adds move and resize handles to selected layout elements on a Surface and lets the user drag
 * them with the mouse. RefreshSelectedElements moves the adorners from the old selection to the
 * new one. A left-button press on a RectangleAdorner starts a move, and one on a CircleAdorner
 * starts a resize; either records the start point and the target element. MouseMove, hooked on
 * both the adorners and the Surface, applies snapped deltas, and a button release on either ends
 * every drag mode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Flow.Designer.Helpers.SurfaceUi;
using Flow.Designer.Lib.Service.SnapToService;
using Flow.Designer.Model;
using Flow.Designer.View;
using System.Windows;

namespace Flow.Designer.Lib.SurfaceUi
{
	public class SurfaceSelectionAdorner
	{
		/// <summary>
		/// This is the selection whose elements currently carry adorners; the next refresh reads it
		/// to know which adorners to strip.
		/// </summary>
		private ILayoutItem[] SelectedItems;
		protected bool _dragInProgress;

		protected bool _moveInProgress;
		protected UIElement _moveElement;

		protected bool _sizeInProgress;
		protected FrameworkElement _sizeElement;

		protected Point _startPoint;
		private Surface Surface;

		public ISnapToService MoveSnapToService { get; set; }
		public ISnapToService SizeSnapToService { get; set; }

		public SurfaceSelectionAdorner(Surface s)
			: this(s, null, null)
		{ }

		/// <summary>
		/// Missing snap services become NullSnapToService, so MouseMove can call them without null
		/// checks.
		/// </summary>
		public SurfaceSelectionAdorner(Surface s, ISnapToService msts, ISnapToService ssts)
		{
			MoveSnapToService = msts ?? new NullSnapToService();
			SizeSnapToService = ssts ?? new NullSnapToService();

			// Hooking the Surface as well keeps a drag going, and lets it end, after the pointer
			// leaves the small adorner areas.
			s.MouseMove += MouseMove;
			s.MouseLeftButtonUp += MouseLeftButtonUp;

			Surface = s;
		}

		private void MouseMove(object sender, MouseEventArgs e)
		{
			if (!_dragInProgress) return;

			// A move takes precedence; a resize is handled only when no move is active.
			if (_moveInProgress)
			{
				// Deltas are measured from _startPoint, which advances only by the step actually
				// applied, so movement lost to snapping carries over to the next event.
				var pos = e.GetPosition(Surface.uxLayoutCanvas);
				var deltaX = pos.X - _startPoint.X;
				var deltaY = pos.Y - _startPoint.Y;
				var left = Canvas.GetLeft(_moveElement);
				var top = Canvas.GetTop(_moveElement);
				var newLeft = MoveSnapToService.SnapX(left + deltaX);
				var newTop = MoveSnapToService.SnapY(top + deltaY);
				Canvas.SetLeft(_moveElement, newLeft);
				Canvas.SetTop(_moveElement, newTop);
				_startPoint = new Point(_startPoint.X + (newLeft - left), _startPoint.Y + (newTop - top));
				return;
			}

			if (_sizeInProgress)
			{
				var pos = e.GetPosition(Surface.uxLayoutCanvas);
				var deltaX = pos.X - _startPoint.X;
				var deltaY = pos.Y - _startPoint.Y;
				var width = _sizeElement.Width;
				var height = _sizeElement.Height;
				// Snapped sizes below 1 are raised to 1, and _startPoint advances only by the
				// applied change. For example, with a pass-through snap, width 5 and delta -20
				// give width 1 and move _startPoint by only -4, so the pointer must travel back 16
				// before the element grows again.
				var newWidth = Math.Max(1, SizeSnapToService.SnapX(width + deltaX));
				var newHeight = Math.Max(1, SizeSnapToService.SnapY(height + deltaY));
				_sizeElement.Width = newWidth;
				_sizeElement.Height = newHeight;
				_startPoint = new Point(_startPoint.X + (newWidth - width), _startPoint.Y + (newHeight - height));
			}
		}

		private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_dragInProgress = true;

			_startPoint = e.GetPosition(Surface.uxLayoutCanvas);

			// The sender's type picks the mode. Grabbing a circle at any corner resizes only
			// through Width and Height, so the element's top-left stays fixed whichever circle is
			// used.
			if (sender is RectangleAdorner)
			{
				_moveInProgress = true;
				_moveElement = (sender as RectangleAdorner).AdornedElement;
			}
			else if (sender is CircleAdorner)
			{
				_sizeInProgress = true;
				// The cast holds because AddSelectionAdorners only adorns FrameworkElements.
				_sizeElement = (FrameworkElement) ( sender as CircleAdorner).AdornedElement;
			}
		}

		private void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// All three flags clear together, but _moveElement and _sizeElement keep their last
			// values.
			_dragInProgress = false;
			_moveInProgress = false;
			_sizeInProgress = false;
		}

		public void RefreshSelectedElements(ILayoutItem[] newSelectedItems, Dictionary<ILayoutItem, FrameworkElement[]> surfaceLayoutItems)
		{
			// Adorners are stripped from every element of the previous selection first. Items
			// missing from the dictionary are skipped, and a null new selection just clears.
			if (SelectedItems != null)
			{
				foreach (var item in SelectedItems)
				{
					if (surfaceLayoutItems.ContainsKey(item))
					{
						foreach (var f in surfaceLayoutItems[item])
						{
							RemoveSelectionAdorners(f);
						}
					}
				}
			}

			SelectedItems = newSelectedItems;

			if (newSelectedItems != null)
			{
				foreach (var item in SelectedItems)
				{
					if (surfaceLayoutItems.ContainsKey(item))
					{
						foreach (var f in surfaceLayoutItems[item])
						{
							AddSelectionAdorners(f);
						}
					}
				}
			}
		}

		protected void AddSelectionAdorners(FrameworkElement i)
		{
			// An element with no adorner layer above it gets no handles.
			var layer = AdornerLayer.GetAdornerLayer(i);
			if (layer == null) return;

			var adorner = new RectangleAdorner(i);
			layer.Add(adorner);
			adorner.MouseLeftButtonUp += MouseLeftButtonUp;
			adorner.MouseLeftButtonDown += MouseLeftButtonDown;
			adorner.MouseMove += MouseMove;

			var adorner2 = new CircleAdorner(i);
			layer.Add(adorner2);
			adorner2.MouseLeftButtonUp += MouseLeftButtonUp;
			adorner2.MouseLeftButtonDown += MouseLeftButtonDown;
			adorner2.MouseMove += MouseMove;

			// Both adorners take the element's RenderTransform, so the outline and circles line up
			// with a scaled or rotated element.
			adorner.RenderTransform = i.RenderTransform;
			adorner2.RenderTransform = i.RenderTransform;
		}

		protected void RemoveSelectionAdorners(FrameworkElement i)
		{
			var layer = AdornerLayer.GetAdornerLayer(i);
			if (layer == null) return;
			if (layer.GetAdorners(i) == null) return;

			// This removes every adorner on the element, including any not added by this class.
			foreach (var adorner in layer.GetAdorners(i))
			{
				adorner.MouseLeftButtonUp -= MouseLeftButtonUp;
				adorner.MouseLeftButtonDown -= MouseLeftButtonDown;
				adorner.MouseMove -= MouseMove;
				layer.Remove(adorner);
			}
		}
	}
}
