// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact 4): the .sdf file is a
// SQLite database opened through Mono.Data.Sqlite. Also the connection under the LINQ to SQL data
// contexts (LINQ to SQL picks its SQL CE mode from this type's full name).
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString = "";
        private SqliteConnection _inner;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (State != ConnectionState.Closed)
                    throw new InvalidOperationException("The ConnectionString property cannot be set while the connection is open.");
                _connectionString = value ?? "";
            }
        }

        /// <summary>The database file (SQL CE names the file here, and LINQ to SQL uses it as the file to test or create).</summary>
        public override string Database
        {
            get { return SqlCeConnectionString.DataSource(_connectionString); }
        }

        public override string DataSource
        {
            get { return Database; }
        }

        public override string ServerVersion
        {
            // A fixed string in this stub, whatever file is opened; SQL Server Compact reports the
            // version of the engine it runs on.
            get { return "4.0.8876.1"; }
        }

        public override ConnectionState State
        {
            get { return _inner == null ? ConnectionState.Closed : _inner.State; }
        }

        internal SqliteConnection Inner
        {
            get { return _inner; }
        }

        public override void Open()
        {
            if (State != ConnectionState.Closed)
                throw new InvalidOperationException("The connection is already open.");
            string path = Database;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + path + " ]");
            var inner = new SqliteConnection(SqlCeConnectionString.ToSqlite(_connectionString, false));
            try
            {
                inner.Open();
                // SQL CE refuses a file that is not a database at Open; SQLite only on first read.
                using (var check = new SqliteCommand("SELECT count(*) FROM sqlite_master", inner))
                    check.ExecuteScalar();
            }
            catch (SqliteException e)
            {
                inner.Dispose();
                throw new SqlCeException("The database file may be corrupted or is not a database. [ Data Source = " + path + " ] " + e.Message, e);
            }
            _inner = inner;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (_inner == null)
                return;
            var inner = _inner;
            _inner = null;
            bool wasOpen = inner.State != ConnectionState.Closed;
            inner.Dispose();
            if (wasOpen)
                OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("SQL Server Compact does not support ChangeDatabase.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("BeginTransaction requires an open and available Connection.");
            SqliteTransaction tx;
            switch (isolationLevel)
            {
                case IsolationLevel.Unspecified:
                    tx = _inner.BeginTransaction();
                    break;
                case IsolationLevel.Serializable:
                case IsolationLevel.RepeatableRead:
                    tx = _inner.BeginTransaction(IsolationLevel.Serializable);
                    break;
                default:
                    tx = _inner.BeginTransaction(IsolationLevel.ReadCommitted);
                    break;
            }
            return new SqlCeTransaction(this, tx, isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel);
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
