// Stand-in for ComponentOne Preview: C1.C1Preview.Style, the look of a render object, table cell,
// row or column.
using System.Drawing;

namespace C1.C1Preview
{
	public class Style
	{
		internal Style()
		{
			GridLines = new GridLinesDef();
			Padding = new PaddingDef();
		}

		public Font Font { get; set; }

		public bool FontBold { get; set; }

		public bool FontUnderline { get; set; }

		public AlignHorzEnum TextAlignHorz { get; set; }

		public AlignVertEnum TextAlignVert { get; set; }

		public GridLinesDef GridLines { get; private set; }

		public PaddingDef Padding { get; private set; }
	}
}
