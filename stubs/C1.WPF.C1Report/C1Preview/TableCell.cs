// Stand-in for ComponentOne Preview: C1.C1Preview.TableCell, a cell of a RenderTable with its text
// and an area for nested objects.
namespace C1.C1Preview
{
	public class TableCell
	{
		private RenderArea _area;

		internal TableCell()
		{
			Style = new Style();
			SpanRows = 1;
			SpanCols = 1;
		}

		public string Text { get; set; }

		public int SpanRows { get; set; }

		public Style Style { get; private set; }

		public RenderArea Area
		{
			get { return _area ?? (_area = new RenderArea()); }
		}

		internal int SpanCols { get; set; }

		internal bool HasArea
		{
			get { return _area != null && _area.Children.Count > 0; }
		}
	}
}
