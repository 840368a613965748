// Stand-in for Xceed.Wpf.Controls: Xceed.Wpf.Controls.DatePicker, the WPF DatePicker under the
// Xceed name (SelectedDate is its DateTime? dependency property, two-way by default).
namespace Xceed.Wpf.Controls
{
	public class DatePicker : System.Windows.Controls.DatePicker
	{
	}
}
