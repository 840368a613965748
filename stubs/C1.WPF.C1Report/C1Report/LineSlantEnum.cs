// Stand-in for ComponentOne Reports: C1.C1Report.LineSlantEnum.
namespace C1.C1Report
{
	public enum LineSlantEnum
	{
		NoSlant,
		Forward
	}
}
