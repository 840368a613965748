// Stand-in for ComponentOne Reports: C1.C1Report.Group, a grouping of the report's rows with its
// header and footer sections.
namespace C1.C1Report
{
	public class Group
	{
		internal Group()
		{
			SectionHeader = new Section();
			SectionFooter = new Section();
		}

		public Section SectionHeader { get; private set; }

		public Section SectionFooter { get; private set; }
	}
}
