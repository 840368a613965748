using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;
using Flow.Schema.Import;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Schema.Utility
{
    /// <summary>
    /// Helpers for reading import sources and for choosing subject field data types.
    /// </summary>
    public static class DataUtility
    {
        /// <summary>
        /// A data adapter whose select command reads the import source's table: SQL Server
        /// Compact for a Flow project, ODBC for delimited text and OLE DB for Access and Excel.
        /// </summary>
        public static DbDataAdapter GetDataAdapter(FlowImportDataSource dataSource)
        {
            DbDataAdapter adapter;
            DbCommand command;
            if (dataSource.IsFlowProjectSource)
            {
                SqlCeConnection connection = new SqlCeConnection(dataSource.ConnectionString);
                command = new SqlCeCommand(dataSource.SelectCommand, connection);
                adapter = new SqlCeDataAdapter();
            }
            else
            {
                DbProviderFactory factory = DbProviderFactories.GetFactory(dataSource.IsDelimitedTextSource ? "System.Data.ODBC" : "System.Data.OleDb");
                DbConnection connection = factory.CreateConnection();
                connection.ConnectionString = dataSource.ConnectionString;
                command = factory.CreateCommand();
                command.Connection = connection;
                command.CommandText = dataSource.SelectCommand;
                adapter = factory.CreateDataAdapter();
            }
            adapter.SelectCommand = command;
            return adapter;
        }

        /// <summary>
        /// The first data type that matches, or the string type when none does.
        /// </summary>
        public static FieldDataType GetFieldDataType(IEnumerable<FieldDataType> dataTypes, Func<FieldDataType, bool> match)
        {
            return dataTypes.FirstOrDefault(match)
                ?? dataTypes.FirstOrDefault(dt => dt.FieldDataTypeID == FieldDataType.FIELD_DATA_TYPE_STRING);
        }
    }
}
