// Stand-in for ComponentOne Preview: C1.C1Preview.TableCells, the cells of a RenderTable by row and
// column.
using System.Collections.Generic;

namespace C1.C1Preview
{
	public class TableCells
	{
		private readonly Dictionary<KeyValuePair<int, int>, TableCell> _cells = new Dictionary<KeyValuePair<int, int>, TableCell>();

		internal TableCells()
		{
		}

		public TableCell this[int row, int col]
		{
			get
			{
				KeyValuePair<int, int> key = new KeyValuePair<int, int>(row, col);
				TableCell cell;
				if (!_cells.TryGetValue(key, out cell))
				{
					cell = new TableCell();
					_cells.Add(key, cell);
				}
				return cell;
			}
		}
	}
}
