using System;
using System.Data;
using System.IO;
using System.Linq;
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Catalog;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Flow.Tests.Project
{
	/// <summary>
	/// Projects leaving the program and coming back: export to a .paf archive, delete
	/// and import of that archive, and the subject data file.
	/// </summary>
	[Collection("Schema")]
	public class ProjectArchiveTests
	{
		public ProjectArchiveTests()
		{
			WpfStandIns.Register();
		}

		static FlowProject ProjectWithImage(string name, out string imageFile)
		{
			FlowProject project = SchemaBed.NewProject(name);
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
			imageFile = Path.GetFileName(smith.AssignImage("DSC_0042.JPG", "tester"));
			File.WriteAllText(Path.Combine(project.ImageDirPath, imageFile), "jpeg");
			project.PrepareForExport();
			return project;
		}

		/// <summary>
		/// The export worker packs a project that is not the open one (no load runs for it) into
		/// "name_machine.paf"; after the project
		/// is deleted, the archive unpacked the way the importer unpacks it attaches as the same
		/// project with its subject, image record and image file.
		/// </summary>
		[Fact]
		public void ExportedArchiveImportsBackAfterDelete()
		{
			string imageFile;
			FlowProject project = ProjectWithImage("Archive Day", out imageFile);
			FlowMasterDataContext master = SchemaBed.Master;
			Guid guid = project.FlowProjectGuid;
			string archiveDir = TestFolders.NewFolder();

			ProjectExporter exporter = new ProjectExporter(project, archiveDir, master);
			exporter.ExportProjectWorker(null, null);

			Assert.False(exporter.HadErrors);
			string paf = exporter.FinalPafFilePath;
			Assert.Equal(archiveDir, Path.GetDirectoryName(paf));
			Assert.StartsWith("Archive Day_", Path.GetFileName(paf));
			Assert.EndsWith(".paf", paf);
			Assert.Equal(paf, exporter.LastExportedPath);
			Assert.False(project.ExportInProgress);

			// Resizing asked for while images stay out: there is no image folder to resize.
			ProjectExporter dataOnly = new ProjectExporter(project, TestFolders.NewFolder(), master) { IncludeImages = false, ResizeImages = true };
			dataOnly.ExportProjectWorker(null, null);
			Assert.True(File.Exists(dataOnly.FinalPafFilePath));

			// Delete: detached from the master database and its folder removed.
			string projectDir = project.DirPath;
			project.Disconnect();
			master.DetachProject(project);
			Directory.Delete(projectDir, true);
			Assert.False(master.FlowProjects.Any(p => p.FlowProjectGuid == guid));

			// Import: unpacked into the projects folder under the database's name, then attached.
			string password = master.PreferenceManager.Application.FlowEncryptPassword;
			FastZip zip = new FastZip { Password = String.IsNullOrEmpty(password) ? null : password.Split(new[] { ",," }, StringSplitOptions.None)[0] };
			string tempDir = Path.Combine(master.PreferenceManager.Application.ProjectsDirectory, Guid.NewGuid().ToString());
			zip.ExtractZip(paf, tempDir, FastZip.Overwrite.Always, null, null, null, false);
			string database = Directory.GetFiles(tempDir, "*.sdf").Single();
			Assert.Equal(guid + ".sdf", Path.GetFileName(database));
			Directory.Move(tempDir, projectDir);

			FlowProject imported = master.AttachProject(Path.Combine(projectDir, Path.GetFileName(database)), false);
			Assert.Equal(guid, imported.FlowProjectGuid);
			Assert.Equal("Archive Day", imported.FlowProjectName);
			imported = SchemaBed.Load(imported, master);
			Subject subject = imported.SubjectList.Single();
			Assert.Equal("Smith", subject.SubjectData["Last Name"].Value.ToString());
			Assert.Equal("DSC_0042.JPG", subject.ImageList.Single().ImageOriginalFileName);
			Assert.True(File.Exists(Path.Combine(imported.ImageDirPath, imageFile)));
		}

		/// <summary>
		/// Preparing the export copies the catalog's packages into the project with each product's
		/// SKU and leaves the catalog's own packages as they were.
		/// </summary>
		[Fact]
		public void ExportCopiesPackagesAndLeavesTheCatalogAsItWas()
		{
			FlowMasterDataContext master = SchemaBed.Master;
			NordaTiaCatalog lab = CatalogBed.LabCatalog(master, "8x10");
			FlowCatalog catalog = CatalogBed.NewCatalog(master, "Package Day Catalog", 0m, lab);
			ProductPackage package = CatalogBed.NewPackage(catalog, "Package A", "A", 10m, false, lab.NordaTiaProducts.Single());
			FlowProject project = SchemaBed.NewProject("Package Day");
			project.FlowCatalog = catalog;

			project.PrepareForExport();

			Assert.Equal("SKU-8x10", project.FlowProjectDataContext.Control_ProductPackageCompositions.Single().SKU);
			Assert.Equal("SKU-8x10", package.ProductPackageCompositionList.Single().SKU);
		}

		/// <summary>
		/// The subject data export holds one column per project field and one row per subject; a
		/// filter on a field leaves only the matching subjects for the filtered export.
		/// </summary>
		[Fact]
		public void DataExportTakesTheFilteredSubjects()
		{
			FlowProject project = SchemaBed.NewProject("Data Day");
			SchemaBed.AddSubject(project, "Smith", "Anna", "100");
			SchemaBed.AddSubject(project, "Jones", "Ben", "200");
			SchemaBed.AddSubject(project, "Smithers", "Cara", "300");

			DataTable all = project.GetBasicDataExport(null);
			Assert.Equal(3, all.Rows.Count);
			Assert.Contains("Last Name", all.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

			project.SubjectList.ApplyFilter("smith", "Last Name");
			DataTable filtered = project.GetBasicDataExport(project.GetFilteredSubjectList());
			Assert.Equal(new[] { "Smith", "Smithers" }, filtered.Rows.Cast<DataRow>().Select(r => r["Last Name"].ToString()).OrderBy(n => n).ToArray());

			project.SubjectList.ClearFilter();
			Assert.Equal(3, project.GetFilteredSubjectList().Count);
		}
	}
}
