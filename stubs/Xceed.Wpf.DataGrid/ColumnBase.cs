// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.ColumnBase, over a WPF grid column.
// FieldName is the bound property's name.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
	public abstract class ColumnBase
	{
		internal ColumnBase(DataGridControl owner, DataGridColumn gridColumn)
		{
			Owner = owner;
			GridColumn = gridColumn;
		}

		internal DataGridControl Owner { get; private set; }

		internal DataGridColumn GridColumn { get; private set; }

		/// <summary>
		/// Read-only here, taken from SortMemberPath or else the header text; in Xceed, FieldName
		/// is a settable property.
		/// </summary>
		public string FieldName
		{
			get
			{
				if (!string.IsNullOrEmpty(GridColumn.SortMemberPath))
				{
					return GridColumn.SortMemberPath;
				}
				return GridColumn.Header == null ? null : GridColumn.Header.ToString();
			}
		}

		public bool ReadOnly
		{
			get { return GridColumn.IsReadOnly; }
			set { GridColumn.IsReadOnly = value; }
		}

		public bool Visible
		{
			get { return GridColumn.Visibility == Visibility.Visible; }
			set { GridColumn.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}
	}
}
