// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.Transforms.ResizeInterpolationMode.
namespace Aurigma.GraphicsMill.Transforms
{
	public enum ResizeInterpolationMode
	{
		NearestNeighbor
	}
}
