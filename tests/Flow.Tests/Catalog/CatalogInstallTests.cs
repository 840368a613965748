/*
 * Runs three catalog paths of the controllers against the test run's master database. Drop writes
 * a studio catalog's four backup files into the FlowCatalogs folder, and LoadFlowCatalogs is
 * expected to ask once per catalog, install only the confirmed one and sort the files between the
 * folder and its Done subfolder. AddDigitalProducts runs twice to show it adds the digital group
 * only once and makes its retired download product active again. FindRetiredProducts is expected
 * to report only packages whose product's retirement date has already passed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Flow.Controller;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Flow.View.Dialogs;
using Xunit;

namespace Flow.Tests.Catalog
{
	/// <summary>
	/// Catalogs coming into the master database through the controllers: studio catalogs dropped
	/// into the FlowCatalogs folder; after a catalog download the digital
	/// products every lab catalog gets, and the studio packages that use retired products.
	/// </summary>
	[Collection("Schema")]
	public class CatalogInstallTests
	{
		public CatalogInstallTests()
		{
			WpfStandIns.Register();
		}

		/// <summary>
		/// A catalog's four files as the catalog backup writes them (FlowController.BackupCatalogs).
		/// </summary>
		static void Drop(string folder, NordaTiaCatalog lab, string desc, string packageDesc, int quantity)
		{
			// Only the PrimaryKey is copied, as a catalog exported from another database would
			// carry it; the install has to find the local lab catalog by that key alone.
			NordaTiaCatalog labOnTheOtherMachine = new NordaTiaCatalog { PrimaryKey = lab.PrimaryKey };
			FlowCatalog catalog = new FlowCatalog { FlowCatalogGuid = Guid.NewGuid(), FlowCatalogDesc = desc, TaxRate = 0.05m, NordaTiaCatalog = labOnTheOtherMachine };
			ProductPackage package = new ProductPackage { ProductPackageGuid = Guid.NewGuid(), ProductPackageDesc = packageDesc, Map = "A", Price = 20m };
			// The catalog guid and "_" prefix every file name, so the two dropped catalogs do not
			// overwrite each other's files.
			string prefix = Path.Combine(folder, catalog.FlowCatalogGuid + "_");
			Write(prefix + "catalog.xml", new Control_FlowCatalog(catalog));
			Write(prefix + "options.xml", new List<Control_FlowCatalogOption>());
			Write(prefix + "packages.xml", new List<Control_ProductPackage> { new Control_ProductPackage(package, catalog) });
			// The composition names its product only by the PrimaryKey of the lab's first product.
			Write(prefix + "comps.xml", new List<Control_ProductPackageComposition> { new Control_ProductPackageComposition { ProductPackageGuid = package.ProductPackageGuid, NordaTiaProductPk = lab.NordaTiaProducts.First().PrimaryKey, Quantity = quantity } });
		}

		static void Write<T>(string file, T value)
		{
			// StreamWriter overwrites an existing file of the same name.
			using (StreamWriter writer = new StreamWriter(file))
				new XmlSerializer(typeof(T)).Serialize(writer, value);
		}

		[Fact]
		public void DroppedCatalogIsInstalledWhenConfirmedAndMovedToDone()
		{
			FlowController fc = ControllerBed.Start();
			FlowMasterDataContext fmdc = fc.ProjectController.FlowMasterDataContext;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(fmdc, "8x10");
			string folder = Directory.CreateDirectory(Path.Combine(FlowContext.FlowAppDataDirPath, "FlowCatalogs")).FullName;
			Drop(folder, lab, "Fall Studio", "Package A", 2);
			Drop(folder, lab, "Declined Studio", "Package B", 1);
			List<string> asked = new List<string>();
			// Each dialog's text is recorded; only the message ending in "Fall Studio" is answered
			// true, so the other catalog is declined.
			WpfStandIns.AnswerDialogs(w =>
			{
				string message = ((FlowMessageBox)w).txtMessage.Text;
				asked.Add(message);
				return message.EndsWith("Fall Studio");
			});
			try
			{
				fc.ProjectController.LoadFlowCatalogs();

				// One question for each dropped catalog.
				Assert.Equal(2, asked.Count);
				// A fresh context reads the install from the database file rather than from fmdc's
				// loaded objects.
				FlowMasterDataContext fresh = new FlowMasterDataContext(new SqlCeConnection("Data Source=" + SchemaBed.MasterPath), false);
				FlowCatalog installed = fresh.FlowCatalogList.Single(c => c.FlowCatalogDesc == "Fall Studio");
				Assert.Equal(lab.PrimaryKey, installed.NordaTiaCatalog.PrimaryKey);
				ProductPackageComposition composition = installed.ProductPackageList.Single().ProductPackageCompositions.Single();
				Assert.Equal(new object[] { "Package A", "8x10", 2 }, new object[] { composition.ProductPackage.ProductPackageDesc, composition.NordaTiaProduct.Label, composition.Quantity });
				Assert.DoesNotContain(fresh.FlowCatalogList, c => c.FlowCatalogDesc == "Declined Studio");
				// Eight files were dropped: four are expected in Done and four at the top of the
				// folder, which GetFiles counts without subfolders.
				Assert.Equal(4, Directory.GetFiles(Path.Combine(folder, "Done")).Length);
				Assert.Equal(4, Directory.GetFiles(folder).Length);
			}
			finally
			{
				// Only top-level files are removed, so a later test's LoadFlowCatalogs does not
				// meet these catalogs.
				foreach (string file in Directory.GetFiles(folder))
					File.Delete(file);
			}
		}

		[Fact]
		public void EachLabCatalogGetsTheDigitalProductsOnceAndKeepsThemActive()
		{
			FlowController fc = ControllerBed.Start();
			FlowMasterDataContext fmdc = fc.ProjectController.FlowMasterDataContext;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(fmdc, "8x10");

			fc.AddDigitalProducts();
			NordaTiaProductGroup digital = lab.NordaTiaProductGroups.Single(g => g.Label == "Digital Products (not fulfilled by lab)");
			Assert.Equal(new[] { "Digital Download - 1 Pose", "Digital Download - All Poses", "Missing Product" }, digital.NordaTiaProducts.Select(p => p.Label).OrderBy(l => l));
			// "Missing Product" is added already retired.
			Assert.True(digital.NordaTiaProducts.Single(p => p.Label == "Missing Product").IsRetired);
			NordaTiaProduct download = digital.NordaTiaProducts.Single(p => p.Map == "ddpose1");
			// Retiring the one-pose download in the past lets the second run show that it clears
			// RetiredOn.
			download.RetiredOn = DateTime.Now.AddDays(-2);
			fmdc.SubmitChanges();

			fc.AddDigitalProducts();

			// The second run adds no second group and no extra product, and leaves "Missing
			// Product" retired.
			Assert.Single(lab.NordaTiaProductGroups, g => g.Label == "Digital Products (not fulfilled by lab)");
			Assert.Equal(3, digital.NordaTiaProducts.Count);
			Assert.Null(download.RetiredOn);
			Assert.True(digital.NordaTiaProducts.Single(p => p.Label == "Missing Product").IsRetired);
			Assert.Equal(new[] { "Pose 1" }, download.NordaTiaProductNodes.Select(n => n.ResourceURL));
		}

		[Fact]
		public void PackagesHoldingARetiredProductAreListedOnceItsDateHasPassed()
		{
			FlowController fc = ControllerBed.Start();
			FlowMasterDataContext fmdc = fc.ProjectController.FlowMasterDataContext;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(fmdc, "8x10", "5x7", "Wallets");
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Retiring", 0m, lab);
			// Sorted by label the products are 5x7, 8x10 and Wallets, so Package A holds 5x7 and
			// 8x10, and Package B holds Wallets.
			NordaTiaProduct[] products = lab.NordaTiaProducts.OrderBy(p => p.Label).ToArray();
			CatalogBed.NewPackage(catalog, "Package A", "A", 20m, false, products[0], products[1]);
			CatalogBed.NewPackage(catalog, "Package B", "B", 10m, false, products[2]);
			// 5x7 retired yesterday and is reported; Wallets retires in 30 days and is not yet
			// reported; 8x10 has no date.
			products.Single(p => p.Label == "5x7").RetiredOn = DateTime.Now.AddDays(-1);
			products.Single(p => p.Label == "Wallets").RetiredOn = DateTime.Now.AddDays(30);
			fmdc.SubmitChanges();

			// Each entry reads "catalog || package || product"; without an argument every catalog
			// is searched, so other tests' catalogs may add entries, hence Contains.
			Assert.Equal(new[] { "Retiring || Package A || 5x7" }, fc.FindRetiredProducts(catalog));
			Assert.Contains("Retiring || Package A || 5x7", fc.FindRetiredProducts());
		}
	}
}
