// Stand-in for ComponentOne Reports: C1.C1Report.C1Report, a banded report (sections of fields,
// groups, a data source) that Load reads from a report definition file and the program builds in
// code. C1Document renders it (see ReportRenderer) into its print document, whose page settings
// stay with the report.
using C1.C1Preview;

namespace C1.C1Report
{
	public class C1Report
	{
		private readonly C1PrintDocument _document = new C1PrintDocument();

		public C1Report()
		{
			DataSource = new DataSource();
			Layout = new Layout();
			Font = new ReportFont { Name = "Arial", Size = 9 };
			Clear();
		}

		public event ReportEventHandler StartPage;

		public event ReportEventHandler EndPage;

		public string ReportName { get; set; }

		public int RecordsPerPage { get; set; }

		public DataSource DataSource { get; private set; }

		public Layout Layout { get; private set; }

		public ReportFont Font { get; private set; }

		public SectionCollection Sections { get; private set; }

		public GroupCollection Groups { get; private set; }

		/// <summary>The report rendered with its current definition and data.</summary>
		public C1PrintDocument C1Document
		{
			get
			{
				ReportRenderer.Render(this, _document);
				return _document;
			}
		}

		/// <summary>Removes all sections' fields and all groups (layout, font and data source stay).</summary>
		public void Clear()
		{
			Sections = new SectionCollection();
			Groups = new GroupCollection();
		}

		/// <summary>Reads the named report from a report definition (XML) file.</summary>
		public void Load(string fileName, string reportName)
		{
			ReportDefinitionReader.Load(this, fileName, reportName);
		}

		internal void RaiseStartPage()
		{
			if (StartPage != null)
			{
				StartPage(this, new ReportEventArgs());
			}
		}

		internal void RaiseEndPage()
		{
			if (EndPage != null)
			{
				EndPage(this, new ReportEventArgs());
			}
		}
	}
}
