// Stand-in for ComponentOne Preview: C1.C1Preview.PageSettings, a document's paper size and margins.
using System.Drawing.Printing;

namespace C1.C1Preview
{
	public class PageSettings
	{
		internal PageSettings()
		{
		}

		public bool UsePrinterPaperSize { get; set; }

		public Unit Width { get; set; }

		public Unit Height { get; set; }

		public Unit LeftMargin { get; set; }

		public Unit TopMargin { get; set; }

		public PaperKind PaperKind { get; set; }
	}
}
