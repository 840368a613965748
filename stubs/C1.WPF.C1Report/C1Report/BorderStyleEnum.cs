// Stand-in for ComponentOne Reports: C1.C1Report.BorderStyleEnum.
namespace C1.C1Report
{
	public enum BorderStyleEnum
	{
		Transparent,
		Solid
	}
}
