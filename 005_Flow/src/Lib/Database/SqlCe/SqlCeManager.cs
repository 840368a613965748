/*
 * Wraps one SQL Server Compact connection and data adapter. The constructor resolves a connection
 * string, Load fills a DataSet table through a table-direct command, and Update writes rows back
 * with one parameterised UPDATE built from the adapter's column mappings. Mappings must be added
 * with AddMapping before Load or Update, because both look them up by table name.
 * ExecuteCommandBatch runs raw SQL texts on the same connection. Each operation opens the
 * connection as needed and closes it afterwards.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Flow.Lib.Helpers;

namespace Flow.Lib.Database.SqlCe
{
    public class SqlCeManager
    {
        /// <summary>
        /// Created lazily by Connection. The constructor reads that property, so the field is set
        /// from construction on and the other methods use it directly.
        /// </summary>
        private SqlCeConnection _connection;
        public SqlCeConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new SqlCeConnection();
                }
                return _connection;
            }
        }
        /// <summary>
        /// Exists only after DataAdapter or AddMapping has been called. Load and Update read this
        /// field without going through the property, so one of those must come first.
        /// </summary>
        private SqlCeDataAdapter _dataAdapter;
        public SqlCeDataAdapter DataAdapter
        {
            get
            {
                if (_dataAdapter == null)
                {
                    _dataAdapter = new SqlCeDataAdapter();
                }
                return _dataAdapter;
            }
        }

        /// <summary>
        /// A string not beginning with "Data Source=" is taken as a database file path, and each
        /// candidate password is tried by opening and closing a test connection. For dbpw "a,,b"
        /// the tries are "a", then "b", then "", and the first that opens wins. If none opens, the
        /// string built for the last try (blank password) is kept. dbpw must be non-null on this
        /// path.
        /// </summary>
        public SqlCeManager(String connectionString, String dbpw)
        {
            if (!connectionString.StartsWith("Data Source="))
            {
                String attemptCSTR = "";
                List<String> checkPws = new List<String>();
                checkPws.AddRange(dbpw.Split(new[] { ",," }, StringSplitOptions.None));
                checkPws.Add("");// check blank incase pw is not commited yet.

                foreach (String pw in checkPws)
                {
                    try
                    {
                        attemptCSTR = "Data Source=" + connectionString + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + pw + ";";
                        using (SqlCeConnection cn = new SqlCeConnection(attemptCSTR))
                        {
                            cn.Open();
                            cn.Close();
                        }
                        break;
                    }
                    catch { }
                }
                connectionString = attemptCSTR;
            }
            Connection.ConnectionString = connectionString;
        }
        public DataTableMapping AddMapping(String sourceTable, String dataSetTable)
        {
            return DataAdapter.TableMappings.Add(sourceTable, dataSetTable);
        }

        /// <summary>
        /// Fills dataSet with the whole table named srcTable and keeps that table for later Update
        /// calls. The connection is closed whether or not Fill fails.
        /// </summary>
        public void Load(DataSet dataSet, String srcTable)
        {
            SqlCeCommand command = _connection.CreateCommand();
            command.CommandType = CommandType.TableDirect;
            command.CommandText = srcTable;
            _dataAdapter.SelectCommand = command;
            SqlCeCommandBuilder builder = new SqlCeCommandBuilder(_dataAdapter);
            try
            {
                _dataAdapter.Fill(dataSet, srcTable);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (_connection.State != ConnectionState.Closed)
                {
                    _connection.Close();
                }
            }
            // Update looks up the mappings by this table's name, so it must match the source table
            // name given to AddMapping.
            _dataTable = dataSet.Tables[srcTable];
        }
        private SqlCeCommand _updateCommand;
        private DataTable _dataTable;
        /// <summary>
        /// The UPDATE command is built once from the first row's table and reused afterwards, so
        /// all later rows must come from a table with the same mappings. Execution errors are
        /// rethrown to the caller.
        /// </summary>
        public void Update(DataRow dataRow)
        {
            // The first call binds this row's values while it builds the command. Later calls only
            // rebind each mapped parameter by its "@" + source column name.
            if (_updateCommand == null)
            {
                PrepareUpdateCommand(dataRow);
            }
            else
            {
                //we know the update command is not null, meaning we have already 
                //created with an existant mapping
                foreach (DataColumnMapping cm in _dataAdapter.TableMappings[_dataTable.TableName].ColumnMappings)
                {
                    ((DbParameter)_updateCommand.Parameters["@" + cm.SourceColumn]).Value = dataRow[cm.DataSetColumn];
                }

            }
            try
            {
                // The connection is opened just for this one statement and closed again in
                // finally.
                if (_updateCommand.Connection.State == ConnectionState.Closed)
                {
                    _updateCommand.Connection.Open();
                }

                _updateCommand.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                //eventually redo security error messages to be more meaningful.
                //for now we are concerned about development environment
                //so we propogate the exception
                throw;
            }
            finally
            {
                if (_updateCommand.Connection.State != ConnectionState.Closed)
                {
                    _updateCommand.Connection.Close();
                }
            }
        }
        /// <summary>
        /// Runs the UPDATE once per row, keeps the connection open across rows and closes it after
        /// the last one. An empty table executes nothing.
        /// </summary>
        public void Update(DataTable dataTable)
        {
            foreach (DataRow dataRow in dataTable.Rows)
            {
                if (_updateCommand == null)
                {
                    PrepareUpdateCommand(dataRow);
                }
                else
                {
                    //we know the update command is not null, meaning we have already 
                    //created with an existant mapping
                    foreach (DataColumnMapping cm in _dataAdapter.TableMappings[_dataTable.TableName].ColumnMappings)
                    {
                        ((DbParameter)_updateCommand.Parameters["@" + cm.SourceColumn]).Value = dataRow[cm.DataSetColumn];
                    }

                }
                try
                {
                    if (_updateCommand.Connection.State == ConnectionState.Closed)
                    {
                        _updateCommand.Connection.Open();
                    }

                    _updateCommand.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            if (_updateCommand != null && _updateCommand.Connection.State != ConnectionState.Closed)
            {
                _updateCommand.Connection.Close();
            }
        }

        private void PrepareUpdateCommand(DataRow dataRow)
        {
            _updateCommand = _connection.CreateCommand();
            _dataTable = dataRow.Table;
            DataColumnMappingCollection columnMappings = _dataAdapter.TableMappings[_dataTable.TableName].ColumnMappings;
            String commandFormat = "UPDATE [{0}] SET {1} WHERE [{2}] = {3};";
            SqlCeParameter primaryKeyParam = new SqlCeParameter();
            List<String> colList = new List<string>();
            foreach (DataColumnMapping columnMapping in columnMappings)
            {
                SqlCeParameter param = new SqlCeParameter("@" + columnMapping.SourceColumn, dataRow[columnMapping.DataSetColumn]);
                if (columnMapping.DataSetColumn == _dataTable.PrimaryKey[0].ColumnName)
                {
                    param.SourceColumn = columnMapping.SourceColumn;
                    primaryKeyParam = param;

                }
                else
                {
                    colList.Add("[" + columnMapping.SourceColumn + "] = " + param.ParameterName);
                }
                _updateCommand.Parameters.Add(param);

            }
            _updateCommand.CommandText = String.Format(commandFormat, _dataTable.TableName, String.Join(", ", colList.ToArray()), primaryKeyParam.SourceColumn, primaryKeyParam.ParameterName);
        }

        /// <summary>
        /// Runs each queued statement in order on one open connection, skipping items shorter than
        /// two characters and trimming the rest. There is no transaction: on the first failure the
        /// connection is closed and the exception rethrown, and statements that already ran stay
        /// applied.
        /// </summary>
        public void ExecuteCommandBatch(Collection<String> commandQueue)
        {
            SqlCeCommand command = new SqlCeCommand();
            command.Connection = this._connection;
            command.CommandType = CommandType.Text;

            if (command.Connection.State != ConnectionState.Open)
            {
                command.Connection.Open();
            }
            foreach (String commandItem in commandQueue)
            {
                if (commandItem.Length >= 2)
                {
                    command.CommandText = commandItem.Trim();
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                        {
                            command.Connection.Close();
                        }
                        throw ex;
                    }
                }
            }
            if (command.Connection.State != ConnectionState.Closed)
            {
                command.Connection.Close();
            }



        }
    }
}
