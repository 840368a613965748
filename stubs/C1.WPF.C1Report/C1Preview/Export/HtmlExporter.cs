// Stand-in for ComponentOne Preview: C1.C1Preview.Export.HtmlExporter. Writes the document (a
// C1PrintDocument, or a C1Report's document) as one HTML page; see C1PrintDocument.
namespace C1.C1Preview.Export
{
	public class HtmlExporter
	{
		public object Document { get; set; }

		public void Export(string fileName)
		{
			HtmlWriter.Write(ExportedDocument.Of(Document), fileName);
		}
	}
}
