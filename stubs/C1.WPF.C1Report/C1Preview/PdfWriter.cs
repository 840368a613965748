// Part of the ComponentOne Preview stand-in (internal): writes a document as a simple PDF, its
// text laid out (TextLayout) in 9-point Courier on pages of the document's size and margins.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace C1.C1Preview
{
	internal static class PdfWriter
	{
		private const double FontSize = 9;
		private const double Leading = 11;

		internal static void Write(C1PrintDocument document, string fileName)
		{
			PageSettings settings = document.PageLayout.PageSettings;
			double pageWidth = settings.Width.Value * 72, pageHeight = settings.Height.Value * 72;
			double left = settings.LeftMargin.Value * 72, top = settings.TopMargin.Value * 72;
			int width = (int)((pageWidth - 2 * left) / (FontSize * 0.6));
			int linesPerPage = (int)((pageHeight - 2 * top) / Leading);

			List<List<string>> pages = new List<List<string>> { new List<string>() };
			foreach (string line in TextLayout.Lay(document, width))
			{
				List<string> page = pages[pages.Count - 1];
				if (line == null || page.Count >= linesPerPage)
				{
					if (page.Count > 0)
					{
						pages.Add(new List<string>());
					}
					if (line == null)
					{
						continue;
					}
				}
				pages[pages.Count - 1].Add(line);
			}

			Encoding ansi = Encoding.GetEncoding(1252);
			MemoryStream output = new MemoryStream();
			List<long> offsets = new List<long>();
			Append(output, ansi, "%PDF-1.4\n");
			int objectCount = 3 + 2 * pages.Count;
			StringBuilder kids = new StringBuilder();
			for (int i = 0; i < pages.Count; i++)
			{
				kids.Append(4 + 2 * i).Append(" 0 R ");
			}
			AddObject(output, ansi, offsets, "<< /Type /Catalog /Pages 2 0 R >>");
			AddObject(output, ansi, offsets, "<< /Type /Pages /Kids [ " + kids + "] /Count " + pages.Count + " >>");
			AddObject(output, ansi, offsets, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>");
			for (int i = 0; i < pages.Count; i++)
			{
				AddObject(output, ansi, offsets, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Number(pageWidth) + " " + Number(pageHeight)
					+ "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
				StringBuilder content = new StringBuilder();
				content.Append("BT\n/F1 ").Append(Number(FontSize)).Append(" Tf\n").Append(Number(Leading)).Append(" TL\n");
				content.Append(Number(left)).Append(' ').Append(Number(pageHeight - top - FontSize)).Append(" Td\n");
				foreach (string line in pages[i])
				{
					content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
				}
				content.Append("ET\n");
				byte[] stream = ansi.GetBytes(content.ToString());
				offsets.Add(output.Length);
				Append(output, ansi, (offsets.Count) + " 0 obj\n<< /Length " + stream.Length + " >>\nstream\n");
				output.Write(stream, 0, stream.Length);
				Append(output, ansi, "endstream\nendobj\n");
			}
			long xref = output.Length;
			StringBuilder table = new StringBuilder();
			table.Append("xref\n0 ").Append(objectCount + 1).Append("\n0000000000 65535 f \n");
			foreach (long offset in offsets)
			{
				table.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
			}
			table.Append("trailer\n<< /Size ").Append(objectCount + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
			Append(output, ansi, table.ToString());
			File.WriteAllBytes(fileName, output.ToArray());
		}

		private static void AddObject(MemoryStream output, Encoding ansi, List<long> offsets, string body)
		{
			offsets.Add(output.Length);
			Append(output, ansi, offsets.Count + " 0 obj\n" + body + "\nendobj\n");
		}

		private static void Append(MemoryStream output, Encoding ansi, string text)
		{
			byte[] bytes = ansi.GetBytes(text);
			output.Write(bytes, 0, bytes.Length);
		}

		private static string Number(double value)
		{
			return value.ToString("0.##", CultureInfo.InvariantCulture);
		}
	}
}
