// Stand-in for WPFMediaKit: WPFMediaKit.DirectShow.Interop.DsDevice, a capture device as listed by
// MultimediaUtil.VideoInputDevices (which lists none).
namespace WPFMediaKit.DirectShow.Interop
{
	public class DsDevice
	{
		internal DsDevice(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
