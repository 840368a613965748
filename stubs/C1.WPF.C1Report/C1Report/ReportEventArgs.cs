// Stand-in for ComponentOne Reports: C1.C1Report.ReportEventArgs (StartPage, EndPage).
using System;

namespace C1.C1Report
{
	public class ReportEventArgs : EventArgs
	{
		internal ReportEventArgs()
		{
		}
	}
}
