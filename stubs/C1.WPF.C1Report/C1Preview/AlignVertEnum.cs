// Stand-in for ComponentOne Preview: C1.C1Preview.AlignVertEnum.
namespace C1.C1Preview
{
	public enum AlignVertEnum
	{
		Top,
		Bottom
	}
}
