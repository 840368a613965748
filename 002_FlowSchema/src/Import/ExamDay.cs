/*
 * Wraps one import file and loads its rows into a DataTable. The constructor picks a source type
 * from the file extension. For delimited text it also copies the file to a temp path, and every
 * later read and rewrite uses that copy, so the original file is left alone. Fill parses delimited
 * text and Excel sheets in memory, infers a type for each column from its values, and adds columns
 * and rows to the caller's table; other sources go to DataUtility.GetDataAdapter.
 * ConnectionString, SourceTable and SelectCommand are rebuilt from current settings whenever they
 * are read, so set HasColumnHeaders, credentials and the table name before Fill or
 * GetSourceTableList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Flow.Lib;
using Flow.Schema.Utility;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Flow.Schema.Import
{
    public class FlowImportDataSource
    {

        /// <summary>
        /// Jet template for .mdb and Excel sources: {0} takes DataSource and {1} takes
        /// ExtendedProperties.
        /// </summary>
        private readonly string _jetConnectionStringTemplate = "Provider=Microsoft.Jet.OLEDB.4.0;{0};{1}";

        /// <summary>
        /// ACE template for .accdb files. It has only the DataSource slot, so credentials in
        /// ExtendedProperties are not used for this type.
        /// </summary>
        private readonly string _access2007ConnectionStringTemplate = "Provider=Microsoft.ACE.OLEDB.12.0;{0};Persist Security Info=False;";

        /// <summary>
        /// Text driver prefix; ConnectionString appends the Dbq value and the accepted file
        /// extensions to it.
        /// </summary>
        private readonly string _txtConnectionStringTemplate = "Driver={Microsoft Text Driver (*.txt; *.csv)}";

        private string _extendedProperties = "";

        /// <summary>
        /// Starts empty, and the UserName setter maps null to empty, so the Access User Id part
        /// never receives null.
        /// </summary>
        private string _userName = "";

        public FlowImportDataSourceType SourceType { get; private set; }

        public bool IsFlowProjectSource
        {
            get { return SourceType == FlowImportDataSourceType.FlowProject; }
        }

        public bool IsMsAccessSource
        {
            get
            {
                // Covers both .mdb and .accdb files, which list their tables through the OleDb
                // schema in GetSourceTableList.
                return SourceType == FlowImportDataSourceType.MsAccess || SourceType == FlowImportDataSourceType.MsAccess2007;
            }
        }

        public bool IsMsExcelSource
        {
            get { return SourceType == FlowImportDataSourceType.MsExcel; }
        }

        public bool IsDelimitedTextSource
        {
            get { return SourceType == FlowImportDataSourceType.DelimitedText; }
        }

        private FileInfo _sourceFileInfo;

        /// <summary>
        /// Set only for text sources; DataSource, SourceTable and the text branch of Fill all read
        /// it.
        /// </summary>
        private FileInfo _tempSourceFileInfo;

        private string _dataSource;

        public string DataSource
        {
            get
            {
                // Built on first read and then kept. Text sources point at the folder holding the
                // temp copy, since the text driver treats a folder as the database and each file
                // in it as a table; all other types use the original file's full path.
                if (_dataSource == null)
                {
                    _dataSource = "Data Source=" + (IsDelimitedTextSource ? _tempSourceFileInfo.DirectoryName : _sourceFileInfo.FullName);
                }
                return _dataSource;
            }
        }

        public string ExtendedProperties
        {

            get
            {
                // Chosen by SourceType on each read. Access gets the credentials, so UserName u
                // with no Password gives User Id=u;Password=;. Excel gets HDR=YES or NO, text gets
                // HDR plus FMT from IsTabDelimited, and every other type gets an empty string.
                switch (SourceType)
                {
                    case FlowImportDataSourceType.MsAccess:
                        _extendedProperties = "User Id=" + UserName + ";Password=" + Password + ";";
                        break;
                    case FlowImportDataSourceType.MsExcel:
                        _extendedProperties += "Extended Properties='Excel 8.0;IMEX=1;HDR=" + (HasColumnHeaders ? "YES';" : "NO';");
                        break;
                    case FlowImportDataSourceType.DelimitedText:
                        _extendedProperties += "Extended Properties='text;IMEX=1;HDR=" + (HasColumnHeaders ? "Yes" : "No") + ";FMT=" + ExtendedPropertiesDelimitationText + "';";
                        break;
                    default:
                        _extendedProperties = "";
                        break;
                }
                return _extendedProperties;
            }
        }

        /// <summary>
        /// Read by ExtendedProperties and by Fill, which uses it to decide whether the first row is
        /// a header, so set it before calling Fill.
        /// </summary>
        public bool HasColumnHeaders { get; set; }

        public bool IsTabDelimited { get; set; }

        /// <summary>
        /// FMT value for the text driver. It follows IsTabDelimited, which Fill sets from the
        /// file's first line and later resets.
        /// </summary>
        private string ExtendedPropertiesDelimitationText
        {
            get
            {
                if (IsTabDelimited == false)
                {
                    return "Delimited";
                }
                else
                {
                    return "TabDelimited";
                }
            }
        }

        /// <summary>
        /// Separator that Fill uses to split fields, to decide whether a header needs quotes, and
        /// to join fields when it rewrites the temp copy.
        /// </summary>
        private string Delimiter
        {
            get
            {
                if (IsTabDelimited == false)
                {
                    return ",";
                }
                else
                {
                    return "\t";
                }
            }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value == null ? string.Empty : value; }
        }

        /// <summary>
        /// May stay null; string concatenation in ExtendedProperties then writes an empty password.
        /// </summary>
        public string Password { get; set; }

        private string _connectionString;

        public string ConnectionString
        {
            get
            {
                // Composed again on every read, so it follows later changes to credentials and
                // HasColumnHeaders. An .accdb file yields the ACE provider plus Data Source, and a
                // Flow project yields only Data Source=path.
                if (IsFlowProjectSource)
                {
                    _connectionString = DataSource;
                }
                else if (SourceType == FlowImportDataSourceType.MsAccess2007)
                {
                    _connectionString = string.Format(_access2007ConnectionStringTemplate, DataSource);
                }
                else if (SourceType == FlowImportDataSourceType.DelimitedText)
                {
                    _connectionString = _txtConnectionStringTemplate + ";Dbq='" + DataSource + "';Extensions=asc,csv,tab,txt;";
                }
                else
                {
                    _connectionString = string.Format(_jetConnectionStringTemplate, DataSource, ExtendedProperties);
                }

                return _connectionString;
            }
        }

        private string _sourceTable;
        public string SourceTable
        {
            get
            {
                // Flow projects always read [Subject] and text sources read the temp file's name,
                // whatever was assigned. Access and Excel return the bracketed value from the
                // setter, or null when none was set.
                switch (SourceType)
                {
                    case FlowImportDataSourceType.FlowProject:
                        _sourceTable = "[Subject]";
                        break;
                    case FlowImportDataSourceType.DelimitedText:
                        _sourceTable = _tempSourceFileInfo.Name;
                        break;
                }
                return _sourceTable;
            }
            // For Flow Project Source the standard table name is required (cannot be changed)
            set { _sourceTable = "[" + value + "]"; }
        }

        public string SelectCommand
        {
            // Reads the whole table: SELECT * FROM [Subject] for a Flow project, or SELECT * FROM
            // [Sheet1] after SourceTable is set to Sheet1.
            get { return "SELECT * FROM " + SourceTable; }
        }

        /// <summary>
        /// The type is chosen only by the extension text, which is compared without regard
        /// to case.
        /// </summary>
        public FlowImportDataSource(string sourceFilePath)
        {
            // FileInfo does not check that the file exists. Only the text branch touches the disk
            // here, and its File.Copy throws if the file is missing.
            _sourceFileInfo = new FileInfo(sourceFilePath);

            switch (_sourceFileInfo.Extension.ToLowerInvariant())
            {
                case ".sdf":
                    SourceType = FlowImportDataSourceType.FlowProject;
                    break;
                case ".mdb":
                    SourceType = FlowImportDataSourceType.MsAccess;
                    break;
                case ".accdb":
                    SourceType = FlowImportDataSourceType.MsAccess2007;
                    break;
                case ".xls":
                case ".xlsx":
                    SourceType = FlowImportDataSourceType.MsExcel;
                    break;
                default:
                    // Assume all other file types are text-based source
                    SourceType = FlowImportDataSourceType.DelimitedText;
                    // Copied at once because Fill later overwrites the file it parses with the
                    // filtered rows.
                    _tempSourceFileInfo = GetTempSourceFileInfo(_sourceFileInfo);
                    break;
            }
        }

        private FileInfo GetTempSourceFileInfo(FileInfo sourceFileInfo)
        {
            // The temp name is a new Guid without hyphens plus the original extension, so data.csv
            // becomes 32 hex digits followed by .csv. File.Copy without overwrite would throw if
            // the name already existed, which a fresh Guid makes unlikely.
            string tempFilePath = FlowContext.Combine(FlowContext.FlowTempDirPath, Guid.NewGuid().ToString().Replace("-", "") + sourceFileInfo.Extension);
            File.Copy(sourceFileInfo.FullName, tempFilePath);
            return new FileInfo(tempFilePath);
        }

        public Collection<string> GetSourceTableList()
        {
            Collection<string> tableList = null;
            if (IsMsAccessSource)
            {
                // The fourth restriction filters TABLE_TYPE to Table, so only entries of that type
                // are listed, each by its TABLE_NAME.
                tableList = new Collection<string>(GetSchemaInfo("Tables", new string[] { null, null, null, "Table" })
                    .Select(r => r.Field<string>("TABLE_NAME")).ToList());
            }
            else if (IsMsExcelSource)
            {
                tableList = new Collection<string>();
                HSSFWorkbook hssfworkbook;
                // The file stream is closed as soon as the workbook is read; sheet names then come
                // from memory in workbook order.
                using (FileStream file = new FileStream(_sourceFileInfo.FullName, FileMode.Open))
                {
                    hssfworkbook = new HSSFWorkbook(file);
                }
                int sheetCount = hssfworkbook.NumberOfSheets;
                for (int i = 0; i < sheetCount; ++i)
                {
                    var sheet = (HSSFSheet)hssfworkbook.GetSheetAt(i);
                    tableList.Add((string)sheet.SheetName);
                }
            }
            else
            {
                // Text and Flow project sources have no table list and throw here.
                throw new Exception("Table enumeration not supported for data source type {" + SourceType.ToString() + "}");
            }
            return tableList;
        }

        private IEnumerable<DataRow> GetSchemaInfo(string collectionName, string[] restrictions)
        {
            // OleDb for Access files; delimited text switches to the ODBC factory to match the
            // text driver in ConnectionString.
            DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.OleDb");
            if (SourceType == FlowImportDataSourceType.DelimitedText)
            {
                factory = DbProviderFactories.GetFactory("System.Data.ODBC");
            }
            using (DbConnection conn = factory.CreateConnection())
            {
                conn.ConnectionString = ConnectionString;
                conn.Open();
                // GetSchema returns a filled DataTable, so its rows stay readable after the using
                // block disposes the connection.
                var tableSchema = conn.GetSchema(collectionName, restrictions);
                return tableSchema.AsEnumerable();
            }
        }

        public DataTable Fill(DataTable dataTable)
        {
            // Columns are added to the given table by name, so it should start without columns. A
            // name already present, including two equal header texts, makes Columns.Add throw.
            if (IsDelimitedTextSource)
            {
                string firstLine;
                // A first pass reads the raw first line, which is the header when there is one,
                // only to choose the delimiter. An empty file yields null, and the Split below
                // then throws.
                Microsoft.VisualBasic.FileIO.TextFieldParser firstParser = new Microsoft.VisualBasic.FileIO.TextFieldParser(_tempSourceFileInfo.FullName, Encoding.Default);

                firstLine = firstParser.ReadLine();
                firstParser.Close();
                int tabDelimitedCount = firstLine.Split("\t".ToCharArray()).Length;
                int commaDelimitedCount = firstLine.Split(",".ToCharArray()).Length;

                // Ties go to comma. A line a,b followed by a tab and c splits into 2 pieces either
                // way and stays comma. A line with two tabs and no comma gives 3 tab pieces
                // against 1 comma piece and selects tab.
                if (tabDelimitedCount > commaDelimitedCount)
                {
                    IsTabDelimited = true;
                }
                else
                {
                    IsTabDelimited = false;
                }

                var allText = new List<string[]>();

                string[] headerFields = null;

                using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(_tempSourceFileInfo.FullName, Encoding.Default))
                {
                    // Quoted fields may hold the delimiter, so "Smith, J" stays one field in a
                    // comma file.
                    parser.Delimiters = new string[] { Delimiter };
                    parser.HasFieldsEnclosedInQuotes = true;

                    if (HasColumnHeaders)
                    {
                        // The header row is read before the loop, so it is neither filtered nor
                        // used for type inference.
                        headerFields = parser.ReadFields();
                    }

                    while (!parser.EndOfData)
                    {
                        string[] fields = parser.ReadFields();
                        // A line holding only x is dropped, and so is a line of only two commas
                        // (three empty fields), while x,y is kept.
                        if (!fields.All(s => string.IsNullOrEmpty(s)) && fields.Length >= 2) // exclude blank lines + singleton lines
                        {
                            allText.Add(fields);
                        }
                    }
                }

                var types = new List<Type>();
                var recordCount = allText.Count;

                // Matches a 0 followed by at least one more character. A lone 0 stays numeric, but
                // 007 or 05 keep the column as text and preserve their leading zeros.
                Regex zeroPadCheck = new Regex("^[0].");

                // The first kept row sets the column count. With no rows no column is added, and a
                // ragged row that throws inside the try makes that column text.
                for (int i = 0; allText.Count > 0 && i < allText[0].Length; i++)
                {
                    try
                    {
                        // True when any kept row has an empty value in this column.
                        var isNullable = (allText.Where(s => !string.IsNullOrEmpty(s[i])).Count() < recordCount);
                        var type = typeof(string);
                        int tryInt;
                        long tryLong;
                        decimal tryDecimal;
                        // Worked cases: 7 and 12 give int; 007 and 12 give string; 1.5 and 2.25
                        // give decimal; 1.5 and 2 give string, because 2 parses as long;
                        // 3000000000 gives string. An empty value fails every parse here, so a
                        // column with any blank ends as string.
                        if (allText.All(s => Int32.TryParse(s[i], out tryInt)))
                        {
                            if (allText.Any(s => zeroPadCheck.IsMatch(s[i])))
                            {
                                type = typeof(string);
                            }
                            else
                            {
                                type = isNullable ? typeof(int?) : typeof(int);
                            }
                        }
                        else if (allText.Any(s => Int64.TryParse(s[i], out tryLong))) // detected unsupported type - set type to string and process as is (don't convert to desired output format)
                        {
                            type = typeof(string);
                        }
                        else if (allText.All(s => decimal.TryParse(s[i], out tryDecimal)))
                        {
                            type = isNullable ? typeof(decimal?) : typeof(decimal);
                        }

                        types.Add(type);
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex);
                        types.Add(typeof(string));
                    }
                }

                // One column per inferred type; the count equals the length of the first kept row.
                for (int i = 0; i < types.Count; i++)
                {
                    if (types[i] == typeof(string))
                    {
                        // When headers are on, headerFields needs at least as many entries as
                        // types, or the index throws. A string column whose header holds the
                        // delimiter gets quotes around its name, so a,b becomes "a,b".
                        if (HasColumnHeaders && headerFields[i].Contains(Delimiter)) // double check for replaced delmiters within column headers
                        {
                            headerFields[i] = "\"" + headerFields[i] + "\"";
                        }

                        foreach (var field in allText)
                        {
                            // Rows shorter than the first kept row have no value at this index
                            // and are passed over.
                            if (i < field.Length)
                            {
                                field[i] = field[i];
                            }
                        }
                    }
                    string columnName;
                    if (!HasColumnHeaders)
                    {
                        // Without headers, columns are named by position from 1: F1, F2, F3.
                        columnName = "F" + (i + 1);
                    }
                    else
                    {
                        columnName = headerFields[i];
                    }

                    DataColumn column = new DataColumn(columnName, types[i]);
                    dataTable.Columns.Add(column);
                }

                // Resetting makes Delimiter a comma. The temp copy is then rewritten as
                // comma-separated kept rows with no header line, and later ConnectionString reads
                // give FMT=Delimited.
                IsTabDelimited = false;
                using (TextWriter tw = new StreamWriter(_tempSourceFileInfo.FullName, false, Encoding.Default))
                {
                    foreach (var fields in allText)
                    {
                        tw.WriteLine(string.Join(Delimiter, fields));
                        // Fields map to columns by position. A row longer than the column count
                        // makes Rows.Add throw, and a shorter one leaves its trailing columns
                        // empty.
                        dataTable.Rows.Add(fields);
                    }
                }
            }
            else if (SourceType == FlowImportDataSourceType.MsExcel)
            {
                // The sheet SourceTable names is read, the first one when none is named. The file
                // stream is left open.
                var workbook = new HSSFWorkbook(new FileStream(_sourceFileInfo.FullName, FileMode.Open));
                // The field is read, not the SourceTable property, and the brackets added by the
                // setter are trimmed: SourceTable set to Sheet2 is stored as [Sheet2] and opens
                // sheet Sheet2.
                var firstSheet = (HSSFSheet)(_sourceTable == null ? workbook.GetSheetAt(0) : workbook.GetSheet(_sourceTable.Trim('[', ']')));
                // LastRowNum is zero-based, so rows 0 to 9 give a count of 10; gaps inside that
                // range come back as null rows.
                var rowCount = firstSheet.LastRowNum + 1;

                var allText = new List<string[]>();

                string[] headerFields = null;

                for (int i = 0; i < rowCount; ++i)
                {
                    var columnData = new List<string>();
                    // Missing rows are skipped. Missing, blank or other cells add an empty value,
                    // so later values stay in their own columns.
                    var row = firstSheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }
                    foreach (ICell iCell in row.Cells)
                    {
                        var cell = (HSSFCell)iCell;
                        // A row with cells only in columns A and D gives a, empty, empty, d.
                        while (columnData.Count < cell.ColumnIndex)
                        {
                            columnData.Add(string.Empty);
                        }
                        if (cell.CellType == CellType.String)
                        {
                            columnData.Add(cell.StringCellValue);
                        }
                        else if (cell.CellType == CellType.Numeric)
                        {
                            // Numbers become text through double.ToString, so 12 gives 12 and 0.5
                            // gives 0.5, before the same type inference used for text files.
                            columnData.Add(cell.NumericCellValue.ToString());
                        }
                        else if (cell.CellType == CellType.Boolean)
                        {
                            columnData.Add(cell.BooleanCellValue.ToString());
                        }
                        else
                        {
                            // Any other cell type, such as formula or blank, adds an empty value.
                            columnData.Add(string.Empty);
                        }
                    }
                    var fields = columnData.ToArray();
                    if (!fields.All(s => string.IsNullOrEmpty(s)) && fields.Length >= 2) // exclude blank lines + singleton lines
                    {
                        // Only sheet row 0 can be the header, and only if it passes the filter
                        // above. Otherwise headerFields stays null and the columns get F names.
                        if (HasColumnHeaders && i == 0)
                        {
                            headerFields = fields;
                        }
                        else
                        {
                            allText.Add(fields);
                        }
                    }
                }

                var types = new List<Type>();
                var recordCount = allText.Count;

                Regex zeroPadCheck = new Regex("^[0].");

                // Same inference as the text branch; the column count comes from the first kept
                // data row.
                for (int i = 0; i < allText[0].Length; i++)
                {
                    try
                    {
                        var isNullable = (allText.Where(s => !string.IsNullOrEmpty(s[i])).Count() < recordCount);
                        var type = typeof(string);
                        int tryInt;
                        long tryLong;
                        decimal tryDecimal;
                        if (allText.All(s => Int32.TryParse(s[i], out tryInt)))
                        {
                            if (allText.Any(s => zeroPadCheck.IsMatch(s[i])))
                            {
                                type = typeof(string);
                            }
                            else
                            {
                                type = isNullable ? typeof(int?) : typeof(int);
                            }
                        }
                        else if (allText.Any(s => Int64.TryParse(s[i], out tryLong))) // detected unsupported type - set type to string
                        {
                            type = typeof(string);
                        }
                        else if (allText.All(s => decimal.TryParse(s[i], out tryDecimal)))
                        {
                            type = isNullable ? typeof(decimal?) : typeof(decimal);
                        }

                        types.Add(type);
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex);
                        types.Add(typeof(string));
                    }
                }

                for (int i = 0; i < types.Count; i++)
                {
                    if (types[i] == typeof(string))
                    {
                        if (HasColumnHeaders && headerFields != null && headerFields[i].Contains(Delimiter)) // double check for replaced delmiters within column headers
                        {
                            headerFields[i] = "\"" + headerFields[i] + "\"";
                        }

                        foreach (var field in allText)
                        {
                            if (i < field.Length)
                            {
                                field[i] = field[i];
                            }
                        }
                    }
                    string columnName;
                    if (!HasColumnHeaders || headerFields == null)
                    {
                        columnName = "F" + (i + 1);
                    }
                    else
                    {
                        columnName = headerFields[i];
                    }
                    {
                        DataColumn column = new DataColumn(columnName, types[i]);
                        dataTable.Columns.Add(column);
                    }
                }

                // No file is rewritten here, unlike for text sources; rows are only added to the
                // table.
                foreach (var fields in allText)
                {
                    dataTable.Rows.Add(fields);
                }
            }
            else
            {
                // Flow project and both Access types are filled through
                // DataUtility.GetDataAdapter, which receives this object.
                DataUtility.GetDataAdapter(this).Fill(dataTable);
            }
            return dataTable;
        }

    }

    /// <summary>
    /// Alias members share the value of the type they name, so FlatFile equals DelimitedText in
    /// comparisons and switches.
    /// </summary>
    public enum FlowImportDataSourceType
    {
        FlowProject,
        MsAccess,
        MsAccess2007,
        MsExcel,
        DelimitedText,

        // The names the import panel uses for the same source types.
        FlatFile = DelimitedText,
        MsAccessFile = MsAccess,
        MsExcelFile = MsExcel
    }
}
