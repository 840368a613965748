// Stand-in for ComponentOne Reports: the font of a report or field (C1Report.Font, Field.Font).
namespace C1.C1Report
{
	public class ReportFont
	{
		internal ReportFont()
		{
		}

		public string Name { get; set; }

		public double Size { get; set; }

		public bool Bold { get; set; }

		public bool Underline { get; set; }
	}
}
