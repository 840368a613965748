// Stand-in for System.Data.SqlServerCe.SqlCeEngine (SQL Server Compact 4): the maintenance calls work
// on the SQLite file named by the connection string. CreateDatabase makes an empty database file,
// Verify runs SQLite's integrity check, Repair rebuilds the file (VACUUM), Upgrade has
// nothing to convert (the file is already in the current format) and only checks the file opens.
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; private set; }

        private string Path
        {
            get { return SqlCeConnectionString.DataSource(LocalConnectionString); }
        }

        public void CreateDatabase()
        {
            string path = Path;
            if (File.Exists(path))
                throw new SqlCeException("The database file already exists. Database : " + path);
            using (var cn = new SqliteConnection(SqlCeConnectionString.ToSqlite(LocalConnectionString, true)))
            {
                cn.Open();
                // Writes the file header, so the new file is a database and not an empty file.
                Execute(cn, "PRAGMA application_id = 1397834565");
            }
        }

        public void Upgrade()
        {
            using (Open(LocalConnectionString))
            {
            }
        }

        public bool Verify()
        {
            try
            {
                using (var cn = Open(LocalConnectionString))
                using (var cmd = new SqliteCommand("PRAGMA integrity_check", cn))
                    return "ok".Equals(Convert.ToString(cmd.ExecuteScalar()), StringComparison.OrdinalIgnoreCase);
            }
            catch (SqlCeException)
            {
                return false;
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the file from what SQLite can still read and puts the rebuilt copy in its place
        /// (rows SQLite cannot read are lost). Throws when the file cannot be rebuilt.
        /// </summary>
        public void Repair(string connectionString, RepairOption options)
        {
            string source = string.IsNullOrEmpty(connectionString) ? LocalConnectionString : connectionString;
            string path = SqlCeConnectionString.DataSource(source);
            string rebuilt = path + ".repair.tmp";
            try
            {
                if (File.Exists(rebuilt))
                    File.Delete(rebuilt);
                using (var cn = Open(source))
                {
                    Execute(cn, "REINDEX");
                    VacuumInto(cn, rebuilt);
                }
                File.Copy(rebuilt, path, true);
            }
            catch (SqliteException e)
            {
                throw new SqlCeException("The database could not be repaired. " + e.Message, e);
            }
            finally
            {
                if (File.Exists(rebuilt))
                    File.Delete(rebuilt);
            }
        }

        public void Dispose()
        {
        }

        private static SqliteConnection Open(string connectionString)
        {
            var ce = new SqlCeConnection(connectionString);
            ce.Open();
            // Hand back a connection of its own so the caller owns and disposes it.
            var cn = new SqliteConnection(SqlCeConnectionString.ToSqlite(connectionString, false));
            ce.Close();
            cn.Open();
            return cn;
        }

        private static void VacuumInto(SqliteConnection cn, string path)
        {
            using (var cmd = new SqliteCommand("VACUUM INTO @path", cn))
            {
                cmd.Parameters.Add(new SqliteParameter("@path", path));
                cmd.ExecuteNonQuery();
            }
        }

        private static void Execute(SqliteConnection cn, string sql)
        {
            using (var cmd = new SqliteCommand(sql, cn))
                cmd.ExecuteNonQuery();
        }
    }
}
