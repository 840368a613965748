// Stand-in for ComponentOne Reports: C1.C1Report.DataProvider. The data always comes from the
// Recordset set on the data source.
namespace C1.C1Report
{
	public enum DataProvider
	{
		ADO
	}
}
