// Stand-in for Xceed DataGrid for WPF: Xceed.Wpf.DataGrid.DataGridCollectionView, a plain WPF
// collection view (current item, sorting, filtering) over the source list.
using System.Collections;
using System.Linq;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
	public class DataGridCollectionView : ListCollectionView
	{
		public DataGridCollectionView(IEnumerable collection)
			: base(collection as IList ?? collection.Cast<object>().ToList())
		{
		}
	}
}
