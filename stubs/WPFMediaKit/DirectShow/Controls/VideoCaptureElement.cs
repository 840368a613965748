// Stand-in for WPFMediaKit: WPFMediaKit.DirectShow.Controls.VideoCaptureElement, the DirectShow
// camera view. No capture device is opened: the element shows nothing, whatever
// VideoCaptureSource names.
using System.Windows;
using System.Windows.Media;

namespace WPFMediaKit.DirectShow.Controls
{
	/// <summary>
	/// Stores VideoCaptureSource and Stretch as dependency properties only; changing Stretch asks
	/// for a new measure, though no content is ever sized.
	/// </summary>
	public class VideoCaptureElement : FrameworkElement
	{
		public static readonly DependencyProperty VideoCaptureSourceProperty = DependencyProperty.Register(
			"VideoCaptureSource", typeof(string), typeof(VideoCaptureElement), new PropertyMetadata(null));

		public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(
			"Stretch", typeof(Stretch), typeof(VideoCaptureElement),
			new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsMeasure));

		public string VideoCaptureSource
		{
			get { return (string)GetValue(VideoCaptureSourceProperty); }
			set { SetValue(VideoCaptureSourceProperty, value); }
		}

		public Stretch Stretch
		{
			get { return (Stretch)GetValue(StretchProperty); }
			set { SetValue(StretchProperty, value); }
		}
	}
}
