/*
 * Puts two taxed packages and one untaxed fee on a subject's order in a catalog with a tax rate of
 * 8, then checks the totals before and after the project is saved and reloaded.
 */
using System.Linq;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Catalog
{
	/// <summary>
	/// A subject's order taken at order entry and its totals.
	/// </summary>
	[Collection("Schema")]
	public class OrderTotalsTests
	{
		public OrderTotalsTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void TotalsTaxOnlyTaxedPackagesAndStayAfterReload()
		{
			FlowMasterDataContext fmdc = SchemaBed.Master;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(fmdc, "8x10");
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Order Catalog", 8m, lab);
			ProductPackage taxed = CatalogBed.NewPackage(catalog, "Package A", "A", 25m, true, lab.NordaTiaProducts.ToArray());
			ProductPackage untaxed = CatalogBed.NewPackage(catalog, "Sitting Fee", "FEE", 10m, false);
			FlowProject project = SchemaBed.NewProject("Order Day");
			project.FlowCatalog = catalog;
			fmdc.SubmitChanges();
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");

			smith.AddOrderPackage(taxed, false);
			smith.AddOrderPackage(taxed, false);
			smith.AddOrderPackage(untaxed, false);
			smith.SubjectOrder.PaymentAmount = 20m;

			SubjectOrder order = smith.SubjectOrder;
			// Subtotal 25 + 25 + 10 = 60; tax 8% of the taxed 50 only is 4; grand total 64; after
			// a payment of 20 the balance due is 44.
			Assert.Equal(64m, order.OrderGrandTotal);
			Assert.Equal(new[] { 60m, 4m, 44m }, new[] { order.OrderSubTotal, order.TaxTotal, order.BalanceDue });

			smith.FlowProjectDataContext.SubmitChanges();
			// The reloaded order gives the same grand total and balance, so the saved data is
			// enough to reproduce them.
			SubjectOrder reloaded = SchemaBed.Reload(project).SubjectList.Single().SubjectOrder;
			Assert.Equal(new[] { 64m, 44m }, new[] { reloaded.OrderGrandTotal, reloaded.BalanceDue });
		}
	}
}
