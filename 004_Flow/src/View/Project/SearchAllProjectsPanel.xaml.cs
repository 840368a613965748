/*
 * Searches every project database for subjects whose first or last name contains the typed term,
 * or whose ticket code equals it, and lists the matches sorted by last name. Each project's SQL
 * Server Compact file is backed up before it is queried. Results live in the controller's shared
 * list, which the column headers re-sort and rebind. A ".nst." or ".s." prefix on the term also
 * opens the last match found, and the Open button opens a chosen row. Either way, navigation goes
 * through OpenAndGoto, which waits for the project's subjects to load when it switches projects.
 */
#region Using Directives

using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Project.Base;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

#endregion Using Directives

namespace Flow.View.Project
{
	public partial class SearchAllProjectsPanel : ProjectPanelBase
	{
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		public SearchAllProjectsPanel()
		{
			this.InitializeComponent();

			this.txtSearchAllProjects.Focus();
		}

		protected override void OnSetFlowController()
		{
			this.DataContext = ProjectController;
			this.txtSearchAllProjects.Focus();
		}

		public void RefreshBindings()
		{
			this.txtSearchAllProjects.Focus();
		}

		private void btnSearchAllProjects_Click(object sender, RoutedEventArgs e)
		{
			SearchAllProjects();
		}

		private void SearchAllProjects()
		{
			logger.Info("Clicked Search All Projects button");

			// Set by either prefix; then the last row read, from the last project that has a
			// match, becomes the navigation target.
			bool hasNSTprefix = false;

			FlowProject navOpenTo = null;
			string ticketCode = "";

			// Lowercased to match the LOWER() calls in the query; for example ".S.AB12" becomes
			// "ab12" with the flag set.
			string term = txtSearchAllProjects.Text.ToLower();
			if (term.StartsWith(".nst."))
			{
				term = term.Replace(".nst.", "");
				hasNSTprefix = true;
			}
			if (term.StartsWith(".s."))
			{
				term = term.Replace(".s.", "");
				hasNSTprefix = true;
			}

			// An empty term, including one that was only a prefix, returns before the shared list
			// is cleared, so earlier results stay shown.
			if (term.Length < 1)
			{
				return;
			}

			// This is the controller's own list, cleared in place and refilled; after the loop it
			// is replaced by a sorted copy.
			List<AllProjectSearchResult> rawList = ProjectController.AllProjectsSearchResults;
			rawList.Clear();

			foreach (FlowProject flowProject in FlowMasterDataContext.FlowProjects)
			{
				flowProject.FlowMasterDataContext = FlowMasterDataContext;

				SqlCeConnection sqlConnection = new SqlCeConnection(flowProject.ConnectionString);
				SqlCeEngine engine = new SqlCeEngine(flowProject.ConnectionString);

				// Make a backup copy of the sdf before searching it, to protect against Sdf corruption.
				FlowController.ProjectController.BackupSDF35(engine, sqlConnection.Database);

				// The engine is needed only for the backup, so it is disposed before the
				// connection is opened.
				engine.Dispose();

				sqlConnection.Open();

				// Names match when they contain the term anywhere, so "ann" finds "Joanne", while
				// a ticket code must equal the term exactly.
				SqlCeCommand cmd = new SqlCeCommand("select FirstName, LastName, TicketCode from Subject where (LOWER(FirstName) like @likeTerm or LOWER(LastName) like @likeTerm  or LOWER(TicketCode) = @term)", sqlConnection);
				cmd.Parameters.AddWithValue("@likeTerm", "%" + term + "%");
				cmd.Parameters.AddWithValue("@term", term);

				// A failing query or read ends this project's rows without stopping the loop; rows
				// already added are kept.
				try
				{
					SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.None); // rs have forward-only cursor

					while (rs.Read())
					{
						string FirstName = rs.GetString(0);
						string LastName = rs.GetString(1);

						string TicketCode = rs.GetString(2);

						rawList.Add(new AllProjectSearchResult(FirstName, LastName, flowProject, flowProject.FlowProjectName, TicketCode));

						if (hasNSTprefix == true)
						{
							navOpenTo = flowProject;
							ticketCode = TicketCode;
						}
					}
				}
				catch (Exception)
				{
				}

				sqlConnection.Close();
				sqlConnection.Dispose();
			}

			// The property now points to a new sorted list, which is why ItemsSource is assigned
			// again below.
			ProjectController.AllProjectsSearchResults = rawList.OrderBy(p => p.LastName).ToList();
			ProjectController.UpdateAllProjectsSearchResults();
			logger.Info("Search All Subjects returned {0} results for term '{1}'", rawList.Count, term);

			lstSearchResults.ItemsSource = ProjectController.AllProjectsSearchResults;
			lstSearchResults.UpdateLayout();

			if (hasNSTprefix == true && navOpenTo != null)
			{
				OpenAndGoto(navOpenTo, ticketCode);
			}

			// The box is emptied and refocused so the next search can be typed at once.
			txtSearchAllProjects.Text = "";
			txtSearchAllProjects.Focus();
		}

		private void FullName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			//do nothing
		}

		private void ProjectColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			List<AllProjectSearchResult> rawList = ProjectController.AllProjectsSearchResults;

			// Sorts by project name, then by last name within each project.
			ProjectController.AllProjectsSearchResults = rawList.OrderBy(p => p.ProjectName).ThenBy(p => p.LastName).ToList();
			ProjectController.UpdateAllProjectsSearchResults();

			lstSearchResults.ItemsSource = ProjectController.AllProjectsSearchResults;
			lstSearchResults.UpdateLayout();
		}


		private void SubjectColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			List<AllProjectSearchResult> rawList = ProjectController.AllProjectsSearchResults;

			ProjectController.AllProjectsSearchResults = rawList.OrderBy(p => p.LastName).ToList();
			ProjectController.UpdateAllProjectsSearchResults();

			lstSearchResults.ItemsSource = ProjectController.AllProjectsSearchResults;
			lstSearchResults.UpdateLayout();
		}


		private void OpenAndGoto(FlowProject newFlowProject, string newTicketCode)
		{
			// When the target is already the open project, its data is loaded, so the ticket can
			// be opened right away.
			if (newFlowProject == CurrentFlowProject)
			{
				ProjectController.OpenCapture();
				ProjectController.GotoTicketID(newTicketCode);
			}
			else
			{
				// If no project is current after Load, no handler is attached and nothing is
				// opened.
				ProjectController.Load(newFlowProject);

				//we must wait for the load to complete in a async fashion
				if (ProjectController.CurrentFlowProject != null)
				{
					// Load may finish later; the handler waits for subject data so the ticket
					// lookup has rows to find. It removes itself on the first SubjectDataLoaded of
					// that context.
					FlowProjectDataContext dataContext = ProjectController.CurrentFlowProject.FlowProjectDataContext;
					// Declared as null first so that the lambda can refer to itself when it
					// unsubscribes.
					EventHandler openTicket = null;
					openTicket = (a, b) =>
					{
						dataContext.SubjectDataLoaded -= openTicket;
						ProjectController.OpenCapture();
						ProjectController.GotoTicketID(newTicketCode);
					};
					dataContext.SubjectDataLoaded += openTicket;
				}
			}
		}

		private void btnOpen_Click(object sender, RoutedEventArgs e)
		{
			// Each Open button's DataContext is the result row it belongs to.
			FlowProject flowProjectNavOpenTo = ((sender as Button).DataContext as AllProjectSearchResult).FlowProject;
			string ticketCode = ((sender as Button).DataContext as AllProjectSearchResult).TicketCode;
			logger.Info("Clicked Open button, going to ticket code {0}", ticketCode);

			OpenAndGoto(flowProjectNavOpenTo, ticketCode);

			txtSearchAllProjects.Focus();
		}

		private void txtSearchAllProjects_KeyDown(object sender, KeyEventArgs e)
		{
			// Return runs the same search as the button.
			if (e.Key == Key.Return)
			{
				SearchAllProjects();
			}
		}
	}
}
