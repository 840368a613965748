// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.Column. Its sort state is read from the
// sort descriptions of the grid's items view.
using System.ComponentModel;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
	public class Column : ColumnBase
	{
		internal Column(DataGridControl owner, DataGridColumn gridColumn)
			: base(owner, gridColumn)
		{
		}

		public SortDirection SortDirection
		{
			get
			{
				int index = SortIndex;
				if (index < 0)
				{
					return SortDirection.None;
				}
				return Owner.Items.SortDescriptions[index].Direction == ListSortDirection.Ascending
					? SortDirection.Ascending
					: SortDirection.Descending;
			}
		}

		/// <summary>Position of this column in the sort, or -1 when it is not sorted.</summary>
		public int SortIndex
		{
			get
			{
				SortDescriptionCollection sorts = Owner.Items.SortDescriptions;
				for (int i = 0; i < sorts.Count; i++)
				{
					if (sorts[i].PropertyName == FieldName)
					{
						return i;
					}
				}
				return -1;
			}
		}
	}
}
