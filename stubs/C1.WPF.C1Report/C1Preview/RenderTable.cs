// Stand-in for ComponentOne Preview: C1.C1Preview.RenderTable, a table of cells; cells, rows and
// columns come into being when first used.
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

		public Unit Width { get; set; }

		public TableSizingModeEnum ColumnSizingMode { get; set; }

		public Style CellStyle { get; private set; }

		public TableCells Cells { get; private set; }

		public TableRows Rows { get; private set; }

		public TableCols Cols { get; private set; }
	}
}
