// Part of the ComponentOne Preview stand-in (internal): column widths of a RenderTable for the
// writers, in the writer's own units (characters or pixels).
using System;
using System.Linq;

namespace C1.C1Preview
{
	internal static class TableGeometry
	{
		/// <summary>
		/// Columns with a set width keep it; the others share the table's width equally (a percent
		/// of the available width, or a fixed width), or for an auto-width table all get the widest
		/// natural width among them. The whole is scaled down to fit the available width.
		/// </summary>
		internal static double[] ColumnWidths(RenderTable table, double available, double unitsPerInch, Func<string, double> natural)
		{
			int count = table.ColCount;
			double[] widths = new double[count];
			bool[] isSet = new bool[count];
			double setSum = 0;
			for (int c = 0; c < count; c++)
			{
				if (c < table.Cols.Count && !table.Cols[c].Width.IsAuto)
				{
					widths[c] = table.Cols[c].Width.Value * unitsPerInch;
					isSet[c] = true;
					setSum += widths[c];
				}
			}
			int free = isSet.Count(s => !s);
			if (free > 0)
			{
				double share;
				if (table.Width.IsPercent)
				{
					share = Math.Max(0, available * table.Width.Value / 100 - setSum) / free;
				}
				else if (!table.Width.IsAuto)
				{
					share = Math.Max(0, table.Width.Value * unitsPerInch - setSum) / free;
				}
				else
				{
					double widest = 0;
					for (int r = 0; r < table.RowCount; r++)
					{
						for (int c = 0; c < count; c++)
						{
							TableCell cell = table.Cells.Find(r, c);
							if (!isSet[c] && cell != null)
							{
								widest = Math.Max(widest, natural(cell.Text ?? "") + (cell.HasArea ? available / count : 0));
							}
						}
					}
					share = Math.Min(widest, Math.Max(0, available - setSum) / free);
				}
				for (int c = 0; c < count; c++)
				{
					if (!isSet[c])
					{
						widths[c] = share;
					}
				}
			}
			double sum = widths.Sum();
			if (sum > available && sum > 0)
			{
				for (int c = 0; c < count; c++)
				{
					widths[c] = widths[c] * available / sum;
				}
			}
			return widths;
		}
	}
}
