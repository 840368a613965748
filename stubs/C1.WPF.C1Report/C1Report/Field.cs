// Stand-in for ComponentOne Reports: C1.C1Report.Field, a text, expression, line or subreport
// placed in a section (positions and sizes in twips). Only its settings are kept.
using System.Windows.Media;

namespace C1.C1Report
{
	public class Field
	{
		internal Field(double left, double width, double height)
		{
			Left = left;
			Width = width;
			Height = height;
			Visible = true;
			Font = new ReportFont();
		}

		public double Left { get; private set; }

		public double Width { get; set; }

		public double Height { get; set; }

		public ReportFont Font { get; private set; }

		public FieldAlignEnum Align { get; set; }

		public Color BackColor { get; set; }

		public Color BorderColor { get; set; }

		public BorderStyleEnum BorderStyle { get; set; }

		public LineSlantEnum LineSlant { get; set; }

		public bool Calculated { get; set; }

		public bool CanGrow { get; set; }

		public bool HideDuplicates { get; set; }

		public bool Visible { get; set; }

		public string Format { get; set; }

		public int ZOrder { get; set; }

		public ForcePageBreakEnum ForcePageBreak { get; set; }

		public C1Report Subreport { get; set; }
	}
}
