// Stand-in for AvalonDock 1.x: AvalonDock.DocumentPane, a pane of DocumentContent (see Pane); the
// selected document is the active one.
namespace AvalonDock
{
	public class DocumentPane : Pane
	{
	}
}
