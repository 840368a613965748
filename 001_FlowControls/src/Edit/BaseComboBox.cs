/*
 * Extends the combo box with a bindable IsRequiredField flag, stored as a dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Flow.Controls.Edit
{
	/// <summary>
	/// Summary description for BaseComboBox.
	/// </summary>
	public class BaseComboBox : ComboBox
	{
		public bool IsRequiredField
		{
			get => (bool)GetValue(IsRequiredFieldProperty);
			set => SetValue(IsRequiredFieldProperty, value);
		}

		/// <summary>
		/// Registered without metadata, so the flag defaults to false until it is set.
		/// </summary>
		public static readonly DependencyProperty IsRequiredFieldProperty =
				DependencyProperty.Register("IsRequiredField", typeof(bool), typeof(BaseComboBox));
	}
}
