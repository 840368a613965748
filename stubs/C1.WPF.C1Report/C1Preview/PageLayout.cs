// Stand-in for ComponentOne Preview: C1.C1Preview.PageLayout, a document's page layout.
namespace C1.C1Preview
{
	public class PageLayout
	{
		internal PageLayout()
		{
			PageSettings = new PageSettings();
		}

		public PageSettings PageSettings { get; private set; }
	}
}
