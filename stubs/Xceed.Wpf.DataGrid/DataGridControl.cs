// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.DataGridControl.
// A plain WPF DataGrid that generates its columns from the items. Columns gives them as Xceed
// columns looked up by field name; the column headers are ColumnManagerCells, so a Style for that
// type (mouse handlers) applies to them. The grid does not sort on a header click itself (the
// program sorts through its own handlers); a column's SortDirection and SortIndex read the sort
// descriptions of the items' view. ReadOnly maps to IsReadOnly; InitializingInsertionRow is raised
// when the new-item row starts a new item.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
	public class DataGridControl : System.Windows.Controls.DataGrid
	{
		public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(
			"ReadOnly", typeof(bool), typeof(DataGridControl),
			new PropertyMetadata(false, (d, e) => ((DataGridControl)d).IsReadOnly = (bool)e.NewValue));

		public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
			"View", typeof(Views.ViewBase), typeof(DataGridControl), new PropertyMetadata(null));

		internal static readonly DependencyProperty XceedColumnProperty = DependencyProperty.RegisterAttached(
			"XceedColumn", typeof(ColumnBase), typeof(DataGridControl), new PropertyMetadata(null));

		private readonly ColumnCollection _columns;

		public DataGridControl()
		{
			_columns = new ColumnCollection(this);
			View = new Views.ViewBase();
			AutoGenerateColumns = true;
			CanUserSortColumns = false;
			base.Columns.CollectionChanged += OnGridColumnsChanged;

			FrameworkElementFactory cell = new FrameworkElementFactory(typeof(ColumnManagerCell));
			cell.SetBinding(ContentControl.ContentProperty, new Binding());
			Style headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
			headerStyle.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, new DataTemplate { VisualTree = cell }));
			ColumnHeaderStyle = headerStyle;
		}

		public event EventHandler<InitializingInsertionRowEventArgs> InitializingInsertionRow;

		public bool ReadOnly
		{
			get { return (bool)GetValue(ReadOnlyProperty); }
			set { SetValue(ReadOnlyProperty, value); }
		}

		public Views.ViewBase View
		{
			get { return (Views.ViewBase)GetValue(ViewProperty); }
			set { SetValue(ViewProperty, value); }
		}

		/// <summary>The grid's columns, one Column per generated or added grid column.</summary>
		public new ColumnCollection Columns
		{
			get { return _columns; }
		}

		/// <summary>Scrolls the item into view; false when there is no item.</summary>
		public bool BringItemIntoView(object item)
		{
			if (item == null)
			{
				return false;
			}
			ScrollIntoView(item);
			return true;
		}

		/// <summary>Prints the grid as it is shown, after the print dialog.</summary>
		public void Print()
		{
			PrintDialog dialog = new PrintDialog();
			if (dialog.ShowDialog() == true)
			{
				dialog.PrintVisual(this, "Data grid");
			}
		}

		protected override void OnInitializingNewItem(InitializingNewItemEventArgs e)
		{
			base.OnInitializingNewItem(e);
			EventHandler<InitializingInsertionRowEventArgs> handler = InitializingInsertionRow;
			if (handler != null)
			{
				handler(this, new InitializingInsertionRowEventArgs());
			}
		}

		internal void ClearGridColumns()
		{
			base.Columns.Clear();
		}

		internal bool IsDraggingColumn { get; private set; }

		protected override void OnColumnHeaderDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			IsDraggingColumn = true;
			base.OnColumnHeaderDragStarted(e);
		}

		protected override void OnColumnHeaderDragCompleted(System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			base.OnColumnHeaderDragCompleted(e);
			IsDraggingColumn = false;
		}

		private void OnGridColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			_columns.Synchronize(base.Columns);
		}
	}
}
