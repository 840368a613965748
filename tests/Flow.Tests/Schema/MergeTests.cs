using System;
using System.IO;
using System.Linq;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Xunit;

namespace Flow.Tests.Schema
{
	[Collection("Schema")]
	public class MergeTests
	{
		public MergeTests()
		{
			WpfStandIns.Register();
		}

		/// <summary>
		/// Another machine's copy of a project (an uncompressed project folder) brings a
		/// newer edit of a shared subject and a new subject with its image into the project. The
		/// steps are MergeManager's: its own run hands work between threads through
		/// Dispatcher.Invoke, which under Mono never returns.
		/// </summary>
		[Fact]
		public void MergeTakesNewerEditsNewSubjectsAndTheirImages()
		{
			FlowProject root = SchemaBed.NewProject("Merge Day");
			Subject smith = SchemaBed.AddSubject(root, "Smith", "Anna", "100");
			smith.SubjectData["Grade"].Value = "5";
			smith.Save();
			root.PrepareForExport();

			string copyDir = TestFolders.NewFolder();
			string copyDb = Path.Combine(copyDir, root.FlowProjectGuid + ".sdf");
			File.Copy(root.LocalDBPath, copyDb);
			FlowProject copy = new FlowProject(copyDb, SchemaBed.Master);
			copy.FlowProjectDataContext.InitSubjectList();
			Subject copySmith = copy.SubjectList.Single();
			copySmith.SubjectData["Grade"].Value = "6";
			copySmith.DateModified = DateTime.Now.AddMinutes(1);
			copySmith.Save();
			Subject jones = SchemaBed.AddSubject(copy, "Jones", "Ben", "200");
			string image = Path.GetFileName(jones.AssignImage("IMG_7.JPG", "other"));
			copy.PrepareForExport();
			copy.Disconnect();
			Directory.CreateDirectory(Path.Combine(copyDir, "Image"));
			File.WriteAllText(Path.Combine(copyDir, "Image", image), "jpeg");

			FlowProject incoming = new FlowProject(copyDb, SchemaBed.Master);
			DbVersionManager.SynchFlowProject(incoming);
			incoming.FlowProjectDataContext.addMoreColumnsToSubjectFields();
			incoming.FlowProjectDataContext.InitSubjectList();
			root.FlowProjectDataContext.InitSubjectList();
			foreach (Subject subject in incoming.SubjectListMerge)
			{
				root.MergeSubject(subject, copyDir, false, false);
			}
			root.FlowProjectDataContext.SubmitChanges();

			FlowProject merged = SchemaBed.Reload(root);
			Assert.Equal("6", merged.SubjectList.Single(s => s.SubjectData["Last Name"].Value.ToString() == "Smith").SubjectData["Grade"].Value.ToString());
			Subject mergedJones = merged.SubjectList.Single(s => s.SubjectData["Last Name"].Value.ToString() == "Jones");
			Assert.Equal("IMG_7.JPG", mergedJones.ImageList.Single().ImageOriginalFileName);
			Assert.True(File.Exists(Path.Combine(merged.ImageDirPath, image)));
		}
	}
}
