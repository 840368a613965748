using System.Windows.Controls;

namespace Flow.Controls.Edit
{
	/// <summary>
	/// Common base of the program's text boxes; the constrained boxes build their input rules on it.
	/// </summary>
	public class BaseTextBox : TextBox
	{
	}
}
