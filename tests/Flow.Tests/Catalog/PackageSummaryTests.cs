/*
 * Gives one subject two images and two packages and leaves a second subject without any. It runs
 * MassUpdatePackageSummary, which works in the background and announces its end through a
 * notification. The test polls the recorded notifications for that message and then checks the
 * "Package Summary" and "Assigned Images" fields of both subjects.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Catalog
{
	/// <summary>
	/// Rebuilding the package summaries: ProjectController's background run writes each
	/// subject's packages and assigned images into its summary fields.
	/// </summary>
	[Collection("Schema")]
	public class PackageSummaryTests
	{
		public PackageSummaryTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void SummariesListEachSubjectsPackagesAndImages()
		{
			FlowController fc = ControllerBed.Start();
			FlowMasterDataContext fmdc = fc.ProjectController.FlowMasterDataContext;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(fmdc, "8x10");
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Summary Catalog", 0m, lab);
			ProductPackage prints = CatalogBed.NewPackage(catalog, "Package A", "A", 20m, false, lab.NordaTiaProducts.ToArray());
			ProductPackage sitting = CatalogBed.NewPackage(catalog, "Sitting", "S", 5m, false);
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Summary Day")));
			project.FlowCatalog = catalog;
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			Subject jones = SchemaBed.AddSubject(project, "Jones", "Ben", "2");
			smith.AssignImage("a.jpg", true, "tester");
			smith.AssignImage("b.jpg", true, "tester");
			// A quantity of 2 appears as "Package A (2)"; the sitting, with quantity 1, appears as
			// its name alone.
			smith.AddOrderPackage(prints, false).Qty = 2;
			smith.AddOrderPackage(sitting, false);
			project.FlowProjectDataContext.SubmitChanges();

			fc.ProjectController.MassUpdatePackageSummary();

			// Waits at most 20 seconds; on a timeout the loop ends and the asserts below fail
			// instead of the test hanging.
			Stopwatch waited = Stopwatch.StartNew();
			while (!ControllerBed.Notifications.Messages.Contains("Finished Updating Package Summary") && waited.ElapsedMilliseconds < 20000)
				Thread.Sleep(50);
			Assert.Equal("Package A (2), Sitting", smith.SubjectData["Package Summary"].Value);
			Assert.Equal("a.jpg, b.jpg", smith.SubjectData["Assigned Images"].Value);
			// A subject with no packages gets "No Packages" rather than an empty field.
			Assert.Equal("No Packages", jones.SubjectData["Package Summary"].Value);
		}
	}
}
