/*
 * Searches every project in the master data context for a subject by ticket code, and can run that
 * search for each row of an imported order CSV. All results collect in the shared
 * ProjectController.AllProjectsSearchResults list. The import handler clears that list, fills it
 * through GetSubjectProject and then stamps each row's package and shipping fields onto the
 * entries that row added. The column-header handlers reorder the same list, and the open button
 * loads the result's project before moving to its ticket. The export handler needs an existing
 * destination folder and a non-empty list; it writes the list to a CSV and copies each primary
 * image beside it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

using Flow.Controller;
using Flow.Controller.Project;
using Flow.Controls;
using Flow.Schema.LinqModel.DataContext;
using NLog;

#endregion

namespace Flow.View.Project
{
    /// <summary>
    /// BluePrintManagerPanel
    /// </summary>
    public partial class BluePrintManagerPanel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Registered without metadata, so the value is null until a file is chosen.
        /// </summary>
        protected static DependencyProperty SelectedImportFilePathProperty =
           DependencyProperty.Register("SelectedImportFilePath", typeof(string),
           typeof(BluePrintManagerPanel));

        /// <summary>
        /// Registered without metadata, so it starts as false and the import button stays disabled
        /// until a path is assigned.
        /// </summary>
        protected static DependencyProperty ImportButtonEnabledProperty =
           DependencyProperty.Register("ImportButtonEnabled", typeof(bool),
           typeof(BluePrintManagerPanel));


        #region Constructors

        public BluePrintManagerPanel()
        {
            InitializeComponent();
        }

        #endregion

        protected override void OnSetFlowController()
        {
            // XAML bindings on this panel resolve against the project controller, not the panel
            // itself.
            DataContext = ProjectController;
        }

        public void RefreshBindings()
        {
        }

        #region Properties

        /// <summary>
        /// Only assignments through this CLR setter recompute ImportButtonEnabled; WPF bindings
        /// that call SetValue directly skip it.
        /// </summary>
        public string SelectedImportFilePath
        {
            get { return (string)GetValue(SelectedImportFilePathProperty); }
            set
            {
                SetValue(SelectedImportFilePathProperty, value);
                // Reads the value back through the getter, so both null and "" disable the import
                // button.
                ImportButtonEnabled = !String.IsNullOrEmpty(SelectedImportFilePath);
            }
        }

        public bool ImportButtonEnabled
        {
            get { return (bool)GetValue(ImportButtonEnabledProperty); }
            set { SetValue(ImportButtonEnabledProperty, value); }
        }

        #endregion


        /// <summary>
        /// Opens each project in turn and looks for a Subject whose TicketCode equals term exactly.
        /// For every project with a match it appends one result carrying that project and the
        /// subject's primary image name. It never clears the shared list, so callers decide whether
        /// results accumulate.
        /// </summary>
        private void GetSubjectProject(string term)
        {
            logger.Info("Clicked Search All Projects button");

            // Open each project file
            foreach (FlowProject flowProject in FlowMasterDataContext.FlowProjects)
            {
                // Defaults
                FlowController.ProjectController.QuickLoad(flowProject, true, true);
                flowProject.FlowMasterDataContext = FlowMasterDataContext;

                // Fix any sdf 3.5 issues
                SqlCeConnection con = new SqlCeConnection(flowProject.ConnectionString);
                // The engine and the connection share the project's connection string; the engine
                // is disposed before the connection is opened.
                SqlCeEngine sqlCeEngine = new SqlCeEngine(flowProject.ConnectionString);
                // Receives the engine and the database name taken from the not-yet-opened
                // connection.
                FlowController.ProjectController.BackupSDF35(sqlCeEngine, con.Database);
                sqlCeEngine.Dispose();
                var FirstName = "";
                var LastName = "";
                var TicketCode = "";
                // -1 marks "no subject found": it stays -1 when no row matches or the query
                // throws, which skips the image lookup below.
                var subjectID = -1;
                var ImagePath = "";
                con.Open();

                string sql =
                  "select FirstName, LastName, TicketCode, SubjectID from Subject where TicketCode = @ticketCode";
                SqlCeCommand cmd = new SqlCeCommand(sql, con);
                // The search term is passed as a parameter, not spliced into the SQL text.
                cmd.Parameters.AddWithValue("@ticketCode", term);
                try
                {
                    SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Scrollable);
                    // When several subjects share the ticket code, each row overwrites the last,
                    // so only the final row read becomes the result.
                    while (rs.Read())
                    {
                        FirstName = rs.GetString(0);
                        LastName = rs.GetString(1);
                        TicketCode = rs.GetString(2);
                        subjectID = rs.GetInt32(3);
                    }
                }
                catch (Exception ex)
                {
                    // bad sql or simmilar
                }


                // A valid subject id is taken to be zero or greater.
                if (subjectID > -1)
                {
                    // Only the image flagged IsPrimary is read. With no such image, ImagePath
                    // stays "" and the export later copies nothing for this entry.
                    string sql2 = "select ImageFileName from SubjectImage where SubjectID = " + subjectID.ToString() + " and IsPrimary = 1";
                    SqlCeCommand cmd2 = new SqlCeCommand(sql2, con);
                    try
                    {
                        SqlCeResultSet rs2 = cmd2.ExecuteResultSet(ResultSetOptions.Scrollable);
                        while (rs2.Read())
                        {
                            ImagePath = rs2.GetString(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        // bad sql or simmilar
                    }
                }


                // A project contributes a result only when a subject row was actually read,
                // because TicketCode is still "" otherwise.
                if (!String.IsNullOrEmpty(TicketCode))
                {
                    AllProjectSearchResult proj = new AllProjectSearchResult(
                        FirstName, LastName, flowProject, flowProject.FlowProjectName, TicketCode);
                    proj.ImagePath = ImagePath;

                    ProjectController.AllProjectsSearchResults.Add(proj);
                }

                // The connection is opened and closed once per project inside the loop.
                con.Close();
                con.Dispose();
            }
            // Called once after all projects have been searched, not after each addition.
            ProjectController.UpdateAllProjectsSearchResults();
        }

        private void FullName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Sorts by project name and then by last name. ToList makes a new list instance, so
        /// ItemsSource is reassigned to show it.
        /// </summary>
        private void ProjectColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ProjectController.AllProjectsSearchResults = ProjectController.AllProjectsSearchResults.OrderBy(
                p => p.ProjectName).ThenBy(p => p.LastName).ToList();
            ProjectController.UpdateAllProjectsSearchResults();
            lstSearchResults.ItemsSource = ProjectController.AllProjectsSearchResults;
            lstSearchResults.UpdateLayout();
        }

        /// <summary>
        /// LINQ OrderBy is stable, so subjects with the same last name keep their previous relative
        /// order, for example the project order from the other header.
        /// </summary>
        private void SubjectColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            ProjectController.AllProjectsSearchResults = ProjectController.AllProjectsSearchResults.OrderBy(
                p => p.LastName).ToList();
            ProjectController.UpdateAllProjectsSearchResults();
            lstSearchResults.ItemsSource = ProjectController.AllProjectsSearchResults;
            lstSearchResults.UpdateLayout();
        }

        /// <summary>
        /// In the current project the ticket can be opened at once. Otherwise the project is loaded
        /// first, and going to the ticket waits until the new data context raises
        /// SubjectDataLoaded. If Load leaves no current project, nothing further happens.
        /// </summary>
        private void OpenAndGoto(FlowProject newFlowProject, string newTicketCode)
        {
            if (newFlowProject == CurrentFlowProject)
            {
                ProjectController.OpenCapture();
                ProjectController.GotoTicketID(newTicketCode);
            }
            else
            {
                ProjectController.Load(newFlowProject);
                if (ProjectController.CurrentFlowProject != null)
                {
                    // The handler removes itself on the first SubjectDataLoaded of that context.
                    FlowProjectDataContext dataContext = ProjectController.CurrentFlowProject.FlowProjectDataContext;
                    // The handler is declared before it is assigned so the lambda can refer to
                    // itself when it unsubscribes.
                    EventHandler openTicket = null;
                    openTicket = (a, b) =>
                    {
                        dataContext.SubjectDataLoaded -= openTicket;
                        ProjectController.OpenCapture();
                        ProjectController.GotoTicketID(newTicketCode);
                    };
                    // The subscription happens after Load returns, on the data context captured
                    // just above.
                    dataContext.SubjectDataLoaded += openTicket;
                }
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button inherits that row's AllProjectSearchResult as its DataContext.
            FlowProject newFlowProject = ((sender as Button).DataContext as AllProjectSearchResult).FlowProject;
            string newTicketCode = ((sender as Button).DataContext as AllProjectSearchResult).TicketCode;
            logger.Info("Clicked Open button, going to ticket code {0}", newTicketCode);
            OpenAndGoto(newFlowProject, newTicketCode);
        }

        private void btnSelectImportFile_Click(object sender, RoutedEventArgs e)
        {
            string lastBrowsedFolder = FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder;
            // Only .csv files are offered; the chosen path also drives ImportButtonEnabled through
            // the property setter.
            SelectedImportFilePath = DialogUtility.SelectFile("Select Import File", lastBrowsedFolder, "(*.csv)|*.csv");
            txtImportFilePath.Text = SelectedImportFilePath;
            FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = SelectedImportFilePath;
        }


        private void btnImportIQ_Click(object sender, RoutedEventArgs e)
        {
            // The list is cleared before the existence check, so an import with a missing file
            // leaves no results.
            ProjectController.AllProjectsSearchResults.Clear();
            if(File.Exists(SelectedImportFilePath))
            {
                DataTable csvData = new DataTable();
                using (StreamReader csvReader = new StreamReader(SelectedImportFilePath))
                {
                    // The first line supplies the column names, with surrounding quotes and spaces
                    // removed.
                    string[] headers = SplitCSV(csvReader.ReadLine());
                    foreach (string header in headers)
                        csvData.Columns.Add(header.Trim(new char[] { '\"' }).Trim());

                    while (!csvReader.EndOfStream)
                    {
                        string[] fields = SplitCSV(csvReader.ReadLine());
                        DataRow csvRow = csvData.NewRow();
                        // Iterates over the header count, so each data line needs at least as many
                        // fields as the header. Extra fields are ignored, and a shorter line
                        // throws on fields[i].
                        for (int i = 0; i < headers.Length; i++)
                        {
                            csvRow[i] = fields[i].Trim(new char[] { '\"' }).Trim();
                        }
                        csvData.Rows.Add(csvRow);
                    }


                    foreach (DataRow row in csvData.Rows)
                    {

                        // The columns are looked up by name, so a header missing any of these
                        // names throws. Order ID must parse as an int or int.Parse throws.
                        var _orderId = int.Parse(row["Order ID"].ToString());
                        var _orderDate = row["Order Date"].ToString();
                        var _customerName = row["Customer Name"].ToString();
                        var _shipFirstName = row["Ship First Name"].ToString();
                        var _shipLastName = row["Ship Last Name"].ToString();
                        var _shipAddress = row["Ship Address"].ToString();
                        var _shipAddress2 = row["Ship Address 2"].ToString();
                        var _shipCity = row["Ship City"].ToString();
                        var _shipState = row["Ship State"].ToString();
                        var _shipZip = row["Ship Zip"].ToString();
                        var _shipCountry = row["Ship Country"].ToString();
                        var _subjectCode = row["Subject Online Code"].ToString();
                        var _packageString = row["Ref IDS"].ToString();
                        // The count before the search marks where this row's matches begin; the
                        // shipping data goes on every entry the search added.
                        var cnt = ProjectController.AllProjectsSearchResults.Count();
                        // When the code matches in several projects, each entry added
                        // gets this row's package and shipping data.
                        GetSubjectProject(_subjectCode.Trim());
                        // The snapshot after Skip(cnt) holds only the entries this row's search
                        // appended. For example, with 3 entries before the search and a match in 2
                        // projects, items 3 and 4 get this row's data.
                        foreach (var lastItem in ProjectController.AllProjectsSearchResults.Skip(cnt).ToList())
                        {
                            lastItem.PackageString = _packageString;
                            lastItem.ShippingAddressLine1 = _shipAddress;
                            lastItem.ShippingAddressLine2 = _shipAddress2;
                            lastItem.ShippingCity = _shipCity;
                            lastItem.ShippingFirstName = _shipFirstName;
                            lastItem.ShippingLastName = _shipLastName;
                            lastItem.ShippingState = _shipState;
                            lastItem.ShippingZip = _shipZip;
                            // Also runs once per updated entry, in addition to the single refresh
                            // after all rows.
                            ProjectController.UpdateAllProjectsSearchResults();
                        }
                    }

                    ProjectController.UpdateAllProjectsSearchResults();
                    lstSearchResults.ItemsSource = ProjectController.AllProjectsSearchResults;
                    lstSearchResults.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Each match is a field that begins the line or follows a comma: either a quoted field
        /// in which doubled quotes stand for one quote, or a run of non-comma characters.
        /// </summary>
        static Regex csvSplit = new Regex("(?<=^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)", RegexOptions.Compiled);
        /// <summary>
        /// Returns one string per field in order, keeping the quotes on quoted fields. For example,
        /// a,"b,c",d gives a, "b,c" and d, and a,,b gives a, "" and b. The caller strips only the
        /// outer quotes, so doubled quotes inside a field stay doubled. A null input, such as
        /// ReadLine at end of stream, makes Matches throw.
        /// </summary>
        public static string[] SplitCSV(string input)
        {
            List<string> list = new List<string>();
            string curr = null;
            foreach (Match match in csvSplit.Matches(input))
            {
                curr = match.Value;
                // The quotes are removed by the caller.
                list.Add(curr.TrimStart(','));
            }

            return list.ToArray();
        }

        private void btnCreateIMJob_Click(object sender, RoutedEventArgs e)
        {
            var destination = txtImageMatchExportDestination.Text;
            // Returns without any message when the folder is missing or nothing has been searched.
            if (!Directory.Exists(destination) || ProjectController.AllProjectsSearchResults.Count() == 0)
            {
                return;
            }

            // The data file always has the same name, and StreamWriter replaces any existing file
            // at that path.
            using (StreamWriter outputFile = new StreamWriter(Path.Combine(destination, "IM_dataFile.csv")))
            {

                // The header names 13 columns, matching the 13 values written per row below.
                outputFile.WriteLine("First Name,Last Name, Ticket Code,Project Name, Packages, Image Name, Shipping First Name, Shipping Last Name, Shipping Address1, Shipping Address2, Shippint City, Shippint State, Shipping Zip");
                foreach (AllProjectSearchResult item in ProjectController.AllProjectsSearchResults)
                {
                    if(!string.IsNullOrEmpty(item.ImagePath))
                    {
                        // Images from all projects land in one flat folder, so equal file names
                        // from different projects overwrite each other.
                        var sourcePath = Path.Combine(item.FlowProject.ImageDirPath, item.ImagePath);
                        var targetPath = Path.Combine(destination, item.ImagePath);
                        // An image already in the destination folder is overwritten.
                        System.IO.File.Copy(sourcePath, targetPath, true);
                    }
                    // Commas are removed from each value rather than quoted, so every row splits
                    // into exactly 13 fields.
                    outputFile.WriteLine(
                        item.FirstName.Replace(",", "") + "," +
                        item.LastName.Replace(",", "") + "," +
                        item.TicketCode.Replace(",", "") + "," +
                        item.ProjectName.Replace(",", "") + "," +
                        item.PackageString.Replace(",", "") + "," +
                        item.ImagePath.Replace(",", "") + "," +
                        item.ShippingFirstName.Replace(",", "") + "," +
                        item.ShippingLastName.Replace(",", "") + "," +
                        item.ShippingAddressLine1.Replace(",", "") + "," +
                        item.ShippingAddressLine2.Replace(",", "") + "," +
                        item.ShippingCity.Replace(",", "") + "," +
                        item.ShippingState.Replace(",", "") + "," +
                        item.ShippingZip.Replace(",", ""));
                }
            }

            // Runs after the using block has flushed and closed the CSV, and opens the destination
            // folder in the shell.
            Process.Start(destination);
        }

        private void btnSelectImageMatchExportPath_Click(object sender, RoutedEventArgs e)
        {
            var path = DialogUtility.SelectFolder(
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder,
                "Select destination folder.");
            // The preference is updated even when the dialog returns nothing, while the text box
            // keeps its old path in that case.
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastExportedFolder = path;
            if (!string.IsNullOrEmpty(path))
            {
                this.txtImageMatchExportDestination.Text = path;
            }
        }
    }
}
