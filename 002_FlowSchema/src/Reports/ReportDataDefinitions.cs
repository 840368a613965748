/*
 * Builds the data tables behind the project reports and writes finished reports to files. A static
 * constructor assembles the report name list from built-in entries plus XML files in the reports
 * folder, minus any named in an exclusion file. GetReportData stores the order packages and
 * subjects to report on in shared static fields, then picks a data builder by report name. Each
 * builder projects subjects or packages into anonymous rows, reshapes them with the Select
 * extension, converts them to a DataTable and relabels columns by position with RenameColumns,
 * tagging columns with layout hints in ExtendedProperties. The export methods save a print
 * document or raw data as Excel, PDF, HTML or CSV.
 */
using C1.C1Preview;
using C1.C1Preview.Export;
using Flow.Controls;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Windows;

namespace Flow.Schema.Reports
{
    /// <summary>
    /// Holds static state that outlives a single report. ApplicablePackages and ApplicableSubjects
    /// stay set between calls, so each report run sees whatever the previous call or builder left
    /// there.
    /// </summary>
    public static class ReportDataDefinitions
    {
        /// <summary>
        /// Written to only by the PDF export retry loop.
        /// </summary>
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Names shown for report selection: the fixed names first, then one "&gt; "-prefixed entry
        /// per XML file. The export methods strip that prefix again when they build a default file
        /// name.
        /// </summary>
        public static List<string> ReportList { get; private set; }
        /// <summary>
        /// Each key is the format name the export switches test; each value is a save-dialog filter
        /// string of the form "description|pattern".
        /// </summary>
        public static List<KeyValuePair<string, string>> ExportFormatList { get; private set; }
        /// <summary>
        /// Set by the public GetReportData only when a non-null list is passed; a null argument
        /// leaves the earlier list in place. The summary report switches builders on whether this
        /// is null.
        /// </summary>
        public static List<OrderPackage> ApplicablePackages = null;
        /// <summary>
        /// Cleared at the start of every public GetReportData call and filled only from the
        /// packages passed in. The detailed report falls back to every project subject when this is
        /// still null.
        /// </summary>
        public static List<Subject> ApplicableSubjects = null;

        /// <summary>
        /// Runs once, on first use of the class. FlowReportsDirPath must exist then, because an
        /// exception thrown from a static constructor surfaces as TypeInitializationException on
        /// every later use of the class.
        /// </summary>
        static ReportDataDefinitions()
        {
            // The ten fixed report names. GetReportData's switch matches on some of these exact
            // strings, so renaming one here means renaming its case too.
            ReportList = new List<string>(new String[] { "Catalog Packages", "Subject Orders Summary", "All Subjects", "Photographed Subjects", "Unphotographed Subjects", "Subject Orders Detailed", "Order Form", "Subject Barcodes", "New Ticket Barcodes", "Lab Billing Report" });
            //Get all the XML reporst from the FLOW_REPORTS directory
            foreach(string fname in System.IO.Directory.GetFiles(FlowContext.FlowReportsDirPath,"*.xml"))
            {
                // FileInfo.Name keeps the extension, so a file "Roster.xml" is listed as ">
                // Roster.xml".
                ReportList.Add("> " + new System.IO.FileInfo(fname).Name);
            }

            //Remove Any reports listed on the excludeReports text file
            string excludeFilePath = System.IO.Path.Combine(FlowContext.FlowReportsDirPath, "excludeReports.txt");
            // The exclusion file is optional. Each trimmed line removes at most one matching
            // entry, either a built-in name or an XML file name written without the "> " prefix.
            // Lines that match nothing, blank ones included, have no effect.
            if(System.IO.File.Exists(excludeFilePath))
            {
                foreach(string exReport in System.IO.File.ReadAllLines(excludeFilePath))
                {
                    // List.Remove deletes only the first match. Duplicates cannot arise here,
                    // because built-in names are distinct and directory file names are unique.
                    if (ReportList.Contains(exReport.Trim()))
                        ReportList.Remove(exReport.Trim());
                    // Exclusion lines give the XML file name bare, so the prefix is added here to
                    // match the entries from the loop above.
                    if(ReportList.Contains("> " + exReport.Trim()))
                        ReportList.Remove("> " + exReport.Trim());
                }
            }
            

            // The export switches read the keys "Excel", "PDF" and "HTML". Changing a key here
            // without changing those switches breaks that format's export.
            ExportFormatList = new List<KeyValuePair<string, string>>(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("Excel", "Excel Workbook (*.xls)|*.xls"),
                        new KeyValuePair<string, string>("PDF", "Adobe PDF (*.pdf)|*.pdf"),
                        new KeyValuePair<string, string>("HTML", "Web Page (*.htm)|*.htm")
                    });
        }

        /// <summary>
        /// Entry point for filling a report view. Passing packages limits the reports to them and
        /// to their distinct subjects; passing null clears only the subject list. Distinct compares
        /// Subject references, so two packages of one subject give one entry.
        /// </summary>
        public static void GetReportData(FlowReportView reportView, List<OrderPackage> applicablePackages, FlowProject fp)
        {
            // Reset first so a subject list from an earlier run never carries into a run with no
            // packages.
            ApplicableSubjects = null;
            if (applicablePackages != null)
            {
                // Each package is followed back through its order to its subject. The result keeps
                // first-seen order, with one entry per subject.
                ApplicableSubjects = applicablePackages.Select(ap => ap.SubjectOrder.Subject).Distinct().ToList();
                ApplicablePackages = applicablePackages;
            }
            // The dispatcher reads the static fields set above rather than taking them as
            // arguments, so this assignment must come first.
            GetReportData(reportView, fp);
        }
        /// <summary>
        /// Sets reportView.DataSource from the builder that matches ReportName, then sorts it for
        /// most reports. Names without a case, such as "Order Form", "Catalog Packages" or any
        /// "&gt; " XML report, leave DataSource as it was.
        /// </summary>
        private static void GetReportData(FlowReportView reportView, FlowProject fp)
        {
            switch (reportView.ReportName)
            {
                case "Subject Orders Summary":
                    // With no package list, the OLD builder filters the whole subject list by the
                    // project's order filter. With a list, the other builder reports exactly those
                    // packages.
                    if (ApplicablePackages == null)
                        reportView.DataSource = GetSubjectOrdersSummaryReportDataOLD(fp, reportView.SubjectFieldList);
                    else
                        reportView.DataSource = GetSubjectOrdersSummaryReportData(fp, reportView.SubjectFieldList);
                    // Sorting comes after the builder so that column names already match the
                    // ProjectSubjectFieldDesc values Sort uses.
                    Sort(reportView);
                    break;
                case "Lab Billing Report":
                    // Filters by order history rather than lab order ID; see the billing builder.
                    reportView.DataSource = GetSubjectProductSummaryBillingReportData(fp, reportView.SubjectFieldList);
                    Sort(reportView);
                    break;
                case "All Subjects":
                    // Takes subjects from the current view and skips excluded ones.
                    reportView.DataSource = GetAllSubjectsReportData(fp, reportView.SubjectFieldList);
                    Sort(reportView);
                    break;
                case "Photographed Subjects":
                    // Produces one row per subject image, so a subject with three images appears
                    // three times.
                    reportView.DataSource = GetPhotographedSubjectsReportData(fp, reportView.SubjectFieldList);
                    Sort(reportView);
                    break;
                case "Unphotographed Subjects":
                    // Produces one row per subject that has no images.
                    reportView.DataSource = GetUnphotographedSubjectsReportData(fp, reportView.SubjectFieldList);
                    Sort(reportView);
                    break;
                case "Subject Orders Detailed":
                    // Left unsorted on purpose: DoGroupSort is turned off and the rows keep
                    // builder order, which groups each subject's packages together under the
                    // SubjectID grouping.
                    reportView.DataSource = GetSubjectOrdersDetailedReportData(fp, reportView.SubjectFieldList, reportView.ShippingOrganization);
                    // These three view flags are set only for this report. Other cases leave
                    // whatever values the view already had.
                    reportView.DoGroupSort = false;
                    reportView.ShowGroupByValue = false;
                    reportView.ShowReportName = false;
                    break;
                // Has its own case but does no work, so the barcode data is not built through this
                // dispatcher.
                case "Subject Barcodes":
                    break;
            }
        }

        /// <summary>
        /// Saves a rendered print document. The default name loses any "&gt; " prefix and gains the
        /// extension for the chosen format. A null reportFileName opens a save dialog on the
        /// desktop; an empty result, as from a cancelled dialog, writes nothing.
        /// </summary>
        public static void ExportReport(string defaultFileName, C1PrintDocument document, KeyValuePair<string, string> exportFormat, string reportFileName = null, bool showOptions = false)
        {
            // Report names taken from XML files carry a two-character "> " marker that should not
            // appear in a file name.
            if (defaultFileName.StartsWith("> "))
                defaultFileName = defaultFileName.Substring(2);

            // Any key other than Excel or PDF gets ".htm", matching the HTML filter's extension.
            switch (exportFormat.Key)
            {
                case "Excel":
                    defaultFileName += ".xls"; break;
                case "PDF":
                    defaultFileName += ".pdf"; break;
                default:
                    defaultFileName += ".htm"; break;
            }

            // Callers that already know the target path pass it to skip the dialog. Null is the
            // only value that triggers the prompt.
            if (reportFileName == null)
                reportFileName = DialogUtility.SaveFile("Select export file", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), defaultFileName, exportFormat.Value);
            // Covers both the cancelled dialog and a caller passing an empty path.
            if (!string.IsNullOrEmpty(reportFileName))
            {
                // Only an IOException whose message mentions "another process" is handled here. It
                // is shown as a message box; every other exception is rethrown to the caller.
                try
                {
                    //Export Report
                    switch (exportFormat.Key)
                    {
                        // The format key chooses the exporter. A key with no case here writes
                        // nothing, even though a file name was chosen above.
                        case "Excel":
                            ExportReportToExcel(document, reportFileName);
                            break;
                        case "PDF":
                            // PDF goes through the retrying exporter; showOptions is passed along.
                            ExportReportToPdf(document, reportFileName, showOptions);
                            break;
                        case "HTML":
                            ExportReportToHtml(document, reportFileName);
                            break;
                    }
                }
                catch (IOException ioe)
                {
                    //Failed due to the file being in use by anptoher process
                    if (ioe.Message.Contains("another process"))
                        MessageBox.Show("Could not export the report because the file exists and is already open in another application.\n\n", "Report Export Failed");
                    else
                        throw;
                }
            }
        }
        /// <summary>
        /// Writes comma-separated text straight from the data source rather than from a rendered
        /// document. Unlike ExportReport it adds no extension, so the dialog filter or the caller
        /// decides the suffix. The source must be a DataTable or a product dictionary.
        /// </summary>
        public static void ExportCSVReport(string defaultFileName, Object DataSource, KeyValuePair<string, string> exportFormat, string reportFileName = null, bool showOptions = false)
        {
            // Same "> " prefix stripping as ExportReport.
            if (defaultFileName.StartsWith("> "))
                defaultFileName = defaultFileName.Substring(2);
            if (reportFileName == null)
                reportFileName = DialogUtility.SaveFile("Select export file", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), defaultFileName, exportFormat.Value);
            if (!string.IsNullOrEmpty(reportFileName))
            {
                // The whole file is built in memory and written in one call at the end, so a
                // failure part way through leaves no partial file.
                StringBuilder sb = new StringBuilder();

                // This is an exact type comparison, so only a plain DataTable takes this branch;
                // any other object is cast to the nested dictionary below.
                if (DataSource.GetType() == typeof(System.Data.DataTable))
                {
                    // The header line lists raw column names, not captions, without quotes.
                    string lineResult = String.Empty;
                    //add headder line
                    foreach (System.Data.DataColumn column in ((System.Data.DataTable)DataSource).Columns)
                    {
                        // Every name is followed by a comma, and the trailing one is trimmed after
                        // the loop.
                        lineResult += column.ColumnName + ",";// separator
                    }
                    lineResult = lineResult.TrimEnd(',');
                    sb.Append(lineResult + System.Environment.NewLine);

                    // Each row prints one quoted value per column, in column order. Line breaks
                    // inside a value become " -- ", so a multi-line product list stays on one CSV
                    // line.
                    foreach (System.Data.DataRow row in ((System.Data.DataTable)DataSource).Rows)
                    {
                        lineResult = String.Empty;

                        // The column variable is only a counter source; values are read by index
                        // i, which follows the same column order as the header.
                        int i = 0;
                        foreach (var column in ((System.Data.DataTable)DataSource).Columns)
                        {
                            // For example, a value "2 - 8x10\n1 - Wallet" is written as "2 - 8x10
                            // -- 1 - Wallet" inside quotes.
                            lineResult += "\"" + row[i].ToString().Replace("\n", " -- ") + "\",";
                            i++;
                        }
                        lineResult = lineResult.TrimEnd(',');

                        sb.Append(lineResult + System.Environment.NewLine);
                    }
                }
                else
                {
                    // Dictionary shape: the outer key is ignored; each inner key is a product
                    // label and its list holds quantity at 0, SKU at 1 and unit cost at 2.
                    sb.Append("\"Product\",\"SKU\",\"Cost\",\"Qty\",\"Total\"" + System.Environment.NewLine);
                    // Rows from every outer entry go into one flat list under the single header.
                    foreach (KeyValuePair<string, Dictionary<string, List<object>>> srow in (Dictionary<string, Dictionary<string, List<object>>>)DataSource)
                    {
                        //Rows
                        foreach (var grow in srow.Value)
                        {
                            // Builds Product (with ": " appended), SKU, "$" plus raw cost, Qty,
                            // and "$" plus qty times cost to two decimals. For example, quantity 3
                            // and cost 4.5 give a total of "$13.50". Both values must convert to
                            // double, or Convert throws.
                            var line = "\"" + grow.Key.ToString().Replace("\n", " -- ") + ": \",\"" + grow.Value[1].ToString().Replace("\n", " -- ") + "\",\"$" + grow.Value[2].ToString().Replace("\n", " -- ") + "\",\"" + grow.Value[0].ToString().Replace("\n", " -- ") + "\",\"$" + (Convert.ToDouble(grow.Value[0]) * Convert.ToDouble(grow.Value[2])).ToString("0.00") + "\"";
                            sb.Append(line + System.Environment.NewLine);
                        }

                    }

                }

                // WriteAllText replaces any existing file at this path.
                System.IO.File.WriteAllText(reportFileName, sb.ToString());
            }
        }
        /// <summary>
        /// The exporter takes the document as a plain object and writes the Excel file to the given
        /// path.
        /// </summary>
        public static void ExportReportToExcel(object document, string reportFileName)
        {
            //Export report as Excel
            XlsExporter xls = new XlsExporter();
            xls.Document = document;
            xls.Export(reportFileName);
        }
        /// <summary>
        /// Exports with up to six attempts one second apart. The document must be a
        /// C1PrintDocument, because the "as" cast yields null otherwise.
        /// </summary>
        public static void ExportReportToPdf(object document, string reportFileName, bool showOptions)
        {
            // The loop keeps running while isComplete is true. It stops on a successful export or
            // rethrows the error of the sixth failed attempt.
            bool isComplete = true;
            // Counts attempts from 1. The check below rethrows once this passes 5, on the sixth
            // failure.
            int iAttempts = 0;
            while(isComplete)
            {
                try {
                    iAttempts++;
                    (document as C1PrintDocument).Export(reportFileName);
                    // Reached only when Export returns normally, and this ends the loop.
                    isComplete = false;
                }
                catch(Exception ex)
                {
                    // Each failure is logged and followed by a one-second pause. After the last
                    // attempt the error is rethrown, so the caller learns the PDF was not made.
                    logger.Error("FAILED DURING REPORT PDF CREATION, Trying Again : " + iAttempts.ToString());
                    logger.Error(ex.Message);
                    // The pause also runs before the final rethrow, so a complete failure takes
                    // about six seconds.
                    System.Threading.Thread.Sleep(1000);
                    if (iAttempts > 5)
                        throw;
                }
                
            }
        }
        /// <summary>
        /// Same pattern as the Excel export, using the HTML exporter.
        /// </summary>
        public static void ExportReportToHtml(object document, string reportFileName)
        {
            //Export report to HTML
            HtmlExporter html = new HtmlExporter();
            // As with Excel, the document is passed untyped.
            html.Document = document;
            html.Export(reportFileName);
        }

        /// <summary>
        /// Builds a Dynamic LINQ "new(...)" projection whose columns appear in a fixed order: group
        /// subject fields, then SubjectName, then the other subject fields, then the report fields.
        /// RenameColumns relies on this same order, because it matches columns by position. The
        /// source rows must expose SubjectName, a subject named s and each report field.
        /// </summary>
        public static IQueryable Select(this IQueryable source, IEnumerable<ProjectSubjectField> subjectFields, params string[] reportFields)
        {
            List<string> selectors = new List<string>();

            foreach (ProjectSubjectField field in subjectFields.Where(f => f.IsGroupField))
            {
                // Group fields come first so that grouped columns lead the table.
                selectors.Add(GetSubjectFieldSelectorText(field));
            }
            // SubjectName sits between group and non-group fields. RenameColumns puts "Subject
            // Name" at the same position.
            selectors.Add("SubjectName");
            foreach (ProjectSubjectField field in subjectFields.Where(f => !f.IsGroupField))
            {
                selectors.Add(GetSubjectFieldSelectorText(field));
            }

            // Report field names are added as they are, so each must name a member of the source
            // row type.
            if (reportFields != null)
            {
                foreach (string field in reportFields)
                    selectors.Add(field);
            }

            // With group field Grade, non-group field Teacher and report field Price, this gives
            // new(<Grade selector>,SubjectName,<Teacher selector>,Price).
            string selectorText = "new(" + string.Join(",", selectors.ToArray()) + ")";

            // The call with a string goes to Dynamic LINQ, not back to this overload.
            return source.Select(selectorText);
        }
        /// <summary>
        /// The lookup key is the display name and the column alias is ProjectSubjectFieldDesc. For
        /// example, display name "Grade" with desc "GradeLevel" becomes
        /// s.SubjectData["Grade"].Value as GradeLevel.
        /// </summary>
        private static string GetSubjectFieldSelectorText(ProjectSubjectField field)
        {
            return "s.SubjectData[\"" + field.ProjectSubjectFieldDisplayName + "\"].Value as " + field.ProjectSubjectFieldDesc;
        }

        /// <summary>
        /// Relabels the first columns by position, using the same order Select produced: group
        /// fields, "Subject Name", other fields, then the given report pairs. Each pair gives the
        /// new column name and caption. It also records widths and group and numeric flags. Nothing
        /// changes when the table has no rows.
        /// </summary>
        public static DataTable RenameColumns(this DataTable source, IEnumerable<ProjectSubjectField> subjectFields, params KeyValuePair<string, string>[] reportFields)
        {
            // Each pair is column name to caption. Subject fields map ProjectSubjectFieldDesc to
            // the display name shown as the header.
            List<KeyValuePair<string, string>> fieldsMap = new List<KeyValuePair<string, string>>();

            foreach (ProjectSubjectField field in subjectFields.Where(f => f.IsGroupField))
            {
                fieldsMap.Add(new KeyValuePair<string, string>(field.ProjectSubjectFieldDesc, field.ProjectSubjectFieldDisplayName));
            }

            // Must sit at the same position as the SubjectName selector in Select, or every later
            // column gets the wrong label.
            fieldsMap.Add(new KeyValuePair<string, string>("SubjectName", "Subject Name"));

            foreach (ProjectSubjectField field in subjectFields.Where(f => !f.IsGroupField))
            {
                fieldsMap.Add(new KeyValuePair<string, string>(field.ProjectSubjectFieldDesc, field.ProjectSubjectFieldDisplayName));
            }
            // Report pairs rename the trailing columns. For example, ("Package","Package") renames
            // the ProductPackageDesc column to Package. Columns beyond the map keep their names
            // and get no width entry.
            if (reportFields != null)
            {
                foreach (KeyValuePair<string, string> field in reportFields)
                    fieldsMap.Add(field);
            }

            //Go through each report field, and get the length of the longest caption/value, store that information with the field
            //The information will be used do determine the column with widths
            var dtValues = source.AsEnumerable();
            // An empty table skips renaming entirely, so its columns keep their selector names.
            if (source.Rows.Count > 0)
            {
                for (int i = 0; i < fieldsMap.Count; i++)
                {
                    // The table must have at least as many columns as the map has entries;
                    // Columns[i] throws otherwise.
                    DataColumn column = source.Columns[i];
                    column.ColumnName = fieldsMap[i].Key;
                    column.Caption = fieldsMap[i].Value;

                    int maxLength = 0;

                    // Width is measured per line of text, so "2 - 8x10\n1 - Wallet" counts as 8
                    // rather than 19.
                    foreach (DataRow row in dtValues)
                    {
                        foreach (string rowValue in row[column].ToString().Split('\n'))
                        {
                            if (rowValue.Length > maxLength)
                                maxLength = rowValue.Length;
                        }
                    }

                    // A header longer than every value sets the width. For example, caption "Image
                    // Filename" (14) beats values of 12 characters.
                    if (column.Caption.Length > maxLength)
                        maxLength = column.Caption.Length;

                    // ExtendedProperties.Add throws on a duplicate key, so a column must not go
                    // through RenameColumns twice.
                    column.ExtendedProperties.Add("MaxTextLength", maxLength);

                    //If this is a group field, make sure the data table has the HasGroupings property defined
                    if (column.ExtendedProperties.ContainsKey("IsGroupField"))
                    {
                        if (!source.ExtendedProperties.ContainsKey("HasGroupings"))
                            source.ExtendedProperties.Add("HasGroupings", true);
                    }

                    {
                        // Group fields are matched by the new column name, which is why the rename
                        // above has to happen first.
                        if (subjectFields.Any(f => f.ProjectSubjectFieldDesc == column.ColumnName && f.IsGroupField))
                        {
                            column.ExtendedProperties.Add("IsGroupField", true);
                            if (!source.ExtendedProperties.ContainsKey("HasGroupings"))
                                source.ExtendedProperties.Add("HasGroupings", true);
                        }
                    }

                    // IsNumeric is an extension on Type, so the flag depends on the column's data
                    // type, not its values.
                    if (column.DataType.IsNumeric() == true)
                        column.ExtendedProperties.Add("IsNumeric", true);
                }
            }

            return source;
        }

        /// <summary>
        /// Sets the default view's sort order: group field names in SubjectFieldList order first,
        /// then every other column in table order. For example, group field Grade with columns
        /// Grade, SubjectName, Teacher and Package gives "Grade,SubjectName,Teacher,Package". Null
        /// or empty data is left unsorted.
        /// </summary>
        private static void Sort(FlowReportView reportView)
        {
            if (reportView.DataSource == null || reportView.DataSource.Rows.Count < 1)
                return;
            List<string> sortFields = new List<string>();
            // The names come from ProjectSubjectFieldDesc, which are the column names
            // RenameColumns assigned.
            var groupFields = reportView.SubjectFieldList.Where(f => f.IsGroupField);
            if (groupFields != null)
            {
                foreach (ProjectSubjectField fld in groupFields)
                {
                    sortFields.Add(fld.ProjectSubjectFieldDesc);
                }                
            }

            // Skips the group columns already added so that no column appears twice in the sort
            // string.
            foreach (DataColumn column in reportView.DataSource.Columns.Cast<DataColumn>().Where(c => groupFields == null || !groupFields.Any(f => f.ProjectSubjectFieldDesc == c.ColumnName)))
            {
                sortFields.Add(column.ColumnName);
            }
            // Assigning the comma-separated list sorts ascending on each column in turn.
            reportView.DataSource.DefaultView.Sort = string.Join(",", sortFields.ToArray());
        }
                
        /// <summary>
        /// One row per package in ApplicablePackages, so this must be called only after that list
        /// is set. Price is the package's unit price, or 0 with no product package, and quantity is
        /// not applied. Returns null when there are no rows.
        /// </summary>
        public static DataTable GetSubjectOrdersSummaryReportData(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields)
        {
            DataTable dt = null;
            // Every property the selection below names must exist here, and s carries the subject
            // for the field selectors.
            IQueryable results = ApplicablePackages.Select(p => new { SubjectName = p.SubjectOrder.Subject.FormalFullName, s = p.SubjectOrder.Subject, ProductPackageDesc = p.ProductPackageDesc, Price = p.ProductPackage == null ? 0 : p.ProductPackage.Price, History = p.OrderHistories, OrderPackage = p, IQOrderID = p.IQOrderID, WebOrderID = p.WebOrderID, Notes = p.Notes }).AsQueryable();
            results = results.Select(subjectFields, new string[] { "ProductPackageDesc", "Price", "IQOrderID", "WebOrderID", "Notes" });

            if (results.Count() > 0)
            {
                // The rename pairs follow the order of the five report fields, so
                // ProductPackageDesc becomes "Package".
                dt = results.ToDataTable().RenameColumns(subjectFields, new KeyValuePair<string, string>("Package", "Package"), new KeyValuePair<string, string>("Price", "Price"), new KeyValuePair<string, string>("IQOrderID", "IQOrderID"), new KeyValuePair<string, string>("WebOrderID", "WebOrderID"), new KeyValuePair<string, string>("Notes", "Notes"));
                // These hints go on before Price may be removed below, so they must be added while
                // the column still exists.
                dt.Columns["Price"].ExtendedProperties.Add("CalculationExpression", "Sum(Price)");
                dt.Columns["Price"].ExtendedProperties.Add("Format", "#.00");
                dt.Columns["IQOrderID"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["WebOrderID"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["Notes"].ExtendedProperties.Add("HideColumn", "true");

                if (!flowProject.ReportShowPrice)
                    dt.Columns.Remove("Price");
            }
            return dt;
        }
        /// <summary>
        /// Builds the same columns from the whole subject list, filtered by the project's order
        /// filter. Unlike the other summary, it multiplies price by quantity and prefixes the
        /// quantity. For example, two of a 12.50 package give "(2) Package" and 25.00.
        /// </summary>
        public static DataTable GetSubjectOrdersSummaryReportDataOLD(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields)
        {
            DataTable dt = null;

            // SelectedReportOrderFilter must not be null, since Contains is called on it below.
            string orderFilter = flowProject.SelectedReportOrderFilter;
            // "ALL" keeps every package. null selects packages without a lab order. Any other
            // value is compared with the package's LabOrderID text.
            string orderFilterID = "ALL";
            // "New Online Orders" does not contain the text "New Orders", so it needs its own
            // check.
            if (orderFilter == "New Online Orders")
                orderFilterID = null;
            if (orderFilter.Contains("New Orders"))
                orderFilterID = null;
            // The text before the first " - " becomes the ID. For example, "1234 - Sent" gives
            // "1234".
            if (orderFilter.Contains(" - "))
                orderFilterID = orderFilter.Split(new[] { " - " }, StringSplitOptions.None)[0];

            // Keeps packages not marked for deletion. Under a "Current Filter" option the subject
            // must also be in the list's view. The package must then match the lab order rule
            // above; a null LabOrderID prints as an empty string, so it matches the null ID.
            IQueryable results = flowProject.SubjectList.SelectMany(s => s.SubjectOrder.OrderPackageList.Select(p => new { SubjectName = s.FormalFullName, s, ProductPackageDesc = "(" + p.Qty.ToString() + ") " + p.ProductPackageDesc, Price = p.ProductPackage == null ? 0 : p.ProductPackage.Price * (decimal) p.Qty, History = p.OrderHistories, OrderPackage = p, IQOrderID = p.IQOrderID, WebOrderID = p.WebOrderID, Notes = p.Notes })).Where(obj => !obj.OrderPackage.SubjectOrder.IsMarkedForDeletion && (!(orderFilter.Contains("Current Filter") == true) || (orderFilter.Contains("Current Filter") == true && flowProject.SubjectList.View.Contains(obj.OrderPackage.SubjectOrder.Subject))) && ((orderFilterID == null && string.IsNullOrEmpty(obj.OrderPackage.LabOrderID.ToString())) || obj.OrderPackage.LabOrderID.ToString() == orderFilterID || (orderFilterID == null && !obj.OrderPackage.LabOrderID.HasValue) || orderFilterID == "ALL")).AsQueryable();
            results = results.Select(subjectFields, new string[] { "ProductPackageDesc", "Price", "IQOrderID", "WebOrderID", "Notes" });

            if (results.Count() > 0)
            {
                dt = results.ToDataTable().RenameColumns(subjectFields, new KeyValuePair<string, string>("Package", "Package"), new KeyValuePair<string, string>("Price", "Price"), new KeyValuePair<string, string>("IQOrderID", "IQOrderID"), new KeyValuePair<string, string>("WebOrderID", "WebOrderID"), new KeyValuePair<string, string>("Notes", "Notes"));
                dt.Columns["Price"].ExtendedProperties.Add("CalculationExpression", "Sum(Price)");
                dt.Columns["Price"].ExtendedProperties.Add("Format", "#.00");
                dt.Columns["IQOrderID"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["WebOrderID"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["Notes"].ExtendedProperties.Add("HideColumn", "true");

                if (!flowProject.ReportShowPrice)
                    dt.Columns.Remove("Price");
            }
            return dt;
        }
        /// <summary>
        /// Like the OLD summary, but packages are picked by order history rather than lab order ID,
        /// and price is the unit price without quantity. Only an exact "New Orders" filter selects
        /// packages with no history.
        /// </summary>
        public static DataTable GetSubjectProductSummaryBillingReportData(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields)
        {
            DataTable dt = null;

            string orderFilter = flowProject.SelectedReportOrderFilter;
            string orderFilterID = "ALL";
            if (orderFilter == "New Online Orders")
                orderFilterID = null;
            if (orderFilter == "New Orders")
                orderFilterID = null;
            if (orderFilter.Contains(" - "))
                orderFilterID = orderFilter.Split(new[] { " - " }, StringSplitOptions.None)[0];

            // With an ID set, a package qualifies if any of its histories carries that order ID.
            // With null, a package qualifies when it has no history or no lab order.
            IQueryable results = flowProject.SubjectList.SelectMany(s => s.SubjectOrder.OrderPackageList.Select(p => new { SubjectName = s.FormalFullName, s, ProductPackageDesc = p.ProductPackageDesc, Price = p.ProductPackage == null ? 0 : p.ProductPackage.Price, OHistory = p.OrderHistories, OrderPackage = p })).Where(obj => !obj.OrderPackage.SubjectOrder.IsMarkedForDeletion && ((orderFilterID == null && obj.OHistory.Count() == 0) || obj.OHistory.Where(oh => oh.OrderID == orderFilterID).Count() > 0 || (orderFilterID == null && !obj.OrderPackage.LabOrderID.HasValue) || orderFilterID == "ALL")).AsQueryable();
            results = results.Select(subjectFields, new string[] { "ProductPackageDesc", "Price" });

            if (results.Count() > 0)
            {
                dt = results.ToDataTable().RenameColumns(subjectFields, new KeyValuePair<string, string>("Package", "Package"), new KeyValuePair<string, string>("Price", "Price"));
                dt.Columns["Price"].ExtendedProperties.Add("CalculationExpression", "Sum(Price)");
                dt.Columns["Price"].ExtendedProperties.Add("Format", "#.00");
                if (!flowProject.ReportShowPrice)
                    dt.Columns.Remove("Price");
            }
            return dt;
        }

        /// <summary>
        /// Joins products as "quantity - label" lines and adds a final blank line. For example, two
        /// products give "2 - 8x10\n1 - Wallet\n\n"; an empty collection gives "\n".
        /// </summary>
        private static string getProductList(FlowObservableCollection<OrderProduct> prds)
        {
            string lblProducts = "";
            foreach (OrderProduct prd in prds)
                lblProducts += prd.Quantity.ToString() + " - " + prd.OrderProductLabel + "\n";

            return lblProducts + "\n";
        }

        /// <summary>
        /// Wraps each catalog package in an anonymous row; the result must include a
        /// ProductPackageDesc column. GetReportData's switch does not call this. Returns null for
        /// an empty catalog.
        /// </summary>
        public static DataTable GetCatalogPackagesReportData(FlowProject flowProject)
        {
            DataTable dt = null;

            var results = flowProject.FlowCatalog.ProductPackages.Select(p => new { p }).AsQueryable();

            if (results.Count() > 0)
            {
                dt = results.ToDataTable();
                dt.Columns["ProductPackageDesc"].ExtendedProperties.Add("HideDuplicates", "true");
            }
            return dt;
        }

        /// <summary>
        /// Not reached from GetReportData's switch. When no packages were given, it loads the data
        /// context's filtered packages into the shared ApplicablePackages, and that list then
        /// persists and sends later summary reports to the newer builder.
        /// </summary>
        public static DataTable GetSubjectOrdersDetailedReportData_NEW_Broken(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields, Organization shipOrg)
        {
            if (ApplicablePackages == null)
                ApplicablePackages = flowProject.FlowProjectDataContext.FilteredOrderPackages.ToList();

            string shipName = "";
            string shipAddress = "";
            string shipCityState = "";
            // Without a shipping organization, all three shipping columns stay empty strings.
            if (shipOrg != null)
            {
                shipName = shipOrg.OrganizationName;
                shipAddress = shipOrg.OrganizationShippingAddressLine1;
                // Formats as "City, ST Zip".
                shipCityState = shipOrg.OrganizationShippingCity + ", " + shipOrg.OrganizationShippingStateCode + " " + shipOrg.OrganizationShippingZipCode;
            }

            DataTable dt = null;

            IQueryable results = ApplicablePackages.Select(p => new { Name = p.SubjectOrder.Subject.FormalFullName, Subject = p.SubjectOrder.Subject, Package = p.ProductPackageDesc, Price = p.ProductPackage == null ? 0 : p.ProductPackage.Price, History = p.OrderHistories, Product = getProductList(p.OrderProductList), SubjectID = p.SubjectOrder.Subject.SubjectID, TicketID = p.SubjectOrder.Subject.TicketCode, OrderPackage = p, ShipName = shipName, ShipAddress = shipAddress, ShipCityState = shipCityState, IQID = p.IQOrderID, WebID = p.WebOrderID, s = p.SubjectOrder.Subject }).AsQueryable();
            results = results.Select(subjectFields, new string[] { "ProductPackageDesc", "Product", "Price", "SubjectID", "TicketID", "ShipName", "ShipAddress", "ShipCityState", "IQID", "WebID", "s" });
            if (results.Count() > 0)
            {
                
                dt = results.ToDataTable();
                dt.Columns["Price"].ExtendedProperties.Add("CalculationExpression", "Sum(Price)");
                dt.Columns["Price"].ExtendedProperties.Add("Format", "#.00");
                dt.Columns["SubjectID"].ExtendedProperties.Add("IsGroupField", "true");
                dt.Columns["TicketID"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["Price"].ExtendedProperties.Add("HideDuplicates", "true");
                dt.Columns["ProductPackageDesc"].ExtendedProperties.Add("HideDuplicates", "true");
                dt.Columns["ShipName"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["ShipAddress"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["ShipCityState"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["SubjectName"].ExtendedProperties.Add("HideColumn","true");
                dt.Columns["IQID"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["WebID"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["SubjectName"].ExtendedProperties.Add("IsPageSubTitle", "true");

                // Subject field columns are looked up by SubjectFieldDesc here, before
                // RenameColumns runs.
                foreach (var sfield in subjectFields)
                {
                    dt.Columns[sfield.SubjectFieldDesc].ExtendedProperties.Add("HideDuplicates", "true");
                }

                dt = dt.RenameColumns(subjectFields, new KeyValuePair<string, string>("Package", "Package"), new KeyValuePair<string, string>("Product", "Product"), new KeyValuePair<string, string>("Price", "Price"), new KeyValuePair<string, string>("SubjectID", "SubjectID"));


                if (!flowProject.ReportShowPrice)
                    dt.Columns.Remove("Price");
            }

            return dt;
        }

        /// <summary>
        /// Lists every package of each subject in ApplicableSubjects, even when a package list was
        /// given, and applies the same order filter as the OLD summary. Each package row carries
        /// its product list and the shipping details. SubjectID is marked as the grouping column.
        /// </summary>
        public static DataTable GetSubjectOrdersDetailedReportData(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields, Organization shipOrg)
        {
            // Falls back to all project subjects sorted by name. The list is kept in the shared
            // field afterwards.
            if (ApplicableSubjects == null)
                ApplicableSubjects = flowProject.SubjectList.OrderBy(s => s.FormalFullName).ToList();

            string shipName = "";
            string shipAddress = "";
            string shipCityState = "";
            if (shipOrg != null)
            {
                shipName = shipOrg.OrganizationName;
                shipAddress = shipOrg.OrganizationShippingAddressLine1;
                shipCityState = shipOrg.OrganizationShippingCity + ", " + shipOrg.OrganizationShippingStateCode + " " + shipOrg.OrganizationShippingZipCode;
            }
            DataTable dt = null;

            string orderFilter = flowProject.SelectedReportOrderFilter;
            string orderFilterID = "ALL";
            if (orderFilter == "New Online Orders")
                orderFilterID = null;
            if (orderFilter.Contains("New Orders"))
                orderFilterID = null;
            if (orderFilter.Contains(" - "))
                orderFilterID = orderFilter.Split(new[] { " - " }, StringSplitOptions.None)[0];

            // Rows follow subject order and then package order, and GetReportData leaves this
            // report unsorted. Price times quantity and the "(qty)" prefix work as in the OLD
            // summary.
            IQueryable results = ApplicableSubjects.SelectMany(s => s.SubjectOrder.OrderPackages.Select(p => new { SubjectName = s.FormalFullName, s, ProductPackageDesc = "(" + p.Qty.ToString() + ") " + p.ProductPackageDesc, Price = p.ProductPackage == null ? 0 : p.ProductPackage.Price * (decimal)p.Qty, History = p.OrderHistories, Product = getProductList(p.OrderProductList), SubjectID = s.SubjectID, TicketID = s.TicketCode, OrderPackage = p, ShipName = shipName, ShipAddress = shipAddress, ShipCityState = shipCityState, IQID = p.IQOrderID, WebID = p.WebOrderID })).Where(obj => !obj.OrderPackage.SubjectOrder.IsMarkedForDeletion && (!(orderFilter.Contains("Current Filter") == true) || (orderFilter.Contains("Current Filter") == true && flowProject.SubjectList.View.Contains(obj.OrderPackage.SubjectOrder.Subject))) && ((orderFilterID == null && string.IsNullOrEmpty(obj.OrderPackage.LabOrderID.ToString())) || obj.OrderPackage.LabOrderID.ToString() == orderFilterID || (orderFilterID == null && !obj.OrderPackage.LabOrderID.HasValue) || orderFilterID == "ALL")).AsQueryable();
            results = results.Select(subjectFields, new string[] { "ProductPackageDesc", "Product", "Price", "SubjectID", "TicketID", "ShipName", "ShipAddress", "ShipCityState", "IQID", "WebID" });
            // Empty results leave dt null.
            if (results != null && results.Count() > 0)
            {
                dt = results.ToDataTable();
                dt.Columns["Price"].ExtendedProperties.Add("CalculationExpression", "Sum(Price)");
                dt.Columns["Price"].ExtendedProperties.Add("Format", "#.00");
                // Set before RenameColumns, whose pre-check on IsGroupField then marks the table
                // as HasGroupings.
                dt.Columns["SubjectID"].ExtendedProperties.Add("IsGroupField", "true");
                dt.Columns["TicketID"].ExtendedProperties.Add("HideColumn","true");
                // HideDuplicates on price and package keeps repeated values blank on the rows that
                // follow.
                dt.Columns["Price"].ExtendedProperties.Add("HideDuplicates", "true");
                dt.Columns["ProductPackageDesc"].ExtendedProperties.Add("HideDuplicates", "true");
                dt.Columns["ShipName"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["ShipAddress"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["ShipCityState"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["SubjectName"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["IQID"].ExtendedProperties.Add("HideColumn", "true");
                dt.Columns["WebID"].ExtendedProperties.Add("HideColumn", "true");
                // The subject name is hidden as a column but flagged for use as the page subtitle.
                dt.Columns["SubjectName"].ExtendedProperties.Add("IsPageSubTitle", "true");

                foreach (var sfield in subjectFields)
                {
                    dt.Columns[sfield.SubjectFieldDesc].ExtendedProperties.Add("HideDuplicates", "true");
                }

                // Only the first columns are relabelled: group fields, Subject Name, other fields,
                // then Package, Product, Price and SubjectID. TicketID and the later columns keep
                // their names.
                dt = dt.RenameColumns(subjectFields, new KeyValuePair<string, string>("Package", "Package"), new KeyValuePair<string, string>("Product", "Product"), new KeyValuePair<string, string>("Price", "Price"), new KeyValuePair<string, string>("SubjectID", "SubjectID"));


                // Removal comes last so that the Price hints above could still be added.
                if (!flowProject.ReportShowPrice)
                    dt.Columns.Remove("Price");
            }

            return dt;
        }

        /// <summary>
        /// Collects subjects in the current view that are not excluded, projects them and converts
        /// them with no renaming. The dispatcher's "Subject Barcodes" case does not call this.
        /// </summary>
        public static DataTable GetSubjectBarcodesReportData(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields)
        {
            FlowObservableCollection<Subject> applicableSubjects = new FlowObservableCollection<Subject>();
            // The view is read by index, so rows follow the view's current order and filter.
            for (int i = 0; i < flowProject.SubjectList.View.Count; i++)
            {
                var s = ((Subject)flowProject.SubjectList.View.GetItemAt(i));
                if (s.Exclude == false)
                    applicableSubjects.Add(s);
            }
            DataTable dt = null;

            IQueryable results = applicableSubjects.Select(s => new { Name = s.FormalFullName, ID = s.SubjectID, Org = s.FlowProjectDataContext.FlowProject.Organization.OrganizationName, Subject = s }).AsQueryable();
            results = results.Select(subjectFields, new string[] { "SubjectID", "Organization" });
            dt = results.ToDataTable();

            return dt;
        }
        /// <summary>
        /// Uses the full subject list, not the view. A subject with no images contributes no rows.
        /// </summary>
        public static DataTable GetPhotographedSubjectsReportData(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields)
        {
            IQueryable results = flowProject.SubjectList.SelectMany(s => s.ImageListNoGroups, (s, i) => new { SubjectName = s.FormalFullName, TicketID = s.TicketCode, s, ImageFileName = i.ImageFileName }).AsQueryable();
            results = results.Select(subjectFields, new string[] { "TicketID", "ImageFileName" });

            // Results are converted without an emptiness check; RenameColumns leaves an empty
            // table unchanged, and Sort skips it.
            return results.ToDataTable().RenameColumns(subjectFields, new KeyValuePair<string, string>("TicketID", "Ticket ID"), new KeyValuePair<string, string>("ImageFileName", "Image Filename"));
        }
        /// <summary>
        /// A left join keeps image-less subjects: DefaultIfEmpty gives them one null image, and the
        /// Where keeps only those rows.
        /// </summary>
        public static DataTable GetUnphotographedSubjectsReportData(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields)
        {
            IQueryable results = flowProject.SubjectList.SelectMany(s => s.ImageListNoGroups.DefaultIfEmpty(), (s, i) => new { SubjectName = s.FormalFullName, TicketID = s.TicketCode, s, i }).Where(q => q.i == null).AsQueryable();
            results = results.Select(subjectFields, new string[] { "TicketID" });

            return results.ToDataTable().RenameColumns(subjectFields, new KeyValuePair<string, string>("TicketID", "Ticket ID"));
        }
        /// <summary>
        /// Like the barcode list, this reads the current view in order and skips excluded subjects,
        /// then adds only the ticket code as a report field.
        /// </summary>
        public static DataTable GetAllSubjectsReportData(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields)
        {
            FlowObservableCollection<Subject> applicableSubjects = new FlowObservableCollection<Subject>();
            for (int i = 0; i < flowProject.SubjectList.View.Count; i++)
            {
                var s = ((Subject)flowProject.SubjectList.View.GetItemAt(i));
                if (s.Exclude == false)
                    applicableSubjects.Add(s);
            }
            IQueryable results = applicableSubjects.Select(s => new { SubjectName = s.FormalFullName, TicketID = s.TicketCode, s }).AsQueryable();
            results = results.Select(subjectFields, new string[] { "TicketID" });

            return results.ToDataTable().RenameColumns(subjectFields, new KeyValuePair<string, string>("TicketID", "Ticket ID"));
        }

    }
}
