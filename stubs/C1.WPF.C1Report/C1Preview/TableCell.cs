// Stand-in for ComponentOne Preview: C1.C1Preview.TableCell, a cell of a RenderTable with its text
// and an area for nested objects.
namespace C1.C1Preview
{
	public class TableCell
	{
		internal TableCell()
		{
			Style = new Style();
			Area = new RenderArea();
			SpanRows = 1;
		}

		public string Text { get; set; }

		public int SpanRows { get; set; }

		public Style Style { get; private set; }

		public RenderArea Area { get; private set; }
	}
}
