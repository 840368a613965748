// Stand-in for ComponentOne Preview: C1.C1Preview.TableCol, a column of a RenderTable (its style
// and, when set, its width).
namespace C1.C1Preview
{
	public class TableCol
	{
		internal TableCol()
		{
			Style = new Style();
			Width = Unit.Auto;
		}

		public Style Style { get; private set; }

		internal Unit Width { get; set; }
	}
}
