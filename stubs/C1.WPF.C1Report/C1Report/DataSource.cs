// Stand-in for ComponentOne Reports: C1.C1Report.DataSource, where a report's rows come from (a
// Recordset, or a connection string and record source). Nothing is queried.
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
