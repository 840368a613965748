// Stand-in for ComponentOne Preview: C1.C1Preview.RenderObjectCollection, the children of a body
// or area, in order.
using System.Collections.ObjectModel;

namespace C1.C1Preview
{
	public class RenderObjectCollection : Collection<RenderObject>
	{
		internal RenderObjectCollection()
		{
		}
	}
}
