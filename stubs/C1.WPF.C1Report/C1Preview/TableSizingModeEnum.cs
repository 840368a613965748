// Stand-in for ComponentOne Preview: C1.C1Preview.TableSizingModeEnum (Equal: all columns of a
// table get the same width, unless a column's width is set).
namespace C1.C1Preview
{
	public enum TableSizingModeEnum
	{
		Equal
	}
}
