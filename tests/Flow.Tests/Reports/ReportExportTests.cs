/*
 * Exports an empty print document to a PDF path whose folder does not exist and expects the export
 * to throw DirectoryNotFoundException.
 */
using System.IO;
using C1.C1Preview;
using Flow.Schema.Reports;
using Flow.Tests.Lib;
using Xunit;

namespace Flow.Tests.Reports
{
    /// <summary>
    /// Exporting a report document to a file.
    /// </summary>
    public class ReportExportTests
    {
        public ReportExportTests()
        {
            TestFolders.Use();
        }

        [Fact]
        public void PdfThatCannotBeWrittenReportsTheFailure()
        {
            // Nothing in this test creates the "gone" folder, so the file cannot be written there.
            string file = Path.Combine(TestFolders.NewFolder(), "gone", "Orders - Spring.pdf");

            Assert.Throws<DirectoryNotFoundException>(() => ReportDataDefinitions.ExportReportToPdf(new C1PrintDocument(), file, false));
        }
    }
}
