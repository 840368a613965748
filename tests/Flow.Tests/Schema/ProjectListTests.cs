using System;
using System.Collections.Generic;
using System.Linq;
using Flow.Controller;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.Reports;
using Flow.Tests.Catalog;
using Xunit;

namespace Flow.Tests.Schema
{
	/// <summary>
	/// FlowProject's lists read again after the changes their callers make between two reads.
	/// </summary>
	[Collection("Schema")]
	public class ProjectListTests
	{
		public ProjectListTests()
		{
			WpfStandIns.Register();
		}

		/// <summary>
		/// Capture's group panel: removing a subject from its group (RemoveSub_Click, then
		/// UpdateNoGroupList) lists it among the subjects in no group; export's missing-group check
		/// reads the same list.
		/// </summary>
		[Fact]
		public void SubjectRemovedFromItsGroupIsListedInNoGroup()
		{
			FlowProject project = SchemaBed.NewProject("Group Check");
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
			Group group = new Group { GroupDesc = "Ruiz", GroupGuid = Guid.NewGuid(), FlowProjectDataContext = project.FlowProjectDataContext };
			project.FlowProjectDataContext.Groups.InsertOnSubmit(group);
			project.FlowProjectDataContext.SubmitChanges();
			group.AssignSubject(smith);
			Assert.Empty(project.SubjectsNoGroup);

			group.RemoveSubject(smith);

			Assert.Equal(new[] { smith }, project.SubjectsNoGroup.ToArray());
		}

		/// <summary>
		/// Submitting an order with an empty image space sends the user to capture; once the
		/// subject's image is assigned (it fills the space) the order may go.
		/// </summary>
		[Fact]
		public void OrderIsCompleteOnceTheSubjectHasAnImage()
		{
			FlowMasterDataContext fmdc = SchemaBed.Master;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(fmdc, "5x7");
			NordaTiaProduct print = lab.NordaTiaProducts.Single();
			new NordaTiaProductNode { PrimaryKey = print.PrimaryKey * 10, Label = "Photo", Type = (int)NordaTiaProductNodeType.Image, NordaTiaProduct = print };
			fmdc.SubmitChanges();
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Node Catalog", 0m, lab);
			ProductPackage package = CatalogBed.NewPackage(catalog, "Package B", "B", 12m, false, print);
			FlowProject project = SchemaBed.NewProject("Incomplete Order");
			project.FlowCatalog = catalog;
			fmdc.SubmitChanges();
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
			smith.AddOrderPackage(package, false);
			project.FlowProjectDataContext.SubmitChanges();
			Assert.True(project.HasIncompleteProducts);

			smith.AssignImage("DSC_0001.JPG", "tester");

			Assert.False(project.HasIncompleteProducts);
		}

		/// <summary>
		/// The export panel's "Submit order" hands SubmitOrder no folder: the order is queued for
		/// the lab as a ready lab order, and its package is marked as sent.
		/// </summary>
		[Fact]
		public void SubmittedOrderIsQueuedForTheLab()
		{
			FlowMasterDataContext fmdc = SchemaBed.Master;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(fmdc, "8x10");
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Submit Catalog", 0m, lab);
			ProductPackage package = CatalogBed.NewPackage(catalog, "Package C", "C", 20m, false, lab.NordaTiaProducts.ToArray());
			FlowProject project = SchemaBed.NewProject("Submit Day");
			project.FlowCatalog = catalog;
			fmdc.SubmitChanges();
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
			OrderPackage ordered = smith.AddOrderPackage(package, false);
			project.FlowProjectDataContext.SubmitChanges();
			project.FlowProjectDataContext.InitOrderFilter();

			string message = null;
			Assert.True(project.SubmitOrder(false, null, null, null, "New Orders", null, null, null, null, null, false, false, ref message), message);

			LabOrderQueue queue = new LabOrderQueue(fmdc, null);
			UploadJob job = queue.PendingJobs().Single(j => j.LabOrderId == ordered.LabOrderID.ToString());
			Assert.True(job.IsLabOrder);
			Assert.True(queue.IsReady(job));

			// The panel's "All" takes the package already sent as well.
			Assert.True(project.SubmitOrder(false, null, null, null, "All", null, null, null, null, null, false, false, ref message), message);
		}

		/// <summary>
		/// Image match export with the group photo column ("Pose"): the group photo the rows name
		/// is among the files the export copies, as is the primary image.
		/// </summary>
		[Fact]
		public void ImageMatchExportCopiesTheGroupPhotoItNames()
		{
			FlowProject project = SchemaBed.NewProject("Group Photo Export");
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
			smith.AssignImage("DSC_0100.JPG", "tester");
			Group group = new Group { GroupDesc = "Ruiz", GroupGuid = Guid.NewGuid(), FlowProjectDataContext = project.FlowProjectDataContext };
			project.FlowProjectDataContext.Groups.InsertOnSubmit(group);
			GroupImage photo = new GroupImage(project.FlowProjectDataContext) { FlowProjectGuid = project.FlowProjectGuid, ImageFileName = "GroupPhoto_00001.JPG", ImageOriginalFileName = "IMG_9.JPG", DateAssigned = DateTime.Now };
			project.FlowProjectDataContext.GroupImages.InsertOnSubmit(photo);
			project.FlowProjectDataContext.SubmitChanges();
			group.AssignSubject(smith);
			group.AssignGroupImage(photo);

			IEnumerable<string> files;
			List<string> backgrounds;
			System.Data.DataTable table = project.GetExportData(null, true, out files, out backgrounds, false, null);

			string named = (string)table.Rows.Cast<System.Data.DataRow>().Single()["Group Photo"];
			Assert.NotEqual("", named);
			Assert.Equal(new[] { named, smith.ImageList.Single(i => i.IsPrimary).ImageFileName }.OrderBy(n => n), files.OrderBy(n => n));
		}

		/// <summary>
		/// Data import that brings a new field to a subject matched on its key field, then the data
		/// file export in the same session: the new field is among the project's fields
		/// and exported, on the one subject.
		/// </summary>
		[Fact]
		public void FieldAddedByImportIsExportedWithoutReload()
		{
			FlowProject project = SchemaBed.NewProject("Bus Routes");
			SchemaBed.AddSubject(project, "Jones", "Ben", "200");
			Assert.DoesNotContain(project.ProjectSubjectFieldList, f => f.ProjectSubjectFieldDisplayName == "Bus Route");
			System.Data.DataTable table = new System.Data.DataTable();
			foreach (string column in new[] { "Last Name", "First Name", "Student ID", "Bus Route" })
			{
				table.Columns.Add(column, typeof(string));
			}
			table.Rows.Add("Jones", "Ben", "200", "B2");
			ImportColumnPairCollection<ProjectSubjectField> mappings = new ImportColumnPairCollection<ProjectSubjectField>(
				table, project.FlowProjectDataContext.ProjectSubjectFields.ToList(), ImportColumnStrategies.AutoAssignOrClone);
			mappings.KeyFields.Add(mappings["Student ID"]);

			Assert.Empty(project.ImportData(mappings, table, null, null, null, null, false, null, null, null));

			System.Data.DataTable export = project.GetBasicDataExport(null);
			Assert.Equal("B2", export.Rows.Cast<System.Data.DataRow>().Single()["Bus Route"]);
		}

		/// <summary>
		/// A project opened again in the same session (ProjectController.Load connects the same
		/// project object) saves changes to its report views.
		/// </summary>
		[Fact]
		public void ReportViewChangesAreSavedAfterTheProjectIsOpenedAgain()
		{
			FlowProject project = SchemaBed.NewProject("Report Views");
			project.SaveReportView(new FlowReportView("Subject Barcodes", project));
			Assert.Single(project.ReportViews);

			project.Disconnect();
			SchemaBed.Load(project, SchemaBed.Master);
			project.ReportViews.Single().ReportTitle = "Barcodes, Room 12";
			project.SaveReportViews();

			Assert.Equal("Barcodes, Room 12", SchemaBed.Reload(project).ReportViews.Single().ReportTitle);
		}
	}
}
