using System;
using Flow.Lib;

namespace Flow.Model
{
	/// <summary>
	/// An image file waiting in the hot folder. Two instances are the same hot-folder image when
	/// they name the same file, so the list can drop a file by its path.
	/// </summary>
	public class HotfolderImage : FlowImage
	{
		public HotfolderImage()
		{
		}

		public HotfolderImage(string imageFilename)
			: base(imageFilename)
		{
		}

		public override bool Equals(object obj)
		{
			var other = obj as HotfolderImage;
			return other != null && String.Equals(other.ImageFilename, ImageFilename);
		}

		public override int GetHashCode()
		{
			return (ImageFilename ?? "").GetHashCode();
		}
	}
}
