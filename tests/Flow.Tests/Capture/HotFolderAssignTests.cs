/*
 * Runs one hot-folder image through assignment and checks every effect. The subject record
 * controller is given the flow controller's project controller, records the image on the current
 * subject and returns its path in the project. MoveFile then carries the file there. Handlers log
 * the follow-ups in the order they are raised, so the end can check both their order and the path
 * print receives.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Flow.Controller;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using StructureMap;
using Xunit;

namespace Flow.Tests.Capture
{
	/// <summary>
	/// A hot-folder image assigned to the current subject, as CaptureController's handler
	/// does it for each file: the subject record controller names and records the image, then
	/// ProjectController.MoveFile takes the file into the project; the order-entry trigger and
	/// auto print follow.
	/// </summary>
	[Collection("Schema")]
	public class HotFolderAssignTests
	{
		public HotFolderAssignTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void AssignedImageMovesIntoTheProjectAndRaisesItsFollowUps()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Assign Day")));
			SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			Subject jones = SchemaBed.AddSubject(project, "Jones", "Ben", "2");
			// Trigger 8 and AutoPrintLayout are both switched on before the assignment, since the
			// last assertion expects one order-entry and one print follow-up.
			project.FlowProjectDataContext.ProjectEventTriggers.Single(t => t.EventTriggerID == 8).Active = true;
			fc.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout = true;
			// Jones, the second subject added, is made current, so finding the image on Jones
			// shows that assignment follows the current item.
			project.SubjectList.CurrentItem = jones;
			SubjectRecordController records = ObjectFactory.GetInstance<SubjectRecordController>();
			records.ProjectController = fc.ProjectController;
			List<string> followUps = new List<string>();
			records.ShowOrderEntryRequested += (s, e) => followUps.Add("order entry");
			records.AutoPrint += (s, e) => followUps.Add("print " + e.Data);
			string shot = Path.Combine(TestFolders.NewFolder(), "DSC_0042.JPG");
			File.WriteAllText(shot, "jpeg");

			string name = records.AssignHotfolderImage(Path.GetFileName(shot));
			// The returned name is already a full path under ImageDirPath, as the ImageFileName
			// assertion shows. Path.Combine returns a rooted second argument unchanged, so the
			// destination is that path.
			fc.ProjectController.MoveFile(shot, Path.Combine(project.ImageDirPath, name));

			Assert.False(File.Exists(shot));
			Assert.Equal("jpeg", File.ReadAllText(Path.Combine(project.ImageDirPath, name)));
			SubjectImage image = jones.ImageList.Single();
			Assert.Equal(Path.Combine(project.ImageDirPath, image.ImageFileName), name);
			Assert.Equal("DSC_0042.JPG", image.ImageOriginalFileName);
			Assert.Equal(new[] { "order entry", "print " + name }, followUps);
		}
	}
}
