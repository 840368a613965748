/*
 * Builds control_ProductPackage rows from ProductPackage objects by copying each column value. The
 * project-based constructor also creates one Control_ProductPackageComposition per source
 * composition and queues it on the project's data context. Nothing reaches the database until that
 * context submits its changes.
 */
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="control_ProductPackage")]
    public partial class Control_ProductPackage : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// PackageProducts and SKU carry no ColumnAttribute, so LINQ to SQL neither loads nor saves
        /// them.
        /// </summary>
        public List<PackageProduct> PackageProducts { get; set; }
        public string SKU { get; set; }

        #region Constructors

        public Control_ProductPackage(ProductPackage productPackage, FlowProject flowProject)
            : this()
        {
            this.ProductPackageGuid = productPackage.ProductPackageGuid;
            this.ProductPackageDesc = productPackage.ProductPackageDesc;
            this.ProductPackageTitle = productPackage.ProductPackageTitle;
            this.ProductPackageCode = productPackage.ProductPackageCode;
            this.Price = productPackage.Price;
            this.Cost = productPackage.Cost;
            this.Taxed = productPackage.Taxed;
            this.Special = productPackage.Special;
            this.Map = productPackage.Map;
            this.ShowInOnlinePricesheet = productPackage.ShowInOnlinePricesheet;
            this.DigitalDownload = productPackage.DigitalDownload;
            this.IsAnyXPackage = productPackage.IsAnyXPackage;
            this.IsALaCarte = productPackage.IsALaCarte;
            this.MaxProductsAllowed = productPackage.MaxProductsAllowed;
            this.ImageURL = productPackage.ImageURL;
            this.SortOrder = productPackage.SortOrder;

            // An empty composition list leaves the package with no queued composition rows.
            foreach (ProductPackageComposition ppComp in productPackage.ProductPackageCompositionList)
            {
                Control_ProductPackageComposition composition = new Control_ProductPackageComposition();
                composition.ProductPackageCompositionID = ppComp.ProductPackageCompositionID;
                // Each composition is keyed to this package's guid, which was copied from the
                // source just above.
                composition.ProductPackageGuid = this.ProductPackageGuid;
                // NordaTiaProduct must be non-null for every composition, since its PrimaryKey,
                // SKU and ResourceURL are read without checks.
                composition.NordaTiaProductPk = ppComp.NordaTiaProduct.PrimaryKey;
                composition.Quantity = ppComp.Quantity;
                composition.Layout = ppComp.Layout;
                composition.SKU = ppComp.NordaTiaProduct.SKU;
                // PLICID receives the product's ResourceURL.
                composition.PLICID = ppComp.NordaTiaProduct.ResourceURL;
                composition.RipDest = ppComp.RipDest;
                // InsertOnSubmit only schedules the composition for insert. The package row itself
                // is not queued here and must be inserted by the caller.
                flowProject.FlowProjectDataContext.Control_ProductPackageCompositions.InsertOnSubmit(composition);
            }
        }

        /// <summary>
        /// This catalog variant copies only the column values and queues no composition rows.
        /// </summary>
        public Control_ProductPackage(ProductPackage productPackage, FlowCatalog flowCatalog)
            : this()
        {
            this.ProductPackageGuid = productPackage.ProductPackageGuid;
            this.ProductPackageDesc = productPackage.ProductPackageDesc;
            this.ProductPackageTitle = productPackage.ProductPackageTitle;
            this.ProductPackageCode = productPackage.ProductPackageCode;
            this.Price = productPackage.Price;
            this.Cost = productPackage.Cost;
            this.Taxed = productPackage.Taxed;
            this.Special = productPackage.Special;
            this.Map = productPackage.Map;
            this.ShowInOnlinePricesheet = productPackage.ShowInOnlinePricesheet;
            this.DigitalDownload = productPackage.DigitalDownload;
            this.IsAnyXPackage = productPackage.IsAnyXPackage;
            this.IsALaCarte = productPackage.IsALaCarte;
            this.MaxProductsAllowed = productPackage.MaxProductsAllowed;
            this.ImageURL = productPackage.ImageURL;
            this.SortOrder = productPackage.SortOrder;
        }

        public Control_ProductPackage()
        {
        }

        #endregion
    }

    /// <summary>
    /// PackageProduct is a plain holder with no mapping attributes or change notification, held in
    /// the unmapped PackageProducts list.
    /// </summary>
    public class PackageProduct
    {
        public PackageProduct() { }

        public string ProductName { get; set; }
        public string ProductCatalogId { get; set; }
        public int Qty { get; set; }
        public string SKU { get; set; }
        public string Map { get; set; }
    }

}
