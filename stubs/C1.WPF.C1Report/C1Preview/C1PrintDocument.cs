// Stand-in for ComponentOne Preview: C1.C1Preview.C1PrintDocument, a document of render objects
// (text fields, tables, lines) in its Body. It is shown and printed as a WPF flow document laid out
// on its pages (FixedDocumentSequence, PrintDialog), and Export writes it by the file's extension:
// .htm/.html as HTML, .xls as an Excel 2003 XML workbook (SpreadsheetML, which Excel opens with a
// notice about the extension), anything else (.pdf) as a plain-text PDF in Courier. The exports
// keep the text, tables and page breaks, not the fonts, colours or exact positions.
using System.IO;

namespace C1.C1Preview
{
	public class C1PrintDocument
	{
		// XPS package behind the last FixedDocumentSequence, kept alive with it (typed object so
		// that the class loads without the WPF assemblies).
		private object _xps;

		public C1PrintDocument()
		{
			Body = new RenderArea();
			PageLayout = new PageLayout();
		}

		public RenderArea Body { get; private set; }

		public PageLayout PageLayout { get; private set; }

		/// <summary>The document's data schema; the stand-in has no data binding, so this is null.</summary>
		public object DataSchema
		{
			get { return null; }
		}

		/// <summary>The document laid out on pages, for a WPF DocumentViewer.</summary>
		public System.Windows.Documents.FixedDocumentSequence FixedDocumentSequence
		{
			get
			{
				object xps;
				System.Windows.Documents.FixedDocumentSequence sequence = FlowDocumentWriter.ToFixedDocumentSequence(this, out xps);
				_xps = xps;
				return sequence;
			}
		}

		/// <summary>Starts building the document: the body is emptied.</summary>
		public void StartDoc()
		{
			Body.Children.Clear();
		}

		/// <summary>Ends building the document.</summary>
		public void EndDoc()
		{
		}

		/// <summary>Shows the print dialog and prints the document; false when cancelled.</summary>
		public bool PrintDialog()
		{
			return FlowDocumentWriter.Print(this);
		}

		/// <summary>Writes the document to the file, in the format its extension names (PDF otherwise).</summary>
		public void Export(string fileName)
		{
			string extension = Path.GetExtension(fileName).ToLowerInvariant();
			if (extension == ".htm" || extension == ".html")
			{
				HtmlWriter.Write(this, fileName);
			}
			else if (extension == ".xls")
			{
				XlsWriter.Write(this, fileName);
			}
			else
			{
				PdfWriter.Write(this, fileName);
			}
		}
	}
}
