// Stand-in for ComponentOne Preview: C1.C1Preview.TableCells, the cells of a RenderTable by row and
// column.
using System.Collections.Generic;

namespace C1.C1Preview
{
	public class TableCells
	{
		private readonly Dictionary<long, TableCell> _cells = new Dictionary<long, TableCell>();

		internal TableCells()
		{
		}

		public TableCell this[int row, int col]
		{
			get
			{
				TableCell cell = Find(row, col);
				if (cell == null)
				{
					cell = new TableCell();
					_cells.Add(Key(row, col), cell);
					RowCount = System.Math.Max(RowCount, row + 1);
					ColCount = System.Math.Max(ColCount, col + 1);
				}
				return cell;
			}
		}

		internal int RowCount { get; private set; }

		internal int ColCount { get; private set; }

		internal TableCell Find(int row, int col)
		{
			TableCell cell;
			return _cells.TryGetValue(Key(row, col), out cell) ? cell : null;
		}

		private static long Key(int row, int col)
		{
			return ((long)row << 32) | (uint)col;
		}
	}
}
