using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data.SqlServerCe;
using Flow.Lib;
using System.IO;
using Flow.Lib.Database.SqlCe;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Schema
{
	public static class DbVersionManager
	{
		/// <summary>
		/// Returns true only when an install copy of the master exists and a local master already
		/// exists. If there is no local master, the install files are copied in instead and there
		/// is nothing to sync.
		/// </summary>
		private static bool FlowMasterRequiresVersionSynchCheck(FlowMasterDataContext localFlowMaster, string pathToFlowMaster)
		{
			DatabaseInstaller.EnsureInstallDatabases();
			if (File.Exists(FlowContext.FlowMasterInstallFilePath))
			{
				if (localFlowMaster.DatabaseExists())
				{
					// Delete does not throw when the file is missing, but Copy throws if the
					// install template is absent.
					File.Delete(FlowContext.FlowProjectTemplateFilePath);
					File.Copy(FlowContext.FlowProjectTemplateInstallFilePath, FlowContext.FlowProjectTemplateFilePath);
					return true;
				}
				else
				{
					InstallDbFiles(pathToFlowMaster);
					return false;
				}
			}

            return false;
		}


        public static void CopyNewInstallFlowMaster(string pathToFlowMaster)
        {
            if (!File.Exists(pathToFlowMaster))
            {
                InstallDbFiles(pathToFlowMaster);
            }
        }


		/// <summary>
		/// Ensures the FlowMaster database install version contains all the install status versions of the local FlowMaster that exist in the install FlowProjectTemplate.
		/// </summary>
		/// <param name="localFlowMaster"></param>
		public static void SynchFlowMaster(FlowMasterDataContext localFlowMaster, string pathToFlowMaster)
		{
			// If versions in Download project template don't exist in this FlowMaster, copy over these versions.
			if (FlowMasterRequiresVersionSynchCheck(localFlowMaster, pathToFlowMaster))
			{
				// Ensure is upgraded to the sql ce engine used by the build:
				SqlCeEngine eng = new SqlCeEngine(string.Format("Data Source={0};Max Database Size=1024;", FlowContext.FlowMasterInstallFilePath));

                try
				{
					// Upgrade failures are swallowed, for example when the file is already on the
					// current engine version, so the version read below still runs.
					eng.Upgrade();
				}
				catch (Exception)
				{ }

				// Get versions from Download template
				List<MasterDbVersion> flowMasterThatRequiresUpgradesTemplateVersions = FlowMasterDataContext.GetDbVersionHistory(FlowContext.FlowMasterInstallFilePath);

				// Determines which versions went into the download template that don't exist in the local FlowMaster.
				List<MasterDbVersion> missingVersions = new List<MasterDbVersion>();

				foreach (MasterDbVersion version in flowMasterThatRequiresUpgradesTemplateVersions)
				{
					// Versions are matched by Guid alone. Dates and contents are not compared.
					if (localFlowMaster.MasterDbVersions.FirstOrDefault(v => v.DbVersionGuid == version.DbVersionGuid) == null)
					{
						// The template version does not exist in the local instance, so store it in the missingVersions list for copying.
						missingVersions.Add(new MasterDbVersion(version));
					}
				}

				if (missingVersions.Count > 0)
				{
					List<MasterDbVersion> failedVersions = new List<MasterDbVersion>();
					// Order missingVersions by DbVersionDate
					foreach (MasterDbVersion missingVersion in missingVersions.Where(v => !v.DbVersionInstallDate.HasValue).OrderBy(v => v.DbVersionDate))
					{
						int updateFailCount = 0;
						if (missingVersion.ChangeSet != null)
						{
							try
							{
								// Apply them all to the local FlowMaster instance.
								string[] updates = missingVersion.ChangeSet.Split(new[] { "--" }, StringSplitOptions.None);
								foreach (string sql in updates)
								{
									if (string.IsNullOrEmpty(sql.Trim()))
										continue;
									try
									{
										localFlowMaster.ExecuteCommand(sql);
									}
									catch (Exception)
									{ updateFailCount++; }
								}
							}
							catch (Exception)
							{ updateFailCount++; }
						}

						// if update fails, do not save this version so it is applied again next time.
						if (updateFailCount > 0)
						{
							failedVersions.Add(missingVersion);
							continue;
						}

						// Mark as installed.
						missingVersion.DbVersionInstallDate = DateTime.Now;
					}

					// ..and insert accordingly into localFlowMaster.DbVersions table.
					localFlowMaster.MasterDbVersions.InsertAllOnSubmit(missingVersions.Except(failedVersions));
					localFlowMaster.SubmitChanges();
				}
			}
		}

		/// <summary>
		/// Updates the FlowMaster and FlowProjectTemplate instances in the FlowRoot directory.
		/// </summary>
		private static void InstallDbFiles(string pathToFlowMaster)
		{
			DatabaseInstaller.EnsureInstallDatabases();
			File.Copy(FlowContext.FlowProjectTemplateInstallFilePath, FlowContext.FlowProjectTemplateFilePath, true);

			File.Copy(FlowContext.FlowMasterInstallFilePath, pathToFlowMaster, true);
		}

		public static void ClearDbInstallDirectory()
		{
		}

		public static void SynchFlowProject(FlowProject flowProject)
		{
			SynchFlowProject(flowProject.ConnectionString, flowProject.FlowMasterDataContext);
		}

		public static void SynchFlowProject(string connectionString, FlowMasterDataContext flowMasterDataContext)
		{
			List<DbVersion> flowMasterVersions = FlowProjectDataContext.GetDbVersionHistory(flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword);

			FlowProjectDataContext flowProjectDataContext = new FlowProjectDataContext(new SqlCeConnection(connectionString), flowMasterDataContext);
			List<DbVersion> flowProjectVersions = flowProjectDataContext.DbVersions.ToList();

			List<DbVersion> missingVersions = new List<DbVersion>();
			foreach (var version in flowMasterVersions)
			{
				// Ensures a flow project contains all the install status versions of the local FlowMaster.
				if (flowProjectVersions.FirstOrDefault(v => v.DbVersionGuid == version.DbVersionGuid) == null)
				{
					// Flow master version doesn't exist
					missingVersions.Add(new DbVersion(version));
				}
			}

			if (missingVersions.Count > 0)
			{
				SqlCeManager sqlCeManager = new SqlCeManager(connectionString, flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword);
				int updateFailCount = 0;
				// Apply the the missingVersions ordered by version date.				
				foreach (var version in missingVersions.Where(v => !v.DbVersionInstallDate.HasValue).OrderBy(v => v.DbVersionDate))
				{
					if (version.ChangeSet != null)
					{
						try
						{
							string[] commands = version.ChangeSet.Split(new[] { "--" }, StringSplitOptions.None);
							sqlCeManager.ExecuteCommandBatch(new Collection<string>(commands));
							version.DbVersionInstallDate = DateTime.Now;
						}
						catch (Exception ex)
						{
							// A duplicate-column error is taken to mean the change is already
							// present. Its row is saved immediately without running the SQL.
							if (ex.Message.Contains("A column ID occurred more than once"))
							{   //save this out for updating the database, but don't execute the sql
								flowProjectDataContext.DbVersions.InsertOnSubmit(version);
								flowProjectDataContext.SubmitChanges();
							}
                            updateFailCount++;
						}
					}
				}

                // if update fails, do not attempt to save the rows!!!!
                if (updateFailCount == 0)
                {
                    // ...and insert accordingly into flowProjectDataContext.DbVersions table.
                    flowProjectDataContext.DbVersions.InsertAllOnSubmit(missingVersions);
				    flowProjectDataContext.SubmitChanges();
                }
			}

			//delete foreign key constraint referenceing subjectimage (localid).
			string foreignKey = flowProjectDataContext.ExecuteQuery<string>("SELECT Constraint_name FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS WHERE (Constraint_Table_Name = 'OrderPackage') AND (Unique_Constraint_Table_Name = 'SubjectImage')", "").FirstOrDefault();
			if (!string.IsNullOrEmpty(foreignKey))
			{
				// Any ']' in the constraint name is doubled so the bracketed identifier stays
				// valid.
				flowProjectDataContext.ExecuteCommand("ALTER TABLE OrderPackage DROP CONSTRAINT [" + foreignKey.Replace("]", "]]") + "]");
			}

			flowProjectDataContext.Connection.Close();
			flowProjectDataContext.Dispose();
		}
	}
}
