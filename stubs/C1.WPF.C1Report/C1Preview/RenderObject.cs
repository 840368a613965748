// Stand-in for ComponentOne Preview: C1.C1Preview.RenderObject, the base of everything placed in a
// document body.
namespace C1.C1Preview
{
	public abstract class RenderObject
	{
		protected RenderObject()
		{
			Style = new Style();
			Width = Unit.Auto;
			Height = Unit.Auto;
		}

		public Style Style { get; private set; }

		public Unit Width { get; set; }

		public Unit Height { get; set; }

		/// <summary>Starts a new page before this object.</summary>
		internal bool BreakBefore { get; set; }
	}
}
