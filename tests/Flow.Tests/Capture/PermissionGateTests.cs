using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Flow.Controller;
using Flow.Lib.Helpers;
using Flow.Lib.Preferences;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using StructureMap;
using Xunit;

namespace Flow.Tests.Capture
{
	/// <summary>
	/// The users' permissions (Preferences, Permissions) gate what capture does to a subject's
	/// images: an image goes back to the hot folder only with CanUnassignImagesFromSubjects. The
	/// capture controller's handler as the subject panels raise it; the capture screen that Main
	/// joins the controller to cannot be built under Mono (its dock and panels), so the controller
	/// is given the flow controller alone.
	/// </summary>
	[Collection("Schema")]
	public class PermissionGateTests
	{
		public PermissionGateTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void AnImageGoesBackToTheHotFolderOnlyWithTheUnassignPermission()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Unassign Day")));
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			smith.AssignImage("DSC_0007.JPG", true, "tester");
			SubjectImage image = smith.ImageList.Single();
			File.WriteAllText(image.ImagePath, "jpeg");
			PermissionsPreferences permissions = fc.ProjectController.FlowMasterDataContext.PreferenceManager.Permissions;
			string hotFolder = TestFolders.NewFolder();
			fc.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory = hotFolder;
			CaptureController capture = ObjectFactory.GetInstance<CaptureController>();
			typeof(CaptureController).GetField("_flowController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(capture, fc);
			EventArgs<IEnumerable<SubjectImage>> unassign = new EventArgs<IEnumerable<SubjectImage>>(new[] { image });
			try
			{
				permissions.CanUnassignImagesFromSubjects = false;
				capture.SubjectRecordController_ImageUnassigned(this, unassign);
				Assert.Same(image, smith.ImageList.Single());

				permissions.CanUnassignImagesFromSubjects = true;
				capture.SubjectRecordController_ImageUnassigned(this, unassign);
				Assert.Empty(smith.ImageList);
				string returned = Path.Combine(hotFolder, "DSC_0007.JPG");
				for (int wait = 0; wait < 50 && !File.Exists(returned); wait++)
					Thread.Sleep(100);
				Assert.Equal("jpeg", File.ReadAllText(returned));
			}
			finally
			{
				permissions.CanUnassignImagesFromSubjects = true;
			}
		}
	}
}
