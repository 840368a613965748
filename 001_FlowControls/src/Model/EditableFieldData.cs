using System.ComponentModel;

namespace Flow.Controls.Model
{
	/// <summary>
	/// One field shown in a key fields grid; IsEditing switches its display between reading and
	/// editing.
	/// </summary>
	public class EditableFieldData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		private bool _isEditing;
		public bool IsEditing
		{
			get { return _isEditing; }
			set
			{
				_isEditing = value;
				PropertyChanged(this, new PropertyChangedEventArgs("IsEditing"));
			}
		}
	}
}
