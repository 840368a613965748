// Stand-in for ComponentOne Reports: C1.C1Report.Section, a band of fields printed once (report
// and page header and footer), per group (group header and footer) or per row (detail).
namespace C1.C1Report
{
	public class Section
	{
		internal Section(bool visible)
		{
			Fields = new FieldCollection();
			Visible = visible;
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
