// Stand-in for ComponentOne Preview: C1.C1Preview.C1PrintDocument, a document of render objects in
// its Body with its page settings. The stand-in has no renderer: the preview shows an empty
// document, printing prints nothing, and Export writes a plain-text file saying it stands in.
using System.IO;
using System.Windows.Documents;

namespace C1.C1Preview
{
	public class C1PrintDocument
	{
		internal const string StandInText = "This file stands in for a report: the program runs without its report engine, so the report is not rendered.";

		public C1PrintDocument()
		{
			Body = new RenderArea();
			PageLayout = new PageLayout();
		}

		public RenderArea Body { get; private set; }

		public PageLayout PageLayout { get; private set; }

		public object DataSchema
		{
			get { return null; }
		}

		public FixedDocumentSequence FixedDocumentSequence
		{
			get { return new FixedDocumentSequence(); }
		}

		public void StartDoc()
		{
			Body.Children.Clear();
		}

		public void EndDoc()
		{
		}

		/// <summary>Prints nothing; false, as when the print dialog is cancelled.</summary>
		public bool PrintDialog()
		{
			return false;
		}

		public void Export(string fileName)
		{
			File.WriteAllText(fileName, StandInText);
		}
	}
}
