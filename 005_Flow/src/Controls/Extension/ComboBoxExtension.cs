using System.Windows;
using System.Windows.Controls;

namespace Flow.Controls.Extension
{
    public static class ComboBoxExtension
    {
        /// <summary>
        /// The Tag of the selected item as text; null when nothing is selected or the item has no
        /// Tag (the "Custom" entry).
        /// </summary>
        public static string GetTagString(this ComboBox comboBox)
        {
            FrameworkElement selected = comboBox.SelectedItem as FrameworkElement;
            if (selected == null || selected.Tag == null)
                return null;
            return selected.Tag.ToString();
        }
    }
}
