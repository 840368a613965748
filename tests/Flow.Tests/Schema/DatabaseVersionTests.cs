/*
 * Drives DbVersionManager against versions planted in the install master and in the project
 * template, running each sync twice. The checks show that a change set is applied once and its
 * version gets an install date. A failing change is left unrecorded, and a change the database
 * already has is recorded.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Flow.Lib;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Xunit;

namespace Flow.Tests.Schema
{
	[Collection("Schema")]
	public class DatabaseVersionTests
	{
		public DatabaseVersionTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void MasterTakesTheInstallVersionsOnce()
		{
			string path = Path.Combine(TestFolders.NewFolder(), "FlowMaster.sdf");
			// The local master is copied before the new versions are planted, so it starts without
			// them.
			DbVersionManager.CopyNewInstallFlowMaster(path);
			Guid version = Guid.NewGuid(), failing = Guid.NewGuid();
			using (FlowMasterDataContext install = new FlowMasterDataContext(new SqlCeConnection("Data Source=" + FlowContext.FlowMasterInstallFilePath), false))
			{
				// The test expects both statements around "--" to run. A probe count of 1 after
				// two syncs means the insert ran once, not never or twice.
				install.MasterDbVersions.InsertOnSubmit(new MasterDbVersion { DbVersionGuid = version, DbVersionNumber = "9.9", DbVersionDate = DateTime.Now, ChangeSet = "CREATE TABLE SyncProbe (ProbeID Int)--INSERT INTO SyncProbe (ProbeID) VALUES (1)" });
				install.MasterDbVersions.InsertOnSubmit(new MasterDbVersion { DbVersionGuid = failing, DbVersionNumber = "9.9", DbVersionDate = DateTime.Now, ChangeSet = "INSERT INTO NoSuchTable (ProbeID) VALUES (1)" });
				install.SubmitChanges();
			}

			using (FlowMasterDataContext local = new FlowMasterDataContext(new SqlCeConnection("Data Source=" + path + ";Max Database Size=1024;"), false))
			{
				DbVersionManager.SynchFlowMaster(local, path);
				// The second sync must find nothing left to apply.
				DbVersionManager.SynchFlowMaster(local, path);

				Assert.NotNull(local.MasterDbVersions.Single(v => v.DbVersionGuid == version).DbVersionInstallDate);
				Assert.Equal(1, local.ExecuteQuery<int>("SELECT COUNT(*) FROM SyncProbe").Single());
				// A version whose change fails is not recorded, so it is tried again.
				Assert.Empty(local.MasterDbVersions.Where(v => v.DbVersionGuid == failing));
			}
		}

		[Fact]
		public void ProjectTakesTheTemplateVersionsOnce()
		{
			FlowProject project = SchemaBed.NewProject("Versions");
			Guid added = Guid.NewGuid(), present = Guid.NewGuid();
			AddTemplateVersion(added, "ALTER TABLE Subject ADD [SyncProbe] NVarChar(8)");

			DbVersionManager.SynchFlowProject(project);
			// A second run of the ALTER would hit a column that already exists.
			DbVersionManager.SynchFlowProject(project);

			FlowProjectDataContext context = new FlowProjectDataContext(new SqlCeConnection(project.ConnectionString), SchemaBed.Master);
			Assert.NotNull(context.DbVersions.Single(v => v.DbVersionGuid == added).DbVersionInstallDate);
			// The project has no subjects, so no rows come back; the query would fail if the
			// column were missing.
			Assert.Empty(context.ExecuteQuery<string>("SELECT SyncProbe FROM Subject")); // the column is there

			// A change the project already has (the column exists) is recorded, not retried.
			AddTemplateVersion(present, "ALTER TABLE Subject ADD [SyncProbe] NVarChar(8)");
			DbVersionManager.SynchFlowProject(project);
			Assert.Single(context.DbVersions.Where(v => v.DbVersionGuid == present));
		}

		/// <summary>
		/// Rows written here stay in the template file, which NewProject copies for each project
		/// made afterwards.
		/// </summary>
		static void AddTemplateVersion(Guid guid, string changeSet)
		{
			using (FlowProjectDataContext template = new FlowProjectDataContext(new SqlCeConnection("Data Source=" + FlowContext.FlowProjectTemplateFilePath), SchemaBed.Master))
			{
				template.DbVersions.InsertOnSubmit(new DbVersion { DbVersionGuid = guid, DbVersionNumber = "9.9", DbVersionDate = DateTime.Now, ChangeSet = changeSet });
				template.SubmitChangesLocal();
			}
		}
	}
}
