using System.Windows;
using System.Windows.Controls;

namespace Flow.Controls.Extension
{
	public static class ComboBoxExtension
	{
		/// <summary>
		/// The Tag of the selected item as text; null when nothing is selected or the item has no
		/// Tag, as for an item that stands for custom text.
		/// </summary>
		public static string GetTagString(this ComboBox comboBox)
		{
			FrameworkElement item = comboBox.SelectedItem as FrameworkElement;
			if (item == null || item.Tag == null)
				return null;

			return item.Tag.ToString();
		}
	}
}
