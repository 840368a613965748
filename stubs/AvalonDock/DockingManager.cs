// Stand-in for AvalonDock 1.x: AvalonDock.DockingManager.
// A plain content control that holds the root ResizingPanel. There is no docking, floating or
// dragging: Show/Hide toggle a content's visibility, and SaveLayout/RestoreLayout write and read a
// small XML file with the visibility and selected tab of every pane and content below the manager.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace AvalonDock
{
	public class DockingManager : ContentControl
	{
		/// <summary>Makes the content visible again, with its pane, and selects it.</summary>
		public void Show(DockableContent content)
		{
			content.Visibility = Visibility.Visible;
			Pane pane = content.ContainerPane;
			if (pane != null)
			{
				pane.Visibility = Visibility.Visible;
				pane.SelectedItem = content;
			}
		}

		/// <summary>Collapses the content; its pane collapses too once it shows no content.</summary>
		public void Hide(DockableContent content)
		{
			content.Visibility = Visibility.Collapsed;
			Pane pane = content.ContainerPane;
			if (pane != null && !pane.Items.OfType<UIElement>().Any(c => c.Visibility == Visibility.Visible))
			{
				pane.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Writes the panels, panes and contents below this manager, each with its name and
		/// visibility (panes also with their selected index).
		/// </summary>
		public void SaveLayout(string path)
		{
			XElement root = new XElement("DockingManager");
			if (Content is DependencyObject)
			{
				WriteElement(root, (DependencyObject)Content);
			}
			new XDocument(root).Save(path);
		}

		/// <summary>
		/// Reads a file written by SaveLayout and applies the saved visibility and selection to the
		/// elements of the same name; names not found below this manager are skipped.
		/// </summary>
		public void RestoreLayout(string path)
		{
			XDocument doc = XDocument.Load(path);
			Dictionary<string, FrameworkElement> byName = new Dictionary<string, FrameworkElement>();
			CollectNamed(this, byName);
			foreach (XElement e in doc.Root.Descendants())
			{
				string name = (string)e.Attribute("Name");
				FrameworkElement element;
				if (string.IsNullOrEmpty(name) || !byName.TryGetValue(name, out element))
				{
					continue;
				}
				string visibility = (string)e.Attribute("Visibility");
				if (visibility != null)
				{
					element.Visibility = (Visibility)System.Enum.Parse(typeof(Visibility), visibility);
				}
				string selectedIndex = (string)e.Attribute("SelectedIndex");
				if (selectedIndex != null && element is Pane)
				{
					int index = int.Parse(selectedIndex);
					if (index < ((Pane)element).Items.Count)
					{
						((Pane)element).SelectedIndex = index;
					}
				}
			}
		}

		private static void WriteElement(XElement parent, DependencyObject node)
		{
			FrameworkElement element = node as FrameworkElement;
			XElement child = parent;
			if (element is ResizingPanel || element is Pane || element is ManagedContent)
			{
				child = new XElement(element.GetType().Name,
					new XAttribute("Name", element.Name ?? ""),
					new XAttribute("Visibility", element.Visibility.ToString()));
				if (element is Pane)
				{
					child.Add(new XAttribute("SelectedIndex", ((Pane)element).SelectedIndex));
				}
				parent.Add(child);
				if (element is ManagedContent)
				{
					return;
				}
			}
			foreach (object o in LogicalTreeHelper.GetChildren(node))
			{
				if (o is DependencyObject)
				{
					WriteElement(child, (DependencyObject)o);
				}
			}
		}

		private static void CollectNamed(DependencyObject node, Dictionary<string, FrameworkElement> byName)
		{
			foreach (object o in LogicalTreeHelper.GetChildren(node))
			{
				FrameworkElement element = o as FrameworkElement;
				if (element != null && !string.IsNullOrEmpty(element.Name) && !byName.ContainsKey(element.Name))
				{
					byName.Add(element.Name, element);
				}
				if (o is DependencyObject)
				{
					CollectNamed((DependencyObject)o, byName);
				}
			}
		}
	}
}
