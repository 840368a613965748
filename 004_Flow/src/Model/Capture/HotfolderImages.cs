using System.Collections.ObjectModel;

namespace Flow.Model.Capture
{
	/// <summary>
	/// The images in the hot folder, newest first, as the capture screen lists them.
	/// </summary>
	public class HotfolderImages : ObservableCollection<HotfolderImage>
	{
	}
}
