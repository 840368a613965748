// Part of the SQL Server Compact stand-in: reads a SQL CE connection string
// ("Data Source = <file>;Max Database Size=1024;File Mode = 'Read Write';Password = <pw>;")
// and builds the SQLite one for the same file. The password is not used: the SQLite file is not
// encrypted (the system SQLite has no encryption), so any password opens it.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeConnectionString
    {
        private static DbConnectionStringBuilder Parse(string connectionString)
        {
            return new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
        }

        private static string Get(DbConnectionStringBuilder b, params string[] keys)
        {
            foreach (string key in keys)
            {
                object value;
                if (b.TryGetValue(key, out value) && value != null)
                    return value.ToString().Trim();
            }
            return null;
        }

        /// <summary>The database file; "|DataDirectory|" stands for the AppDomain's DataDirectory.</summary>
        internal static string DataSource(string connectionString)
        {
            string path = Get(Parse(connectionString), "Data Source", "DataSource") ?? "";
            const string token = "|DataDirectory|";
            if (path.StartsWith(token, StringComparison.OrdinalIgnoreCase))
            {
                string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                path = System.IO.Path.Combine(dir, path.Substring(token.Length).TrimStart('\\', '/'));
            }
            return path;
        }

        internal static string ToSqlite(string connectionString, bool create)
        {
            var ce = Parse(connectionString);
            var lite = new DbConnectionStringBuilder();
            lite["Data Source"] = DataSource(connectionString);
            lite["Version"] = "3";
            lite["FailIfMissing"] = create ? "False" : "True";
            // SQL CE waits for locks held by other connections; so does SQLite with a busy timeout (seconds).
            lite["Default Timeout"] = "30";
            string mode = Get(ce, "File Mode", "Mode");
            if (mode != null && mode.Trim('\'', ' ').Equals("Read Only", StringComparison.OrdinalIgnoreCase))
                lite["Read Only"] = "True";
            return lite.ConnectionString;
        }
    }
}
