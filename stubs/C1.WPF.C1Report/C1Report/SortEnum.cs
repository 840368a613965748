// Stand-in for ComponentOne Reports: C1.C1Report.SortEnum.
namespace C1.C1Report
{
	public enum SortEnum
	{
		NoSort,
		Ascending
	}
}
