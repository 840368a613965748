// Stand-in for ComponentOne Preview: C1.C1Preview.RenderArea, a container of render objects (the
// document body, a table cell's area).
namespace C1.C1Preview
{
	public class RenderArea : RenderObject
	{
		internal RenderArea()
		{
			Children = new RenderObjectCollection();
		}

		public RenderObjectCollection Children { get; private set; }
	}
}
