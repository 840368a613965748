// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.Codecs.JpegSettings. Only the quality
// (0-100) is used when saving; the two encoder flags are kept but the System.Drawing JPEG encoder
// has no such options.
namespace Aurigma.GraphicsMill.Codecs
{
	public class JpegSettings
	{
		public JpegSettings(int quality, bool flag1, bool flag2)
		{
			Quality = quality;
		}

		internal int Quality { get; private set; }
	}
}
