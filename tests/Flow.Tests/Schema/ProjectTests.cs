/*
 * Round-trips FlowProject data through SchemaBed.Reload and checks subject fields, images, ticket
 * codes and the master's organization. It also checks the project's image file name formats.
 * Finally it checks ImportData matching rows on Student ID, first without and then with adding
 * unmatched ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Xunit;

namespace Flow.Tests.Schema
{
	[Collection("Schema")]
	public class ProjectTests
	{
		public ProjectTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void ProjectFromTemplateKeepsSubjectsAndImagesAcrossReload()
		{
			FlowProject project = SchemaBed.NewProject("Spring Portraits");
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
			smith.SubjectData["Grade"].Value = "5";
			smith.Save();
			smith.AssignImage("DSC_0042.JPG", "tester");
			project.PrepareForExport();

			FlowProject reloaded = SchemaBed.Reload(project);

			Subject subject = reloaded.SubjectList.Single();
			Assert.Equal("Smith", subject.SubjectData["Last Name"].Value.ToString());
			Assert.Equal("5", subject.SubjectData["Grade"].Value.ToString());
			// Empty grades are filtered out, so only the saved 5 is compared.
			Assert.Equal(new[] { "5" }, reloaded.UniqueGrades.Where(g => g != "").ToArray());
			Assert.Equal("DSC_0042.JPG", subject.ImageList.Single().ImageOriginalFileName);
			Assert.Equal("Spring Portraits", reloaded.FlowProjectDataContext.Control_FlowProjects.Single().FlowProjectName);
			// The organization name is the one SchemaBed.Master inserts.
			Assert.Equal("Lincoln Elementary", reloaded.FlowProjectDataContext.Control_Organizations.Single().OrganizationName);
		}

		[Fact]
		public void NewSubjectKeepsItsTicketCodeAcrossReload()
		{
			FlowProject project = SchemaBed.NewProject("Ticket Day");
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");

			Subject subject = SchemaBed.Reload(project).SubjectList.Single();
			// The ticket code is eight characters long and has the same value after reload.
			Assert.Equal(8, smith.TicketCode.Length);
			Assert.Equal(smith.TicketCode, subject.TicketCode);
		}

		[Fact]
		public void AssignedImagesAreNamedByTheProjectFormat()
		{
			FlowProject project = SchemaBed.NewProject("Fall 2024");
			Subject smith = SchemaBed.AddSubject(project, "O'Brien", "Anna", "100");
			Func<int, string, string, string> assign = (format, field1, field2) =>
			{
				project.ImageFormatTypeID = format;
				project.ImageFormatSeparatorChar = "-";
				project.ImageFormatField1 = field1;
				project.ImageFormatField2 = field2;
				// A new formatter is built on each call so the settings just written take effect.
				project._imageFileNameFormatter = new ImageFileNameFormatter(project);
				return Path.GetFileName(smith.AssignImage("DSC 0042.JPG", "tester"));
			};

			// APPEND: the project name and last name lose their space and apostrophe, and the
			// original name loses its space. The parts are joined by "-" and end with the counter
			// 00001.
			Assert.Equal("Fall2024-OBrien-DSC0042-00001.JPG", assign(ImageFileNameFormatter.IMAGE_FORMAT_TYPE_APPEND, "~FlowProjectName", "~Subject.Last Name"));
			// REPLACE drops the original name and the "!", and the counter moves on to 00002 for
			// the second image.
			Assert.Equal("Gym-00002.JPG", assign(ImageFileNameFormatter.IMAGE_FORMAT_TYPE_REPLACE, "Gym!", null));
			// An empty file under the original name makes the pure name collide, so _1 is expected
			// before the extension.
			File.WriteAllText(Path.Combine(project.ImageDirPath, "DSC 0042.JPG"), "");
			Assert.Equal("DSC 0042_1.JPG", assign(ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL_PURE, null, null));
			// ~Grade, without the Subject. prefix used above, is expected to throw exactly
			// Exception, since Assert.Throws does not accept subclasses.
			Assert.Throws<Exception>(() => assign(ImageFileNameFormatter.IMAGE_FORMAT_TYPE_APPEND, "~Grade", null));
		}

		[Fact]
		public void ImportUpdatesKeyedSubjectsAndAddsNewOnesWithNewFields()
		{
			FlowProject project = SchemaBed.NewProject("Import Day");
			Subject smith = SchemaBed.AddSubject(project, "Smith", "Anna", "100");
			smith.SubjectData["Grade"].Value = "5";
			smith.Save();

			DataTable table = new DataTable();
			foreach (string column in new[] { "Last Name", "First Name", "Student ID", "Grade", "Bus Route" })
			{
				table.Columns.Add(column, typeof(string));
			}
			table.Rows.Add("Smith", "Anna", "100", "", "B1");
			table.Rows.Add("Jones", "Ben", "200", "3", "B2");

			// AutoAssignOrClone maps columns onto existing fields. As the last assertion shows, it
			// also makes a new field for Bus Route.
			ImportColumnPairCollection<ProjectSubjectField> mappings = new ImportColumnPairCollection<ProjectSubjectField>(
				table, project.FlowProjectDataContext.ProjectSubjectFields.ToList(), ImportColumnStrategies.AutoAssignOrClone);
			Assert.True(mappings.NameFieldsAssigned);
			mappings.KeyFields.Add(mappings["Student ID"]);
			// With unmatched rows off, Jones is skipped and only Smith is updated, as the check
			// after the import shows.
			mappings.ImportUnmatched = false;
			List<string> issues = project.ImportData(mappings, table, null, null, null, null, false, null, null, null);

			Assert.Empty(issues);
			Assert.Equal("B1", project.SubjectList.Single().SubjectData["Bus Route"].Value.ToString());

			mappings.ImportUnmatched = true;
			issues = project.ImportData(mappings, table, null, null, null, null, false, null, null, null);

			Assert.Empty(issues);
			FlowProject reloaded = SchemaBed.Reload(project);
			Dictionary<string, Subject> byName = reloaded.SubjectList.ToDictionary(s => s.SubjectData["Last Name"].Value.ToString());
			Assert.Equal(2, byName.Count);
			// Smith's empty Grade cell in the second import leaves the saved 5 in place.
			Assert.Equal("5", byName["Smith"].SubjectData["Grade"].Value.ToString());
			Assert.Equal("B2", byName["Jones"].SubjectData["Bus Route"].Value.ToString());
			Assert.Contains(reloaded.FlowProjectDataContext.ProjectSubjectFields, f => f.ProjectSubjectFieldDisplayName == "Bus Route");
		}
	}
}
