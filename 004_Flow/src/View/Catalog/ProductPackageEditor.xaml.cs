/*
 * Code-behind for a product package editor that re-raises add, delete, add-à-la-carte and
 * package-edit requests from its record displays as its own events for the owner to handle. It
 * keeps the Save button of its button strip enabled only while both the description and map text
 * boxes hold text. This check runs again after each key release in the description, map and sort
 * boxes. Two separate bool properties carry the enabled and disabled editing states.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Controls.View.RecordDisplay;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.View.Catalog
{
	/// <summary>
	/// Interaction logic for ProductPackageEditor.xaml
	/// </summary>
	public partial class ProductPackageEditor : UserControl
	{
		/// <summary>
		/// No metadata is given, so both properties default to false, the default of bool; they are
		/// independent, so setting one leaves the other unchanged.
		/// </summary>
		protected static DependencyProperty EditingControlsEnabledProperty = DependencyProperty.Register("EditingControlsEnabled", typeof(bool), typeof(ProductPackageEditor));
		protected static DependencyProperty EditingControlsDisabledProperty = DependencyProperty.Register("EditingControlsDisabled", typeof(bool), typeof(ProductPackageEditor));

		public bool EditingControlsEnabled
		{
			get
			{
				return (bool)this.GetValue(ProductPackageEditor.EditingControlsEnabledProperty);
			}
			set
			{
				this.SetValue(ProductPackageEditor.EditingControlsEnabledProperty, value);
			}
		}

		public bool EditingControlsDisabled
		{
			get
			{
				return (bool)this.GetValue(ProductPackageEditor.EditingControlsDisabledProperty);
			}
			set
			{
				this.SetValue(ProductPackageEditor.EditingControlsDisabledProperty, value);
			}
		}

		/// <summary>
		/// Initialised with empty handlers so the relays below can raise them without checking for
		/// subscribers.
		/// </summary>
		public event System.EventHandler<Flow.Lib.Helpers.EventArgs<NordaTiaProduct>> AddItemInvoked = delegate {};
                public event System.EventHandler<Flow.Lib.Helpers.EventArgs<NordaTiaProduct>> DeleteItemInvoked = delegate {};
                public event System.EventHandler<Flow.Lib.Helpers.EventArgs<NordaTiaProduct>> AddALaCarteInvoked = delegate {};
                public event System.EventHandler<Flow.Lib.Helpers.EventArgs<ProductPackage>> EditProductPackageInvoked = delegate {};

		public ProductPackageEditor()
		{
			this.InitializeComponent();

			// Attaches a handler for the Validation.Error routed event raised on the description
			// box.
			Validation.AddErrorHandler(ProductPackageDescTextBox , ProductPackageDescTextBox_ErrorHandler);
		}

		private void NordaTiaProductRecordDisplay_AddItemInvoked(object sender, Flow.Lib.Helpers.EventArgs<NordaTiaProduct> e)
		{
			this.AddItemInvoked(sender, e);
		}

		private void NordaTiaProductRecordDisplay_AddALaCarteInvoked(object sender, Flow.Lib.Helpers.EventArgs<NordaTiaProduct> e)
		{
			this.AddALaCarteInvoked(sender, e);
		}

		private void NordaTiaProductRecordDisplay_DeleteItemInvoked(object sender, Flow.Lib.Helpers.EventArgs<NordaTiaProduct> e)
		{
			DeleteItemInvoked(sender, e);
		}

		private void ProductPackageRecordDisplay_EditItemInvoked(object sender, Flow.Lib.Helpers.EventArgs<ProductPackage> e)
		{
			// A package edit from the record display is published under a different name,
			// EditProductPackageInvoked.
			this.EditProductPackageInvoked(sender, e);
		}

		private void ProductPackageRecordDisplay_DeleteItemInvoked(object sender, Flow.Lib.Helpers.EventArgs<ProductPackage> e)
		{
			
		}

		private void ProductPackageRecordDisplay_Click(object sender, Flow.Lib.Helpers.EventArgs<ProductPackage> e)
		{
			
		}

		protected void ProductPackageDescTextBox_ErrorHandler(object sender, ValidationErrorEventArgs e)
		{
			
		}
		/// <summary>
		/// Both fields must be non-empty: description "A" with an empty map leaves Save disabled,
		/// and typing one character into the map then enables it.
		/// </summary>
		private void RefreshSaveEnabled()
		{
			if (this.ProductPackageDescTextBox.Text.Length > 0 && this.ProductPackageMapTextBox.Text.Length > 0)
				this.ProductPackageEditButtonStrip.IsSaveEnabled = true;
			else
				this.ProductPackageEditButtonStrip.IsSaveEnabled = false;
		}

		private void ProductPackageDescTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			RefreshSaveEnabled();
		}

		private void ProductPackageMapTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			RefreshSaveEnabled();
		}

		private void _this_GotFocus(object sender, RoutedEventArgs e)
		{

		}

		private void ProductPackageSortTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// The sort box is not part of the check, but a key release here still recomputes Save
			// from the description and map boxes.
			RefreshSaveEnabled();
		}
	}
}
