// Stand-in for ComponentOne Reports: C1.C1Report.Layout, the report's page layout in twips.
namespace C1.C1Report
{
	public class Layout
	{
		internal Layout()
		{
		}

		public OrientationEnum Orientation { get; set; }

		public double Width { get; set; }

		public double MarginLeft { get; set; }

		public double MarginTop { get; set; }

		public double MarginRight { get; set; }

		public double MarginBottom { get; set; }
	}
}
