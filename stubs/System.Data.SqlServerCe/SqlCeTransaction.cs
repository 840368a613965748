// Stand-in for System.Data.SqlServerCe.SqlCeTransaction: a SQLite transaction on the connection's
// file. Its Connection is the SqlCeConnection (LINQ to SQL checks that).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;
        private readonly IsolationLevel _isolationLevel;
        private SqliteTransaction _inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner, IsolationLevel isolationLevel)
        {
            _connection = connection;
            _inner = inner;
            _isolationLevel = isolationLevel;
        }

        internal SqliteTransaction Inner
        {
            get { return _inner; }
        }

        public new SqlCeConnection Connection
        {
            get { return _inner == null ? null : _connection; }
        }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return _isolationLevel; }
        }

        public override void Commit()
        {
            if (_inner == null)
                throw new InvalidOperationException("This SqlCeTransaction has completed; it is no longer usable.");
            try
            {
                _inner.Commit();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
            finally
            {
                _inner.Dispose();
                _inner = null;
            }
        }

        public override void Rollback()
        {
            if (_inner == null)
                throw new InvalidOperationException("This SqlCeTransaction has completed; it is no longer usable.");
            try
            {
                _inner.Rollback();
            }
            finally
            {
                _inner.Dispose();
                _inner = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _inner != null)
            {
                // An uncommitted transaction rolls back when it is disposed.
                _inner.Dispose();
                _inner = null;
            }
            base.Dispose(disposing);
        }
    }
}
