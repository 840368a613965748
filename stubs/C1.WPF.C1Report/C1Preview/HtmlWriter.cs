// Part of the ComponentOne Preview stand-in (internal): writes a document as one HTML page (text
// fields as paragraphs, tables as tables with their fonts, alignment, padding, grid lines and
// spans, lines as rules, page breaks as CSS page breaks).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace C1.C1Preview
{
	internal static class HtmlWriter
	{
		internal static void Write(C1PrintDocument document, string fileName)
		{
			StringBuilder html = new StringBuilder();
			html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>Report</title>\n");
			html.Append("<style>body{font-family:Tahoma,sans-serif;font-size:9pt} table{border-collapse:collapse} td{vertical-align:top} p{margin:0}</style>\n");
			html.Append("</head>\n<body>\n");
			foreach (RenderObject o in document.Body.Children)
			{
				Add(o, html);
			}
			html.Append("</body>\n</html>\n");
			File.WriteAllText(fileName, html.ToString(), new UTF8Encoding(false));
		}

		private static void Add(RenderObject o, StringBuilder html)
		{
			if (o.BreakBefore)
			{
				html.Append("<div style=\"page-break-before:always\"></div>\n");
			}
			if (o is RenderField)
			{
				html.Append("<p style=\"").Append(Css(ResolvedStyle.Resolve(o.Style))).Append("\">")
					.Append(Text(((RenderField)o).Text)).Append("</p>\n");
			}
			else if (o is RenderLine)
			{
				html.Append("<hr>\n");
			}
			else if (o is RenderArea)
			{
				foreach (RenderObject child in ((RenderArea)o).Children)
				{
					Add(child, html);
				}
			}
			else if (o is RenderTable)
			{
				AddTable((RenderTable)o, html);
			}
		}

		private static void AddTable(RenderTable table, StringBuilder html)
		{
			double[] widths = TableGeometry.ColumnWidths(table, 7.5 * 96, 96, t => t.Length * 7 + 8);
			html.Append("<table style=\"").Append(table.Width.IsPercent ? "width:" + Number(table.Width.Value) + "%" : "").Append("\">\n");
			HashSet<long> covered = new HashSet<long>();
			for (int r = 0; r < table.RowCount; r++)
			{
				html.Append("<tr>");
				for (int c = 0; c < table.ColCount; c++)
				{
					if (covered.Contains(((long)r << 32) | (uint)c))
					{
						continue;
					}
					TableCell cell = table.Cells.Find(r, c);
					int rowSpan = cell == null ? 1 : cell.SpanRows;
					int colSpan = cell == null ? 1 : cell.SpanCols;
					double width = 0;
					for (int i = 0; i < colSpan && c + i < table.ColCount; i++)
					{
						width += widths[c + i];
						for (int j = 0; j < rowSpan; j++)
						{
							covered.Add(((long)(r + j) << 32) | (uint)(c + i));
						}
					}
					ResolvedStyle style = table.CellStyleAt(r, c);
					html.Append("<td");
					if (rowSpan > 1)
					{
						html.Append(" rowspan=\"").Append(rowSpan).Append('"');
					}
					if (colSpan > 1)
					{
						html.Append(" colspan=\"").Append(colSpan).Append('"');
					}
					html.Append(" style=\"width:").Append(Number(width)).Append("px;").Append(Css(style)).Append("\">");
					if (cell != null)
					{
						html.Append(Text(cell.Text));
						if (cell.HasArea)
						{
							foreach (RenderObject child in cell.Area.Children)
							{
								Add(child, html);
							}
						}
					}
					html.Append("</td>");
				}
				html.Append("</tr>\n");
			}
			html.Append("</table>\n");
		}

		private static string Css(ResolvedStyle style)
		{
			StringBuilder css = new StringBuilder();
			css.Append("font-family:'").Append(style.FontName).Append("';font-size:").Append(Number(style.FontSize)).Append("pt;");
			if (style.Bold)
			{
				css.Append("font-weight:bold;");
			}
			if (style.Underline)
			{
				css.Append("text-decoration:underline;");
			}
			css.Append("text-align:").Append(style.AlignHorz.ToString().ToLowerInvariant()).Append(';');
			css.Append("vertical-align:").Append(style.AlignVert == AlignVertEnum.Bottom ? "bottom" : "top").Append(';');
			css.Append("padding:").Append(Inches(style.PaddingTop)).Append(' ').Append(Inches(style.PaddingRight)).Append(' ')
				.Append(Inches(style.PaddingBottom)).Append(' ').Append(Inches(style.PaddingLeft)).Append(';');
			if (style.GridLines != null && style.GridLines.Width.Value > 0)
			{
				css.Append("border:").Append(Inches(style.GridLines.Width)).Append(' ')
					.Append(style.GridLines.DashStyle == System.Drawing.Drawing2D.DashStyle.Solid ? "solid" : "dashed")
					.Append(" #").Append((style.GridLines.Argb & 0xFFFFFF).ToString("X6")).Append(';');
			}
			if (style.BackColor != 0)
			{
				css.Append("background-color:#").Append((style.BackColor & 0xFFFFFF).ToString("X6")).Append(';');
			}
			return css.ToString();
		}

		private static string Inches(Unit unit)
		{
			return Number(unit.Value) + "in";
		}

		private static string Text(string text)
		{
			return WebUtility.HtmlEncode(text ?? "").Replace("\r\n", "\n").Replace("\n", "<br>");
		}

		private static string Number(double value)
		{
			return value.ToString("0.###", CultureInfo.InvariantCulture);
		}
	}
}
