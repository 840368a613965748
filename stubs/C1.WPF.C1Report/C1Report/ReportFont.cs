// Stand-in for ComponentOne Reports: the font of a report or field (C1Report.Font, Field.Font).
// What a field's font leaves unset comes from the report's font.
namespace C1.C1Report
{
	public class ReportFont
	{
		internal ReportFont()
		{
		}

		public string Name { get; set; }

		public double Size
		{
			get { return SizeValue ?? 0; }
			set { SizeValue = value; }
		}

		public bool Bold
		{
			get { return BoldValue ?? false; }
			set { BoldValue = value; }
		}

		public bool Underline
		{
			get { return UnderlineValue ?? false; }
			set { UnderlineValue = value; }
		}

		internal double? SizeValue { get; private set; }

		internal bool? BoldValue { get; private set; }

		internal bool? UnderlineValue { get; private set; }
	}
}
