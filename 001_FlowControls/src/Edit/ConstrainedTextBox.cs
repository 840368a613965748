using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Flow.Controls.Edit
{
	/// <summary>
	/// defines a vector by which a constraint regular expression may be
	/// applied either as an inclusion or exclusion vector.
	/// </summary>
	public enum ConstraintVector
	{
		/// <summary>
		/// Any constraint that is covered by the Inclusion vector signifies
		/// a character, "which when entered, will remain in the text box."
		/// This implies that any other character type will not be entered as
		/// text.
		/// </summary>
		Inclusion,

		/// <summary>
		/// Any constraint covered by the Exclusion vector signifies a character
		/// "which when entered, will be excluded from the textbox."
		/// Any characters not covered by the constraint will be added to the text
		/// definition of the text box.
		/// </summary>
		Exclusion
	}

	/// <summary>
	/// Summary description for ConstrainedTextBox<T>.
	/// </summary>
    public class ConstrainedTextBox<T> : BaseTextBox
	{
		private string _constraint;
		private Regex _constraintRegex;
		private ConstraintVector _constraintVector;
		private T _typedValue;

		#region Properties associated with the iheritors
		protected string Constraint
		{
			set
			{
				_constraint = value;
				SetConstraintRegex();
			}
			get
			{
				return _constraint;
			}
		}

		protected ConstraintVector ConstraintVector
		{
			set
			{
				_constraintVector = value;
				SetConstraintRegex();
			}
			get
			{
				return _constraintVector;
			}
		}

		protected bool ExcludeSpace
		{
			get;
			set;
		}

		public T TypedValue
		{
			set
			{
				_typedValue = value;
			}
			get
			{
				return _typedValue;
			}
		}

		#endregion
        /// <summary>
        /// The constructor sets no constraint, so _constraintRegex stays null until a derived class
        /// assigns Constraint or ConstraintVector.
        /// </summary>
        public ConstrainedTextBox()
		{}

		/// <summary>
		/// Space is handled here because the space bar does not always arrive through OnTextInput.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Space && ExcludeSpace) {
				e.Handled = true;
			}

			base.OnPreviewKeyDown(e);
		}

		#region Overwritten Property Events
		/// <summary>
		/// The regex is tested against the text as it would be after the input replaces the current
		/// selection, not against the typed character alone.
		/// </summary>
		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			System.Windows.Controls.TextBox textBox = e.Source as System.Windows.Controls.TextBox;
			// Removing the selection before inserting keeps overwriting a highlighted range from
			// being judged on both the old and new text.
			string input = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
								.Insert(textBox.SelectionStart, e.Text);
			bool isMatch = _constraintRegex.IsMatch(input);
			// Exclusion blocks the input when any listed character matches; Inclusion blocks it
			// when the whole would-be text fails the pattern.
			if (_constraintVector == ConstraintVector.Exclusion ? isMatch : !isMatch)
			{
				e.Handled = true;
			}

			base.OnTextInput (e);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Setting either Constraint or ConstraintVector rebuilds the regex, so the two may be
		/// assigned in any order.
		/// </summary>
		private void SetConstraintRegex()
		{
			string constraint = "";

			// if the vector is => ConstraintVector.Exclusion
			// then the regex is created with the denotation of
			// [CONSTRAINT], which matches any single character
			// addressed by the constraint; such characters are
			// kept out of the text box.
			// 
			// else if the vector is => ConstraintVector.Inclusion
			// then CONSTRAINT is the pattern the whole text must
			// match for an entered character to remain within the
			// text box.
			if (_constraintVector == ConstraintVector.Exclusion)
			{
				// Exclusion wraps the constraint in a character class, so it must be a list of
				// characters valid inside brackets, with escapes as needed.
				constraint = "[" + _constraint + "]";
			}
			else
			{
				constraint = _constraint;
			}

			// set the regular expression representing
			// the constraint that is taken place
			// upon the text box.
			_constraintRegex = new Regex(constraint);
		}
		#endregion
	}
}
