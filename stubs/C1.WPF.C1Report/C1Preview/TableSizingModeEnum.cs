// Stand-in for ComponentOne Preview: C1.C1Preview.TableSizingModeEnum.
namespace C1.C1Preview
{
	public enum TableSizingModeEnum
	{
		Equal
	}
}
