using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using C1.C1Report;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Schema.Reports
{
	/// <summary>
	/// One report of a project as the user set it up: which report, its title, the subject fields
	/// it shows and how it groups them. ReportDataDefinitions fills DataSource for it, and a saved
	/// view keeps its settings in the project's FlowReportViewDef table.
	/// </summary>
	public class FlowReportView
	{
		public FlowReportView(string reportName, FlowProject flowProject)
		{
			this.ReportName = reportName;
			this.ReportTitle = reportName;
			this.FlowProject = flowProject;
			this.Orientation = OrientationEnum.Portrait;
			this.DoGroupSort = true;
			this.ShowGroupByValue = true;
			this.ShowReportName = true;
			this.ShowProjectName = true;
			this.SubjectFieldList = (flowProject == null || flowProject.ProjectSubjectFieldList == null)
				? new List<ProjectSubjectField>()
				: flowProject.ProjectSubjectFieldList.Where(f => f.IsProminentField).ToList();
		}

		public FlowProject FlowProject { get; private set; }

		public string ReportName { get; set; }

		public string ReportTitle { get; set; }

		public OrientationEnum Orientation { get; set; }

		/// <summary>
		/// The subject fields the report shows, in order.
		/// </summary>
		public List<ProjectSubjectField> SubjectFieldList { get; set; }

		public DataTable DataSource { get; set; }

		/// <summary>
		/// The organization orders ship to, for the order reports.
		/// </summary>
		public Organization ShippingOrganization { get; set; }

		public bool DoGroupSort { get; set; }

		public bool ShowGroupByValue { get; set; }

		public bool ShowReportName { get; set; }

		public bool ShowProjectName { get; set; }

		/// <summary>
		/// The row of FlowReportViewDef this view is saved in, once saved.
		/// </summary>
		internal FlowReportViewDef Definition { get; set; }

		/// <summary>
		/// The settings as saved in a FlowReportViewDef.
		/// </summary>
		internal XElement ToXml()
		{
			return new XElement("ReportView",
				new XAttribute("ReportName", this.ReportName ?? ""),
				new XAttribute("ReportTitle", this.ReportTitle ?? ""),
				new XAttribute("DoGroupSort", this.DoGroupSort),
				new XAttribute("ShowGroupByValue", this.ShowGroupByValue),
				new XAttribute("ShowReportName", this.ShowReportName),
				new XAttribute("ShowProjectName", this.ShowProjectName),
				this.SubjectFieldList.Select(f => new XElement("Field", f.ProjectSubjectFieldDesc)));
		}

		/// <summary>
		/// A view rebuilt from saved settings; fields the project no longer has are left out.
		/// </summary>
		internal static FlowReportView FromXml(XElement element, FlowProject flowProject)
		{
			FlowReportView view = new FlowReportView((string)element.Attribute("ReportName"), flowProject);
			view.ReportTitle = (string)element.Attribute("ReportTitle");
			view.DoGroupSort = (bool)element.Attribute("DoGroupSort");
			view.ShowGroupByValue = (bool)element.Attribute("ShowGroupByValue");
			view.ShowReportName = (bool)element.Attribute("ShowReportName");
			view.ShowProjectName = (bool)element.Attribute("ShowProjectName");
			List<string> fields = element.Elements("Field").Select(e => e.Value).ToList();
			view.SubjectFieldList = fields
				.Select(desc => flowProject.ProjectSubjectFieldList.FirstOrDefault(f => f.ProjectSubjectFieldDesc == desc))
				.Where(f => f != null).ToList();
			return view;
		}
	}
}
