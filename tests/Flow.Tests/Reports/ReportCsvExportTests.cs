/*
 * Checks the two ExportCSVReport overloads by writing a file into a new test folder and comparing
 * its lines. One export is a DataTable whose cell holds a line break and a comma. The other is
 * billing totals nested by order, then by product.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Flow.Schema.Reports;
using Flow.Tests.Lib;
using Xunit;

namespace Flow.Tests.Reports
{
    /// <summary>
    /// Exporting a report's data to CSV: a report's data table, and the lab billing
    /// report's product totals.
    /// </summary>
    public class ReportCsvExportTests
    {
        /// <summary>
        /// Name and file-dialog filter pair, handed to each export call as its format.
        /// </summary>
        private static readonly KeyValuePair<string, string> Csv = new KeyValuePair<string, string>("CSV", "(*.csv)|*.csv");

        public ReportCsvExportTests()
        {
            TestFolders.Use();
        }

        [Fact]
        public void DataTableRowsAreQuotedAndKeepToOneLine()
        {
            var table = new DataTable();
            table.Columns.Add("Ticket ID");
            table.Columns.Add("Packages");
            table.Rows.Add("1001", "A\nB, 2x");
            string file = Path.Combine(TestFolders.NewFolder(), "subjects.csv");

            ReportDataDefinitions.ExportCSVReport("> All Subjects - Spring", table, Csv, file);

            // The header stays unquoted while each data cell is quoted. The newline in "A\nB, 2x"
            // becomes " -- ", and the comma survives inside the quotes.
            Assert.Equal(new[] { "Ticket ID,Packages", "\"1001\",\"A -- B, 2x\"" }, File.ReadAllLines(file));
        }

        [Fact]
        public void BillingTotalsAreQuantityTimesCost()
        {
            // Each product maps to a list of quantity, SKU and unit cost, in that order.
            var billing = new Dictionary<string, Dictionary<string, List<object>>>
            {
                { "Order 1", new Dictionary<string, List<object>> { { "8x10", new List<object> { 3, "S810", 4.5 } } } },
            };
            string file = Path.Combine(TestFolders.NewFolder(), "billing.csv");

            ReportDataDefinitions.ExportCSVReport("Lab Billing Report - Spring", billing, Csv, file);

            // The total is 3 × 4.5 = 13.5, printed with two decimals as $13.50, while the cost
            // keeps its plain form $4.5.
            Assert.Equal(new[] { "\"Product\",\"SKU\",\"Cost\",\"Qty\",\"Total\"", "\"8x10: \",\"S810\",\"$4.5\",\"3\",\"$13.50\"" }, File.ReadAllLines(file));
        }
    }
}
