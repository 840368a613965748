/*
 * Code-behind for a catalog settings panel that holds two visibility flags, one for each
 * confirmation prompt, and a button that toggles editing of the server URI text box. Both flags
 * start collapsed until something sets them.
 */
using System.Windows;
using System.Windows.Controls;
using Flow.Controls.View.RecordDisplay;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.View.Catalog
{
	/// <summary>
	/// Interaction logic for NordaTiaCatalogPanel.xaml
	/// </summary>
	public partial class NordaTiaCatalogPanel : UserControl
	{
		// Flag to indicate whether ClearCatalogs confirmation prompt is displayed
		//-------------------------------------------------------
		protected static DependencyProperty ClearCatalogsConfirmPanelVisibilityProperty = DependencyProperty.Register("ClearCatalogsConfirmPanelVisibility", typeof(Visibility), typeof(NordaTiaCatalogPanel), new PropertyMetadata
		(
			 Visibility.Collapsed
		));
		/// <summary>
		/// Typed wrapper over the registered property; values go through the dependency property
		/// system, so bindings and styles see each change.
		/// </summary>
		public Visibility ClearCatalogsConfirmPanelVisibility
		{
			get
			{
				return (Visibility)this.GetValue(ClearCatalogsConfirmPanelVisibilityProperty);
			}
			set
			{
				this.SetValue(ClearCatalogsConfirmPanelVisibilityProperty, value);
			}
		}

		// Flag to indicate whether DeleteUnusedProducts confirmation prompt is displayed
		//-------------------------------------------------------
		protected static DependencyProperty DeleteUnusedProductsConfirmPanelVisibilityProperty = DependencyProperty.Register("DeleteUnusedProductsConfirmPanelVisibility", typeof(Visibility), typeof(NordaTiaCatalogPanel), new PropertyMetadata
		(
			 Visibility.Collapsed
		));
		/// <summary>
		/// Same pattern as the ClearCatalogs flag, kept separately so each prompt can be shown or
		/// hidden on its own.
		/// </summary>
		public Visibility DeleteUnusedProductsConfirmPanelVisibility
		{
			get
			{
				return (Visibility)this.GetValue(DeleteUnusedProductsConfirmPanelVisibilityProperty);
			}
			set
			{
				this.SetValue(DeleteUnusedProductsConfirmPanelVisibilityProperty, value);
			}
		}

		public NordaTiaCatalogPanel()
		{
			this.InitializeComponent();
		}

		private void SetNordaTiaCatalogServerUriButton_Click(object sender, RoutedEventArgs e)
		{
			// Each click flips the box between editable and locked, so the same button both starts
			// and ends editing.
			NordaTiaCatalogServerUriTextBox.IsEnabled = !NordaTiaCatalogServerUriTextBox.IsEnabled;
			// Focus and SelectAll let the user type over the whole URI right after unlocking; on
			// the locking click WPF will not focus the now disabled box.
			NordaTiaCatalogServerUriTextBox.Focus();
			NordaTiaCatalogServerUriTextBox.SelectAll();
		}
	}
}
