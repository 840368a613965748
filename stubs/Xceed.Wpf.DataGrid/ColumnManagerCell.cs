// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.ColumnManagerCell, the cell shown in
// each column header of a DataGridControl.
namespace Xceed.Wpf.DataGrid
{
	public class ColumnManagerCell : Cell
	{
		/// <summary>True while a column header of the grid is being dragged to a new place.</summary>
		public bool IsBeingDragged
		{
			get
			{
				DataGridControl grid = ParentGrid;
				return grid != null && grid.IsDraggingColumn;
			}
		}
	}
}
