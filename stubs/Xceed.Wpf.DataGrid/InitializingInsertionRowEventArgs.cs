// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.InitializingInsertionRowEventArgs,
// raised when the grid's new-item row starts a new item.
using System;

namespace Xceed.Wpf.DataGrid
{
	public class InitializingInsertionRowEventArgs : EventArgs
	{
		internal InitializingInsertionRowEventArgs()
		{
		}
	}
}
