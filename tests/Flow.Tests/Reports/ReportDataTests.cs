/*
 * Builds FlowReportView data with ReportDataDefinitions.GetReportData from a project whose catalog
 * holds two packages, then reads the view's DataSource. The summary test reads it through its
 * sorted DefaultView. The detailed test builds it from the filtered order packages that the export
 * handlers pass.
 */
using System;
using System.Data;
using System.Linq;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.Reports;
using Flow.Tests.Catalog;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Reports
{
	/// <summary>
	/// The data a report prints, built from a project.
	/// </summary>
	[Collection("Schema")]
	public class ReportDataTests
	{
		public ReportDataTests()
		{
			WpfStandIns.Register();
			// ApplicablePackages is static and shared across the tests, so it is cleared before
			// each one.
			ReportDataDefinitions.ApplicablePackages = null;
		}

		/// <summary>
		/// Package B costs 12.50 and Package C costs 8.00. Both come back through out parameters so
		/// each test decides who orders which.
		/// </summary>
		static FlowProject ProjectWithPackages(string name, out ProductPackage b, out ProductPackage c)
		{
			FlowMasterDataContext fmdc = SchemaBed.Master;
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, name + " Catalog", 0m, CatalogBed.LabCatalog(fmdc));
			b = CatalogBed.NewPackage(catalog, "Package B", "B", 12.5m, false);
			c = CatalogBed.NewPackage(catalog, "Package C", "C", 8m, false);
			FlowProject project = SchemaBed.NewProject(name + " Day");
			project.FlowCatalog = catalog;
			return project;
		}

		[Fact]
		public void OrdersSummaryHasALineAPackageSortedBySubject()
		{
			ProductPackage b, c;
			FlowProject project = ProjectWithPackages("Report", out b, out c);
			SchemaBed.AddSubject(project, "Jones", "Ben", "200").AddOrderPackage(b, false);
			SchemaBed.AddSubject(project, "Adams", "Cara", "300").AddOrderPackage(c, false);
			// Clark orders nothing and is expected to have no row.
			SchemaBed.AddSubject(project, "Clark", "Dan", "400");

			FlowReportView view = new FlowReportView("Subject Orders Summary", project);
			// No package list is passed here, unlike in the detailed test.
			ReportDataDefinitions.GetReportData(view, null, project);

			DataTable data = view.DataSource;
			Assert.Equal("Subject Name", data.Columns[0].Caption);
			Assert.Equal("Sum(Price)", data.Columns["Price"].ExtendedProperties["CalculationExpression"]);
			// Adams comes before Jones although Jones was added first. Under the "0.00" format, 8m
			// prints as 8.00 and 12.5m as 12.50.
			Assert.Equal(new[] { "Adams, Cara|(1) Package C|8.00", "Jones, Ben|(1) Package B|12.50" },
				data.DefaultView.Cast<DataRowView>().Select(r => r["SubjectName"] + "|" + r["Package"] + "|" + Convert.ToDecimal(r["Price"]).ToString("0.00")));
		}

		[Fact]
		public void OrdersDetailedExportHasEachPackageOnce()
		{
			ProductPackage b, c;
			FlowProject project = ProjectWithPackages("Detailed", out b, out c);
			Subject jones = SchemaBed.AddSubject(project, "Jones", "Ben", "200");
			jones.AddOrderPackage(b, false);
			jones.AddOrderPackage(c, false);
			SchemaBed.AddSubject(project, "Adams", "Cara", "300").AddOrderPackage(c, false);

			// The export handlers pass the project's filtered order packages.
			FlowReportView view = new FlowReportView("Subject Orders Detailed", project);
			ReportDataDefinitions.GetReportData(view, project.FlowProjectDataContext.FilteredOrderPackages.ToList(), project);

			// Jones has one row per package and no row is repeated. The rows are sorted here, so
			// only their set is checked, not the view's order.
			Assert.Equal(new[] { "Adams, Cara|(1) Package C", "Jones, Ben|(1) Package B", "Jones, Ben|(1) Package C" },
				view.DataSource.DefaultView.Cast<DataRowView>().Select(r => r["SubjectName"] + "|" + r["Package"]).OrderBy(r => r));
		}
	}
}
