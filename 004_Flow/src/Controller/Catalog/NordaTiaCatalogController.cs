/*
 * Connects a catalog panel's buttons to actions on the project's shared master data context, which
 * the panel also uses for its bindings. Main must run before any click, since every handler reads
 * the controller and panel references it stores. Clearing takes two steps: one button shows a
 * confirm panel, and either cancel or confirm hides it again, with confirm clearing the catalogs
 * first.
 */
using Flow.View.Catalog;
using System.Windows;

namespace Flow.Controller.Catalog {
    public class NordaTiaCatalogController {
        internal FlowController FlowController { get; set; }
        internal NordaTiaCatalogPanel NordaTiaCatalogPanel { get; set; }

        public NordaTiaCatalogController() {

        }

		/// <summary>
		/// Call this once per panel; each call attaches the handlers again, so a second call would
		/// make each click run twice.
		/// </summary>
		public void Main(FlowController flowController, NordaTiaCatalogPanel iqcp) {

			FlowController = flowController;
			NordaTiaCatalogPanel = iqcp;

			NordaTiaCatalogPanel.DataContext = FlowController.ProjectController.FlowMasterDataContext;
			NordaTiaCatalogPanel.RetrieveNordaTiaCatalogListButton.Click += new RoutedEventHandler(RetrieveNordaTiaCatalogListButton_Click);
			NordaTiaCatalogPanel.ImportNordaTiaCatalogsButton.Click += new RoutedEventHandler(ImportNordaTiaCatalogsButton_Click);
			NordaTiaCatalogPanel.ClearCatalogsButton.Click += new RoutedEventHandler(ClearCatalogsButton_Click);
			NordaTiaCatalogPanel.CancelClearCatalogsButton.Click += new RoutedEventHandler(CancelClearCatalogsButton_Click);
			NordaTiaCatalogPanel.ConfirmClearCatalogsButton.Click += new RoutedEventHandler(ConfirmClearCatalogsButton_Click);
		}

		private void RetrieveNordaTiaCatalogListButton_Click(object sender, RoutedEventArgs e) {
		}

		private void ImportNordaTiaCatalogsButton_Click(object sender, RoutedEventArgs e) {
			FlowController.ProjectController.FlowMasterDataContext.ImportMarkedRemoteNordaTiaCatalogs(null, null);
			// Runs after the import so the current catalog's product list is rebuilt from the
			// imported data.
			FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.RefreshProductList();
			FlowController.Catalog();
		}

		private void ClearCatalogsButton_Click(object sender, RoutedEventArgs e) {
			NordaTiaCatalogPanel.ClearCatalogsConfirmPanelVisibility = Visibility.Visible;
		}

		private void CancelClearCatalogsButton_Click(object sender, RoutedEventArgs e) {
			NordaTiaCatalogPanel.ClearCatalogsConfirmPanelVisibility = Visibility.Collapsed;
		}

		private void ConfirmClearCatalogsButton_Click(object sender, RoutedEventArgs e) {
			FlowController.ProjectController.FlowMasterDataContext.ClearCatalogs();
			// The confirm panel is hidden only after the clear call returns.
			NordaTiaCatalogPanel.ClearCatalogsConfirmPanelVisibility = Visibility.Collapsed;
		}
	}
}
