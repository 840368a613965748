// Stand-in for ComponentOne Reports: C1.C1Report.Group. Rows with the same value in the GroupBy
// column form a group (sorted by it when Sort is Ascending), printed between the group's header
// and footer sections.
namespace C1.C1Report
{
	public class Group
	{
		internal Group(string name, string groupBy, SortEnum sort)
		{
			Name = name;
			GroupBy = groupBy;
			Sort = sort;
			SectionHeader = new Section(true);
			SectionFooter = new Section(true);
		}

		internal string Name { get; private set; }

		internal string GroupBy { get; private set; }

		internal SortEnum Sort { get; private set; }

		public Section SectionHeader { get; private set; }

		public Section SectionFooter { get; private set; }
	}
}
