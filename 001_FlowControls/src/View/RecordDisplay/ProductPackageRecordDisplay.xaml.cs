/*
 * Edits one ProductPackage taken from DataContext: its compositions, the layout and
 * rip-destination choice for each composition, and its gallery, any-X and digital-download
 * settings. Most edits write to the package or to a ProductPackageComposition and then save at
 * once by calling SubmitChanges on the catalog's FlowMasterDataContext. The add, edit, delete and
 * add-to-all actions are not done here; they are raised as events carrying the package, and a
 * parent carries them out. The show buttons toggle each composition's ExpandLayouts and
 * ExpandRipDest flags, and these are cleared again after a choice or when the mouse leaves a
 * popup. CheckForMissingProducts turns the package name red whenever the package reports that it
 * has no products.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Flow.Controls.View.Dialogs;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.RecordDisplay
{
    public partial class ProductPackageRecordDisplay : UserControl
    {
        #region Dependency Properties ///////////////////////////////////////////////////////////
        /// <summary>
        /// Supplies the project's group images. AddOrderPackageToAllButton_Click reads this, so it
        /// must be set before that button is used.
        /// </summary>
        protected static readonly DependencyProperty FlowProjectDataContextProperty =
                DependencyProperty.Register("FlowProjectDataContext", typeof(FlowProjectDataContext), typeof(ProductPackageRecordDisplay));

        public FlowProjectDataContext FlowProjectDataContext
        {
            get { return (FlowProjectDataContext)GetValue(FlowProjectDataContextProperty); }
            set { SetValue(FlowProjectDataContextProperty, value); }
        }

        /// <summary>
        /// Defaults to CatalogAssignment when the host does not set it.
        /// </summary>
        protected static readonly DependencyProperty DisplayContextProperty =
                DependencyProperty.Register("DisplayContext", typeof(ProductCatalogItemDisplayContext), typeof(ProductPackageRecordDisplay),
                    new PropertyMetadata(ProductCatalogItemDisplayContext.CatalogAssignment));

        public ProductCatalogItemDisplayContext DisplayContext
        {
            get { return (ProductCatalogItemDisplayContext)GetValue(DisplayContextProperty); }
            set { SetValue(DisplayContextProperty, value); }
        }

        /// <summary>
        /// Starts Collapsed. The add-to-all button shows the image-type choice panel, and the
        /// confirm and cancel buttons collapse it again.
        /// </summary>
        protected static readonly DependencyProperty AddToAllConfirmPanelVisibilityProperty =
                DependencyProperty.Register("AddToAllConfirmPanelVisibility", typeof(Visibility), typeof(ProductPackageRecordDisplay),
                new PropertyMetadata(Visibility.Collapsed));
        public Visibility AddToAllConfirmPanelVisibility
        {
            get { return (Visibility)GetValue(AddToAllConfirmPanelVisibilityProperty); }
            set { SetValue(AddToAllConfirmPanelVisibilityProperty, value); }
        }

        #endregion

        #region Public Properties ///////////////////////////////////////////////////////////////
        public ProductPackage AssignedProductPackage
        {
            get
            {
                return (DataContext as ProductPackage);
            }
        }
        #endregion

        #region Event Handlers //////////////////////////////////////////////////////////////////
        /// <summary>
        /// Every event gets an empty default delegate, so it can be raised with no null check.
        /// </summary>
        public event EventHandler<EventArgs<ProductPackage>> AddOrderPackageInvoked = delegate { };

        /// <summary>
        /// The pair holds the package and the image type to use, which is "Group" or "Primary".
        /// </summary>
        public event EventHandler<EventArgs<KeyValuePair<ProductPackage, string>>> AddOrderPackageToAllInvoked = delegate { };
        public event EventHandler<EventArgs<ProductPackage>> EditItemInvoked = delegate { };
        public event EventHandler<EventArgs<ProductPackage>> DeleteItemInvoked = delegate { };
        #endregion

        #region Constructor /////////////////////////////////////////////////////////////////////

        public ProductPackageRecordDisplay()
        {
            this.InitializeComponent();
            // These options are added after InitializeComponent, because the combo box does not
            // exist before then.
            cmbDigitalDownload.Items.Add("None");
            cmbDigitalDownload.Items.Add("400px");
            cmbDigitalDownload.Items.Add("800px");
            cmbDigitalDownload.Items.Add("1200px");

            // Does nothing while DataContext is still null. The Loaded handler runs the check
            // again.
            CheckForMissingProducts();
        }
        private void ProductPackageCompositionList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CheckForMissingProducts();
        }

        #endregion

        #region Methods /////////////////////////////////////////////////////////////////////////

        #endregion

        #region Button Events ////////////////////////////////////////////////////////////////////
        private void AddOrderPackageButton_Click(object sender, RoutedEventArgs e)
        {
            AddOrderPackageInvoked(this, new EventArgs<ProductPackage>(AssignedProductPackage));
        }
        private void AddOrderPackageToAllButton_Click(object sender, RoutedEventArgs e)
        {
            // If the project has any group images, the user must first choose between group and
            // primary images. With none, the package goes straight to primary images.
            if (FlowProjectDataContext.GroupImages.Count() > 0)
            {
                AddToAllConfirmPanelVisibility = Visibility.Visible;
            }
            else
            {
                AssignPackageToAll("Primary");
            }
        }
        private void EditItemButton_Click(object sender, RoutedEventArgs e)
        {
            // The package is selected before the event is raised, so handlers see it as the
            // current selection.
            AssignedProductPackage.Select();
            EditItemInvoked(this, new EventArgs<ProductPackage>(AssignedProductPackage));
        }
        private void DeleteItemButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteItemInvoked(this, new EventArgs<ProductPackage>(AssignedProductPackage));
        }
        private void AddProductButton_Click(object sender, RoutedEventArgs e)
        {
            ProductPackageComposition pncThis = (sender as Button).CommandParameter as ProductPackageComposition;
            // Applies the type's ++ operator. The result is stored only in this local, so any
            // lasting change comes from what the operator does to the instance.
            ++pncThis;
        }
        private void DeleteProductButton_Click(object sender, RoutedEventArgs e)
        {
            ProductPackageComposition pncThis = (sender as Button).CommandParameter as ProductPackageComposition;
            --pncThis;
            // After the decrement, a quantity of zero removes the composition from the package
            // instead of keeping an empty entry.
            if (pncThis.Quantity == 0)
            {
                AssignedProductPackage.DeleteComposition(pncThis);
            }
        }
        #endregion


        private void ControlButton_Click(object sender, RoutedEventArgs e)
        {
            // This is a type test, so it also covers the null case when DataContext is not a
            // ProductPackage.
            if (AssignedProductPackage is ProductPackage)
                AssignedProductPackage.Select();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 below fires this handler again, and this guard ends that
            // second call.
            if ((sender as ListBox).SelectedIndex < 0)  //loading, return
                return;
            ProductPackage ppThis = (DataContext as ProductPackage);
            ListBox cmbLayout = (sender as ListBox);
            ProductPackageComposition pncThis = cmbLayout.DataContext as ProductPackageComposition;
            // "None" clears the layout to an empty string, saves, and closes the layout choice.
            if (cmbLayout.SelectedItem.ToString() == "None")
            {
                pncThis.Layout = "";
                pncThis.UpdateDisplayLabel();
                ppThis.FlowCatalog.FlowMasterDataContext.SubmitChanges();
                pncThis.ExpandLayouts = false;
                return;
            }
            // A divider line is not a real choice. The selection is reset and the popup stays
            // open.
            if (cmbLayout.SelectedItem.ToString().StartsWith("-----")) //Divider line
            {
                cmbLayout.SelectedIndex = -1;   //set back to no choice
                pncThis.UpdateDisplayLabel();
                pncThis.ExpandLayouts = true;
                return;
            }

            // ".." moves TemplayoutFolder up to its parent directory and reloads the layouts. The
            // popup stays open so the user can keep browsing.
            if (cmbLayout.SelectedItem.ToString().StartsWith(".."))//return to previous folder
            {
                ppThis.FlowCatalog.FlowMasterDataContext.TemplayoutFolder = new System.IO.DirectoryInfo(ppThis.FlowCatalog.FlowMasterDataContext.TemplayoutFolder).Parent.FullName;
                ppThis.FlowCatalog.FlowMasterDataContext.UpdateLayouts();
                cmbLayout.SelectedIndex = -1;   //set back to no choice
                pncThis.UpdateDisplayLabel();
                pncThis.ExpandLayouts = true;
                return;
            }

            // Folder entries are bracketed. Trim strips every leading and trailing bracket, so
            // "[Sports]" becomes "Sports", which is then combined onto the current folder.
            if (cmbLayout.SelectedItem.ToString().StartsWith("["))      //folder name
            {
                ppThis.FlowCatalog.FlowMasterDataContext.TemplayoutFolder =
                    System.IO.Path.Combine(ppThis.FlowCatalog.FlowMasterDataContext.TemplayoutFolder,
                    cmbLayout.SelectedItem.ToString().Trim(new char[] { '[', ']' }));
                ppThis.FlowCatalog.FlowMasterDataContext.UpdateLayouts();
                cmbLayout.SelectedIndex = -1;   //set back to no choice
                pncThis.UpdateDisplayLabel();
                pncThis.ExpandLayouts = true;
                return;
            }

            //Normal Layout selection
            pncThis.Layout = cmbLayout.SelectedItem.ToString();

            pncThis.UpdateDisplayLabel();
            ppThis.FlowCatalog.FlowMasterDataContext.SubmitChanges();
            pncThis.ExpandLayouts = false;
        }


        private void chkShowInGallery_Checked(object sender, RoutedEventArgs e)
        {
            ProductPackage ppThis = (DataContext as ProductPackage);
            // This handler guards against a missing data context before saving.
            if (ppThis.FlowCatalog.FlowMasterDataContext != null)
            {
                ppThis.FlowCatalog.FlowMasterDataContext.SubmitChanges();
            }
        }

        private void chkShowInGallery_Unchecked(object sender, RoutedEventArgs e)
        {
            ProductPackage ppThis = (DataContext as ProductPackage);
            ppThis.FlowCatalog.FlowMasterDataContext.SubmitChanges();
        }

        /// <summary>
        /// Saves the new choice only when both the catalog and its data context are present. The
        /// message label is refreshed either way.
        /// </summary>
        private void cmbDigitalDownload_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProductPackage ppThis = (DataContext as ProductPackage);
            if (ppThis.FlowCatalog != null)
            {
                if (ppThis.FlowCatalog.FlowMasterDataContext != null)
                {
                    ppThis.FlowCatalog.FlowMasterDataContext.SubmitChanges();
                }
            }
            // UpdateLayout forces the label to re-measure right away with the new text.
            lblDigitalDownloadMessage.Content = ppThis.DigitalDownloadMessage;
            lblDigitalDownloadMessage.UpdateLayout();
        }

        private void uxLoadbtn_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Toggles the layout choice for the composition behind this button. The choice is closed
        /// again after a selection or when the mouse leaves the popup.
        /// </summary>
        private void btnShowPopup_Click(object sender, RoutedEventArgs e)
        {
            ProductPackageComposition pnThis = ((sender as Button).DataContext as ProductPackageComposition);
            if (pnThis.ExpandLayouts)
                pnThis.ExpandLayouts = false;
            else
                pnThis.ExpandLayouts = true;
        }

        private void btnCancelPopup_Click(object sender, RoutedEventArgs e)
        {
            ((sender as Button).DataContext as ProductPackageComposition).ExpandLayouts = false;
        }

        /// <summary>
        /// Moves keyboard focus into the popup's lstLayouts list as soon as the popup opens.
        /// </summary>
        private void layoutPopup_Opened(object sender, EventArgs e)
        {
            ListBox lb = (ListBox)((sender as Popup).Child as Grid).FindName("lstLayouts");
            lb.Focus();

        }

        private void layoutPopup_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Leaving the popup with the mouse counts as cancelling the choice.
        /// </summary>
        private void layoutPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as Popup).DataContext as ProductPackageComposition).ExpandLayouts = false;
        }

        private void chkIsAnyXPackage_Checked(object sender, RoutedEventArgs e)
        {
            ProductPackage ppThis = (DataContext as ProductPackage);
            // When the package already has compositions, the any-X mode is turned off and
            // MaxProductsAllowed is set to 0 before the save.
            if (ppThis.ProductPackageCompositions.Count > 0)
            {
                ppThis.IsAnyXPackage = false;
                ppThis.MaxProductsAllowed = 0;
            }
            if (ppThis.FlowCatalog.FlowMasterDataContext != null)
            {
                ppThis.FlowCatalog.FlowMasterDataContext.SubmitChanges();
            }
        }

        private void chkIsAnyXPackage_Unchecked(object sender, RoutedEventArgs e)
        {
            ProductPackage ppThis = (DataContext as ProductPackage);
            if (ppThis.FlowCatalog.FlowMasterDataContext != null)
            {
                ppThis.FlowCatalog.FlowMasterDataContext.SubmitChanges();
            }
        }

        /// <summary>
        /// Works like the layout toggle above, but on ExpandRipDest.
        /// </summary>
        private void btnShowRipDestPopup_Click(object sender, RoutedEventArgs e)
        {
            ProductPackageComposition pnThis = ((sender as Button).DataContext as ProductPackageComposition);
            if (pnThis.ExpandRipDest)
                pnThis.ExpandRipDest = false;
            else
                pnThis.ExpandRipDest = true;
        }

        /// <summary>
        /// Moves keyboard focus into the popup's lstRipDests list.
        /// </summary>
        private void RipDest_Opened(object sender, EventArgs e)
        {
            ListBox lb = (ListBox)((sender as Popup).Child as Grid).FindName("lstRipDests");
            lb.Focus();
        }

        private void RipDest_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        private void RipDestPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as Popup).DataContext as ProductPackageComposition).ExpandRipDest = false;
        }

        /// <summary>
        /// Unlike the layout list, every entry here is a valid destination. The selection is stored
        /// as written, saved, and the popup is closed.
        /// </summary>
        private void ComboBoxRipDest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox).SelectedIndex < 0)  //loading, return
                return;
            ProductPackage ppThis = (DataContext as ProductPackage);
            ListBox cmbRipDest = (sender as ListBox);
            ProductPackageComposition pncThis = cmbRipDest.DataContext as ProductPackageComposition;

            pncThis.RipDest = cmbRipDest.SelectedItem.ToString();

            pncThis.UpdateDisplayLabel();
            ppThis.FlowCatalog.FlowMasterDataContext.SubmitChanges();
            pncThis.ExpandRipDest = false;
        }

        private void ControlButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Runs the red-name check once the DataContext is available. It then subscribes to the
        /// composition list so that adding or deleting a composition runs the check again.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            CheckForMissingProducts();

            //This seems to be the only time I have access to see if the compositions changed,
            //this ensures that when a Composition is deleted, it will recheck for missing prdocts
            if (this.DataContext != null)
            {
                ((ObservableCollection<ProductPackageComposition>)(this.DataContext as ProductPackage).ProductPackageCompositionList).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ProductPackageCompositionList_CollectionChanged);
            }


        }

        /// <summary>
        /// Marks the name red only when the package reports HasNoProducts as true; otherwise it
        /// clears the background. With a null DataContext it leaves the background unchanged.
        /// </summary>
        public void CheckForMissingProducts()
        {
            if (this.DataContext != null)
            {
                ProductPackage ppc = (this.DataContext as ProductPackage);
                if (ppc != null && ppc.HasNoProducts == true)
                {
                    ProductPackageName.Background = System.Windows.Media.Brushes.Red;
                }
                else
                {
                    ProductPackageName.Background = null;
                }
            }

        }

        /// <summary>
        /// Runs the check again when a bound value is pushed back to its source, so edits made in
        /// the composition controls update the red marker.
        /// </summary>
        private void ctlppc_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            CheckForMissingProducts();
        }


        /// <summary>
        /// Raises the event only when the dialog returns true. Cancelling or closing the dialog
        /// does nothing.
        /// </summary>
        private void AssignPackageToAll(string PackageImageType)
        {
            string strMessage = "\n"
                + "You are about to add this Package to all Subjects that have already been asigned an image." + "\n"
                + "\n"
                + " This is an irreversible operation!";

            FlowMessageDialog dialog = new FlowMessageDialog("Confirm Bulk Package Add", strMessage);
            dialog.buttonOkay.Content = "Confirm";
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                AddOrderPackageToAllInvoked(this, new EventArgs<KeyValuePair<ProductPackage, string>>(new KeyValuePair<ProductPackage, string>(AssignedProductPackage, PackageImageType)));
            }



        }

        /// <summary>
        /// Collapses the choice panel first. The group radio button alone decides the image type,
        /// and primary is used in every other case.
        /// </summary>
        private void ConfirmAddToAllButton_Click(object sender, RoutedEventArgs e)
        {
            AddToAllConfirmPanelVisibility = Visibility.Collapsed;
            var Group = rdoUseGroupImage.IsChecked.Value;
            var Primary = rdoUsePrimaryImage.IsChecked.Value;
            if (Group == true)
            {
                AssignPackageToAll("Group");
            }
            else
            {
                AssignPackageToAll("Primary");
            }

        }
        private void CancelAddToAllButton_Click(object sender, RoutedEventArgs e)
        {
            AddToAllConfirmPanelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clicking anywhere on the record selects the package, the same as the control button.
        /// </summary>
        private void grdAll_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (AssignedProductPackage is ProductPackage)
                AssignedProductPackage.Select();
        }
    }
}
