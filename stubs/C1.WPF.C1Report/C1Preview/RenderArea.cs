// Stand-in for ComponentOne Preview: C1.C1Preview.RenderArea, a container of render objects (the
// document body, a table cell's area).
using System.Collections.Generic;

namespace C1.C1Preview
{
	public class RenderArea : RenderObject
	{
		internal RenderArea()
		{
			Children = new List<RenderObject>();
		}

		public List<RenderObject> Children { get; private set; }
	}
}
