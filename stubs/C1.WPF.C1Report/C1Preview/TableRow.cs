// Stand-in for ComponentOne Preview: C1.C1Preview.TableRow, a row of a RenderTable (its style).
namespace C1.C1Preview
{
	public class TableRow
	{
		internal TableRow()
		{
			Style = new Style();
		}

		public Style Style { get; private set; }
	}
}
