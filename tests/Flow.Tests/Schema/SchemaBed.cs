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
	/// <summary>
	/// The schema tests share one master database, installed as a first start installs it, so
	/// they run one at a time.
	/// </summary>
	[CollectionDefinition("Schema")]
	public class SchemaCollection
	{
	}

	/// <summary>
	/// The master database of the test run and projects made on it the way the program makes and
	/// loads them (ProjectController.GenerateProject and Load).
	/// </summary>
	public static class SchemaBed
	{
		static FlowMasterDataContext master;

		public static string MasterPath
		{
			get { return Path.Combine(FlowContext.FlowConfigDirPath, "FlowMaster.sdf"); }
		}

		public static FlowMasterDataContext Master
		{
			get
			{
				if (master == null)
				{
					TestFolders.Use();
					DbVersionManager.CopyNewInstallFlowMaster(MasterPath);
					AppDomain.CurrentDomain.SetData("PathToFlowMaster", MasterPath);
					master = new FlowMasterDataContext(new SqlCeConnection("Data Source=" + MasterPath + ";Max Database Size=1024;"));
					Organization school = new Organization { OrganizationGuid = Guid.NewGuid(), OrganizationTypeID = 1, OrganizationName = "Lincoln Elementary", DateCreated = DateTime.Now };
					master.Organizations.InsertOnSubmit(school);
					master.SubmitChanges();
				}
				return master;
			}
		}

		public static FlowProject NewProject(string name)
		{
			FlowMasterDataContext fmdc = Master;
			ProjectTemplate template = fmdc.ProjectTemplateList.First();
			FlowProject project = new FlowProject { FlowProjectName = name, OrganizationID = fmdc.Organizations.First().OrganizationID };
			fmdc.SaveProject(project, template);
			Directory.CreateDirectory(project.ImageDirPath);
			File.Copy(FlowContext.FlowProjectTemplateFilePath, project.LocalDBPath);
			project.InitializeProjectFromTemplate(template);
			return Load(project, fmdc);
		}

		public static FlowProject Load(FlowProject project, FlowMasterDataContext fmdc)
		{
			project.FlowMasterDataContext = fmdc;
			DbVersionManager.SynchFlowProject(project);
			project.Connect(fmdc);
			project.FlowProjectDataContext.addMoreColumnsToSubjectFields();
			project.FlowProjectDataContext.InitSubjectList();
			return project;
		}

		/// <summary>
		/// The project as the program finds it after a restart: its master row read anew and its
		/// database opened again.
		/// </summary>
		public static FlowProject Reload(FlowProject project)
		{
			project.Disconnect();
			FlowMasterDataContext fresh = new FlowMasterDataContext(new SqlCeConnection("Data Source=" + MasterPath + ";Max Database Size=1024;"), false);
			return Load(fresh.FlowProjects.Single(p => p.FlowProjectGuid == project.FlowProjectGuid), fresh);
		}

		public static Subject AddSubject(FlowProject project, string last, string first, string studentId)
		{
			Subject subject = Subject.CreateNewSubject(project);
			subject.SubjectData["Last Name"].Value = last;
			subject.SubjectData["First Name"].Value = first;
			subject.SubjectData["Student ID"].Value = studentId;
			subject.FlowProjectGuid = project.FlowProjectGuid;
			subject.Save();
			return subject;
		}
	}
}
