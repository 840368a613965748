// Stand-in for System.Data.SqlServerCe.SqlCeParameter: a named value handed to SQLite when the
// command runs.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter : DbParameter
    {
        private DbType _dbType = DbType.Object;
        private bool _dbTypeSet;
        private string _parameterName = "";
        private string _sourceColumn = "";

        public SqlCeParameter()
        {
        }

        public SqlCeParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public override DbType DbType
        {
            get { return _dbTypeSet ? _dbType : InferDbType(Value); }
            set { _dbType = value; _dbTypeSet = true; }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value ?? ""; }
        }

        public override int Size { get; set; }

        public override string SourceColumn
        {
            get { return _sourceColumn; }
            set { _sourceColumn = value ?? ""; }
        }

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            _dbTypeSet = false;
            _dbType = DbType.Object;
        }

        private static DbType InferDbType(object value)
        {
            if (value == null || value is DBNull)
                return DbType.Object;
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.String: return DbType.String;
            }
            if (value is Guid) return DbType.Guid;
            if (value is byte[]) return DbType.Binary;
            return DbType.Object;
        }

        /// <summary>The value as SQLite stores it (chars as text, enums as their number).</summary>
        internal object SqliteValue()
        {
            object v = Value;
            if (v == null)
                return DBNull.Value;
            if (v is char)
                return v.ToString();
            if (v is char[])
                return new string((char[])v);
            if (v is Enum)
                return Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()));
            return v;
        }
    }
}
