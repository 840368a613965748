// Stand-in for WPFMediaKit: WPFMediaKit.DirectShow.Controls.MultimediaUtil. DirectShow is not
// used, so there are no video input devices.
using WPFMediaKit.DirectShow.Interop;

namespace WPFMediaKit.DirectShow.Controls
{
	public static class MultimediaUtil
	{
		public static DsDevice[] VideoInputDevices
		{
			get { return new DsDevice[0]; }
		}
	}
}
