using System.Linq;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Catalog;
using Xunit;

namespace Flow.Tests.Schema
{
	/// <summary>
	/// The project data context's working lists as the program reads them after changes
	/// made in the same session.
	/// </summary>
	[Collection("Schema")]
	public class ContextListTests
	{
		public ContextListTests()
		{
			WpfStandIns.Register();
		}

		/// <summary>
		/// Flag images: the capture panel's toggle sets the flag and rebuilds the hold list
		/// without saving; the "Is Hold Image" filter reads that list and "Clear Hold Images" clears
		/// every held image.
		/// </summary>
		[Fact]
		public void HoldListFollowsUnsavedFlags()
		{
			FlowProject project = SchemaBed.NewProject("Hold Day");
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			smith.AssignImage("a.jpg", "tester");
			smith.AssignImage("b.jpg", "tester");
			SubjectImage a = smith.ImageList.First(i => i.ImageOriginalFileName == "a.jpg");
			SubjectImage b = smith.ImageList.First(i => i.ImageOriginalFileName == "b.jpg");
			FlowProjectDataContext context = project.FlowProjectDataContext;

			a.ImageFlagged = true;
			context.UpdateHoldImageList();
			Assert.Equal(new[] { a }, context.HoldImageList);

			b.ImageFlagged = true;
			context.ClearHoldImageList();
			Assert.Empty(context.HoldImageList);
			Assert.False(b.ImageFlagged == true);
		}

		/// <summary>
		/// Capture then order entry: an image assigned after the project's image list was first
		/// read is the one its order package names, and ordering the same package on it again
		/// raises the quantity.
		/// </summary>
		[Fact]
		public void OrderPackageFindsImageAssignedAfterLoad()
		{
			FlowMasterDataContext fmdc = SchemaBed.Master;
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Review Catalog", 0m, CatalogBed.LabCatalog(fmdc, "8x10"));
			ProductPackage sitting = CatalogBed.NewPackage(catalog, "Sitting", "S", 5m, false);
			FlowProject project = SchemaBed.NewProject("Order Day");
			project.FlowCatalog = catalog;
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			Assert.Empty(project.ImageList);

			smith.AssignImage("a.jpg", "tester");
			SubjectImage image = smith.ImageList.Single();
			OrderPackage package = smith.AddOrderPackage(sitting, image, false);

			Assert.Same(image, package.SubjectImage);
			Assert.Same(package, smith.AddOrderPackage(sitting, image, false));
			Assert.Equal(2, package.Qty);
		}

		/// <summary>
		/// Order entry's remove button, then an order report or a lab order: they take the project's
		/// order packages from FilteredOrderPackages, which must no longer hold the removed one.
		/// </summary>
		[Fact]
		public void RemovedPackageLeavesTheOrderList()
		{
			FlowMasterDataContext fmdc = SchemaBed.Master;
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Removal Catalog", 0m, CatalogBed.LabCatalog(fmdc, "5x7"));
			FlowProject project = SchemaBed.NewProject("Removal Day");
			project.FlowCatalog = catalog;
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			OrderPackage sitting = smith.AddOrderPackage(CatalogBed.NewPackage(catalog, "Sitting", "S", 5m, false), false);
			OrderPackage retake = smith.AddOrderPackage(CatalogBed.NewPackage(catalog, "Retake", "R", 3m, false), false);

			smith.RemoveOrderPackage(sitting);

			Assert.Equal(new[] { retake }, project.FlowProjectDataContext.FilteredOrderPackages);
		}
	}
}
