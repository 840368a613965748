/*
 * Keeps a FrameworkElement on a Canvas and a layout item's Location in step, in both directions. A
 * Location change moves and resizes the element, and each layout pass of the element writes its
 * Canvas position and Width/Height back into Location. The shared _updatingProperty flag stops one
 * update from echoing back through the other handler.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Flow.Designer.Model;

namespace Flow.Designer.Lib.SurfaceUi
{
	public class LayoutLocationBinding
	{
		protected FrameworkElement FrameworkElement { get; set; }
		protected ILayoutItem LayoutElement { get; set; }
		private bool _updatingProperty = false;

		public void SetBinding(FrameworkElement fe, ILayoutItem le)
		{
			FrameworkElement = fe;
			LayoutElement = le;

			FrameworkElement.LayoutUpdated += FrameworkElement_LayoutUpdated;
			LayoutElement.PropertyChanged += layoutElement_PropertyChanged;
		}

		void layoutElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Location changes are mirrored onto the element.
			if (e.PropertyName != "Location") return;
			if (_updatingProperty) return;

			_updatingProperty = true;

			Canvas.SetLeft(FrameworkElement, LayoutElement.Location.X);
			Canvas.SetTop(FrameworkElement, LayoutElement.Location.Y);
			FrameworkElement.Width = LayoutElement.Location.Width;
			FrameworkElement.Height = LayoutElement.Location.Height;

			_updatingProperty = false;
		}

		void FrameworkElement_LayoutUpdated(object sender, EventArgs e)
		{
			if (_updatingProperty) return;

			_updatingProperty = true;

			LayoutElement.Location = new Rect(
				 Canvas.GetLeft(FrameworkElement), 
				 Canvas.GetTop(FrameworkElement),
				 FrameworkElement.Width,
				 FrameworkElement.Height);

			_updatingProperty = false;
		}
	}
}
