// Part of the ComponentOne Preview stand-in (internal): writes a document as an Excel 2003 XML
// workbook (SpreadsheetML) of one sheet: one row per text field, per table row (nested tables as
// lines of text in their cell) and per line; numbers as numbers, bold text in bold.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace C1.C1Preview
{
	internal static class XlsWriter
	{
		private const string Ss = "urn:schemas-microsoft-com:office:spreadsheet";

		internal static void Write(C1PrintDocument document, string fileName)
		{
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
			using (XmlWriter xml = XmlWriter.Create(fileName, settings))
			{
				xml.WriteStartDocument();
				xml.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
				xml.WriteStartElement("Workbook", Ss);
				xml.WriteAttributeString("xmlns", "ss", null, Ss);
				xml.WriteStartElement("Styles", Ss);
				xml.WriteStartElement("Style", Ss);
				xml.WriteAttributeString("ID", Ss, "b");
				xml.WriteStartElement("Font", Ss);
				xml.WriteAttributeString("Bold", Ss, "1");
				xml.WriteEndElement();
				xml.WriteEndElement();
				xml.WriteEndElement();
				xml.WriteStartElement("Worksheet", Ss);
				xml.WriteAttributeString("Name", Ss, "Report");
				xml.WriteStartElement("Table", Ss);
				foreach (RenderObject o in document.Body.Children)
				{
					Add(o, xml);
				}
				xml.WriteEndElement();
				xml.WriteEndElement();
				xml.WriteEndElement();
				xml.WriteEndDocument();
			}
		}

		private static void Add(RenderObject o, XmlWriter xml)
		{
			if (o is RenderField)
			{
				xml.WriteStartElement("Row", Ss);
				Cell(xml, 0, ((RenderField)o).Text, ResolvedStyle.Resolve(o.Style).Bold);
				xml.WriteEndElement();
			}
			else if (o is RenderLine)
			{
				xml.WriteStartElement("Row", Ss);
				xml.WriteEndElement();
			}
			else if (o is RenderArea)
			{
				foreach (RenderObject child in ((RenderArea)o).Children)
				{
					Add(child, xml);
				}
			}
			else if (o is RenderTable)
			{
				RenderTable table = (RenderTable)o;
				for (int r = 0; r < table.RowCount; r++)
				{
					xml.WriteStartElement("Row", Ss);
					for (int c = 0; c < table.ColCount; c++)
					{
						TableCell cell = table.Cells.Find(r, c);
						if (cell == null)
						{
							continue;
						}
						List<string> lines = new List<string>();
						if (!string.IsNullOrEmpty(cell.Text))
						{
							lines.Add(cell.Text);
						}
						if (cell.HasArea)
						{
							foreach (RenderObject child in cell.Area.Children)
							{
								lines.AddRange(AreaText(child));
							}
						}
						if (lines.Count > 0)
						{
							Cell(xml, c, string.Join("\n", lines), table.CellStyleAt(r, c).Bold);
						}
					}
					xml.WriteEndElement();
				}
			}
		}

		private static IEnumerable<string> AreaText(RenderObject o)
		{
			if (o is RenderField)
			{
				return new[] { ((RenderField)o).Text ?? "" };
			}
			if (o is RenderArea)
			{
				return ((RenderArea)o).Children.SelectMany(AreaText);
			}
			if (o is RenderTable)
			{
				RenderTable table = (RenderTable)o;
				return Enumerable.Range(0, table.RowCount).Select(r => string.Join("  ", Enumerable.Range(0, table.ColCount)
					.Select(c => table.Cells.Find(r, c)).Where(cell => cell != null && !string.IsNullOrEmpty(cell.Text)).Select(cell => cell.Text)));
			}
			return new string[0];
		}

		private static void Cell(XmlWriter xml, int column, string text, bool bold)
		{
			xml.WriteStartElement("Cell", Ss);
			xml.WriteAttributeString("Index", Ss, (column + 1).ToString(CultureInfo.InvariantCulture));
			if (bold)
			{
				xml.WriteAttributeString("StyleID", Ss, "b");
			}
			double number;
			bool isNumber = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			xml.WriteStartElement("Data", Ss);
			xml.WriteAttributeString("Type", Ss, isNumber ? "Number" : "String");
			xml.WriteString(isNumber ? number.ToString("R", CultureInfo.InvariantCulture) : text ?? "");
			xml.WriteEndElement();
			xml.WriteEndElement();
		}
	}
}
