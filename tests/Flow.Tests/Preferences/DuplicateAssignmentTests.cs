using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Flow.Controller;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Schema;
using Flow.View.Preferences;
using Xunit;

namespace Flow.Tests.Preferences
{
	/// <summary>
	/// Preferences ▸ Utilities ▸ duplicate image assignments: an image file assigned to
	/// more than one subject is listed with each subject's ticket code, a file of one subject is not.
	/// </summary>
	[Collection("Schema")]
	public class DuplicateAssignmentTests
	{
		public DuplicateAssignmentTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void AFileAssignedToTwoSubjectsIsListedWithBothTickets()
		{
			FlowController fc = ControllerBed.Start();
			FlowProject project = ControllerBed.Open(fc, ControllerBed.Find(fc, SchemaBed.NewProject("Duplicates")));
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "T1");
			Subject jones = SchemaBed.AddSubject(project, "Jones", "Ben", "T2");
			Subject brown = SchemaBed.AddSubject(project, "Brown", "Cy", "T3");
			smith.AssignImage("same.jpg", true, "tester");
			jones.AssignImage("same.jpg", true, "tester");
			brown.AssignImage("own.jpg", true, "tester");
			project.FlowProjectDataContext.SubmitChanges();
			string listed = Path.Combine(FlowContext.FlowTempDirPath, "DuplicateImageAssignments.csv");
			File.Delete(listed);
			WpfStandIns.AnswerDialogs(w => true);

			UtilitiesPanel panel = new UtilitiesPanel { FlowController = fc };
			try
			{
				typeof(UtilitiesPanel).GetMethod("btnImageDuplicateAssignment_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, null });
			}
			catch (TargetInvocationException e) when (e.InnerException is Win32Exception)
			{
				// The list is then opened with the shell, which this machine may not have.
			}

			Assert.Equal(new[] { smith.TicketCode + ", same.jpg", jones.TicketCode + ", same.jpg" }.OrderBy(l => l), File.ReadAllLines(listed).OrderBy(l => l));
		}
	}
}
