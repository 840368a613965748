// Stand-in for System.Data.SqlServerCe.SqlCeDataReader: reads SQLite rows and hands out the values as
// SQL CE typed them from the column's declared type (int/integer -> Int32, bit -> Boolean,
// uniqueidentifier -> Guid, datetime -> DateTime, money/decimal -> Decimal, ...). LINQ to SQL looks
// this type up in the connection's assembly and reads through its typed getters.
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;
        private readonly SqliteCommand _command;
        private Type[] _types;

        internal SqlCeDataReader(SqliteDataReader inner, SqliteCommand command)
        {
            _inner = inner;
            _command = command;
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int FieldCount
        {
            get { return _inner.FieldCount; }
        }

        public override bool HasRows
        {
            get { return _inner.HasRows; }
        }

        public override bool IsClosed
        {
            get { return _inner.IsClosed; }
        }

        public override int RecordsAffected
        {
            get { return _inner.RecordsAffected; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override bool Read()
        {
            try
            {
                return _inner.Read();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        public override bool NextResult()
        {
            _types = null;
            return _inner.NextResult();
        }

        public override void Close()
        {
            if (!_inner.IsClosed)
                _inner.Close();
            _command.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        public override string GetName(int ordinal)
        {
            return _inner.GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            return _inner.GetOrdinal(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return _inner.GetDataTypeName(ordinal);
        }

        public override Type GetFieldType(int ordinal)
        {
            if (_types == null)
                _types = new Type[FieldCount];
            if (_types[ordinal] == null)
                _types[ordinal] = SqlCeType(GetDataTypeName(ordinal)) ?? _inner.GetFieldType(ordinal);
            return _types[ordinal];
        }

        /// <summary>
        /// SQLite's schema, with each column typed as SQL CE types it (LINQ to SQL buffers an open
        /// reader into a DataTable of these types when a second query runs).
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            DataTable schema = _inner.GetSchemaTable();
            foreach (DataRow row in schema.Rows)
                row["DataType"] = GetFieldType((int)row["ColumnOrdinal"]);
            return schema;
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        public override bool IsDBNull(int ordinal)
        {
            return _inner.IsDBNull(ordinal);
        }

        public override object GetValue(int ordinal)
        {
            if (_inner.IsDBNull(ordinal))
                return DBNull.Value;
            object raw;
            try
            {
                raw = _inner.GetValue(ordinal);
            }
            catch (FormatException)
            {
                raw = _inner.GetString(ordinal);
            }
            Type type = SqlCeType(GetDataTypeName(ordinal));
            return type == null ? raw : Coerce(raw, type);
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        public override bool GetBoolean(int ordinal)
        {
            return (bool)Coerce(GetValue(ordinal), typeof(bool));
        }

        public override byte GetByte(int ordinal)
        {
            return (byte)Coerce(GetValue(ordinal), typeof(byte));
        }

        public override char GetChar(int ordinal)
        {
            return (char)Coerce(GetValue(ordinal), typeof(char));
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return (DateTime)Coerce(GetValue(ordinal), typeof(DateTime));
        }

        public override decimal GetDecimal(int ordinal)
        {
            return (decimal)Coerce(GetValue(ordinal), typeof(decimal));
        }

        public override double GetDouble(int ordinal)
        {
            return (double)Coerce(GetValue(ordinal), typeof(double));
        }

        public override float GetFloat(int ordinal)
        {
            return (float)Coerce(GetValue(ordinal), typeof(float));
        }

        public override Guid GetGuid(int ordinal)
        {
            return (Guid)Coerce(GetValue(ordinal), typeof(Guid));
        }

        public override short GetInt16(int ordinal)
        {
            return (short)Coerce(GetValue(ordinal), typeof(short));
        }

        public override int GetInt32(int ordinal)
        {
            return (int)Coerce(GetValue(ordinal), typeof(int));
        }

        public override long GetInt64(int ordinal)
        {
            return (long)Coerce(GetValue(ordinal), typeof(long));
        }

        public override string GetString(int ordinal)
        {
            return (string)Coerce(GetValue(ordinal), typeof(string));
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var bytes = (byte[])Coerce(GetValue(ordinal), typeof(byte[]));
            if (buffer == null)
                return bytes.Length;
            int n = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string s = GetString(ordinal);
            if (buffer == null)
                return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        /// <summary>The CLR type SQL CE gives a column of this declared type; null for an expression column.</summary>
        private static Type SqlCeType(string declaredType)
        {
            if (string.IsNullOrEmpty(declaredType))
                return null;
            string t = declaredType.Trim().ToLowerInvariant();
            int paren = t.IndexOf('(');
            if (paren >= 0)
                t = t.Substring(0, paren).Trim();
            switch (t)
            {
                case "int":
                case "integer":
                    return typeof(int);
                case "bigint":
                    return typeof(long);
                case "smallint":
                    return typeof(short);
                case "tinyint":
                    return typeof(byte);
                case "bit":
                    return typeof(bool);
                case "float":
                case "double":
                    return typeof(double);
                case "real":
                    return typeof(float);
                case "money":
                case "smallmoney":
                case "decimal":
                case "numeric":
                    return typeof(decimal);
                case "datetime":
                case "smalldatetime":
                case "date":
                    return typeof(DateTime);
                case "uniqueidentifier":
                    return typeof(Guid);
                case "nvarchar":
                case "nchar":
                case "ntext":
                case "varchar":
                case "char":
                case "text":
                case "national":
                    return typeof(string);
                case "image":
                case "varbinary":
                case "binary":
                case "rowversion":
                case "timestamp":
                case "blob":
                    return typeof(byte[]);
            }
            return null;
        }

        /// <summary>
        /// Each typed getter converts whatever value it finds. GetString of an int column gives its
        /// invariant text, and GetInt32 of a long narrows it, throwing OverflowException outside
        /// the Int32 range. SQL Server Compact's typed getters throw InvalidCastException when the
        /// column is not of the type asked for.
        /// </summary>
        private static object Coerce(object value, Type type)
        {
            if (value is DBNull || value == null)
                throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            if (type.IsInstanceOfType(value))
                return value;
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(Guid))
            {
                var bytes = value as byte[];
                if (bytes != null && bytes.Length == 16)
                    return new Guid(bytes);
                return new Guid(Convert.ToString(value, inv));
            }
            if (type == typeof(DateTime))
            {
                var s = value as string;
                if (s != null)
                    return DateTime.Parse(s, inv, DateTimeStyles.None);
                if (value is double)
                    return DateTime.FromOADate((double)value - 2415018.5);
                return Convert.ToDateTime(value, inv);
            }
            if (type == typeof(byte[]))
            {
                if (value is Guid)
                    return ((Guid)value).ToByteArray();
                return Encoding.UTF8.GetBytes(Convert.ToString(value, inv));
            }
            if (type == typeof(string))
            {
                var bytes = value as byte[];
                if (bytes != null)
                    return bytes.Length == 16 ? new Guid(bytes).ToString() : Encoding.UTF8.GetString(bytes);
                if (value is DateTime)
                    return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", inv);
                return Convert.ToString(value, inv);
            }
            if (type == typeof(bool))
            {
                var s = value as string;
                if (s != null)
                {
                    long n;
                    if (long.TryParse(s, NumberStyles.Integer, inv, out n))
                        return n != 0;
                    return bool.Parse(s);
                }
                return Convert.ToBoolean(value, inv);
            }
            if (type == typeof(char))
            {
                var s = value as string;
                if (s != null && s.Length > 0)
                    return s[0];
            }
            return Convert.ChangeType(value, type, inv);
        }
    }
}
