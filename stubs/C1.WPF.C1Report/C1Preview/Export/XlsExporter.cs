// Stand-in for ComponentOne Preview: C1.C1Preview.Export.XlsExporter. Writes the document (a
// C1PrintDocument, or a C1Report's document) as an Excel 2003 XML workbook; see C1PrintDocument.
namespace C1.C1Preview.Export
{
	public class XlsExporter
	{
		public object Document { get; set; }

		public void Export(string fileName)
		{
			XlsWriter.Write(ExportedDocument.Of(Document), fileName);
		}
	}
}
