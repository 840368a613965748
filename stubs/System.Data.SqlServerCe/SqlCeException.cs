// Stand-in for System.Data.SqlServerCe.SqlCeException: the error of the database engine (here the
// SQLite error, with SQL CE's wording where the program looks at the message).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Serializable]
    public class SqlCeException : DbException
    {
        public SqlCeException(string message)
            : base(message)
        {
        }

        public SqlCeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        internal static SqlCeException From(SqliteException e)
        {
            string message = e.Message;
            // Adding a column that is already there (a schema change applied twice).
            if (message.IndexOf("duplicate column name", StringComparison.OrdinalIgnoreCase) >= 0)
                message = "A column ID occurred more than once in the specification. " + message;
            return new SqlCeException(message, e);
        }
    }
}
