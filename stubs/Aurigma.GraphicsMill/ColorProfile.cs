// Stand-in for Aurigma Graphics Mill: Aurigma.GraphicsMill.ColorProfile. Only the sRGB profile is
// used; it is a marker, no colour conversion is done.
namespace Aurigma.GraphicsMill
{
	public class ColorProfile
	{
		private ColorProfile()
		{
		}

		public static ColorProfile FromSrgb()
		{
			return new ColorProfile();
		}
	}
}
