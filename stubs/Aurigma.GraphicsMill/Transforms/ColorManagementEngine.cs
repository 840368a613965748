// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.Transforms.ColorManagementEngine (kept
// as a setting only; the stand-in does no colour management).
namespace Aurigma.GraphicsMill.Transforms
{
	public enum ColorManagementEngine
	{
		LittleCms,
		ColorPipeline
	}
}
