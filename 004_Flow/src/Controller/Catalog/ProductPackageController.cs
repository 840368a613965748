/*
 * Connects a product package editor view to the master data context and runs the add, edit and
 * delete workflow for the product packages of the currently selected catalog. Main must run first:
 * it stores the controller and editor, binds the editor and its button strip to the master data
 * context, and subscribes every handler. Most of the work happens in the edit-state handler, which
 * picks its action from the strip's old state and then its new state. Depending on that pair, it
 * creates, commits, cancels or reverts items in the current catalog's package list, submits
 * changes, and puts the strip back to SelectingItems. The remaining handlers add or remove
 * products in the current package, open the a-la-carte dialog, log the delete buttons, and switch
 * to editing a package the user picks.
 */
using Flow.Controls.View.RecordDisplay;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Flow.Controller.Catalog {
    public class ProductPackageController {
        internal FlowController FlowController { get; set; }
        internal Flow.View.Catalog.ProductPackageEditor ProductPackageEditor { get; set; }
        internal string[] _backgroundPaths { get; set; }
        private FlowObservableCollection<FlowCatalog> FlowCatalogList { get; set; }
        /// <summary>
        /// Read again through the current catalog on every access, so it follows the catalog
        /// selection and is null when no catalog is current; handlers that use it without a null
        /// check assume a catalog is selected.
        /// </summary>
        private FlowObservableCollection<ProductPackage> ProductPackageList {
            get {
                if (FlowCatalogList.CurrentItem != null)
                    return FlowCatalogList.CurrentItem.ProductPackageList;
                return null;
            }
        }

        public ProductPackageController() { }

        /// <summary>
        /// Call once per editor: each call adds another set of subscriptions with +=, so a second
        /// call would make every handler run twice per event.
        /// </summary>
        public void Main(FlowController fc, Flow.View.Catalog.ProductPackageEditor ppe) {
            FlowController = fc;
            ProductPackageEditor = ppe;
            // Bindings inside the editor resolve against the master data context, while the strip
            // is given the master data context's package list rather than the current catalog's.
            ProductPackageEditor.DataContext = FlowController.ProjectController.FlowMasterDataContext;
            this.FlowCatalogList = FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList;

            // Package controls
            ProductPackageEditor.ProductPackageEditButtonStrip.SetSourceCollection(FlowController.ProjectController.FlowMasterDataContext.ProductPackageList);
            ProductPackageEditor.ProductPackageEditButtonStrip.EditStateChanged += new System.EventHandler<Flow.Controls.View.RecordDisplay.EditStateChangedEventArgs>(CollectionEditButtonStrip_EditStateChanged);
            ProductPackageEditor.ConfirmDeleteButton.Click += new System.Windows.RoutedEventHandler(ConfirmDeleteButton_Click);
            ProductPackageEditor.CancelDeleteButton.Click += new System.Windows.RoutedEventHandler(CancelDeleteButton_Click);
            ProductPackageEditor.ViewFlowCatalogsButton.Click += new System.Windows.RoutedEventHandler(ViewCatalogsButton_Click);            
            ProductPackageEditor.AddItemInvoked += new System.EventHandler<Flow.Lib.Helpers.EventArgs<NordaTiaProduct>>(ProductPackageEditor_AddItemInvoked);
            ProductPackageEditor.DeleteItemInvoked += new System.EventHandler<Flow.Lib.Helpers.EventArgs<NordaTiaProduct>>(ProductPackageEditor_DeleteItemInvoked);
            ProductPackageEditor.AddALaCarteInvoked += ProductPackageEditor_AddALaCarteInvoked;
            ProductPackageEditor.EditProductPackageInvoked += ProductPackageEditor_EditProductPackageInvoked;

            // Initial setup
            ProductPackageEditor.EditingControlsEnabled = false;
            // The editing controls start disabled and stay that way until the strip moves from
            // SelectingItems into AddingItem or EditingItem.
            ProductPackageEditor.EditingControlsDisabled = true;
        }

        /// <summary>
        /// Transitions not matched below do nothing. Setting the strip's EditState from inside this
        /// method is how each workflow is finished or sent back to an earlier state.
        /// </summary>
        private void CollectionEditButtonStrip_EditStateChanged(object sender, EditStateChangedEventArgs e) {
            switch (e.OldEditState) {
                case EditState.SelectingItems:
                    switch (e.NewEditState) {
                        case EditState.AddingItem:
                            // Adds a pending new item to the current catalog's list; a later
                            // Saving commits it and Cancelling discards it.
                            ProductPackageList.CreateNew();
                            ProductPackageEditor.EditingControlsEnabled = true;
                            ProductPackageEditor.EditingControlsDisabled = false;
                            ProductPackageEditor.PackageInfoFields.Visibility = Visibility.Visible;
                            ProductPackageEditor.ProductPackageDescTextBox.Focus();
                            // Save starts enabled only if the description box already holds text;
                            // an empty box gives Save disabled.
                            if (ProductPackageEditor.ProductPackageDescTextBox.Text.Length > 0) {
                                ProductPackageEditor.ProductPackageEditButtonStrip.IsSaveEnabled = true;
                            } else {
                                ProductPackageEditor.ProductPackageEditButtonStrip.IsSaveEnabled = false;
                            }
                            break;
                        case EditState.EditingItem:
                            ProductPackageEditor.EditingControlsEnabled = true;
                            ProductPackageEditor.EditingControlsDisabled = false;
                            ProductPackageEditor.PackageInfoFields.Visibility = Visibility.Visible;
                            ProductPackageEditor.ProductPackageDescTextBox.Focus();
                            if (ProductPackageEditor.ProductPackageDescTextBox.Text.Length > 0) {
                                ProductPackageEditor.ProductPackageEditButtonStrip.IsSaveEnabled = true;
                            } else {
                                ProductPackageEditor.ProductPackageEditButtonStrip.IsSaveEnabled = false;
                            }
                            break;
                        case EditState.DeletingItem:
                            // With no package selected there is nothing to delete, so the prompt
                            // is skipped and the strip is sent straight back to SelectingItems.
                            if (ProductPackageList.CurrentItem != null) {
                                ProductPackageEditor.DeleteConfirmationPrompt.Visibility = Visibility.Visible;
                            } else {
                                ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
                            }
                            break;
                    }
                    break;
                case EditState.AddingItem:
                    switch (e.NewEditState) {
                        case EditState.Saving:
                            // A null or empty description makes the method cancel the whole new
                            // item, discarding any Map already entered, rather than letting the
                            // user correct it.
                            if (ProductPackageList.NewItem.ProductPackageDesc == null || ProductPackageList.NewItem.ProductPackageDesc.Length < 1) {
                                new Flow.View.Dialogs.FlowMessageBox("Product Packages", "You Must fill in the Description field") { CancelButtonVisible = false }.ShowDialog();
                                ProductPackageList.CancelNew();
                                ProductPackageEditor.EditingControlsEnabled = false;
                                ProductPackageEditor.EditingControlsDisabled = true;
                                ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
                                return;
                            }
                            // An empty Map gets the same treatment as an empty description: the
                            // new item is dropped and the strip returns to selecting.
                            if (ProductPackageList.NewItem.Map == null || ProductPackageList.NewItem.Map.Length < 1) {
                                new Flow.View.Dialogs.FlowMessageBox("Product Packages", "You Must fill in the Map field") { CancelButtonVisible = false }.ShowDialog();
                                ProductPackageList.CancelNew();
                                ProductPackageEditor.EditingControlsEnabled = false;
                                ProductPackageEditor.EditingControlsDisabled = true;
                                ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
                                return;
                            }
                            //check for duplicate,
                            if (this.FlowController.ProjectController.FlowMasterDataContext.ProductPackages.Any(p => p.Map == ProductPackageList.NewItem.Map && p.FlowCatalogID == ProductPackageList.NewItem.FlowCatalogID)) {
                                new Flow.View.Dialogs.FlowMessageBox("Duplicate Map", "The Map value that you selected is already in use") { CancelButtonVisible = false }.ShowDialog();
                                ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.AddingItem;
                                return;
                            }

                            // The pending item is committed into the list before SubmitChanges
                            // writes the data context's changes.
                            ProductPackageList.CommitNew();

                            this.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

                            ProductPackageEditor.EditingControlsEnabled = false;
                            ProductPackageEditor.EditingControlsDisabled = true;
                            ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
                            ProductPackageEditor.PackageInfoFields.Visibility = Visibility.Collapsed;
                            // Reloads the catalog's package list so it shows the newly saved
                            // package.
                            this.FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.RefreshPackageList();
                            break;
                        case EditState.Cancelling:
                            // Discards the pending item created when AddingItem was entered.
                            ProductPackageList.CancelNew();
                            ProductPackageEditor.EditingControlsEnabled = false;
                            ProductPackageEditor.EditingControlsDisabled = true;
                            ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
                            ProductPackageEditor.PackageInfoFields.Visibility = Visibility.Collapsed;
                            break;
                    }
                    break;
                case EditState.EditingItem:
                    switch (e.NewEditState) {
                        case EditState.Saving:
                            // Edits skip the description, Map and duplicate checks that new items
                            // pass through; whatever the current item holds is submitted.
                            this.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                            ProductPackageEditor.EditingControlsEnabled = false;
                            ProductPackageEditor.EditingControlsDisabled = true;
                            ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
                            ProductPackageEditor.PackageInfoFields.Visibility = Visibility.Collapsed;
                            this.FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.RefreshPackageList();
                            break;
                        case EditState.Cancelling:
                            // Undoes the changes made to the current package since editing began.
                            ProductPackageList.RevertCurrent();
                            ProductPackageEditor.EditingControlsEnabled = false;
                            ProductPackageEditor.EditingControlsDisabled = true;
                            ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
                            ProductPackageEditor.PackageInfoFields.Visibility = Visibility.Collapsed;
                            break;
                    }
                    break;
                case EditState.DeletingItem:
                    // Any exit from DeletingItem hides the prompt and refreshes the list. Only
                    // Cancelling is sent back to SelectingItems here, because the confirm and
                    // cancel buttons set SelectingItems themselves.
                    ProductPackageEditor.DeleteConfirmationPrompt.Visibility = Visibility.Collapsed;
                    this.FlowController.ProjectController.FlowMasterDataContext.FlowCatalogList.CurrentItem.RefreshPackageList();
                    if (e.NewEditState == EditState.Cancelling)
                        ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
                    break;
            }
        }

        private void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e) {
            // Assumes a package is current, as the prompt is only shown when one is. Deletion goes
            // through the catalog, and then the strip returns to SelectingItems.
            logger.Info("Clicked Confirm Delete button: package='{0}'", ProductPackageList.CurrentItem.ProductPackageDesc);
            FlowCatalogList.CurrentItem.DeleteProductPackage(ProductPackageList.CurrentItem);
            ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
        }

        private void CancelDeleteButton_Click(object sender, RoutedEventArgs e) {
            // Nothing is deleted; only the strip's state changes, which leaves the DeletingItem
            // state.
            logger.Info("Clicked Cancel Delete button: package='{0}'", ProductPackageList.CurrentItem.ProductPackageDesc);
            ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.SelectingItems;
        }

        private void ViewCatalogsButton_Click(object sender, RoutedEventArgs e) {
            logger.Info("Clicked View Catalogs button");
            this.FlowController.Catalog();
        }

        /// <summary>
        /// Does nothing when no package is selected.
        /// </summary>
        private void ProductPackageEditor_AddItemInvoked(object sender, Lib.Helpers.EventArgs<NordaTiaProduct> e) {
            if (ProductPackageList.CurrentItem != null) {
                // An a-la-carte package holds at most one product: with 0 compositions the add
                // goes through, with 1 it is refused.
                if (ProductPackageList.CurrentItem.IsALaCarte && ProductPackageList.CurrentItem.ProductPackageCompositions.Count > 0) {
                    new Flow.View.Dialogs.FlowMessageBox("Can not add item", "You can't add another product to an a-la-carte item") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }
                // Any X packages accept no products added here at all.
                if (ProductPackageList.CurrentItem.IsAnyXPackage) {
                    new Flow.View.Dialogs.FlowMessageBox("Can not add item", "You can't add a product to an Any X Package") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }

                ProductPackageList.CurrentItem.AddItemToPackage(e.Data);
            }
        }

        /// <summary>
        /// Removal is ignored when no package is selected.
        /// </summary>
        private void ProductPackageEditor_DeleteItemInvoked(object sender, Lib.Helpers.EventArgs<NordaTiaProduct> e) {
            if (ProductPackageList.CurrentItem != null) {
                ProductPackageList.CurrentItem.RemoveItemFromPackage(e.Data);
            }
        }

        /// <summary>
        /// Requires a current catalog, since FlowCatalogList.CurrentItem is used without a null
        /// check.
        /// </summary>
        private void ProductPackageEditor_AddALaCarteInvoked(object sender, Lib.Helpers.EventArgs<NordaTiaProduct> e) {
            // The dialog's starting price is 8.0 unless the catalog already has an a-la-carte
            // package. In that case the first one found supplies the price, for example 12.50 if
            // that is its price.
            decimal default_price = 8.0m;

            if (FlowCatalogList.CurrentItem.ProductPackages.Any(p => p.IsALaCarte)) {
                default_price = FlowCatalogList.CurrentItem.ProductPackages.First(p => p.IsALaCarte).Price;
            }

            Flow.View.Dialogs.CreateALaCarteProduct win = new Flow.View.Dialogs.CreateALaCarteProduct(e.Data, default_price, this.FlowController.ProjectController.FlowMasterDataContext);
            win.ShowDialog();
        }

        private void ProductPackageEditor_EditProductPackageInvoked(object sender, Lib.Helpers.EventArgs<ProductPackage> e) {
            // If the strip is in the middle of an add, edit or delete, it is first set to
            // Cancelling. This discards the pending work through the state handler before the
            // selection moves.
            if (ProductPackageEditor.ProductPackageEditButtonStrip.EditState == EditState.AddingItem || ProductPackageEditor.ProductPackageEditButtonStrip.EditState == EditState.EditingItem || ProductPackageEditor.ProductPackageEditButtonStrip.EditState == EditState.DeletingItem) {
                ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.Cancelling;
            }
            // The clicked package becomes current before EditingItem is set, so the editor's
            // fields show that package once editing starts.
            ProductPackageList.MoveCurrentTo(e.Data);
            ProductPackageEditor.ProductPackageEditButtonStrip.EditState = EditState.EditingItem;
        }

        /// <summary>
        /// Shared by all instances; each log call records the button click and, where there is one,
        /// the description of the current package.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
