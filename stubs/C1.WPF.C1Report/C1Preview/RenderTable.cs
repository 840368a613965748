// Stand-in for ComponentOne Preview: C1.C1Preview.RenderTable. Cells, rows and columns come into
// being when first used; the table has as many rows and columns as the highest ones used.
namespace C1.C1Preview
{
	public class RenderTable : RenderObject
	{
		public RenderTable()
		{
			CellStyle = new Style();
			Cells = new TableCells();
			Rows = new TableRows();
			Cols = new TableCols();
		}

		public TableSizingModeEnum ColumnSizingMode { get; set; }

		public Style CellStyle { get; private set; }

		public TableCells Cells { get; private set; }

		public TableRows Rows { get; private set; }

		public TableCols Cols { get; private set; }

		internal int RowCount
		{
			get { return System.Math.Max(Cells.RowCount, Rows.Count); }
		}

		internal int ColCount
		{
			get { return System.Math.Max(Cells.ColCount, Cols.Count); }
		}

		/// <summary>The settings of a cell: its own style, then its row's, column's, CellStyle, Style.</summary>
		internal ResolvedStyle CellStyleAt(int row, int col)
		{
			TableCell cell = Cells.Find(row, col);
			return ResolvedStyle.Resolve(
				cell == null ? null : cell.Style,
				row < Rows.Count ? Rows[row].Style : null,
				col < Cols.Count ? Cols[col].Style : null,
				CellStyle,
				Style);
		}
	}
}
