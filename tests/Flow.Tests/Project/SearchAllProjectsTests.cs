using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Schema;
using Xunit;

namespace Flow.Tests.Project
{
	/// <summary>
	/// Search all projects (job 20): the search panel asks every project database of the master
	/// list for subjects whose first or last name holds the term, or whose ticket code is the
	/// term, ignoring case.
	/// </summary>
	[Collection("Schema")]
	public class SearchAllProjectsTests
	{
		public SearchAllProjectsTests()
		{
			WpfStandIns.Register();
		}

		// The panel's query (SearchAllProjectsPanel.SearchAllProjects), run as it runs it.
		static List<string> Search(FlowMasterDataContext master, string term)
		{
			List<string> found = new List<string>();
			foreach (FlowProject flowProject in master.FlowProjects)
			{
				flowProject.FlowMasterDataContext = master;
				using (SqlCeConnection sqlConnection = new SqlCeConnection(flowProject.ConnectionString))
				{
					sqlConnection.Open();
					SqlCeCommand cmd = new SqlCeCommand("select FirstName, LastName, TicketCode from Subject where (LOWER(FirstName) like @likeTerm or LOWER(LastName) like @likeTerm  or LOWER(TicketCode) = @term)", sqlConnection);
					cmd.Parameters.AddWithValue("@likeTerm", "%" + term + "%");
					cmd.Parameters.AddWithValue("@term", term);
					try
					{
						SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.None);
						while (rs.Read())
						{
							found.Add(flowProject.FlowProjectName + ":" + rs.GetString(1) + "," + rs.GetString(0) + "," + rs.GetString(2));
						}
					}
					catch (System.Exception)
					{
					}
				}
			}
			// Other tests' projects share the master database.
			return found.Where(f => f.StartsWith("Search ")).ToList();
		}

		// A subject as a data import brings it in: names and its own ticket code.
		static void AddSubject(FlowProject project, string last, string first, string ticket)
		{
			Subject subject = Subject.CreateNewSubject(project);
			subject.SubjectData["Last Name"].Value = last;
			subject.SubjectData["First Name"].Value = first;
			subject.TicketCode = ticket;
			subject.FlowProjectGuid = project.FlowProjectGuid;
			subject.Save();
		}

		[Fact]
		public void NamesMatchInsideAndTicketsMatchWhole()
		{
			FlowProject north = SchemaBed.NewProject("Search North");
			FlowProject south = SchemaBed.NewProject("Search South");
			AddSubject(north, "Smith", "Anna", "T100");
			AddSubject(north, "Jones", "Ben", "T200");
			AddSubject(south, "Goldsmith", "Cara", "T300");
			AddSubject(south, "Brown", "Dan", "T400");

			Assert.Equal(new[] { "Search North:Smith,Anna,T100", "Search South:Goldsmith,Cara,T300" }, Search(SchemaBed.Master, "smith").OrderBy(s => s).ToArray());
			Assert.Equal(new[] { "Search South:Brown,Dan,T400" }, Search(SchemaBed.Master, "t400").ToArray());
			Assert.Empty(Search(SchemaBed.Master, "t40"));
		}
	}
}
