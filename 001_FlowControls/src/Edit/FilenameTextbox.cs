using System.Windows;

namespace Flow.Controls.Edit
{
	/// <summary>
	/// Text box that keeps out characters which are not allowed in file names.
	/// </summary>
    public class FilenameTextbox : ConstrainedTextBox<string>
	{
        static FilenameTextbox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilenameTextbox), new FrameworkPropertyMetadata(typeof(FilenameTextbox)));
        }
        public FilenameTextbox()
		{
			Constraint = @"<>:\""/\\|\?\*\{\}\^";
			// This list is read as a character class, so each character inside it is blocked.
			ConstraintVector = ConstraintVector.Exclusion;
		}
	}
}
