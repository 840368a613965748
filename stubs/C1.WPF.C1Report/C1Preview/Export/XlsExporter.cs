// Stand-in for ComponentOne Preview: C1.C1Preview.Export.XlsExporter. Export writes a plain-text
// file saying it stands in (see C1PrintDocument).
using System.IO;

namespace C1.C1Preview.Export
{
	public class XlsExporter
	{
		public object Document { get; set; }

		public void Export(string fileName)
		{
			File.WriteAllText(fileName, C1PrintDocument.StandInText);
		}
	}
}
