/*
 * Dialog that turns an existing NordaTiaProduct into a new a-la-carte ProductPackage in the
 * current catalog. The constructor fills in the name, price and map from the product and the given
 * price, and binds the window to a fresh, unsaved ProductPackage. Save checks the three fields and
 * makes sure the map is not already used in the current catalog. It then inserts and submits the
 * package, adds the product to it in a second submit, and refreshes the catalog's package list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Flow.Schema.LinqModel.DataContext;
using NLog;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateALaCarteProduct.xaml
    /// </summary>
    public partial class CreateALaCarteProduct : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The source product, which is added to the new package only after the package itself has
        /// been submitted.
        /// </summary>
        public NordaTiaProduct Product { get; set; }
        public FlowMasterDataContext FlowMasterDataContext { get; set; }
        public ProductPackage NewProductPackage { get; set; }

        /// <summary>
        /// The price is shown with decimal.ToString, which uses the current culture, so it parses
        /// back with the Decimal.TryParse in Save under the same culture.
        /// </summary>
        public CreateALaCarteProduct(NordaTiaProduct product, decimal price, FlowMasterDataContext fmdc)
        {
            InitializeComponent();
            this.Product = product;
            this.txtName.Text = product.Label;
            this.txtPrice.Text = price.ToString();
            this.txtMap.Text = product.Map;
            this.FlowMasterDataContext = fmdc;
            // The package stays detached until Save passes every check, so Cancel closes without
            // inserting anything.
            this.NewProductPackage = new ProductPackage();
            this.DataContext = NewProductPackage;
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if(String.IsNullOrEmpty(this.txtName.Text))
            {
                new FlowMessageBox("Missing Value", "You must specify a Name for this product") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            decimal priceInput;
            // Rejects an empty or non-numeric price such as "12x", so the Decimal.Parse further
            // down always gets text that parses.
            if (String.IsNullOrEmpty(this.txtPrice.Text) || !Decimal.TryParse(this.txtPrice.Text, out priceInput))
            {
                new FlowMessageBox("Missing Value", "You must specify a Price for this product") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            if (String.IsNullOrEmpty(this.txtMap.Text))
            {
                new FlowMessageBox("Missing Value", "You must specify a Map for this product") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            // A map only has to be unique within the current catalog, so the same map under
            // another FlowCatalogID passes this check.
            if(this.FlowMasterDataContext.ProductPackages.Any(p => p.Map == this.txtMap.Text && p.FlowCatalogID == this.FlowMasterDataContext.FlowCatalogList.CurrentItem.FlowCatalogID))
            {
                new FlowMessageBox("Missing Value", "The Map value that you selected is already in use") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            this.NewProductPackage.ProductPackageDesc = this.txtName.Text;
            this.NewProductPackage.Price = Decimal.Parse(this.txtPrice.Text);
            this.NewProductPackage.Map = this.txtMap.Text;
            this.NewProductPackage.IsALaCarte = true;
            this.NewProductPackage.FlowCatalogID = this.FlowMasterDataContext.FlowCatalogList.CurrentItem.FlowCatalogID;
            this.NewProductPackage.FlowCatalog = this.FlowMasterDataContext.FlowCatalogList.CurrentItem;
            // The package is inserted and submitted before AddItemToPackage runs, so it already
            // exists in the store at that point. A second SubmitChanges then saves the added item.
            this.FlowMasterDataContext.ProductPackages.InsertOnSubmit(this.NewProductPackage);
            this.FlowMasterDataContext.SubmitChanges();
            this.NewProductPackage.AddItemToPackage(this.Product); 
            this.FlowMasterDataContext.SubmitChanges();
            // Refreshes the current catalog's packages so they include the new entry; setting
            // DialogResult afterwards closes the dialog with true.
            this.FlowMasterDataContext.FlowCatalogList.CurrentItem.RefreshPackageList();
            
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void chkShowInGallery_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chkShowInGallery_Unchecked(object sender, RoutedEventArgs e)
        {

        }
    }
}
