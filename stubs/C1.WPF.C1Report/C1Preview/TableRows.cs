// Stand-in for ComponentOne Preview: C1.C1Preview.TableRows, the rows of a RenderTable by index.
using System.Collections.Generic;

namespace C1.C1Preview
{
	public class TableRows
	{
		private readonly Dictionary<int, TableRow> _rows = new Dictionary<int, TableRow>();

		internal TableRows()
		{
		}

		public TableRow this[int index]
		{
			get
			{
				TableRow row;
				if (!_rows.TryGetValue(index, out row))
				{
					row = new TableRow();
					_rows.Add(index, row);
				}
				return row;
			}
		}
	}
}
