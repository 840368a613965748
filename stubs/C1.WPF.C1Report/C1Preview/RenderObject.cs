// Stand-in for ComponentOne Preview: C1.C1Preview.RenderObject, the base of what is placed in a
// document body or a table cell's area.
namespace C1.C1Preview
{
	public abstract class RenderObject
	{
		protected RenderObject()
		{
			Style = new Style();
		}

		public Style Style { get; private set; }
	}
}
