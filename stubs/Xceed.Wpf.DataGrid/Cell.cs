// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.Cell, a content control that knows the
// column it stands in (found through the WPF column header or cell around it).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Xceed.Wpf.DataGrid
{
	public class Cell : ContentControl
	{
		public ColumnBase ParentColumn
		{
			get
			{
				for (DependencyObject node = this; node != null; node = VisualTreeHelper.GetParent(node))
				{
					DataGridColumn gridColumn = null;
					if (node is DataGridColumnHeader)
					{
						gridColumn = ((DataGridColumnHeader)node).Column;
					}
					else if (node is DataGridCell)
					{
						gridColumn = ((DataGridCell)node).Column;
					}
					if (gridColumn != null)
					{
						return (ColumnBase)gridColumn.GetValue(DataGridControl.XceedColumnProperty);
					}
				}
				return null;
			}
		}

		internal DataGridControl ParentGrid
		{
			get
			{
				DependencyObject node = this;
				while (node != null && !(node is DataGridControl))
				{
					node = VisualTreeHelper.GetParent(node);
				}
				return (DataGridControl)node;
			}
		}
	}
}
