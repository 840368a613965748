// Stand-in for AvalonDock 1.x: AvalonDock.DocumentContent (see ManagedContent). The active
// document is the one selected in its DocumentPane.
namespace AvalonDock
{
	public class DocumentContent : ManagedContent
	{
		/// <summary>True while this document is the selected one of its pane.</summary>
		public bool IsActiveDocument
		{
			get { return IsSelected; }
		}

		/// <summary>Selects this document in its pane.</summary>
		public void SetAsActive()
		{
			IsSelected = true;
		}
	}
}
