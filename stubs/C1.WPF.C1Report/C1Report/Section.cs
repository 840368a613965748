// Stand-in for ComponentOne Reports: C1.C1Report.Section, a band of fields (report, page and group
// header and footer, detail) with its settings.
namespace C1.C1Report
{
	public class Section
	{
		internal Section()
		{
			Fields = new FieldCollection();
		}

		public FieldCollection Fields { get; private set; }

		public double Height { get; set; }

		public bool Visible { get; set; }

		public bool CanGrow { get; set; }

		public bool KeepTogether { get; set; }

		public bool Repeat { get; set; }

		public ForcePageBreakEnum ForcePageBreak { get; set; }
	}
}
