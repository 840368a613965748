/*
 * Draws four filled circles of radius 5 centered on the corners of the adorned element's
 * desired-size rectangle. That rectangle starts at the element's own origin, not at its layout
 * position.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flow.Designer.Helpers.SurfaceUi
{
	public class CircleAdorner : Adorner
	{
		public CircleAdorner(UIElement adornedElement)
			: base(adornedElement)
		{
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			var r = new Rect(this.AdornedElement.DesiredSize);

			var aBrush = new SolidColorBrush(Colors.Orange) { Opacity = 1 };
			var aPen = new Pen(new SolidColorBrush(Color.FromArgb(0xFF, 0x64, 0x95, 0xED)), .75);

			var radius = 5.0;
			// Each circle is centered on a corner, so half of it extends outside the element's
			// bounds.
			drawingContext.DrawEllipse(aBrush, aPen, r.TopLeft, radius, radius);
			drawingContext.DrawEllipse(aBrush, aPen, r.TopRight, radius, radius);
			drawingContext.DrawEllipse(aBrush, aPen, r.BottomLeft, radius, radius);
			drawingContext.DrawEllipse(aBrush, aPen, r.BottomRight, radius, radius);
		}
	}	
}
