// Stand-in for System.Data.SqlServerCe.ResultSetOptions (the options of SqlCeCommand.ExecuteResultSet).
namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Scrollable = 2
    }
}
