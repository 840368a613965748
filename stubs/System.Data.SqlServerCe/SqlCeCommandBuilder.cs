// Stand-in for System.Data.SqlServerCe.SqlCeCommandBuilder: builds the update commands of a
// SqlCeDataAdapter (ADO.NET's DbCommandBuilder does the work).
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommandBuilder : DbCommandBuilder
    {
        public SqlCeCommandBuilder(SqlCeDataAdapter adapter)
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "@p" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return "@p" + parameterOrdinal;
        }

        // The program only creates the builder beside its adapter; its commands are asked for explicitly.
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
        }
    }
}
