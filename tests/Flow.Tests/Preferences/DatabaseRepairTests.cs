using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Flow.View.Dialogs;
using Flow.View.Preferences;
using Xunit;

namespace Flow.Tests.Preferences
{
	/// <summary>
	/// Utilities ▸ Repair Database on a project database chosen with Browse: subjects
	/// missing a name or ticket get placeholders, a subject stored twice is kept once.
	/// </summary>
	[Collection("Schema")]
	public class DatabaseRepairTests
	{
		public DatabaseRepairTests()
		{
			WpfStandIns.Register();
		}

		/// <summary>
		/// A copy of a project database with three subjects; the rows are then changed as given.
		/// </summary>
		static string Database(params string[] changes)
		{
			FlowProject project = SchemaBed.NewProject("Repair Day");
			foreach (string name in new[] { "SMITH", "JONES", "BROWN" })
			{
				Subject subject = SchemaBed.AddSubject(project, name, "Kid", name);
				subject.TicketCode = name + "123";
				subject.Save();
			}
			project.SubjectList.Last().AssignImage("brown.jpg", true, "tester");
			project.FlowProjectDataContext.SubmitChanges();
			project.Disconnect();
			string file = Path.Combine(TestFolders.NewFolder(), "chosen.sdf");
			File.Copy(project.DatabasePath, file);
			using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + file))
			{
				connection.Open();
				foreach (string change in changes)
					new SqlCeCommand(change, connection).ExecuteNonQuery();
			}
			return file;
		}

		/// <summary>
		/// The Repair button, after Browse chose the file; returns the messages shown.
		/// </summary>
		static List<string> Repair(string file)
		{
			ControllerBed.Start();
			List<string> shown = new List<string>();
			WpfStandIns.AnswerDialogs(w => { shown.Add(((FlowMessageBox)w).txtMessage.Text); return true; });
			UtilitiesPanel panel = new UtilitiesPanel();
			typeof(UtilitiesPanel).GetField("file", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, file);
			typeof(UtilitiesPanel).GetMethod("btnRepairDatabase_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, null });
			return shown;
		}

		static List<string> Rows(string file, string query)
		{
			List<string> rows = new List<string>();
			using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + file))
			{
				connection.Open();
				SqlCeDataReader reader = new SqlCeCommand(query, connection).ExecuteReader();
				while (reader.Read())
					rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
			}
			return rows;
		}

		[Fact]
		public void SubjectsMissingANameOrTicketGetPlaceholders()
		{
			string file = Database("UPDATE Subject SET FirstName = '', TicketCode = NULL WHERE LastName = 'JONES'");
			List<string> smith = Rows(file, "SELECT FirstName, TicketCode FROM Subject WHERE LastName = 'SMITH'");

			List<string> shown = Repair(file);

			Assert.Equal(new[] { "Removed multiple missing required fields" }, shown);
			string jones = Rows(file, "SELECT FirstName, TicketCode FROM Subject WHERE LastName = 'JONES'").Single();
			Assert.Matches("^No Data\\|[A-Z0-9]{8}$", jones);
			Assert.Equal(smith, Rows(file, "SELECT FirstName, TicketCode FROM Subject WHERE LastName = 'SMITH'"));
			Assert.Equal(new[] { "Database does not need to be repaired." }, Repair(file));

			// A subject stored twice is kept once; BROWN, added after both, stays.
			file = Database("UPDATE Subject SET SubjectGuid = (SELECT SubjectGuid FROM Subject WHERE LastName = 'SMITH') WHERE LastName = 'JONES'");
			Assert.Equal(new[] { "Removed multiple duplicated subjects" }, Repair(file));
			Assert.Equal(new[] { "BROWN", "JONES" }, Rows(file, "SELECT LastName FROM Subject ORDER BY LastName"));
		}
	}
}
