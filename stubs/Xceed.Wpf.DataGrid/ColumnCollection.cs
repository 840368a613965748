// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.ColumnCollection, the columns of a
// DataGridControl, kept in step with the underlying WPF grid's columns.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
	public class ColumnCollection : ObservableCollection<ColumnBase>
	{
		private readonly DataGridControl _owner;
		private bool _synchronizing;

		internal ColumnCollection(DataGridControl owner)
		{
			_owner = owner;
		}

		/// <summary>The column with this field name, or null.</summary>
		public ColumnBase this[string fieldName]
		{
			get { return this.FirstOrDefault(c => c.FieldName == fieldName); }
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			if (!_synchronizing)
			{
				_owner.ClearGridColumns();
			}
		}

		internal void Synchronize(IList<DataGridColumn> gridColumns)
		{
			_synchronizing = true;
			try
			{
				Clear();
				foreach (DataGridColumn gridColumn in gridColumns)
				{
					ColumnBase column = (ColumnBase)gridColumn.GetValue(DataGridControl.XceedColumnProperty);
					if (column == null)
					{
						column = new Column(_owner, gridColumn);
						gridColumn.SetValue(DataGridControl.XceedColumnProperty, column);
					}
					Add(column);
				}
			}
			finally
			{
				_synchronizing = false;
			}
		}
	}
}
