// Stand-in for ComponentOne Preview: a style's padding (Style.Padding).
namespace C1.C1Preview
{
	public class PaddingDef
	{
		internal PaddingDef()
		{
		}

		public Unit All { get; set; }

		public Unit Top { get; set; }

		public Unit Right { get; set; }
	}
}
