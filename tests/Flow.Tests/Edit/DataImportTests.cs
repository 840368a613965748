/*
 * Imports roster files into a project made for each import and checks the saved subjects.
 * ImportFile reads the file with column headers into a table, optionally from a named sheet. It
 * maps the columns onto the project's subject fields with the AutomapAll strategy, runs ImportData
 * and fails on any reported issue. It then reloads the project and returns its subjects keyed by
 * Student ID. The tests cover a CSV file, an XLS workbook read from its first sheet, and one read
 * from a chosen sheet.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Flow.Schema;
using Flow.Schema.Import;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Flow.Tests.Edit
{
	/// <summary>
	/// A subject data file imported into a project as the data import panel drives it:
	/// the file read through FlowImportDataSource, its columns mapped onto the project's fields,
	/// then FlowProject.ImportData.
	/// </summary>
	[Collection("Schema")]
	public class DataImportTests
	{
		public DataImportTests()
		{
			WpfStandIns.Register();
		}

		static Dictionary<string, Subject> ImportFile(string projectName, string file, string sheet = null)
		{
			FlowProject project = SchemaBed.NewProject(projectName);
			FlowImportDataSource source = new FlowImportDataSource(file) { HasColumnHeaders = true };
			// With no sheet name, SourceTable is left as the source sets it; the first XLS test
			// expects that to read the first sheet.
			if (sheet != null)
				source.SourceTable = sheet;
			DataTable table = source.Fill(new DataTable());
			ImportColumnPairCollection<ProjectSubjectField> mappings = new ImportColumnPairCollection<ProjectSubjectField>(
				table, project.FlowProjectDataContext.ProjectSubjectFields.ToList(), ImportColumnStrategies.AutomapAll);

			List<string> issues = project.ImportData(mappings, table, null, null, Path.GetDirectoryName(file), "", false, "", null, "");

			Assert.True(issues.Count == 0, string.Join("\n", issues));
			// Reloading reads the subjects back from the database. ToDictionary throws on a
			// repeated Student ID, so a row imported twice fails here.
			return SchemaBed.Reload(project).SubjectList.ToDictionary(s => s.SubjectData["Student ID"].Value.ToString());
		}

		[Fact]
		public void CsvRowsBecomeSubjects()
		{
			string file = Path.Combine(TestFolders.NewFolder(), "roster.csv");
			// Four data rows: a quoted last name holding a comma, a plain one, a row of empty
			// fields and one missing its Grade.
			File.WriteAllText(file,
				"Last Name,First Name,Student ID,Grade\r\n" +
				"\"Smith, Jr.\",Anna,007,5\r\n" +
				"Jones,Ben,012,3\r\n" +
				",,,\r\n" +
				"Brown,Cara,020\r\n");

			Dictionary<string, Subject> subjects = ImportFile("Csv Import", file);

			// Quoted commas stay in the value, a blank line is no subject, zero-padded ids keep
			// their zeros, and a row short of a field still loads.
			Assert.Equal(new[] { "007", "012", "020" }, subjects.Keys.OrderBy(k => k).ToArray());
			Assert.Equal("Smith, Jr.", subjects["007"].SubjectData["Last Name"].Value.ToString());
			Assert.Equal("3", subjects["012"].SubjectData["Grade"].Value.ToString());
		}

		[Fact]
		public void XlsRowsOfTheFirstSheetBecomeSubjects()
		{
			string file = Path.Combine(TestFolders.NewFolder(), "roster.xls");
			HSSFWorkbook workbook = new HSSFWorkbook();
			ISheet sheet = workbook.CreateSheet("Roster");
			object[][] rows =
			{
				new object[] { "Last Name", "First Name", "Student ID", "Grade" },
				new object[] { "Smith", "Anna", 1001d, 5d },
				new object[] { "Jones", "Ben", 1002d, 3d },
				null,
				new object[] { "Brown", null, 1003d, 4d },
			};
			// Row indexes follow the array, so the null entry leaves sheet row 3 uncreated and
			// Brown sits at row 4 after a gap.
			for (int r = 0; r < rows.Length; r++)
			{
				if (rows[r] == null)
					continue;
				IRow row = sheet.CreateRow(r);
				for (int c = 0; c < rows[r].Length; c++)
				{
					// Brown's first-name cell is never created, so the row has a hole at column 1
					// rather than an empty string.
					if (rows[r][c] == null)
						continue;
					if (rows[r][c] is string)
						row.CreateCell(c).SetCellValue((string)rows[r][c]);
					else
						row.CreateCell(c).SetCellValue((double)rows[r][c]);
				}
			}
			// A second sheet after Roster, whose text must not turn up among the subjects.
			workbook.CreateSheet("Notes").CreateRow(0).CreateCell(0).SetCellValue("not imported");
			using (FileStream stream = File.Create(file))
			{
				workbook.Write(stream);
			}

			Dictionary<string, Subject> subjects = ImportFile("Xls Import", file);

			// An empty row and a missing cell shift no value into another column, and the empty
			// first name is saved as the default.
			Assert.Equal(new[] { "1001", "1002", "1003" }, subjects.Keys.OrderBy(k => k).ToArray());
			Assert.Equal("Anna", subjects["1001"].SubjectData["First Name"].Value.ToString());
			Assert.Equal("3", subjects["1002"].SubjectData["Grade"].Value.ToString());
			Assert.Equal("4", subjects["1003"].SubjectData["Grade"].Value.ToString());
			Assert.Equal("NoData", subjects["1003"].SubjectData["First Name"].Value.ToString());
		}

		[Fact]
		public void XlsRowsOfTheChosenSheetBecomeSubjects()
		{
			string file = Path.Combine(TestFolders.NewFolder(), "roster.xls");
			HSSFWorkbook workbook = new HSSFWorkbook();
			foreach (string name in new[] { "Staff", "Students" })
			{
				ISheet sheet = workbook.CreateSheet(name);
				IRow header = sheet.CreateRow(0);
				IRow row = sheet.CreateRow(1);
				// The first three values are the headers and the last three the data row. The
				// Students sheet gives Last Name Students, First Name S and Student ID 2; the
				// Staff sheet gives Staff, S and 1.
				string[] values = { "Last Name", "First Name", "Student ID", name, name.Substring(0, 1), name == "Staff" ? "1" : "2" };
				for (int c = 0; c < 3; c++)
				{
					header.CreateCell(c).SetCellValue(values[c]);
					row.CreateCell(c).SetCellValue(values[c + 3]);
				}
			}
			using (FileStream stream = File.Create(file))
			{
				workbook.Write(stream);
			}

			Dictionary<string, Subject> subjects = ImportFile("Xls Sheet Import", file, "Students");

			Assert.Equal(new[] { "2" }, subjects.Keys.ToArray());
			Assert.Equal("Students", subjects["2"].SubjectData["Last Name"].Value.ToString());
		}
	}
}
