// Stand-in for AvalonDock 1.x: AvalonDock.ManagedContent, the base of DockableContent and
// DocumentContent. A tab of its pane whose header shows Title.
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
	public abstract class ManagedContent : TabItem
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title", typeof(string), typeof(ManagedContent),
			new PropertyMetadata(null, (d, e) => ((ManagedContent)d).Header = e.NewValue));

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		internal Pane ContainerPane
		{
			get { return ItemsControl.ItemsControlFromItemContainer(this) as Pane ?? Parent as Pane; }
		}
	}
}
