// Stand-in for ComponentOne Preview: C1.C1Preview.TableRows, the rows of a RenderTable by index.
using System.Collections.Generic;

namespace C1.C1Preview
{
	public class TableRows
	{
		private readonly List<TableRow> _rows = new List<TableRow>();

		internal TableRows()
		{
		}

		public TableRow this[int index]
		{
			get
			{
				while (_rows.Count <= index)
				{
					_rows.Add(new TableRow());
				}
				return _rows[index];
			}
		}

		internal int Count
		{
			get { return _rows.Count; }
		}
	}
}
