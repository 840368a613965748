// Stand-in for ComponentOne Reports: C1.C1Report.FieldAlignEnum.
namespace C1.C1Report
{
	public enum FieldAlignEnum
	{
		LeftTop,
		RightTop,
		LeftMiddle,
		CenterMiddle,
		RightMiddle
	}
}
