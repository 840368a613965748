using System.Windows.Input;
using Flow.Controls.View.RecordDisplay;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Project.Base;

namespace Flow.View.Project
{
	/// <summary>
	/// Lists the studio (Flow) catalogs; a double click opens the catalog on the Catalog screen.
	/// </summary>
	public partial class ViewFlowCatalogsPanel : ProjectPanelBase
	{
		public ViewFlowCatalogsPanel()
		{
			InitializeComponent();
		}

		protected override void OnSetFlowController()
		{
			DataContext = FlowMasterDataContext.FlowCatalogList;
		}

		private void FlowCatalogRecordDisplay_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			FlowCatalog flowCatalog = (sender as FlowCatalogRecordDisplay).DataContext as FlowCatalog;
			FlowMasterDataContext.FlowCatalogList.CurrentItem = flowCatalog;
			FlowController.Catalog();
		}
	}
}
