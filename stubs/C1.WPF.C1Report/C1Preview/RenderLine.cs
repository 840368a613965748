// Stand-in for ComponentOne Preview: C1.C1Preview.RenderLine, a horizontal rule.
namespace C1.C1Preview
{
	public class RenderLine : RenderObject
	{
	}
}
