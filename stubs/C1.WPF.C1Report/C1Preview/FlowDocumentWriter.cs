// Part of the ComponentOne Preview stand-in (internal): a document as a WPF FlowDocument (text
// fields as paragraphs, tables as tables, lines as rules), laid out on pages of the document's
// size and margins for display (an in-memory XPS FixedDocumentSequence) and printing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace C1.C1Preview
{
	internal static class FlowDocumentWriter
	{
		private const double PixelsPerInch = 96;

		internal static FixedDocumentSequence ToFixedDocumentSequence(C1PrintDocument document, out object keepAlive)
		{
			FlowDocument flow = Build(document);
			MemoryStream stream = new MemoryStream();
			Package package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
			Uri uri = new Uri("pack://c1printdocument" + Guid.NewGuid().ToString("N") + ".xps");
			PackageStore.AddPackage(uri, package);
			XpsDocument xps = new XpsDocument(package, CompressionOption.NotCompressed, uri.AbsoluteUri);
			XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xps);
			writer.Write(((IDocumentPaginatorSource)flow).DocumentPaginator);
			keepAlive = xps;
			return xps.GetFixedDocumentSequence();
		}

		internal static bool Print(C1PrintDocument document)
		{
			PrintDialog dialog = new PrintDialog();
			if (dialog.ShowDialog() != true)
			{
				return false;
			}
			dialog.PrintDocument(((IDocumentPaginatorSource)Build(document)).DocumentPaginator, "Report");
			return true;
		}

		private static FlowDocument Build(C1PrintDocument document)
		{
			PageSettings settings = document.PageLayout.PageSettings;
			double left = settings.LeftMargin.Value * PixelsPerInch, top = settings.TopMargin.Value * PixelsPerInch;
			FlowDocument flow = new FlowDocument
			{
				PageWidth = settings.Width.Value * PixelsPerInch,
				PageHeight = settings.Height.Value * PixelsPerInch,
				PagePadding = new Thickness(left, top, left, top),
				FontFamily = new FontFamily("Tahoma"),
				FontSize = Points(9)
			};
			flow.ColumnWidth = flow.PageWidth;
			double width = flow.PageWidth - 2 * left;
			foreach (RenderObject o in document.Body.Children)
			{
				flow.Blocks.Add(ToBlock(o, width));
			}
			return flow;
		}

		private static Block ToBlock(RenderObject o, double width)
		{
			Block block;
			if (o is RenderField)
			{
				Paragraph paragraph = new Paragraph(new Run(((RenderField)o).Text ?? ""));
				ApplyText(paragraph, ResolvedStyle.Resolve(o.Style));
				block = paragraph;
			}
			else if (o is RenderLine)
			{
				block = new Paragraph { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0, 0, 0, 1), FontSize = 1, Margin = new Thickness(0, 2, 0, 2) };
			}
			else if (o is RenderTable)
			{
				block = ToTable((RenderTable)o, width);
			}
			else
			{
				Section section = new Section();
				foreach (RenderObject child in ((RenderArea)o).Children)
				{
					section.Blocks.Add(ToBlock(child, width));
				}
				block = section;
			}
			block.BreakPageBefore = o.BreakBefore;
			return block;
		}

		private static Table ToTable(RenderTable table, double width)
		{
			Table result = new Table { CellSpacing = 0 };
			double[] widths = TableGeometry.ColumnWidths(table, width, PixelsPerInch, t => t.Length * 7 + 8);
			foreach (double w in widths)
			{
				result.Columns.Add(new TableColumn { Width = new GridLength(Math.Max(1, w)) });
			}
			TableRowGroup group = new TableRowGroup();
			result.RowGroups.Add(group);
			HashSet<long> covered = new HashSet<long>();
			for (int r = 0; r < table.RowCount; r++)
			{
				System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
				group.Rows.Add(row);
				for (int c = 0; c < table.ColCount; c++)
				{
					if (covered.Contains(((long)r << 32) | (uint)c))
					{
						continue;
					}
					TableCell cell = table.Cells.Find(r, c);
					int rowSpan = cell == null ? 1 : cell.SpanRows;
					int colSpan = cell == null ? 1 : Math.Min(cell.SpanCols, table.ColCount - c);
					double cellWidth = 0;
					for (int i = 0; i < colSpan; i++)
					{
						cellWidth += widths[c + i];
						for (int j = 0; j < rowSpan; j++)
						{
							covered.Add(((long)(r + j) << 32) | (uint)(c + i));
						}
					}
					ResolvedStyle style = table.CellStyleAt(r, c);
					System.Windows.Documents.TableCell target = new System.Windows.Documents.TableCell { RowSpan = rowSpan, ColumnSpan = colSpan };
					target.Padding = new Thickness(style.PaddingLeft.Value * PixelsPerInch, style.PaddingTop.Value * PixelsPerInch,
						style.PaddingRight.Value * PixelsPerInch, style.PaddingBottom.Value * PixelsPerInch);
					if (style.GridLines != null && style.GridLines.Width.Value > 0)
					{
						target.BorderThickness = new Thickness(Math.Max(1, style.GridLines.Width.Value * PixelsPerInch));
						target.BorderBrush = new SolidColorBrush(ToColor(style.GridLines.Argb));
					}
					if (style.BackColor != 0)
					{
						target.Background = new SolidColorBrush(ToColor(style.BackColor));
					}
					if (cell != null && !string.IsNullOrEmpty(cell.Text))
					{
						Paragraph paragraph = new Paragraph(new Run(cell.Text));
						ApplyText(paragraph, style);
						target.Blocks.Add(paragraph);
					}
					if (cell != null && cell.HasArea)
					{
						foreach (RenderObject child in cell.Area.Children)
						{
							target.Blocks.Add(ToBlock(child, cellWidth));
						}
					}
					row.Cells.Add(target);
				}
			}
			return result;
		}

		private static void ApplyText(Paragraph paragraph, ResolvedStyle style)
		{
			paragraph.Margin = new Thickness(0);
			paragraph.FontFamily = new FontFamily(style.FontName);
			paragraph.FontSize = Points(style.FontSize);
			paragraph.FontWeight = style.Bold ? FontWeights.Bold : FontWeights.Normal;
			if (style.Underline)
			{
				paragraph.TextDecorations = TextDecorations.Underline;
			}
			paragraph.TextAlignment = style.AlignHorz == AlignHorzEnum.Right ? TextAlignment.Right
				: style.AlignHorz == AlignHorzEnum.Center ? TextAlignment.Center : TextAlignment.Left;
			if (style.BackColor != 0)
			{
				paragraph.Background = new SolidColorBrush(ToColor(style.BackColor));
			}
		}

		private static double Points(double points)
		{
			return points * PixelsPerInch / 72;
		}

		private static Color ToColor(uint argb)
		{
			return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
		}
	}
}
