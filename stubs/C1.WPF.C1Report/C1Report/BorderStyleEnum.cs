// Stand-in for ComponentOne Reports: C1.C1Report.BorderStyleEnum. A Solid border on an empty field
// draws it as a line.
namespace C1.C1Report
{
	public enum BorderStyleEnum
	{
		Transparent,
		Solid
	}
}
