// Stand-in for System.Data.SqlServerCe.SqlCeResultSet: the program reads it forward only
// (Read, GetString, GetInt32), so it is a SqlCeDataReader.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeResultSet : SqlCeDataReader
    {
        internal SqlCeResultSet(SqliteDataReader inner, SqliteCommand command)
            : base(inner, command)
        {
        }
    }
}
