// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.SortDirection.
namespace Xceed.Wpf.DataGrid
{
	public enum SortDirection
	{
		None,
		Ascending,
		Descending
	}
}
