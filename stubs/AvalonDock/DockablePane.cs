// Stand-in for AvalonDock 1.x: AvalonDock.DockablePane, a pane of DockableContent (see Pane).
namespace AvalonDock
{
	public class DockablePane : Pane
	{
	}
}
