// Stand-in for ComponentOne Reports: C1.C1Report.ReportEventHandler.
namespace C1.C1Report
{
	public delegate void ReportEventHandler(object sender, ReportEventArgs e);
}
