// Stand-in for System.Data.SqlServerCe.RepairOption (what SqlCeEngine.Repair does with damaged rows).
namespace System.Data.SqlServerCe
{
    public enum RepairOption
    {
        DeleteCorruptedRows = 0
    }
}
