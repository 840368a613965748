// Stand-in for ComponentOne Reports: C1.C1Report.OrientationEnum.
namespace C1.C1Report
{
	public enum OrientationEnum
	{
		Portrait
	}
}
