/*
 * Code-behind for a panel hosted in a dialog window; its two buttons end the dialog with
 * DialogResult true (confirm) or false (cancel).
 */
using System.Windows;
using System.Windows.Controls;

namespace Flow.Designer.View
{
    /// <summary>
    /// Interaction logic for NewLayoutPanel.xaml
    /// </summary>
    public partial class NewLayoutPanel : UserControl
    {
        public NewLayoutPanel()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and hands the value back
            // to the caller.
            var window = Window.GetWindow(this);
            window.DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            window.DialogResult = false;
        }
    }
}
