// Stand-in for ComponentOne Reports: C1.C1Report.Field, a text, a calculated value (Calculated:
// the text is an expression, see ReportRenderer), a line (an empty field with a slant or a solid
// border) or a subreport, placed in its section in twips.
namespace C1.C1Report
{
	public class Field
	{
		internal Field(string name, string text, double left, double top, double width, double height)
		{
			Name = name;
			Text = text;
			Left = left;
			Top = top;
			Width = width;
			Height = height;
			Visible = true;
			Font = new ReportFont();
		}

		internal string Name { get; set; }

		internal string Text { get; set; }

		internal double Top { get; set; }

		public double Left { get; internal set; }

		public double Width { get; set; }

		public double Height { get; set; }

		public ReportFont Font { get; private set; }

		public FieldAlignEnum Align { get; set; }

		public System.Windows.Media.Color BackColor
		{
			get { return FromArgb(BackArgb); }
			set { BackArgb = ToArgb(value); }
		}

		public System.Windows.Media.Color BorderColor
		{
			get { return FromArgb(BorderArgb); }
			set { BorderArgb = ToArgb(value); }
		}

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

		// Colours as ARGB (0 for none), so that the class loads without the WPF assemblies.
		internal uint BackArgb { get; set; }

		internal uint BorderArgb { get; set; }

		/// <summary>An empty field drawn as a line.</summary>
		internal bool IsLine
		{
			get { return string.IsNullOrEmpty(Text) && !Calculated && (LineSlant != LineSlantEnum.NoSlant || BorderStyle != BorderStyleEnum.Transparent); }
		}

		private static uint ToArgb(System.Windows.Media.Color c)
		{
			return (uint)((c.A << 24) | (c.R << 16) | (c.G << 8) | c.B);
		}

		private static System.Windows.Media.Color FromArgb(uint argb)
		{
			return System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
		}
	}
}
