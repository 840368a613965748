using System.Windows.Controls;

namespace Flow.View.Catalog
{
	/// <summary>
	/// The Catalog screen: the studio (Flow) catalog editor and the lab catalog panel as two
	/// documents. FlowCatalogController wires both.
	/// </summary>
	public partial class CatalogDockPanel : UserControl
	{
		public CatalogDockPanel()
		{
			this.InitializeComponent();
		}
	}
}
