// Stand-in for ComponentOne Preview: C1.C1Preview.TableCol, a column of a RenderTable (its style).
namespace C1.C1Preview
{
	public class TableCol
	{
		internal TableCol()
		{
			Style = new Style();
		}

		public Style Style { get; private set; }
	}
}
