// Stand-in for ComponentOne Reports: C1.C1Report.DataProvider.
namespace C1.C1Report
{
	public enum DataProvider
	{
		ADO
	}
}
