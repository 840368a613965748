// Stand-in for ComponentOne Preview: C1.C1Preview.TableCols, the columns of a RenderTable by index.
using System.Collections.Generic;

namespace C1.C1Preview
{
	public class TableCols
	{
		private readonly List<TableCol> _cols = new List<TableCol>();

		internal TableCols()
		{
		}

		public TableCol this[int index]
		{
			get
			{
				while (_cols.Count <= index)
				{
					_cols.Add(new TableCol());
				}
				return _cols[index];
			}
		}

		internal int Count
		{
			get { return _cols.Count; }
		}
	}
}
