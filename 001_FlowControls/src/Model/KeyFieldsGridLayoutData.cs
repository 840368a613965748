using System.Collections.ObjectModel;

namespace Flow.Controls.Model
{
	/// <summary>
	/// The fields of one column of a key fields grid.
	/// </summary>
	public class KeyFieldsGridLayoutData : ObservableCollection<EditableFieldData>
	{
	}
}
