// Stand-in for ComponentOne Preview: C1.C1Preview.RenderField, a block of text.
namespace C1.C1Preview
{
	public class RenderField : RenderObject
	{
		public string Text { get; set; }

		public Unit Height { get; set; }
	}
}
