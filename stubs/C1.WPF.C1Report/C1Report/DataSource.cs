// Stand-in for ComponentOne Reports: C1.C1Report.DataSource. The report's rows are the Recordset
// (a DataTable or DataView); ConnectionString and RecordSource are kept but no database is queried,
// so a report without a Recordset prints its detail section once, without data.
namespace C1.C1Report
{
	public class DataSource
	{
		internal DataSource()
		{
		}

		public string ConnectionString { get; set; }

		public string RecordSource { get; set; }

		public object Recordset { get; set; }

		public DataProvider DataProvider { get; set; }
	}
}
