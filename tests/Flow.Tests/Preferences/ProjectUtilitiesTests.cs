/*
 * Runs the Utilities panel's private click handlers through reflection against a project opened in
 * a started controller, then checks what is left in the project. One test clears subject names
 * with direct SQL and expects only the subjects missing both names to be deleted. The other
 * assigns two images, writes a file for only one of them, and clicks the unassign handler twice
 * while recording the text of each message box.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Flow.View.Dialogs;
using Flow.View.Preferences;
using Xunit;

namespace Flow.Tests.Preferences
{
	/// <summary>
	/// Preferences ▸ Utilities on the open project: subjects without a name deleted,
	/// images whose files are gone unassigned.
	/// </summary>
	[Collection("Schema")]
	public class ProjectUtilitiesTests
	{
		public ProjectUtilitiesTests()
		{
			// xUnit builds a new instance for each test, so registration happens before every
			// test.
			WpfStandIns.Register();
		}

		/// <summary>
		/// Each call builds a new panel that holds only the controller. The handler is found by
		/// name among the non-public instance methods and invoked with a null sender and null
		/// arguments, so a renamed handler makes this throw.
		/// </summary>
		static void Click(FlowController fc, string handler)
		{
			UtilitiesPanel panel = new UtilitiesPanel { FlowController = fc };
			typeof(UtilitiesPanel).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, null });
		}

		/// <summary>
		/// Subjects lose their names only outside the program (a subject is not saved without
		/// both), here by SQL as a bad data file would leave them.
		/// </summary>
		[Fact]
		public void SubjectsWithNeitherNameAreDeleted()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject made = SchemaBed.NewProject("Nameless");
			foreach (string name in new[] { "Smith", "Jones", "Brown" })
				SchemaBed.AddSubject(made, name, "Kid", name);
			// The project is disconnected first, so the SQL below works on the database file
			// through its own connection before the controller opens the project again.
			made.Disconnect();
			using (SqlCeConnection connection = new SqlCeConnection(made.ConnectionString))
			{
				connection.Open();
				// Brown loses both names and Jones only the first. The expected result keeps
				// Jones, so a subject with one name left survives.
				new SqlCeCommand("UPDATE Subject SET FirstName = '', LastName = '' WHERE LastName = 'Brown'", connection).ExecuteNonQuery();
				new SqlCeCommand("UPDATE Subject SET FirstName = '' WHERE LastName = 'Jones'", connection).ExecuteNonQuery();
			}
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, made));

			Click(fc, "btnConfirmSubjectDelete_Click");

			// The project is reloaded from its database, and the last names are sorted so the
			// order of the subject list does not matter.
			Assert.Equal(new[] { "Jones", "Smith" }, SchemaBed.Reload(project).SubjectList.Select(s => s.SubjectData["Last Name"].Value.ToString()).OrderBy(n => n));
		}

		[Fact]
		public void ImagesWhoseFilesAreGoneAreUnassignedOnConfirmation()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Missing Files")));
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "1");
			foreach (string name in new[] { "here.jpg", "gone.jpg" })
				smith.AssignImage(name, true, "tester");
			// Only here.jpg gets a file in the image folder, so gone.jpg is the single missing
			// image.
			File.WriteAllText(Path.Combine(project.ImageDirPath, "here.jpg"), "");
			project.FlowProjectDataContext.SubmitChanges();
			List<string> shown = new List<string>();
			// The callback records each message and answers false to the first dialog and true to
			// every later one. The first click's confirmation is therefore refused and nothing is
			// unassigned. On the second click both the confirmation and the "Done!" message are
			// answered true.
			WpfStandIns.AnswerDialogs(w => { shown.Add(((FlowMessageBox)w).txtMessage.Text); return shown.Count > 1; });

			Click(fc, "btnUnassignMissingImages_Click");
			Assert.Equal(2, smith.SubjectImages.Count);
			Click(fc, "btnUnassignMissingImages_Click");

			Assert.Equal(new[] { "here.jpg" }, smith.SubjectImages.Select(i => i.ImageFileName));
			Assert.Equal("Done! Unassigned Missing Images: 1", shown.Last());
		}
	}
}
