using System.Windows;

namespace Flow.Controls.Edit
{
	/// <summary>
	/// Summary description for IntegerTextBox.
	/// </summary>
    public class IntegerTextBox : ConstrainedTextBox<int?>
	{
        public IntegerTextBox()
		{
            // Only digits pass, so negative numbers are not accepted.
            Constraint = @"^\d*$";
			ExcludeSpace = true;
		}
	}
}
