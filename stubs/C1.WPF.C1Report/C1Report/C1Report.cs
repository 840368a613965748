// Stand-in for ComponentOne Reports: C1.C1Report.C1Report, a report definition (sections of fields,
// groups, layout, font, data source) that the program builds in code or loads from a definition
// file. The stand-in has no report engine: nothing is rendered, so C1Document is a print document
// with the report's page settings and an empty body, and StartPage and EndPage never occur.
using System.Linq;
using System.Xml.Linq;
using C1.C1Preview;

namespace C1.C1Report
{
	public class C1Report
	{
		public C1Report()
		{
			DataSource = new DataSource();
			Layout = new Layout();
			Font = new ReportFont();
			C1Document = new C1PrintDocument();
			Clear();
		}

		public event ReportEventHandler StartPage
		{
			add { }
			remove { }
		}

		public event ReportEventHandler EndPage
		{
			add { }
			remove { }
		}

		public string ReportName { get; set; }

		public int RecordsPerPage { get; set; }

		public DataSource DataSource { get; private set; }

		public Layout Layout { get; private set; }

		public ReportFont Font { get; private set; }

		public SectionCollection Sections { get; private set; }

		public GroupCollection Groups { get; private set; }

		public C1PrintDocument C1Document { get; private set; }

		/// <summary>Removes all sections' fields and all groups.</summary>
		public void Clear()
		{
			Sections = new SectionCollection();
			Groups = new GroupCollection();
		}

		/// <summary>
		/// Takes the named report of a definition file (XML, Reports/Report elements): its name and its
		/// data source's connection string and record source, which the program reads back to feed
		/// the report. Its sections and fields are not read.
		/// </summary>
		public void Load(string fileName, string reportName)
		{
			Clear();
			ReportName = reportName;
			XElement report = XDocument.Load(fileName).Descendants("Report").FirstOrDefault(r => (string)r.Element("Name") == reportName);
			XElement source = report == null ? null : report.Element("DataSource");
			DataSource.ConnectionString = source == null ? null : (string)source.Element("ConnectionString");
			DataSource.RecordSource = source == null ? null : (string)source.Element("RecordSource");
		}
	}
}
