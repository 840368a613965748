// Stand-in for AvalonDock 1.x: AvalonDock.Pane, the base of DockablePane and DocumentPane.
// A plain tab control: each content is a tab whose header is its Title, and the selected tab's
// content is shown.
using System.Windows.Controls;

namespace AvalonDock
{
	public abstract class Pane : TabControl
	{
	}
}
