// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.Codecs.PngSettings (saving as PNG).
namespace Aurigma.GraphicsMill.Codecs
{
	public class PngSettings
	{
	}
}
