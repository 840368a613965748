// Stand-in for AvalonDock 1.x: AvalonDock.DockableContent (see ManagedContent); DockingManager.Show
// and Hide toggle it.
namespace AvalonDock
{
	public class DockableContent : ManagedContent
	{
	}
}
