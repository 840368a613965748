// Stand-in for ComponentOne Preview: a style's grid lines (Style.GridLines).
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
