// Stand-in for ComponentOne Preview: C1.C1Preview.Style, the look of a render object, table cell,
// row or column. Only what is set counts; a table cell takes each setting from the first of its
// cell, row, column, table cell style and table style that sets it.
using System.Drawing;

namespace C1.C1Preview
{
	public class Style
	{
		private Font _font;

		internal Style()
		{
			GridLines = new GridLinesDef();
			Padding = new PaddingDef();
		}

		public Font Font
		{
			get { return _font; }
			set
			{
				_font = value;
				FontName = value.Name;
				FontSize = value.SizeInPoints;
				if (value.Bold)
				{
					FontBoldValue = true;
				}
				if (value.Underline)
				{
					FontUnderlineValue = true;
				}
			}
		}

		public bool FontBold
		{
			get { return FontBoldValue ?? false; }
			set { FontBoldValue = value; }
		}

		public bool FontUnderline
		{
			get { return FontUnderlineValue ?? false; }
			set { FontUnderlineValue = value; }
		}

		public AlignHorzEnum TextAlignHorz
		{
			get { return TextAlignHorzValue ?? AlignHorzEnum.Left; }
			set { TextAlignHorzValue = value; }
		}

		public AlignVertEnum TextAlignVert
		{
			get { return TextAlignVertValue ?? AlignVertEnum.Top; }
			set { TextAlignVertValue = value; }
		}

		public GridLinesDef GridLines { get; private set; }

		public PaddingDef Padding { get; private set; }

		internal string FontName { get; set; }

		/// <summary>Font size in points.</summary>
		internal double? FontSize { get; set; }

		internal bool? FontBoldValue { get; set; }

		internal bool? FontUnderlineValue { get; set; }

		internal AlignHorzEnum? TextAlignHorzValue { get; set; }

		internal AlignVertEnum? TextAlignVertValue { get; set; }

		/// <summary>Background colour as ARGB; 0 for none.</summary>
		internal uint BackColor { get; set; }
	}
}
