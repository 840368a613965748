// Stand-in for ComponentOne Preview: C1.C1Preview.RenderLine, a horizontal rule across the page.
namespace C1.C1Preview
{
	public class RenderLine : RenderObject
	{
	}
}
