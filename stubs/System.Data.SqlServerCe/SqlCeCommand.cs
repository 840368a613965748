// Stand-in for System.Data.SqlServerCe.SqlCeCommand: runs its SQL on the SQLite file after
// SqlCeDialect has rewritten the SQL CE dialect (the program's own SQL and what LINQ to SQL writes
// in its SQL CE mode) into SQLite's.
using System.ComponentModel;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private string _commandText = "";
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText
        {
            get { return _commandText; }
            set { _commandText = value ?? ""; }
        }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

        public new SqlCeConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (SqlCeConnection)value; }
        }

        public new SqlCeParameterCollection Parameters
        {
            get { return _parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (SqlCeTransaction)value; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = BuildCommand("ExecuteNonQuery"))
            {
                // A statement that SqlCeDialect rewrites to nothing is not run at all and reports
                // 0 rows affected, where SQL CE would execute it.
                if (cmd == null)
                    return 0;
                try
                {
                    return cmd.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    throw SqlCeException.From(e);
                }
            }
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            return (SqlCeDataReader)ExecuteDbDataReader(behavior);
        }

        /// <summary>Forward-only here whatever the options say (the program only reads forward).</summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            SqliteCommand cmd = BuildCommand("ExecuteResultSet");
            try
            {
                return new SqlCeResultSet(cmd.ExecuteReader(), cmd);
            }
            catch (SqliteException e)
            {
                cmd.Dispose();
                throw SqlCeException.From(e);
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand cmd = BuildCommand("ExecuteReader");
            try
            {
                return new SqlCeDataReader(cmd.ExecuteReader(behavior), cmd);
            }
            catch (SqliteException e)
            {
                cmd.Dispose();
                throw SqlCeException.From(e);
            }
        }

        /// <summary>The SQLite command for this text, or null when the statement has nothing to do in SQLite.</summary>
        private SqliteCommand BuildCommand(string method)
        {
            if (_connection == null)
                throw new InvalidOperationException(method + ": Connection property has not been initialized.");
            if (_connection.State != ConnectionState.Open)
                throw new InvalidOperationException(method + " requires an open and available Connection. The connection's current state is Closed.");
            string sql;
            // TableDirect is emulated with a plain SELECT * over the named table, with any ] in
            // the name doubled so that the brackets still enclose it, while SQL CE opens the base
            // table itself.
            if (CommandType == CommandType.TableDirect)
                sql = "SELECT * FROM [" + _commandText.Replace("]", "]]") + "]";
            else
                sql = SqlCeDialect.Rewrite(_commandText);
            if (sql.Length == 0)
            {
                if (method == "ExecuteNonQuery")
                    return null;
                // For the reader methods, such a statement gives an empty result set through a
                // query whose condition is never true, instead of being skipped.
                sql = "SELECT NULL WHERE 0";
            }
            if (sql.IndexOf("INFORMATION_SCHEMA_", StringComparison.OrdinalIgnoreCase) >= 0)
                SqlCeDialect.CreateInformationSchema(_connection.Inner);
            var cmd = new SqliteCommand(sql, _connection.Inner);
            if (_transaction != null && _transaction.Inner != null)
                cmd.Transaction = _transaction.Inner;
            if (CommandTimeout > 0)
                cmd.CommandTimeout = CommandTimeout;
            foreach (SqlCeParameter p in _parameters)
            {
                string name = p.ParameterName;
                if (name.Length > 0 && name[0] != '@' && name[0] != ':' && name[0] != '$')
                    name = "@" + name;
                cmd.Parameters.Add(new SqliteParameter(name, p.SqliteValue()));
            }
            return cmd;
        }
    }
}
