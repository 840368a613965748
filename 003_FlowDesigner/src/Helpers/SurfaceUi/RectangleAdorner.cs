/*
 * Outlines the adorned element's desired-size rectangle with a 1-unit pen.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flow.Designer.Helpers.SurfaceUi
{
	public class RectangleAdorner : Adorner
	{
		public RectangleAdorner(UIElement adornedElement) 
			: base(adornedElement)
		{
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			var r = new Rect(this.AdornedElement.DesiredSize);

			// The fill is fully transparent but not null, so the whole interior still receives
			// mouse input, and a press anywhere inside can start a move.
			var aBrush = new SolidColorBrush(Colors.CadetBlue) { Opacity = 0 };
			var aPen = new Pen(new SolidColorBrush(Color.FromArgb(0xFF, 0x64, 0x95, 0xED)), 1);

			drawingContext.DrawRectangle(aBrush, aPen, r);
		}
	}
}
