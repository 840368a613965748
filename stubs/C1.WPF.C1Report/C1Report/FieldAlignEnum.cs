// Stand-in for ComponentOne Reports: C1.C1Report.FieldAlignEnum. Only the horizontal part is used
// by the stand-in's output.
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
