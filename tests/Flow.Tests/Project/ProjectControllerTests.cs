using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Flow.Controller;
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Catalog;
using Flow.Tests.Controllers;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Project
{
	/// <summary>
	/// Projects made and opened through ProjectController: a new project from a template with its
	/// lab order form, a network project fetched to this machine and saved back
	/// and old database files met on opening.
	/// </summary>
	[Collection("Schema")]
	public class ProjectControllerTests
	{
		public ProjectControllerTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void NewProjectIsMadeFromItsTemplateWithTheTemplatesOrderForm()
		{
			FlowController fc = ControllerBed.Start();
			ProjectController pc = fc.ProjectController;
			FlowMasterDataContext fmdc = pc.FlowMasterDataContext;
			ProjectTemplate template = fmdc.ProjectTemplateList.First();
			int id = new Random().Next(1000, 1000000);
			fmdc.OrderFormFields.InsertAllOnSubmit(new[]
			{
				new OrderFormField { FieldID = id, FieldName = "Ship To", FieldType = 3, FieldValue = "School;Home", SortOrder = 2, ProjectTemplateName = template.ProjectTemplateDesc },
				new OrderFormField { FieldID = id + 1, FieldName = "Contact", FieldType = 1, FieldValue = "Office", SortOrder = 1, ProjectTemplateName = template.ProjectTemplateDesc },
				new OrderFormField { FieldID = id + 2, FieldName = "Other", FieldType = 1, FieldValue = "x", SortOrder = 0, ProjectTemplateName = "Another Template" },
			});
			fmdc.SubmitChanges();

			// NewProjectPanel's Create: the project, then the template's order form into it.
			FlowProject project = new FlowProject { FlowProjectName = "Picture Day", OrganizationID = fmdc.Organizations.First().OrganizationID, DateCreated = DateTime.Now };
			pc.GenerateProject(project, template);
			pc.CreateOrderFormFields(template.ProjectTemplateDesc);
			foreach (OrderFormFieldLocal field in pc.OrderFormFieldsLocalList)
				project.FlowProjectDataContext.OrderFormFieldLocals.InsertOnSubmit(field);
			project.FlowProjectDataContext.SubmitChanges();

			Assert.True(File.Exists(project.DatabasePath));
			Assert.True(Directory.Exists(project.ImageDirPath));
			FlowProject reloaded = SchemaBed.Reload(project);
			Assert.Equal("Picture Day", reloaded.FlowProjectName);
			Assert.Equal(template.ProjectTemplateGuid, reloaded.FlowProjectTemplateGuid);
			Assert.Subset(reloaded.FlowProjectDataContext.ProjectSubjectFields.Select(f => f.ProjectSubjectFieldDisplayName).ToHashSet(),
				template.ProjectTemplateSubjectFields.Select(f => f.ProjectTemplateSubjectFieldDisplayName).ToHashSet());
			// Sorted by SortOrder; a pick list (type 3) starts with nothing picked.
			Assert.Equal(new[] { "Contact=Office", "Ship To=" },
				reloaded.FlowProjectDataContext.OrderFormFieldLocals.OrderBy(f => f.SortOrder).AsEnumerable().Select(f => f.FieldName + "=" + f.SelectedValue));
		}

		/// <summary>
		/// The order form sends each package price in cents, its cents kept.
		/// </summary>
		[Fact]
		public void OrderFormCarriesPackagePricesInCents()
		{
			FlowController fc = ControllerBed.Start();
			FlowMasterDataContext fmdc = fc.ProjectController.FlowMasterDataContext;
			FlowCatalog catalog = CatalogBed.NewCatalog(fmdc, "Order Form Catalog", 0m, CatalogBed.LabCatalog(fmdc));
			CatalogBed.NewPackage(catalog, "Package B", "B", 12.99m, false);
			FlowProject project = ControllerBed.Find(fc, SchemaBed.NewProject("Order Form Day"));
			project.FlowCatalog = catalog;
			ControllerBed.Open(fc, project);

			List<Control_ProductPackage> packages;
			string orderForm = fc.ProjectController.GetOrderFormData(out packages);

			Assert.Equal(1299m, packages.Single().Price);
			Assert.Contains("\"Price\":1299,", orderForm);
		}

		/// <summary>
		/// The order form names its catalog as JSON text, quotes and all; a project without a
		/// catalog still gets a form, with no packages.
		/// </summary>
		[Fact]
		public void OrderFormNamesItsCatalogAsJsonText()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Find(fc, SchemaBed.NewProject("Catalog Name Day"));
			project.FlowCatalog = null;
			ControllerBed.Open(fc, project);
			List<Control_ProductPackage> packages;
			var form = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(fc.ProjectController.GetOrderFormData(out packages));
			Assert.Equal("", form["Name"]);
			Assert.Empty(packages);

			project.FlowCatalog = CatalogBed.NewCatalog(fc.ProjectController.FlowMasterDataContext, "8\" x 10\" Prints", 0m, CatalogBed.LabCatalog(fc.ProjectController.FlowMasterDataContext));
			form = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(fc.ProjectController.GetOrderFormData(out packages));
			Assert.Equal("8\" x 10\" Prints", form["Name"]);
		}

		/// <summary>
		/// A network project lives on the share; opening it works on a copy on this machine, and
		/// saving drops a copy of that database into the share's incoming folder for the server to
		/// merge (F7), which clears the subjects' merge flags.
		/// </summary>
		[Fact]
		public void NetworkProjectIsFetchedToThisMachineAndSavedBackToTheShare()
		{
			FlowController fc = ControllerBed.Start();
			ProjectController pc = fc.ProjectController;
			ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Open Before")));
			FlowProject made = SchemaBed.NewProject("Shared Day");
			SchemaBed.AddSubject(made, "Smith", "Anna", "100");
			made.Disconnect();
			string share = TestFolders.NewFolder();
			Directory.Move(made.DirPath, Path.Combine(share, made.FlowProjectGuid.ToString()));
			FlowProject project = ControllerBed.Find(fc, made);
			pc.FlowMasterDataContext.PreferenceManager.Application.NetworkProjectsDirectory = share;
			pc.FlowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword = "first,,second";
			project.IsNetworkProject = true;
			pc.FlowMasterDataContext.SubmitChanges();

			try
			{
				FlowProject loaded = pc.QuickLoad(project);

				Assert.StartsWith(share, project.DatabasePath);
				Assert.NotEqual(project.DatabasePath, project.LocalDBPath);
				Assert.Equal(File.ReadAllBytes(project.DatabasePath).Length, File.ReadAllBytes(project.LocalDBPath).Length);
				Assert.Equal(project.LocalDBPath + ",Shared Day", File.ReadAllText(Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings", "LastLoadedProject.txt")));
				loaded.FlowProjectDataContext.InitSubjectList();
				Assert.Equal("Smith", loaded.SubjectList.Single().SubjectData["Last Name"].Value.ToString());

				ControllerBed.Open(fc, loaded);
				Subject smith = loaded.SubjectList.Single();
				smith.SubjectData["Grade"].Value = "4";
				smith.FlagForMerge = true;
				smith.Save();
				pc.UpdateNetworkParent();

				string drop = Directory.GetFiles(Path.Combine(project.DirPath, "incoming")).Single();
				Assert.Matches("^[0-9]+_" + fc.FlowSessionID + "_" + Environment.MachineName + ".sdf$", Path.GetFileName(drop));
				Assert.False(smith.FlagForMerge);
				FlowProject dropped = new FlowProject(drop, pc.FlowMasterDataContext);
				dropped.FlowProjectDataContext.InitSubjectList();
				Assert.Equal("4", dropped.SubjectList.Single().SubjectData["Grade"].Value.ToString());
			}
			finally
			{
				// Other tests go through every project of the master list.
				pc.FlowMasterDataContext.DetachProject(project);
			}
		}

		/// <summary>
		/// The server's "initialize projects" writes each project's master record into
		/// its database, as an export does, and leaves no project open.
		/// </summary>
		[Fact]
		public void InitializedServerProjectCarriesItsMasterRecord()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Find(fc, SchemaBed.NewProject("Before Rename"));
			project.FlowProjectName = "After Rename";
			fc.ProjectController.FlowMasterDataContext.SubmitChanges();

			fc.ProjectController.PrepareServerProject(project);

			Assert.Null(fc.ProjectController.CurrentFlowProject);
			Assert.Null(project.FlowProjectDataContext);
			using (FlowProjectDataContext context = new FlowProjectDataContext(new SqlCeConnection(project.ConnectionString), fc.ProjectController.FlowMasterDataContext))
				Assert.Equal("After Rename", context.Control_FlowProjects.Single().FlowProjectName);
		}

		/// <summary>
		/// SQL Server Compact 3.5 files are copied to BackupSDF35 before the upgrade, once; the
		/// current format is left alone and a file of no known format is refused.
		/// </summary>
		[Fact]
		public void OlderDatabaseFormatsAreCopiedAsideOnceAndUnknownFilesRefused()
		{
			ProjectController pc = ControllerBed.Start().ProjectController;
			string dir = TestFolders.NewFolder();
			string name = Guid.NewGuid() + ".sdf";
			string old = Path.Combine(dir, name);
			byte[] header = new byte[64];
			BitConverter.GetBytes(0x00357B9D).CopyTo(header, 16);
			File.WriteAllBytes(old, header);
			string backup = Path.Combine(FlowContext.FlowAppDataDirPath, "BackupSDF35", name);

			using (SqlCeEngine engine = new SqlCeEngine("Data Source=" + old))
			{
				pc.BackupSDF35(engine, old);
				header[63] = 1;
				File.WriteAllBytes(old, header);
				pc.BackupSDF35(engine, old);
			}
			Assert.Equal(0, File.ReadAllBytes(backup)[63]);

			string current = Path.Combine(dir, "current.sdf");
			File.Copy(SchemaBed.MasterPath, current);
			using (SqlCeEngine engine = new SqlCeEngine("Data Source=" + current))
				pc.BackupSDF35(engine, current);
			Assert.False(File.Exists(Path.Combine(FlowContext.FlowAppDataDirPath, "BackupSDF35", "current.sdf")));

			string unknown = Path.Combine(dir, "unknown.sdf");
			File.WriteAllBytes(unknown, new byte[64]);
			using (SqlCeEngine engine = new SqlCeEngine("Data Source=" + unknown))
				Assert.Throws<ApplicationException>(() => pc.BackupSDF35(engine, unknown));
		}

		/// <summary>
		/// The BluePrint manager quick-loads every project from the project home, where
		/// no project need be open.
		/// </summary>
		[Fact]
		public void QuickLoadNeedsNoOpenProject()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject made = SchemaBed.NewProject("Quick Day");
			SchemaBed.AddSubject(made, "Smith", "Anna", "100");
			made.Disconnect();

			FlowProject loaded = fc.ProjectController.QuickLoad(ControllerBed.Find(fc, made));

			loaded.FlowProjectDataContext.InitSubjectList();
			Assert.Equal("Smith", loaded.SubjectList.Single().SubjectData["Last Name"].Value.ToString());
			Assert.Null(fc.ProjectController.CurrentFlowProject);
		}

		/// <summary>
		/// Each save replaces this session's earlier drop in the share's incoming folder; another
		/// session's drop waits there for the server.
		/// </summary>
		[Fact]
		public void ASecondSaveReplacesTheSessionsEarlierDrop()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Saved Twice")));
			string incoming = Directory.CreateDirectory(Path.Combine(project.DirPath, "incoming")).FullName;
			string other = Path.Combine(incoming, "1_othersession_" + Environment.MachineName + ".sdf");
			File.WriteAllText(other, "");

			fc.ProjectController.UpdateNetworkParent();
			System.Threading.Thread.Sleep(20);
			fc.ProjectController.UpdateNetworkParent();

			Assert.Equal(2, Directory.GetFiles(incoming).Length);
			Assert.True(File.Exists(other));
		}
	}
}
