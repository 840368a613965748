using System.Collections.Generic;
using System.IO;
using System.Linq;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Flow.View.Dialogs;
using Xunit;

namespace Flow.Tests.Edit
{
	/// <summary>
	/// ProjectController's repairs of a project's images: orphaned image files given back to the
	/// subject their name gives and retouched PNGs taking the place of their JPGs.
	/// </summary>
	[Collection("Schema")]
	public class ImageRepairTests
	{
		public ImageRepairTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void OrphanedImagesGoToTheOneSubjectTheirNameGives()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Orphans")));
			// There is one Smith, there are two subjects named Jones Ben of whom only one has an
			// image, and there are two subjects named Lee Cy with none.
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			SchemaBed.AddSubject(project, "Jones", "Ben", "2");
			Subject jonesWithImages = SchemaBed.AddSubject(project, "Jones", "Ben", "3");
			jonesWithImages.AssignImage("kept.jpg", true, "tester");
			SchemaBed.AddSubject(project, "Lee", "Cy", "4");
			SchemaBed.AddSubject(project, "Lee", "Cy", "5");
			project.FlowProjectDataContext.SubmitChanges();
			// kept.jpg is already assigned. The other files vary the separator and the extension's
			// case; one names no subject, and one is not a JPG.
			foreach (string name in new[] { "kept.jpg", "Smith_Anna_01.jpg", "Jones-Ben-02.JPG", "Lee_Cy_03.jpg", "Nobody_Here_04.jpg", "Smith_Anna.txt" })
				File.WriteAllText(Path.Combine(project.ImageDirPath, name), "");
			List<string> shown = new List<string>();
			// Every dialog is answered with true, and its message text is recorded, so the summary
			// shown at the end can be checked.
			WpfStandIns.AnswerDialogs(w => { shown.Add(((FlowMessageBox)w).txtMessage.Text); return true; });

			fc.ProjectController.FixOrphanedImages();

			Assert.Equal(new[] { "Smith_Anna_01.jpg" }, smith.ImageList.Select(i => i.ImageFileName));
			// Jones-Ben-02.JPG goes to the Jones Ben who already has kept.jpg, despite its hyphens
			// and upper-case extension.
			Assert.Equal(new[] { "Jones-Ben-02.JPG", "kept.jpg" }, jonesWithImages.ImageList.Select(i => i.ImageFileName).OrderBy(n => n));
			// Three images in all: kept.jpg plus the two attached files. Lee_Cy_03.jpg stays
			// unattached with two Lee Cy subjects to choose from, and Nobody_Here_04.jpg and the
			// .txt file are not taken.
			Assert.Equal(3, project.FlowProjectDataContext.SubjectImages.Count());
			// The count of 2 matches the two files attached.
			Assert.Equal(new[] { "Done fixing orphaned images: 2" }, shown);
		}

		[Fact]
		public void ReturnedPngTakesThePlaceOfItsJpgAndFlagsTheSubject()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Retouch")));
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			smith.AssignImage("a.JPG", true, "tester");
			smith.AssignImage("b_1.JPG", true, "tester");
			SubjectImage first = smith.ImageList.Single(i => i.ImageFileName == "a.JPG");
			SubjectImage second = smith.ImageList.Single(i => i.ImageFileName == "b_1.JPG");
			// Only the second image has a SydevexSubjectImageID, and only it ends up with
			// ReSydevex set. FlagForMerge starts out false, so the final check shows that the swap
			// set it.
			second.SydevexSubjectImageID = "p-1";
			smith.FlagForMerge = false;
			project.FlowProjectDataContext.SubmitChanges();
			string png = Path.Combine(project.ImageDirPath, "a.png");

			fc.ProjectController.JpgPngSwap(png, "Returned");
			// The swap matches b.png to b_1.JPG, and the empty status is passed through.
			fc.ProjectController.JpgPngSwap(Path.Combine(project.ImageDirPath, "b.png"), "");

			// The name, both paths and the status all follow the PNG: the file name alone, the
			// full PNG path twice, and the status string as given.
			Assert.Equal(new object[] { "a.png", png, png, "Returned" }, new object[] { first.ImageFileName, first.ImagePath, first.ImagePathFullRes, first.RemoteImageServiceStatus });
			Assert.Equal("b.png", second.ImageFileName);
			Assert.True(second.ReSydevex);
			Assert.False(first.ReSydevex);
			Assert.True(smith.FlagForMerge);
		}
	}
}
