/*
 * Code-behind for the group properties panel; it only loads its XAML layout and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace Flow.Designer.View.Properties
{
	/// <summary>
	/// Interaction logic for GroupPropertiesPanel.xaml
	/// </summary>
	public partial class GroupPropertiesPanel : System.Windows.Controls.UserControl
	{
		public GroupPropertiesPanel()
		{
			InitializeComponent();
		}
	}
}
