// Stand-in for ComponentOne Preview: C1.C1Preview.AlignHorzEnum.
namespace C1.C1Preview
{
	public enum AlignHorzEnum
	{
		Left,
		Center,
		Right
	}
}
