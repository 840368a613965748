/*
 * Creates a new project from an event looked up by APO number and event reference ID, then adds
 * one subject for each subject in that event. The create handler checks both text boxes, starts
 * the LT controller if needed and fetches the event. It then fills
 * ProjectController.NewFlowProject from the first project template and from an organization named
 * after the job number, which is reused or inserted. It generates, saves and loads the project.
 * Subjects are written later, inside a handler on the loaded project's SubjectDataLoaded event,
 * which also saves the controller's raw event XML and then opens preferences or capture.
 */
using Flow.Controller.Project;
using System;
using System.Linq;

namespace Flow.View.Project
{
    public partial class AddLTProjectPanel
    {
        /// <summary>
        /// Shared by every instance of the panel; the messages "add apo project C" through "Z" mark
        /// how far a create got before a failure.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private SYDEVEXProjects allprojects;

        public AddLTProjectPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings declared in the XAML resolve against ProjectController once the flow controller
        /// has been assigned.
        /// </summary>
        protected override void OnSetFlowController()
        {
            DataContext = ProjectController;
        }

        /// <summary>
        /// Leaves without creating anything: the flow controller returns to its project view and
        /// the panel shows the project list.
        /// </summary>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.Info("Cancel button clicked");
            FlowController.Project();
            ProjectController.MainProjectPanel.ShowViewProjectsPanel();
        }

        internal void RefreshBindings()
        {
        }

        /// <summary>
        /// Only null or empty text is rejected, so whitespace-only input passes both checks and
        /// goes to the event lookup.
        /// </summary>
        private void btnCreate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtEventAPO.Text))
            {
                var msg = new Dialogs.FlowMessageBox("Missing Data", "You must enter a valid APO number.");
                msg.ShowDialog();
                return;
            }
            if (string.IsNullOrEmpty(txtEventRefID.Text))
            {
                var msg = new Dialogs.FlowMessageBox("Missing Data", "You must enter a valid Event Reference ID.");
                msg.ShowDialog();
                return;
            }

            // The controller is started on the first create and reused after that. The
            // SubjectDataLoaded handler later reads its rawEventXml, so that field must still hold
            // the XML of the event fetched here.
            if (FlowController.LTController == null)
            {
                FlowController.startLTController();
            }

            // A null result ends the click silently, with no message and no project created.
            var eventInfo = FlowController.LTController.GetEvent(txtEventAPO.Text, txtEventRefID.Text);

            if (eventInfo != null)
            {
                Flow.Schema.LinqModel.DataContext.ProjectTemplate projTemplate = null;
                // The first template in the master database is used without any filter. If the
                // table is empty, projTemplate stays null and reading ProjectTemplateID below
                // throws.
                projTemplate = FlowMasterDataContext.ProjectTemplates.FirstOrDefault();

                FlowController.ProjectController.NewFlowProject = new Schema.LinqModel.DataContext.FlowProject();
                FlowController.ProjectController.NewFlowProject.FlowProjectGuid = new Guid();
                FlowController.ProjectController.NewFlowProject.ImageFormatSeparatorChar = "-";
                // The studio is the first organization whose OrganizationTypeID is 4. If there is
                // none, FirstOrDefault returns null and reading OrganizationID throws.
                FlowController.ProjectController.NewFlowProject.StudioID = FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationTypeID == 4).OrganizationID;
                FlowController.ProjectController.NewFlowProject.FlowProjectTemplateID = projTemplate.ProjectTemplateID;
                // The job number serves as both the project name and the organization name
                // searched for below; the APO ID goes into the description.
                FlowController.ProjectController.NewFlowProject.FlowProjectName = eventInfo.JobNumber;
                FlowController.ProjectController.NewFlowProject.FlowProjectDesc = eventInfo.ApoId;
                FlowController.ProjectController.NewFlowProject.DateCreated = DateTime.Now;

                // An organization is matched by exact name. A new one gets type ID 1 and is
                // submitted at once, so its row exists and its OrganizationID is filled in before
                // the project reads it. RefreshOrgList then updates the cached list.
                var projOrg = FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationName == eventInfo.JobNumber);

                if (projOrg == null)
                {
                    projOrg = new Schema.LinqModel.DataContext.Organization();
                    projOrg.OrganizationName = eventInfo.JobNumber;
                    projOrg.DateCreated = DateTime.Now;
                    projOrg.OrganizationGuid = Guid.NewGuid();
                    projOrg.OrganizationTypeID = 1;
                    FlowMasterDataContext.Organizations.InsertOnSubmit(projOrg);
                    FlowMasterDataContext.SubmitChanges();
                    FlowMasterDataContext.RefreshOrgList();
                }

                FlowController.ProjectController.NewFlowProject.OrganizationID = projOrg.OrganizationID;

                logger.Info("add apo project C");
                FlowController.ProjectController.NewFlowProject.IsNetworkProject = false;
                FlowController.ProjectController.NewFlowProject.FlowProjectTemplateGuid = projTemplate.ProjectTemplateGuid;
                FlowController.ProjectController.NewFlowProject.FlowProjectTemplateShortDescription = projTemplate.ShortDescription;
                FlowController.ProjectController.NewFlowProject.MaxImagesWithNoType = projTemplate.MaxImagesWithNoType;
                FlowController.ProjectController.NewFlowProject.DateCreated = DateTime.Now;
                FlowController.ProjectController.NewFlowProject.DueDate = DateTime.Now;
                logger.Info("add apo project D");
                FlowController.ProjectController.NewFlowProject.IsGreenScreen = false;

                // The master context is attached before GenerateProject receives the project and
                // template. Afterwards the project's own data context is submitted first and the
                // master context second.
                FlowController.ProjectController.NewFlowProject.FlowMasterDataContext = FlowMasterDataContext;
                logger.Info("add apo project E");
                ProjectController.GenerateProject(FlowController.ProjectController.NewFlowProject, projTemplate);
                logger.Info("add apo project F");
                FlowController.ProjectController.NewFlowProject.FlowProjectDataContext.SubmitChanges();
                FlowMasterDataContext.SubmitChanges();
                logger.Info("add apo project G");
                // The handler below is attached to CurrentFlowProject as it is read after Load, so
                // it binds to whichever project Load left current.
                ProjectController.Load(FlowController.ProjectController.NewFlowProject, false);

                // The two sleeps block the calling thread for a fixed four seconds in total,
                // around the switch back to the project list.
                System.Threading.Thread.Sleep(2000);
                ProjectController.MainProjectPanel.ShowViewProjectsPanel();
                System.Threading.Thread.Sleep(2000);
                logger.Info("add apo project H");
                // Subject import waits until the loaded project raises SubjectDataLoaded. The
                // handler keeps eventInfo from this click, so it imports that event's subjects.
                ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectDataLoaded += new EventHandler((a,b) =>
                {
                    // Write the fucking event xml file

                    System.IO.File.WriteAllText(System.IO.Path.Combine(FlowController.ProjectController.CurrentFlowProject.DirPath, "EventData.xml"), FlowController.LTController.rawEventXml);

                    logger.Info("add apo project I");
                    // Each subject is built through a synchronous Invoke on the project's
                    // MainDispatcher, so the loop waits for every subject to be inserted and saved
                    // before it moves on to the next one.
                    foreach (LTSubject ltSub in eventInfo.Subjects.Subject)
                    {
                        ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                        {
                            var newSubject = new Schema.LinqModel.DataContext.Subject(FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                            newSubject.FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
                            if (newSubject.SubjectGuid == null)
                            {
                                newSubject.SubjectGuid = Guid.NewGuid();
                            }

                            // For each field, a required string is first set to "No Data" and a
                            // required int to 0. A matching non-null property then overwrites that
                            // value. For example, a required FirstName field with property value
                            // "Ann" ends as "Ann", and with a null value it stays "No Data".
                            foreach (Schema.LinqModel.DataContext.SubjectDatum sfDef in newSubject.SubjectData)
                            {
                                if (sfDef.IsRequiredField)
                                {
                                    if (sfDef.FieldType == typeof(string))
                                    {
                                        sfDef.Value = "No Data";
                                    }
                                    if (sfDef.FieldType == typeof(int))
                                    {
                                        sfDef.Value = 0;
                                    }
                                }

                                // The property dictionary is rebuilt by reflection for every
                                // field. Its keys are the public instance property names of the
                                // event subject, and its values are read from ltSub.
                                var properties = ltSub.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                                System.Func<System.Reflection.PropertyInfo, string> keySelector = prop => prop.Name;

                                var actualData = properties.ToDictionary(keySelector, prop => prop.GetValue(ltSub, null));

                                foreach (var dataItem in actualData)
                                {

                                    // ToString() is called only on matching values that are not
                                    // null; null property values are skipped.
                                    if (dataItem.Key == "Ticket Code" && dataItem.Value != null && !string.IsNullOrEmpty(dataItem.Value.ToString()))
                                    {
                                        newSubject.TicketCode = dataItem.Value.ToString();
                                    }

                                    // A property matches when its name equals either the field's
                                    // Field or its FieldDesc. The value is stored as its
                                    // ToString() text.
                                    if (dataItem.Value != null && (sfDef.Field == dataItem.Key || sfDef.FieldDesc == dataItem.Key))
                                    {
                                        sfDef.Value = dataItem.Value.ToString();
                                    }

                                    if (dataItem.Key == "Key" && dataItem.Value != null)
                                    {
                                        // Set the SYDEVEX Subject ID
                                        newSubject.SydevexSubjectID = dataItem.Value.ToString();
                                    }

                                    // The Teacher entry is set through the indexer with the raw,
                                    // unconverted value. This happens only while the current
                                    // field's FieldDesc is "Teacher", and dataItem.Value is not
                                    // checked for null.
                                    if (dataItem.Key == "TeacherName" && sfDef.FieldDesc == "Teacher")
                                    {
                                        newSubject.SubjectData["Teacher"].Value = dataItem.Value;
                                    }
                                }
                            }

                            // A ticket code is generated only when no non-empty ticket code came
                            // from the event data.
                            if (string.IsNullOrEmpty(newSubject.TicketCode))
                            {
                                newSubject.TicketCode = Flow.Lib.Helpers.TicketGenerator.GenerateTicketString();
                            }
                            newSubject.FlagForMerge = true;

                            newSubject.DateModified = DateTime.Now;
                            // The subject is queued and saved, and the project context is
                            // submitted. SaveSubjectData runs only after that submit.
                            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.InsertOnSubmit(newSubject);
                            newSubject.Save();

                            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                            newSubject.SaveSubjectData();
                        });
                    }
                    logger.Info("add apo project J");
                    logger.Info("Done creating project.");

                    // The project was created with IsGreenScreen false, so the flow goes to
                    // capture unless the flag was changed after creation.
                    if (FlowController.ProjectController.CurrentFlowProject.IsGreenScreen == true)
                    {
                        FlowController.ProjectController.EditProjectPreferences(FlowController.ProjectController.CurrentFlowProject);
                    }
                    else
                    {
                        FlowController.Capture();
                    }

                    logger.Info("add apo project Z");

                });
            }
        }
    }
}
