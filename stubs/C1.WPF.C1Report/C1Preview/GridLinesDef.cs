// Stand-in for ComponentOne Preview: a style's grid lines (Style.GridLines); All sets every line
// of a table.
namespace C1.C1Preview
{
	public class GridLinesDef
	{
		internal GridLinesDef()
		{
		}

		public LineDef All { get; set; }
	}
}
