// Part of the ComponentOne Preview stand-in (internal): a document as lines of fixed-width text
// (for the PDF export). Tables become padded columns, lines become dashes; a null entry marks a
// page break.
using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.C1Preview
{
	internal static class TextLayout
	{
		internal const double CharsPerInch = 72 / 5.4;

		internal static List<string> Lay(C1PrintDocument document, int width)
		{
			List<string> lines = new List<string>();
			foreach (RenderObject o in document.Body.Children)
			{
				Add(o, width, lines);
			}
			return lines;
		}

		private static void Add(RenderObject o, int width, List<string> lines)
		{
			if (o.BreakBefore)
			{
				lines.Add(null);
			}
			if (o is RenderField)
			{
				ResolvedStyle style = ResolvedStyle.Resolve(o.Style);
				lines.AddRange(Wrap(((RenderField)o).Text, width).Select(l => Align(l, width, style.AlignHorz)));
			}
			else if (o is RenderLine)
			{
				lines.Add(new string('-', width));
			}
			else if (o is RenderArea)
			{
				foreach (RenderObject child in ((RenderArea)o).Children)
				{
					Add(child, width, lines);
				}
			}
			else if (o is RenderTable)
			{
				AddTable((RenderTable)o, width, lines);
			}
		}

		private static void AddTable(RenderTable table, int width, List<string> lines)
		{
			int cols = table.ColCount;
			if (cols == 0)
			{
				return;
			}
			double[] exact = TableGeometry.ColumnWidths(table, width, CharsPerInch, t => Wrap(t, int.MaxValue).Max(l => l.Length) + 1);
			int[] widths = exact.Select(w => Math.Max(1, (int)Math.Floor(w))).ToArray();
			for (int r = 0; r < table.RowCount; r++)
			{
				List<string>[] cellLines = new List<string>[cols];
				for (int c = 0; c < cols; c++)
				{
					cellLines[c] = new List<string>();
					TableCell cell = table.Cells.Find(r, c);
					if (cell == null)
					{
						continue;
					}
					int inner = Math.Max(1, widths[c] - 1);
					ResolvedStyle style = table.CellStyleAt(r, c);
					if (!string.IsNullOrEmpty(cell.Text))
					{
						cellLines[c].AddRange(Wrap(cell.Text, inner).Select(l => Align(l, inner, style.AlignHorz)));
					}
					if (cell.HasArea)
					{
						List<string> nested = new List<string>();
						foreach (RenderObject child in cell.Area.Children)
						{
							Add(child, inner, nested);
						}
						cellLines[c].AddRange(nested.Where(l => l != null));
					}
				}
				int height = cellLines.Max(l => l.Count);
				for (int i = 0; i < height; i++)
				{
					string line = "";
					for (int c = 0; c < cols; c++)
					{
						line += (i < cellLines[c].Count ? cellLines[c][i] : "").PadRight(widths[c]);
					}
					lines.Add(line.TrimEnd());
				}
			}
		}

		/// <summary>The text's lines, each broken at spaces (or hard) to at most the width.</summary>
		internal static List<string> Wrap(string text, int width)
		{
			List<string> result = new List<string>();
			foreach (string paragraph in (text ?? "").Replace("\r\n", "\n").Split('\n'))
			{
				string rest = paragraph;
				while (rest.Length > width)
				{
					int cut = rest.LastIndexOf(' ', width);
					if (cut <= 0)
					{
						cut = width;
					}
					result.Add(rest.Substring(0, cut));
					rest = rest.Substring(cut).TrimStart(' ');
				}
				result.Add(rest);
			}
			return result;
		}

		private static string Align(string line, int width, AlignHorzEnum align)
		{
			if (align == AlignHorzEnum.Right)
			{
				return line.PadLeft(width);
			}
			if (align == AlignHorzEnum.Center)
			{
				return line.PadLeft((width + line.Length) / 2);
			}
			return line;
		}
	}
}
