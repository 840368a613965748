/*
 * Imports a project from the remote service behind PLICAPIController into the local master data.
 * Searching logs in when no token is stored, fetches every remote project, prefixes the names of
 * projects already imported and shows them, filtered by the search term, in the combo box. Adding
 * rejects duplicates and projects without a template, and reuses or builds a template from the
 * remote data fields. It then fills NewFlowProject, reuses or creates an organization, and
 * generates, inserts and loads the project. Once subject data has loaded, it syncs subjects from
 * the service and opens preferences for chroma-key projects or capture for all others.
 */
using System.Linq;
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using System;

namespace Flow.View.Project
{
    public partial class AddSYDEVEXProjectPanel
    {
        /// <summary>
        /// Shared by every instance; "add sydevex project A" through "Z" trace the progress of an
        /// import.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the result of the most recent search. Each search replaces it, and the combo box's
        /// items come from its projects list.
        /// </summary>
        private SYDEVEXProjects allprojects;

        public AddSYDEVEXProjectPanel()
        {
            InitializeComponent();
        }

        protected override void OnSetFlowController()
        {
            DataContext = ProjectController;
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.Info("Cancel button clicked");
            FlowController.Project();
            ProjectController.MainProjectPanel.ShowViewProjectsPanel();
        }

        /// <summary>
        /// Every click fetches the full project list again; the search term only filters what is
        /// shown.
        /// </summary>
        private void btnSearchSYDEVEX_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (FlowController.PLICAPIController == null)
            {
                FlowController.startSYDEVEXController();
            }

            // Login is called only when the stored token is empty; a stored token is used as it
            // is.
            if (string.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken))
            {
                FlowController.PLICAPIController.Login();
            }

            allprojects = FlowController.PLICAPIController.GetAllProjects();

            if (allprojects != null && allprojects.projects != null)
            {
                foreach (SYDEVEXProject proj in allprojects.projects)
                {
                    // This runs one master-database query per remote project. Because the marker
                    // becomes part of the name, the search below also matches it: after "Spring"
                    // is imported it reads "(ALREADY IN FLOW) - Spring", and searching "flow"
                    // finds it.
                    if (FlowController.ProjectController.FlowMasterDataContext.FlowProjects.Any(ppp => ppp.SydevexProjectID == proj.id))
                    {
                        proj.name = "(ALREADY IN FLOW) - " + proj.name;
                    }
                }
            }

            if (allprojects != null)
            {

                if (allprojects.projects != null)
                {
                    if (allprojects.projects.Count > 0)
                    {
                        // An empty term shows every project; otherwise the match is a
                        // case-insensitive substring test through ToLower. A null or empty result
                        // leaves the previous ItemsSource in place.
                        if (String.IsNullOrEmpty(txtProjectSearchTerm.Text))
                        {
                            cmbProjectList.ItemsSource = allprojects.projects;
                        }
                        else
                        {
                            cmbProjectList.ItemsSource = allprojects.projects.Where(p => p.name.ToLower().Contains(txtProjectSearchTerm.Text.ToLower()));
                        }
                    }
                }

            }
        }

        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This guard rejects a second import of the same lab project. Add is enabled only
            // after a selection, but SelectedItem can become null again if a new search replaces
            // the items, and then nothing is imported.
            var selectedProject = cmbProjectList.SelectedItem as SYDEVEXProject;
            if (selectedProject == null)
                return;
            if (FlowController.ProjectController.FlowMasterDataContext.FlowProjects
               .Any(ppp => ppp.SydevexProjectID == selectedProject.id))
            {
                var msg = new Dialogs.FlowMessageBox("Already Exists", "You are trying to import a project that already exists");
                msg.ShowDialog();
                return;
            }

            // The full project record is fetched again by ID, because the list entry is not used
            // for the template check.
            var jobInfo = FlowController.PLICAPIController.GetProject(selectedProject.id);
            if (jobInfo.project_template_id == null)
            {
                var msg = new Dialogs.FlowMessageBox("No Template", "The selected project has no template and cannot be imported");
                msg.ShowDialog();
                return;
            }
            Flow.Schema.LinqModel.DataContext.ProjectTemplate projTemplate = null;

            if (jobInfo.project_template_id != null)
            {
                // New templates store the remote template ID in ProjectTemplateDesc, so a later
                // import that uses the same remote template finds and reuses the one built here.
                projTemplate = FlowMasterDataContext.ProjectTemplates.FirstOrDefault(p => p.ProjectTemplateDesc == jobInfo.project_template_id);
            }

            logger.Info("add sydevex project A");
            if (projTemplate == null)
            {
                // The remote data fields are fetched only when a new template has to be built.
                var dataFields = FlowController.PLICAPIController.GetProjectTemplateDataFields(jobInfo.project_template_id);

                projTemplate = new Flow.Schema.LinqModel.DataContext.ProjectTemplate(FlowMasterDataContext);
                projTemplate.ProjectTemplateDesc = jobInfo.project_template_id.ToString();
                projTemplate.ImageFormatTypeID = 1;
                projTemplate.ImageFormatSeparatorChar = "-";
                projTemplate.ImageFormatField1 = "LastName";
                projTemplate.ImageFormatField2 = "FirstName";
                projTemplate.ImageFormatField3 = "TicketCode";
                projTemplate.SubjectLastNameIsSearchable = true;
                projTemplate.SubjectFirstNameIsSearchable = true;
                projTemplate.BarcodeScanInitSequence = "";
                projTemplate.BarcodeScanTermSequence = "";
                projTemplate.DateCreated = DateTime.Now;
                projTemplate.DateModified = DateTime.Now;
                // The remote template ID must parse as a GUID, or the Guid constructor throws a
                // FormatException. ShortDescription takes its first six characters.
                projTemplate.ProjectTemplateGuid = new Guid(jobInfo.project_template_id);
                projTemplate.ShortDescription = jobInfo.project_template_id.Substring(0, 6);
                projTemplate.MaxImagesWithNoType = 0;

                // Each remote field key becomes a 512-size string field, and spaces are removed
                // for its description. For example, "Last Name" becomes "LastName", which
                // lowercases to "lastname" and so falls into the excluded set below.
                foreach (var item in dataFields)
                {
                    SubjectField nsubField = new SubjectField();
                    nsubField.SubjectFieldDesc = item.Key.Replace(" ", "");
                    nsubField.SubjectFieldDisplayName = item.Key;
                    nsubField.FieldDataTypeID = FieldDataType.FIELD_DATA_TYPE_STRING;
                    nsubField.FieldDataSize = 512;
                    nsubField.IsProminentField = true;
                    nsubField.IsSearchableField = true;


                    // Fields named firstname, lastname, ticketcode or packagesummary, compared
                    // case-insensitively, are built but not added to the template. Every other
                    // field is wrapped in a ProjectTemplateSubjectField and added.
                    if (nsubField.SubjectFieldDesc.ToLower() == "firstname" || nsubField.SubjectFieldDesc.ToLower() == "lastname"
                        || nsubField.SubjectFieldDesc.ToLower() == "ticketcode"
                        || nsubField.SubjectFieldDesc.ToLower() == "packagesummary")
                    {

                    }
                    else
                    {
                        var templateSubjectField = new ProjectTemplateSubjectField(nsubField);
                        projTemplate.ProjectTemplateSubjectFields.Add(templateSubjectField);
                    }
                }
            }
            logger.Info("add sydevex project B");
            // The project GUID is parsed from the remote project ID, so that ID must be
            // GUID-formatted. The same remote project always maps to the same GUID.
            FlowController.ProjectController.NewFlowProject.SydevexProjectID = jobInfo.id;
            FlowController.ProjectController.NewFlowProject.FlowProjectGuid = new Guid(jobInfo.id);
            FlowController.ProjectController.NewFlowProject.ImageFormatSeparatorChar = "-";
            // Requires an organization with OrganizationTypeID 4; if there is none, reading
            // OrganizationID from the null result throws.
            FlowController.ProjectController.NewFlowProject.StudioID = FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationTypeID == 4).OrganizationID;
            FlowController.ProjectController.NewFlowProject.FlowProjectTemplateID = projTemplate.ProjectTemplateID;
            FlowController.ProjectController.NewFlowProject.FlowProjectName = jobInfo.name;
            FlowController.ProjectController.NewFlowProject.FlowProjectDesc = jobInfo.name;
            FlowController.ProjectController.NewFlowProject.DateCreated = DateTime.Now;

            // As for any import, the organization is matched by the exact project name, or created
            // with type ID 1 and submitted at once. RefreshOrgList then updates the cached list.
            var projOrg = FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationName == jobInfo.name);

            if (projOrg == null)
            {
                projOrg = new Organization();
                projOrg.OrganizationName = jobInfo.name;
                projOrg.DateCreated = DateTime.Now;
                projOrg.OrganizationGuid = Guid.NewGuid();
                projOrg.OrganizationTypeID = 1;
                FlowMasterDataContext.Organizations.InsertOnSubmit(projOrg);
                FlowMasterDataContext.SubmitChanges();
                FlowMasterDataContext.RefreshOrgList();
            }

            FlowController.ProjectController.NewFlowProject.OrganizationID = projOrg.OrganizationID;

            logger.Info("add sydevex project C");
            FlowController.ProjectController.NewFlowProject.IsNetworkProject = false;
            FlowController.ProjectController.NewFlowProject.FlowProjectTemplateGuid = projTemplate.ProjectTemplateGuid;
            FlowController.ProjectController.NewFlowProject.FlowProjectTemplateShortDescription = projTemplate.ShortDescription;
            FlowController.ProjectController.NewFlowProject.MaxImagesWithNoType = projTemplate.MaxImagesWithNoType;
            FlowController.ProjectController.NewFlowProject.DateCreated = DateTime.Now;
            FlowController.ProjectController.NewFlowProject.DueDate = DateTime.Now;
            logger.Info("add sydevex project D");
            // IsGreenScreen is set only when chroma key is enabled; otherwise it keeps whatever
            // value NewFlowProject already has. That value decides the final branch in the
            // handler.
            if (jobInfo.chroma_key_enabled)
            {
                FlowController.ProjectController.NewFlowProject.IsGreenScreen = true;
            }

            FlowController.ProjectController.NewFlowProject.FlowMasterDataContext = FlowMasterDataContext;
            logger.Info("add sydevex project E");
            // After generation, the project's own context is submitted first. The project is then
            // queued into the master FlowProjects, added to the cached FlowProjectList and
            // submitted with the master context.
            ProjectController.GenerateProject(FlowController.ProjectController.NewFlowProject, projTemplate);
            logger.Info("add sydevex project F");
            FlowController.ProjectController.NewFlowProject.FlowProjectDataContext.SubmitChanges();
            FlowMasterDataContext.FlowProjects.InsertOnSubmit(FlowController.ProjectController.NewFlowProject);
            FlowMasterDataContext.FlowProjectList.Add(FlowController.ProjectController.NewFlowProject);
            FlowMasterDataContext.SubmitChanges();
            logger.Info("add sydevex project G");
            ProjectController.Load(FlowController.ProjectController.NewFlowProject, false);
            // Two fixed two-second sleeps block the calling thread around the switch back to the
            // project list.
            System.Threading.Thread.Sleep(2000);
            ProjectController.MainProjectPanel.ShowViewProjectsPanel();
            System.Threading.Thread.Sleep(2000);
            logger.Info("add sydevex project H");
            // Subject data is synced from the service only after the loaded project raises
            // SubjectDataLoaded. The handler then chooses preferences or capture from the
            // project's IsGreenScreen flag.
            ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectDataLoaded += new EventHandler((a,b) =>
            {
                logger.Info("add sydevex project I");
                FlowController.PLICAPIController.SyncSubjectData(FlowController.ProjectController.CurrentFlowProject, true);
                logger.Info("add sydevex project J");
                logger.Info("Done creating project.");

                if (FlowController.ProjectController.CurrentFlowProject.IsGreenScreen == true)
                {
                    FlowController.ProjectController.EditProjectPreferences(FlowController.ProjectController.CurrentFlowProject);
                }
                else
                {
                    FlowController.Capture();
                }

                logger.Info("add sydevex project Z");
            });
        }

        internal void RefreshBindings()
        {
        }

        /// <summary>
        /// The controller is constructed directly from the stored token, the configured API root
        /// and the flow controller, and Login is called every time, whether or not a token is
        /// stored.
        /// </summary>
        private void btnChangeSYDEVEXUser_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (FlowController.PLICAPIController == null)
            {
                FlowController.PLICAPIController = new PLICAPIController(ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken, ProjectController.CustomSettings.SydevexApiRoot, ProjectController.FlowController);
            }

            FlowController.PLICAPIController.Login();
        }

        /// <summary>
        /// Any non-null selection enables Add. Nothing here disables it when the selection clears,
        /// which btnAdd_Click handles with its null check.
        /// </summary>
        private void cmbProjectList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cmbProjectList.SelectedItem != null)
                btnAdd.IsEnabled = true;
        }
    }
}
