// Stand-in for ComponentOne Preview: C1.C1Preview.TableCols, the columns of a RenderTable by index.
using System.Collections.Generic;

namespace C1.C1Preview
{
	public class TableCols
	{
		private readonly Dictionary<int, TableCol> _cols = new Dictionary<int, TableCol>();

		internal TableCols()
		{
		}

		public TableCol this[int index]
		{
			get
			{
				TableCol col;
				if (!_cols.TryGetValue(index, out col))
				{
					col = new TableCol();
					_cols.Add(index, col);
				}
				return col;
			}
		}
	}
}
