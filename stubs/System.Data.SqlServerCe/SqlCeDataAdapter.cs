// Stand-in for System.Data.SqlServerCe.SqlCeDataAdapter: fills a DataSet through a SqlCeCommand
// (ADO.NET's DbDataAdapter does the work).
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter()
        {
        }

        public new SqlCeCommand SelectCommand
        {
            get { return (SqlCeCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }
}
