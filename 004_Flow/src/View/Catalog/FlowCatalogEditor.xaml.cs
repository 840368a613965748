/*
 * Hosts the catalog editing view and passes on what its child displays report as this control's
 * own public events, so the owner handles edits, deletes, saves, edit unlocking and duplication.
 * Each relay passes the child's sender and arguments on as they came, except duplication, which is
 * re-sent with this control as sender. The Save button state follows whether the catalog
 * description box holds any text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Controls.View.RecordDisplay;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using NLog;

namespace Flow.View.Catalog
{
	/// <summary>
	/// Interaction logic for FlowCatalogEditor.xaml
	/// </summary>
	public partial class FlowCatalogEditor : UserControl
	{
                /// <summary>
                /// One logger shared by every instance, named by NLog after this class.
                /// </summary>
                private static Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Registered with a default of false, so editing controls start off until the owner sets
		/// this.
		/// </summary>
		protected static DependencyProperty EditingControlsEnabledProperty = DependencyProperty.Register("EditingControlsEnabled", typeof(bool), typeof(FlowCatalogEditor), new PropertyMetadata(false));

		public bool EditingControlsEnabled
		{
			get
			{
				return (bool)this.GetValue(FlowCatalogEditor.EditingControlsEnabledProperty);
			}
			set
			{
				this.SetValue(FlowCatalogEditor.EditingControlsEnabledProperty, value);
			}
		}

		/// <summary>
		/// Each event starts with an empty handler, so raising it needs no null check even when
		/// nobody has subscribed.
		/// </summary>
		public event System.EventHandler<Flow.Lib.Helpers.EventArgs<ProductPackage>> EditItemInvoked = delegate {};
                public event System.EventHandler<Flow.Lib.Helpers.EventArgs<ProductPackage>> DeleteItemInvoked = delegate {};
                public event System.EventHandler<System.EventArgs> SaveChangesInvoked = delegate {};
                public event System.EventHandler<System.EventArgs> AllowCatalogEditingClicked = delegate {};
                public event System.EventHandler<Flow.Lib.Helpers.EventArgs<FlowCatalog>> DuplicateCatalogClicked = delegate {};

		public FlowCatalogEditor()
		{
			this.InitializeComponent();
		}

		private void ProductPackageRecordDisplay_EditItemInvoked(object sender, Flow.Lib.Helpers.EventArgs<ProductPackage> e)
		{
			this.EditItemInvoked(sender, e);
		}

		private void ProductCatalogItemDisplay_DeleteItemInvoked(object sender, Flow.Lib.Helpers.EventArgs<ProductPackage> e)
		{
			this.DeleteItemInvoked(sender, e);
		}

		private void CatalogOptionRecordDisplay_SaveChangesInvoked(object sender, System.EventArgs e)
		{
			this.SaveChangesInvoked(sender, e);
		}

		private void FlowCatalogDescriptionTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Any character counts, whitespace included: a single space gives length 1 and enables
			// Save, while an emptied box disables it again on the next key release.
			if (this.FlowCatalogDescriptionTextBox.Text.Length > 0)
				this.FlowCatalogEditButtonStrip.IsSaveEnabled = true;
			else
				this.FlowCatalogEditButtonStrip.IsSaveEnabled = false;
		}

		private void btnAllowEditing_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			logger.Info("Allow Editing button clicked");
			this.AllowCatalogEditingClicked(sender, e);
		}

		private void DuplicateCatalogButton_Click(object sender, Flow.Lib.Helpers.EventArgs<FlowCatalog> e)
		{
			this.DuplicateCatalogClicked(sender, e);
		}

		/// <summary>
		/// Builds new arguments around the same catalog and passes this control as sender, so
		/// DuplicateCatalogClicked subscribers see the editor rather than the inner control that
		/// fired.
		/// </summary>
		private void DuplicateCatalog_Click(object sender, Flow.Lib.Helpers.EventArgs<FlowCatalog> e)
		{
			this.DuplicateCatalogButton_Click(this, new Flow.Lib.Helpers.EventArgs<FlowCatalog>(e.Data));
		}

		private void btnBackupCatalogs_Click(object sender, System.Windows.RoutedEventArgs e)
		{

		}

		private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{

		}
	}
}
