// Stand-in for ComponentOne Preview: C1.C1Preview.PageSettings, paper size and margins. The
// default page is Letter with half-inch margins; setting PaperKind to Letter sets that size.
using System.Drawing.Printing;

namespace C1.C1Preview
{
	public class PageSettings
	{
		private PaperKind _paperKind = PaperKind.Letter;

		internal PageSettings()
		{
			Width = Unit.FromInches(8.5);
			Height = Unit.FromInches(11);
			LeftMargin = Unit.FromInches(0.5);
			TopMargin = Unit.FromInches(0.5);
		}

		public bool UsePrinterPaperSize { get; set; }

		public Unit Width { get; set; }

		public Unit Height { get; set; }

		public Unit LeftMargin { get; set; }

		public Unit TopMargin { get; set; }

		public PaperKind PaperKind
		{
			get { return _paperKind; }
			set
			{
				_paperKind = value;
				if (value == PaperKind.Letter)
				{
					Width = Unit.FromInches(8.5);
					Height = Unit.FromInches(11);
				}
			}
		}
	}
}
