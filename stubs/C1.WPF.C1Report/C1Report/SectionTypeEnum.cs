// Stand-in for ComponentOne Reports: C1.C1Report.SectionTypeEnum.
namespace C1.C1Report
{
	public enum SectionTypeEnum
	{
		Detail,
		Header,
		Footer,
		PageHeader,
		PageFooter
	}
}
