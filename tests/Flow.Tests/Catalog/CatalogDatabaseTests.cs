/*
 * Saves a lab catalog with two products, a studio catalog and one taxed package through the shared
 * master context. It then reads the catalog back through a second connection to the same database
 * file to check the persisted fields, the lab catalog link and both compositions.
 */
using System.Data.SqlServerCe;
using System.Linq;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Catalog
{
	/// <summary>
	/// Studio catalogs and product packages in the master database.
	/// </summary>
	[Collection("Schema")]
	public class CatalogDatabaseTests
	{
		public CatalogDatabaseTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void CatalogAndPackageSaveAndLoadAgain()
		{
			FlowMasterDataContext fmdc = SchemaBed.Master;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(fmdc, "8x10", "Wallets");
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Spring Catalog", 8m, lab);
			CatalogBed.NewPackage(catalog, "Package A", "A", 25m, true, lab.NordaTiaProducts.ToArray());

			// A separate context on its own connection does not share fmdc's loaded objects, so
			// the values below come from the file.
			FlowMasterDataContext fresh = new FlowMasterDataContext(new SqlCeConnection("Data Source=" + SchemaBed.MasterPath + ";Max Database Size=1024;"), false);
			FlowCatalog saved = fresh.FlowCatalogList.Single(c => c.FlowCatalogGuid == catalog.FlowCatalogGuid);

			Assert.Equal("Spring Catalog", saved.FlowCatalogDesc);
			Assert.Equal(8m, saved.TaxRate);
			Assert.Equal(lab.Label, saved.NordaTiaCatalog.Label);
			ProductPackage package = saved.ProductPackageList.Single();
			// The package's description, map, price and taxed flag are compared as one array.
			Assert.Equal(new object[] { "Package A", "A", 25m, true }, new object[] { package.ProductPackageDesc, package.Map, package.Price, package.Taxed });
			// Compositions come back in no fixed order, so their labels and SKUs are sorted before
			// comparing.
			Assert.Equal(new[] { "8x10", "Wallets" }, package.ProductPackageCompositions.Select(c => c.NordaTiaProduct.Label).OrderBy(l => l).ToArray());
			Assert.Equal(new[] { "SKU-8x10", "SKU-Wallets" }, package.ProductPackageCompositions.Select(c => c.SKU).OrderBy(l => l).ToArray());
		}
	}
}
