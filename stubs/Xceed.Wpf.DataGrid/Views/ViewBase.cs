// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.Views.ViewBase, the grid's view. The
// stand-in grid has one plain view, so this holds no settings of its own.
using System.Windows;

namespace Xceed.Wpf.DataGrid.Views
{
	public class ViewBase : FrameworkContentElement
	{
	}
}
