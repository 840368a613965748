// Stand-in for ComponentOne Reports: C1.C1Report.ForcePageBreakEnum.
namespace C1.C1Report
{
	public enum ForcePageBreakEnum
	{
		None,
		Before,
		After
	}
}
