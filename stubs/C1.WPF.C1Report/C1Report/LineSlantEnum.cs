// Stand-in for ComponentOne Reports: C1.C1Report.LineSlantEnum. A slanted empty field draws it as
// a line.
namespace C1.C1Report
{
	public enum LineSlantEnum
	{
		NoSlant,
		Forward
	}
}
