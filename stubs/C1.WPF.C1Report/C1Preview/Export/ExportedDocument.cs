// Part of the ComponentOne Preview stand-in (internal): the print document an exporter's Document
// stands for.
namespace C1.C1Preview.Export
{
	internal static class ExportedDocument
	{
		internal static C1PrintDocument Of(object document)
		{
			C1.C1Report.C1Report report = document as C1.C1Report.C1Report;
			return report != null ? report.C1Document : (C1PrintDocument)document;
		}
	}
}
