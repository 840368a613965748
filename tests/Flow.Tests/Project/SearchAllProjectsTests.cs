using System.IO;
using System.Linq;
using System.Reflection;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Tests.Controllers;
using Flow.Tests.Lib;
using Flow.Tests.Schema;
using Flow.View.Project;
using Xunit;

namespace Flow.Tests.Project
{
	/// <summary>
	/// Search all projects: the search panel asks every project database of the master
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

		/// <summary>
		/// The term typed into the panel's box and searched (the Search button or Return); returns
		/// the result list the panel shows, of this test's projects (other tests' projects share
		/// the master database).
		/// </summary>
		static string[] Search(FlowController fc, string term)
		{
			SearchAllProjectsPanel panel = new SearchAllProjectsPanel { FlowController = fc };
			panel.txtSearchAllProjects.Text = term;
			typeof(SearchAllProjectsPanel).GetMethod("SearchAllProjects", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);
			Assert.Same(fc.ProjectController.AllProjectsSearchResults, panel.lstSearchResults.ItemsSource);
			return fc.ProjectController.AllProjectsSearchResults.Where(r => r.ProjectName.StartsWith("Search "))
				.Select(r => r.ProjectName + ":" + r.LastName + "," + r.FirstName + "," + r.TicketCode).ToArray();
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
			FlowController fc = ControllerBed.Start();

			Assert.Equal(new[] { "Search South:Goldsmith,Cara,T300", "Search North:Smith,Anna,T100" }, Search(fc, "SMITH"));
			Assert.Equal(new[] { "Search South:Brown,Dan,T400" }, Search(fc, "T400"));
			Assert.Empty(Search(fc, "t40"));
		}

		// The blueprint manager's import: a row's subject code found in two projects gives both
		// entries the row's package and shipping data, which the export then writes. The first
		// column is empty, and the fields after it keep their columns.
		[Fact]
		public void ImportedRowFillsEveryProjectTheCodeMatches()
		{
			AddSubject(SchemaBed.NewProject("Orders East"), "Lee", "Eva", "T500");
			AddSubject(SchemaBed.NewProject("Orders West"), "Lee", "Eva", "T500");
			FlowController fc = ControllerBed.Start();
			string file = Path.Combine(TestFolders.NewFolder(), "orders.csv");
			File.WriteAllLines(file, new[] {
				"Ship Address 2,Order ID,Order Date,Customer Name,Ship First Name,Ship Last Name,Ship Address,Ship City,Ship State,Ship Zip,Ship Country,Subject Online Code,Ref IDS",
				",7,1/2/2024,Eva Lee,Eva,Lee,1 Main St,Springfield,IL,62701,US,T500,P1" });

			BluePrintManagerPanel panel = new BluePrintManagerPanel { FlowController = fc };
			panel.SelectedImportFilePath = file;
			typeof(BluePrintManagerPanel).GetMethod("btnImportIQ_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, null });
			Assert.Equal(new[] { "P1:Springfield", "P1:Springfield" }, fc.ProjectController.AllProjectsSearchResults
				.Where(r => r.ProjectName.StartsWith("Orders ")).Select(r => r.PackageString + ":" + r.ShippingCity));
		}
	}
}
