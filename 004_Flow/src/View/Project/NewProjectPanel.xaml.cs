/*
 * Collects the settings for a new project, which a Salesforce job search can prefill, and creates
 * the project through ProjectController. On create, it first looks in SYDEVEX for a same-named
 * project under the sub-organization whose name matches the chosen organization, and depending on
 * what it finds and what the user answers, either refuses or deletes the old one. It then fills
 * NewFlowProject from the template and catalog, generates, saves and loads the project, and sets
 * which subject fields show in edit. A background thread then optionally creates the SYDEVEX
 * project and imports the subjects held in LatestsubJson, running data-context work and dialogs
 * through MainDispatcher, while the UI thread moves on to the next screen at once. The side forms
 * add organizations and photographers straight into the master data context.
 */
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.LinqModel.DataContext.FlowMaster;
using Flow.View.Dialogs;
using Flow.View.Project.Base;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StructureMap;
using System.Windows.Threading;
using Flow.Controller;

namespace Flow.View.Project
{
  public partial class NewProjectPanel : ProjectPanelBase
  {
    /// <summary>
    /// Shared by every instance of the panel; each button handler writes a line here when clicked.
    /// </summary>
    private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Subject records from the last Salesforce search, each read later as key/value pairs.
    /// btnSearchSalesForce_Click sets it to null at the start of every search, and btnCreate_Click
    /// reads it both to choose the next screen and inside its background import thread.
    /// </summary>
    public List<object> LatestsubJson
    {
      get;
      set;
    }

    #region Window events

    public NewProjectPanel()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Binds the whole panel to ProjectController and fills the photographer list with users
    /// flagged IsPhotographer, sorted by last name, each as an anonymous object with
    /// PhotographerName and PhotographerID for the combo's display and value paths.
    /// </summary>
    protected override void OnSetFlowController()
    {
      DataContext = ProjectController;

      cmbPhotographer.ItemsSource = FlowMasterDataContext.UserList.OrderBy(u => u.UserLastName).Where(u => u.IsPhotographer).Select(u => new { PhotographerName = u.FormalFullName, PhotographerID = u.UserID });
    }

    /// <summary>
    /// Rebuilds the photographer list and pushes the current bound source values back into the four
    /// combo boxes, then clears the organization selection and rebinds the selected group flags.
    /// </summary>
    public void RefreshBindings()
    {
      cmbPhotographer.ItemsSource = FlowMasterDataContext.UserList.OrderBy(u => u.UserLastName).Where(u => u.IsPhotographer).Select(u => new { PhotographerName = u.FormalFullName, PhotographerID = u.UserID });
      cmbStudio.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateTarget();
      cmbProjectTemplate.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateTarget();
      cmbOrganization.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateTarget();
      cmbPhotographer.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateTarget();
      // Runs after UpdateTarget, so the organization combo ends with nothing selected even if the
      // source still holds a value.
      cmbOrganization.SelectedIndex = -1;

      // Setting ItemsSource to null first makes the combo re-read the collection; assigning the
      // same instance again would not count as a change.
      cmbSelectedGroupImageFlags.ItemsSource = null;
      cmbSelectedGroupImageFlags.ItemsSource = NewFlowProject.SelectedGroupImageFlagsNoBlank;
    }

    #endregion Window events

    #region Window Controls

    /// <summary>
    /// Switches the controller back to the project view and shows the project list; nothing typed
    /// on the form is saved.
    /// </summary>
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      logger.Info("Cancel button clicked");
      FlowController.Project();
      ProjectController.MainProjectPanel.ShowViewProjectsPanel();
    }

    /// <summary>
    /// The order matters: the SYDEVEX pre-check can return before anything is written. Then
    /// NewFlowProject is filled and generated, both data contexts are submitted, and Load makes the
    /// project current, because the field settings, the background thread and the navigation all
    /// read CurrentFlowProject.
    /// </summary>
    private void btnCreate_Click(object sender, RoutedEventArgs e)
    {
      logger.Info("Create Project button clicked. Creating project...");

      // This pre-check runs only when a SYDEVEX token is already stored. If the token is empty it is
      // skipped, and the only later check is the rename-to-archive prompt on the background
      // thread.
      if (!string.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken))
      {
        // Before creating actual project check if projects exists. 
        // If project exists and contains Image then error out.
        // If project exists and does not contain images then prompt to delete.
        string SydevexProjectId = null;
        // The API root and token are read once here and used only for the subject query below.
        string SydevexApiRoot = FlowController.ProjectController.CustomSettings.SydevexApiRoot;
        string SydevexToken = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
        // If GetAllSubOrgs returns null, the name match below is skipped, no project ID is found,
        // and creation goes ahead.
        Flow.Controller.Project.SubOrgs subOrgs = SydevexController.GetAllSubOrgs(FlowController, null);

        // Get the ID for a SYDEVEX Suborganization, by matching with the name of the Organization/School.
        Organization schoolOrg = cmbOrganization.SelectedItem == null ? null : FlowController.ProjectController.FlowMasterDataContext.Organizations.Where(oo => oo.OrganizationID == ((Organization)cmbOrganization.SelectedItem).OrganizationID).FirstOrDefault();
        if (subOrgs != null && schoolOrg != null)
        {
          // SYDEVEX sub-organizations are matched to the local organization by exact name, so
          // renaming either side breaks the link. If there is no match, SydevexProjectId stays null
          // and the existence check below is skipped.
          Flow.Controller.Project.SubOrg subOrg = subOrgs.organizations.FirstOrDefault(o => o.name == schoolOrg.OrganizationName);
          if (subOrg != null)
            SydevexProjectId = subOrg.id;
        }

        if (SydevexProjectId != null)
        {
          // A null result skips the existence check and lets creation go ahead.
          Flow.Controller.Project.OrgProjects orgProjects = SydevexController.GetAllOrgProjects(FlowController, SydevexProjectId);
          if (orgProjects != null)
          {
            // The name comes from the project-name text box as typed, not from NewFlowProject, and
            // must match exactly.
            if (orgProjects.projects.Any(p => p.name == txtProjectName.Text))
            {
              // Project already exists...
              OrgProject SydevexOrgProject = orgProjects.projects.FirstOrDefault(p => p.name == txtProjectName.Text);
              // Fetches the subjects of the matching project with the stored token, only to find
              // out whether any of them hold photos.
              SYDEVEXSubjects subjects = SydevexController.GetSubjects(SydevexOrgProject.id, SydevexToken, SydevexApiRoot);

              // This counts subjects that have photos, not the photos themselves. For subjects
              // with photo counts 0, 3 and 1 the count is 2, which is enough to block creation.
              int imageCount = 0;
              //If there are any subjects...
              if (subjects != null && subjects.subjects.Count > 0)
                // ... get the count of any subjects that have any images.
                imageCount = subjects.subjects.Count(s => s.photos_count > 0);

              // Despite its name, true means the create is cancelled. It is set when the project
              // has images, when the user does not choose YES, or when the delete call fails.
              bool deleteProject = false;

              // If there are images in the SYDEVEX project...
              if (SydevexOrgProject != null && imageCount > 0)
              {
                // ...then don't delete it.
                FlowMessageBox flowMessageBox = new FlowMessageBox("Project Exists", "A project for this organization already exists with images in SYDEVEX.\n\nYou can't create this project at this time")
                {
                  CancelButtonVisible = false
                };
                flowMessageBox.ShowDialog();
                // Setting the flag sends this case to the shared "Project was not created" message
                // and return below.
                deleteProject = true;
              }
              else if (SydevexOrgProject != null)
              {
                // If it's empty then ask to delete it.
                bool? result = new FlowMessageBox("Project Exists", "A project for this organization already exists in SYDEVEX.\nIf you continue, the existing (old) SYDEVEX project will be deleted.\n\nAre you sure you want to continue?") { buttonCancel = { Content = "NO" }, buttonOkay = { Content = "YES, Continue" } }.ShowDialog();
                // Only YES deletes the existing project; NO or no choice cancels the create.
                if (result != true)
                {
                  deleteProject = true;
                }
                if (!deleteProject)
                {
                  // The remote project is deleted only after YES; a false return from
                  // DeleteProject cancels the create.
                  if (!SydevexController.DeleteProject(FlowController, SydevexOrgProject.id))
                  {
                    deleteProject = true;
                  }
                }
              }

              // Cancel create
              if (deleteProject)
              {
                FlowMessageBox flowMessageBox = new FlowMessageBox("Project Exists", "Project was not created")
                {
                  CancelButtonVisible = false
                };
                flowMessageBox.ShowDialog();
                // Leaves before NewFlowProject is changed, so the form keeps everything the user
                // entered.
                return;
              }
            }
          }
        }
      }

      // The template is needed from here on; its catalog ID is the default, and a catalog picked
      // in cmbCatalog overrides it below.
      Flow.Schema.LinqModel.DataContext.ProjectTemplate projectTemplate = cmbProjectTemplate.SelectedItem as Flow.Schema.LinqModel.DataContext.ProjectTemplate;

      // Joins the chosen flags with semicolons, so A and B become "A;B". With no flags chosen,
      // GroupImageFlags is left as it was.
      if (NewFlowProject.SelectedGroupImageFlags != null && NewFlowProject.SelectedGroupImageFlags.Count > 0)
      {
        NewFlowProject.GroupImageFlags = string.Join(";", NewFlowProject.SelectedGroupImageFlags);
      }
      // Copies the template's catalog, GUID, short description and image limit onto the project
      // record.
      NewFlowProject.FlowCatalogID = projectTemplate.FlowCatalogID;
      NewFlowProject.FlowProjectTemplateGuid = projectTemplate.ProjectTemplateGuid;
      NewFlowProject.FlowProjectTemplateShortDescription = projectTemplate.ShortDescription;
      NewFlowProject.MaxImagesWithNoType = projectTemplate.MaxImagesWithNoType;

      // Only the catalog ID from the template is replaced here; FlowCatalogGuid is set only when a
      // catalog is picked.
      if (cmbCatalog.SelectedItem != null)
      {
        NewFlowProject.FlowCatalogID = ((FlowCatalog)(cmbCatalog.SelectedItem)).FlowCatalogID;
        NewFlowProject.FlowCatalogGuid = ((FlowCatalog)(cmbCatalog.SelectedItem)).FlowCatalogGuid.ToString();
      }
      // The casts need both date pickers to hold a date. The due date is normally filled by
      // calProjectDate_SourceUpdated or by the Salesforce search.
      NewFlowProject.DateCreated = (DateTime)calProjectDate.SelectedDate;
      NewFlowProject.DueDate = (DateTime)calDueDate.SelectedDate;
      // GenerateProject builds the project from the template. The order-form fields built from the
      // template description are then queued on the new project's own data context and saved with
      // one submit.
      ProjectController.GenerateProject(NewFlowProject, projectTemplate);
      ProjectController.CreateOrderFormFields(projectTemplate.ProjectTemplateDesc);
      foreach (var formField in ProjectController.OrderFormFieldsLocalList)
        NewFlowProject.FlowProjectDataContext.OrderFormFieldLocals.InsertOnSubmit(formField);
      NewFlowProject.FlowProjectDataContext.SubmitChanges();

      // The master context is submitted after the project context. Load then makes the new project
      // current, and the code after this works on CurrentFlowProject.
      FlowMasterDataContext.SubmitChanges();
      ProjectController.Load(NewFlowProject, false);

      // Shows the project list before the screen chosen at the end of this method.
      ProjectController.MainProjectPanel.ShowViewProjectsPanel();

      // For each subject field, IsShownInEdit is set to match IsProminentField. When
      // HideTicketCodeAndPackageSummaryInCapture is set, the two named fields are turned off in
      // both flags and skip the submit at the end of the loop body.
      foreach (ProjectSubjectField psf in ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields)
      {
        if (ProjectController.CustomSettings.HideTicketCodeAndPackageSummaryInCapture)
        {
          // The fields are found by exact display name.
          if (psf.ProjectSubjectFieldDisplayName == "Ticket Code" || psf.ProjectSubjectFieldDisplayName == "Package Summary")
          {
            psf.IsProminentField = false;
            psf.IsShownInEdit = false;
            continue;
          }
        }
        if (psf.IsProminentField)
          psf.IsShownInEdit = true;
        else
          psf.IsShownInEdit = false;
        ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
      }

      logger.Info("Done creating project.");
      // Read here on the UI thread, because the thread below only uses this local copy and never
      // touches the checkbox.
      bool autoCreateInSYDEVEX = chkAutoCreateSYDEVEXProject.IsChecked == true;
      if (autoCreateInSYDEVEX)
      {
        // If no token is stored, a login is tried first. If there is still no token afterwards,
        // SYDEVEX creation is dropped and the checkbox is cleared so the screen shows this.
        if (string.IsNullOrEmpty(ProjectController.CurrentFlowProject.FlowMasterDataContext.PreferenceManager.Application.SydevexToken))
        {
          // Login stores any token it gets in the preferences; the check below reads the
          // preference again rather than using a return value.
          SydevexController.Login(ProjectController.CurrentFlowProject, FlowController, null);
        }

        if (string.IsNullOrEmpty(ProjectController.CurrentFlowProject.FlowMasterDataContext.PreferenceManager.Application.SydevexToken))
        {
          autoCreateInSYDEVEX = false;
          chkAutoCreateSYDEVEXProject.IsChecked = false;
        }
      }

      // The background thread captures autoCreateInSYDEVEX and LatestsubJson as they stand here.
      // Every data-context change and dialog inside it is marshalled through MainDispatcher,
      // because the LINQ to SQL contexts and FlowMessageBox are used from the UI thread everywhere
      // else.
      Thread thread = new Thread(() =>
      {
        // Repeats the sub-organization lookup, this time by the loaded project's OrganizationID
        // rather than the combo selection.
        if (autoCreateInSYDEVEX)
        {
          string SydevexProjectId = null;
          Flow.Controller.Project.SubOrgs subOrgs = SydevexController.GetAllSubOrgs(FlowController, null);

          // Get the ID for a SYDEVEX Suborganization, by matching with the name of the Organization/School.
          Organization schoolOrg = FlowController.ProjectController.FlowMasterDataContext.Organizations.Where(oo => oo.OrganizationID == FlowController.ProjectController.CurrentFlowProject.OrganizationID).FirstOrDefault();
          if (subOrgs != null && schoolOrg != null)
          {
            Flow.Controller.Project.SubOrg subOrg = subOrgs.organizations.FirstOrDefault(o => o.name == schoolOrg.OrganizationName);
            if (subOrg != null)
              SydevexProjectId = subOrg.id;
          }

          // Handle Organization / suborg not created in SYDEVEX yet:
          if (SydevexProjectId == null)
          {
            // Here the subOrg for this SYDEVEX project is not created yet.
            // We need to create the subOrg in SYDEVEX to proceed.
            string subOrgName = schoolOrg.OrganizationName;
            // The new sub-organization gets the local organization name, which is the name the
            // lookups above match on, so later creates find it.
            SydevexProjectId = SydevexController.CreateSubOrg(FlowController.ProjectController.CurrentFlowProject, FlowController, subOrgName, FlowController.ProjectController.CurrentFlowProject.Organization).id;
          }

          // Set inside the dispatcher callback; Invoke waits for the callback to finish, so the
          // value is final when it is read below.
          bool bailSYDEVEXCreate = false;

          // Check for existing projects in SYDEVEX:
          //      Query all projects for the given SYDEVEX suborg (call them "existing projects").

          Flow.Controller.Project.OrgProjects orgProjects = SydevexController.GetAllOrgProjects(FlowController, SydevexProjectId);
          //  Does any "existing project" == name of the FLOW project being created?
          if (orgProjects != null && orgProjects.projects.Any(p => p.name == FlowController.ProjectController.CurrentFlowProject.FlowProjectName))
          {
            // YES!
            // Then get a hold of the "existing project" that matched the new project name:
            OrgProject SydevexOrgProject = orgProjects.projects.FirstOrDefault(p => p.name == FlowController.ProjectController.CurrentFlowProject.FlowProjectName);

            // Prompt to see if user wants to continue bec it will "Archive" the existing project
            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
              (Action)(() =>
              {
                // Runs on the UI thread. Any answer other than YES leaves the old project alone
                // and skips creating a new one.
                bool? result = new FlowMessageBox("Remove Organization", "A project for this organization already exists in SYDEVEX.\nIf you continue, the existing (old) SYDEVEX project will be renamed as archived.\n\nAre you sure you want to continue?")
                {
                  buttonCancel = { Content = "NO" },
                  buttonOkay = { Content = "YES, Continue" }
                }.ShowDialog();
                if (result != true)
                  bailSYDEVEXCreate = true;
              }));

            if (!bailSYDEVEXCreate)
            {
              // Archive that existing project!
              string NewName = FlowController.ProjectController.CurrentFlowProject.FlowProjectName + "-OLD-" + TicketGenerator.GenerateTicketString(4);
              SydevexController.RenameProject(FlowController.ProjectController.CurrentFlowProject, FlowController, SydevexOrgProject.id, NewName);
            }
          }

          if (!bailSYDEVEXCreate)
          {
            string NewSydevexProjectId = null;
            // If the first create attempt throws, it is retried once with " - " and 4 ticket
            // characters added to the name. If that also throws, NewSydevexProjectId stays null and
            // null is written below.
            try
            {
              // The first attempt passes null for the name; the retry passes the suffixed name
              // itself.
              NewSydevexProjectId = SydevexController.CreateProject(FlowController.ProjectController.CurrentFlowProject, FlowController, SydevexProjectId, null);
            }
            catch (Exception)
            {
              try
              {
                string NewName = FlowController.ProjectController.CurrentFlowProject.FlowProjectName + " - " + TicketGenerator.GenerateTicketString(4);
                NewSydevexProjectId = SydevexController.CreateProject(FlowController.ProjectController.CurrentFlowProject, FlowController, SydevexProjectId, NewName);
              }
              catch (Exception)
              { }
            }

            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
              (Action)(() =>
              {
                // The SYDEVEX id is saved both on the master project record and in the project's own
                // Control_FlowProjects row, so both data contexts are submitted.
                FlowController.ProjectController.CurrentFlowProject.SydevexProjectID = NewSydevexProjectId;

                FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                // Called after the master submit and before the project context is updated and
                // submitted.
                FlowController.ProjectController.CurrentFlowProject.PrepareForExport();

                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Control_FlowProjects.FirstOrDefault().SydevexProjectID = NewSydevexProjectId;

                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
              }));
          }
        }

        // Runs whether SYDEVEX creation happened, was cancelled or was never asked for; it depends
        // only on the subjects from the last Salesforce search.
        if (LatestsubJson != null && LatestsubJson.Count > 0)
        {
          // The progress is sized by the subject count and is stepped once per subject inside the
          // loop below.
          NotificationProgressInfo NotificationInfo = new NotificationProgressInfo("Importing Subjects", "Please Wait while we import subjects", 0, LatestsubJson.Count, 1);
          // The notification service comes from the StructureMap container.
          var myProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
          NotificationInfo.NotificationProgress = myProgress;
          myProgress.ShowNotification(NotificationInfo);
          Thread.Sleep(2000);
          // The subject list must exist before subjects are created against the project.
          if (FlowController.ProjectController.CurrentFlowProject.SubjectList == null)
          {
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.InitSubjectList();
          }

          foreach (var subjectObj in LatestsubJson)
          {
            Subject sub = null;
            // Creating the subject and stepping the progress run on the UI thread; the field
            // filling that follows runs on this thread.
            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
              (Action)(() =>
              {
                NotificationInfo.Step();
                sub = Subject.CreateNewSubject(FlowController.ProjectController.CurrentFlowProject);
              }));

            sub.FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
            // Keeps a GUID the new subject already has and only makes one if it is missing.
            if (sub.SubjectGuid == null)
            {
              sub.SubjectGuid = Guid.NewGuid();
            }
            sub.FlagForMerge = true;
            sub.DateModified = DateTime.Now;
            // Each subject gets a new 8-character ticket code before its imported values are
            // applied.
            sub.TicketCode = TicketGenerator.GenerateTicketString(8);

            //Parse out JSONs
            foreach (var property in subjectObj as IEnumerable<KeyValuePair<string, object>>)
            {
              // Each key is matched to a subject field by field name or field description, and a
              // key that matches neither is ignored.
              string key = property.Key;
              System.Console.WriteLine(key);

              var MasterSchema = sub.SubjectData.Where(k => k.Field == key || k.FieldDesc == key).FirstOrDefault();
              if (MasterSchema != null)
              {
                // For integer fields, a null or non-numeric value is skipped and the field keeps
                // its value: "12" is stored, "twelve" is not. The raw value is stored, not the
                // parsed number.
                int progNumber = 0;
                //Make sure the field is a number
                if (sub.SubjectData[MasterSchema.Field].FieldType == typeof(int) && (property.Value == null || !int.TryParse(property.Value.ToString(), out progNumber)))
                {
                  continue;
                }
                sub.SubjectData[MasterSchema.Field].Value = property.Value;
              }
            }

            // Only subjects with both FirstName and LastName non-empty after the import are saved;
            // the others are created but never saved.
            var FirstName = sub.SubjectData["FirstName"].Value.ToString();

            if (!string.IsNullOrEmpty(FirstName))
            {
              var LastName = sub.SubjectData["LastName"].Value.ToString();
              if (!string.IsNullOrEmpty(LastName))
              {
                if (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
                {
                  FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                      // Saving runs on the UI thread like every other change to the project's
                      // data.
                      sub.SaveNewFast();
                    }));
                }
              }
            }
          }

          // The project context is submitted twice, one second apart, before the progress is
          // marked complete.
          FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
            (Action)(() =>
            {
              FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }));

          Thread.Sleep(1000);
          FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
            (Action)(() =>
            {
              FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }));
          NotificationInfo.Complete("Done Initializing Projects");
          Thread.Sleep(1000);
          // After the grid and subject data are refreshed, SubjectInited is cleared just before
          // InitSubjectList is called again, and Capture is opened last.
          FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
            (Action)(() =>
            {
              FlowController.ProjectController.CurrentFlowProject.SubjectList.RefreshDataGridCollectionView();
              FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateAllSubjectData();
              FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectInited = false;
              FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.InitSubjectList();

              FlowController.Capture();
            }));
        }

      });
      // WPF windows need an STA thread, so this MTA thread cannot show dialogs itself; all of its
      // dialogs go through MainDispatcher.
      thread.SetApartmentState(ApartmentState.MTA);
      thread.Start();

      // The thread has only been started, so this navigation runs at once, without waiting for the
      // SYDEVEX project or the subject import. With subjects queued this goes to Capture, and the
      // thread calls Capture again when the import finishes.
      if (LatestsubJson != null && LatestsubJson.Count > 0)
      {
        FlowController.Capture();
      }
      else if (CurrentFlowProject.GetEventTriggerSetting(1))
      {
        FlowController.DataImport();
      }
      else if (CurrentFlowProject.GetEventTriggerSetting(2))
      {
        FlowController.Reports();
        // The report name is set after the switch to Reports.
        CurrentFlowProject.SelectedReportName = "New Ticket Barcodes";
      }
      else if (chkImportOnCreate.IsChecked.Value)
      {
        FlowController.DataImport();
      }
      else
      {
        FlowController.Capture();
      }
    }

    /// <summary>
    /// Toggles the add-photographer form, closes the add-organization form so only one is open, and
    /// clears the name boxes each time the form opens.
    /// </summary>
    private void btnAddUser_Click(object sender, RoutedEventArgs e)
    {
      logger.Info("Add User button clicked");
      if (gridAddPhotographer.Visibility != Visibility.Visible)
      {
        gridAddOrg.Visibility = Visibility.Collapsed;
        gridAddPhotographer.Visibility = Visibility.Visible;
        txtNewPhotographerFirstName.Text = "";
        txtNewPhographertLastName.Text = "";
        txtNewPhotographerFirstName.Focus();
      }
      else
      {
        gridAddPhotographer.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Toggles the add-organization form, closes the photographer form, and resets the name and
    /// type each time it opens.
    /// </summary>
    private void btnAddOrganization_Click(object sender, RoutedEventArgs e)
    {
      logger.Info("Add Organization button clicked");
      if (gridAddOrg.Visibility != Visibility.Visible)
      {
        gridAddPhotographer.Visibility = Visibility.Collapsed;
        gridAddOrg.Visibility = Visibility.Visible;
        txtNewOrgName.Text = "";
        cmbNewOrgType.SelectedIndex = 0;
        txtNewOrgName.Focus();
      }
      else
      {
        gridAddOrg.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Shipping fields are required only when RequireCustomerAddress is set; otherwise they may
    /// stay empty and are saved as typed.
    /// </summary>
    private void btnSaveOrg_Click(object sender, RoutedEventArgs e)
    {
      logger.Info("Save Organization button clicked");

      if (ProjectController.CustomSettings.RequireCustomerAddress == true)
      {
        if (txtNewOrgAddress.Text.Length < 1 || txtNewOrgCity.Text.Length < 1 
          || txtNewOrgState.Text.Length < 1 || txtNewOrgZip.Text.Length < 1)
        {
          FlowMessageBox flowMessageBox = new FlowMessageBox("Add Organization", "You must enter all shipping information before saving")
          {
            CancelButtonVisible = false
          };
          flowMessageBox.ShowDialog();
          return;
        }

      }


      if (txtNewOrgName.Text == null || txtNewOrgName.Text.Length == 0)
      {
        FlowMessageBox flowMessageBox = new FlowMessageBox("Add Organization", "You must enter an organization name before saving")
        {
          CancelButtonVisible = false
        };
        flowMessageBox.ShowDialog();
        return;
      }

      string orgName = txtNewOrgName.Text;
      // The type is read as an int from SelectedValue; opening the form sets index 0, so a value
      // is normally present.
      int orgType = (int)(cmbNewOrgType.SelectedValue);

      Organization newOrg = new Organization();
      newOrg.OrganizationName = orgName;
      newOrg.OrganizationTypeID = orgType;
      newOrg.OrganizationShippingAddressLine1 = txtNewOrgAddress.Text;
      newOrg.OrganizationShippingCity = txtNewOrgCity.Text;
      newOrg.OrganizationShippingStateCode = txtNewOrgState.Text;
      newOrg.OrganizationShippingZipCode = txtNewOrgZip.Text;
      newOrg.DateCreated = DateTime.Now;
      newOrg.OrganizationGuid = Guid.NewGuid();
      FlowMasterDataContext.Organizations.InsertOnSubmit(newOrg);
      // The new organization is submitted, and the list and layout refreshed, before it is
      // selected by OrganizationID, so the combo can find the new item.
      FlowMasterDataContext.SubmitChanges();

      FlowMasterDataContext.RefreshOrgList();
      cmbOrganization.UpdateLayout();
      cmbOrganization.SelectedValue = newOrg.OrganizationID;
      gridAddOrg.Visibility = Visibility.Collapsed;
    }


    /// <summary>
    /// Both names are required. The combo is rebound to a query over Users, the new user is
    /// selected, and only then is UserList refreshed.
    /// </summary>
    private void btnSavePhotographer_Click(object sender, RoutedEventArgs e)
    {
      logger.Info("Save Photographer button clicked");
      if (txtNewPhotographerFirstName.Text == null || txtNewPhotographerFirstName.Text.Length == 0
        || txtNewPhographertLastName.Text == null || txtNewPhographertLastName.Text.Length == 0)
      {
        FlowMessageBox flowMessageBox = new FlowMessageBox("Add Photographer", "You must enter first and last name before saving")
        {
          CancelButtonVisible = false
        };
        flowMessageBox.ShowDialog();
        return;
      }

      string firstName = txtNewPhotographerFirstName.Text;
      string lastName = txtNewPhographertLastName.Text;

      User newPhotographer = new User();
      newPhotographer.UserFirstName = firstName;
      newPhotographer.UserLastName = lastName;
      newPhotographer.IsPhotographer = true;
      newPhotographer.UserGuid = Guid.NewGuid();
      FlowMasterDataContext.Users.InsertOnSubmit(newPhotographer);
      FlowMasterDataContext.SubmitChanges();

      cmbPhotographer.ItemsSource =
          from u in FlowMasterDataContext.Users
          orderby u.UserLastName
          where u.IsPhotographer == true
          select new { PhotographerName = u.FormalFullName, PhotographerID = u.UserID };
      cmbPhotographer.UpdateLayout();
      cmbPhotographer.SelectedValue = newPhotographer.UserID;
      FlowMasterDataContext.RefreshUserList();
      // Hidden rather than Collapsed, so the closed form still takes up its layout space.
      gridAddPhotographer.Visibility = Visibility.Hidden;
    }

    #endregion Window Controls

    #region GreenScreen Controls

    /// <summary>
    /// Ignores events from before the panel is bound and events that clear the selection; otherwise
    /// the picked background becomes the project default and both thumbnails bind to it.
    /// </summary>
    private void lbxPackageGreenScreen_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.DataContext == null) return;
      if ((sender as ListBox).SelectedItem == null) return;
      if (NewFlowProject != null)
      {
        NewFlowProject.DefaultGreenScreenBackgroundObject = (sender as ListBox).SelectedItem as GreenScreenBackground;
        DefaultBackgroundThumbnail.DataContext = NewFlowProject.DefaultGreenScreenBackgroundObject;
        BackgroundThumbnailBig.DataContext = NewFlowProject.DefaultGreenScreenBackgroundObject;
      }
    }
    #endregion

    #region Group Images
    private void btnAddGroupImageFlag_Click(object sender, RoutedEventArgs e)
    {
      // Each flag button carries its flag text as its DataContext.
      string flagDesc = ((System.Windows.Controls.Button)sender).DataContext as string;

      // After the flag is added, the drop-down closes and the selected list is rebound through
      // null so the combo shows the new entry.
      NewFlowProject.SelectedGroupImageFlags.Add(flagDesc);
      cmbAllGroupImageFlags.IsDropDownOpen = false;
      cmbSelectedGroupImageFlags.ItemsSource = null;
      cmbSelectedGroupImageFlags.ItemsSource = NewFlowProject.SelectedGroupImageFlagsNoBlank;
    }

    private void btnShowGroupImageFlags_Click(object sender, RoutedEventArgs e)
    {
      // Opens or closes the list of all flags.
      cmbAllGroupImageFlags.IsDropDownOpen = !cmbAllGroupImageFlags.IsDropDownOpen;
    }

    private void btnRemoveGroupImageFlag_Click(object sender, RoutedEventArgs e)
    {
      // The flag to remove is taken from the button's DataContext, then the selected list is
      // rebound the same way as when adding.
      string flagDesc = ((System.Windows.Controls.Button)sender).DataContext as string;
      NewFlowProject.SelectedGroupImageFlags.Remove(flagDesc);
      cmbSelectedGroupImageFlags.ItemsSource = null;
      cmbSelectedGroupImageFlags.ItemsSource = NewFlowProject.SelectedGroupImageFlagsNoBlank;
    }


    #endregion

    #region Misc Controls
    private void calProjectDate_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
    {
      // Each time the project date updates through its binding, the due date is set 7 days later,
      // replacing any due date entered before; a project date ten days away gives a due date
      // seventeen days away.
      calDueDate.SelectedDate = ((DateTime)calProjectDate.SelectedDate).AddDays(7);
    }


    #endregion

    #region Grid Flags

    private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Does the same as btnAddGroupImageFlag_Click, but is fired by clicking the flag's text.
      string flagDesc = ((System.Windows.Controls.TextBlock)sender).DataContext as string;


      NewFlowProject.SelectedGroupImageFlags.Add(flagDesc);
      cmbAllGroupImageFlags.IsDropDownOpen = false;
      cmbSelectedGroupImageFlags.ItemsSource = null;
      cmbSelectedGroupImageFlags.ItemsSource = NewFlowProject.SelectedGroupImageFlagsNoBlank;
    }

    #endregion

    #region SalesForce
    
    private void btnSearchSalesForce_Click(object sender, RoutedEventArgs e)
    {
      // Needs search text and all six Salesforce preferences, logs in, and queries the job twice,
      // once as LTPD and once as LTUC. The LTPD result is required, and the form is filled from
      // it.
      var salesForceController = new Flow.Controller.Project.SalesForceController();

      // Cleared first, so a search that is refused or fails leaves no subjects queued for import.
      LatestsubJson = null; 

      if (String.IsNullOrEmpty(txtSalesForceJobNumber.Text))
      {
        var messageBox = new Flow.View.Dialogs.FlowMessageBox("Error","Must type in a search value");
        messageBox.ShowDialog();
        return;
      }

      if (FlowController.ProjectController.CustomSettings == null)
      {
        // A null CustomSettings ends the search with no message.
        return;
      }

      if (String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceURL) ||
      String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceUsername) ||
      String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForcePassword) ||
      String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceAccessToken) ||
      String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientKey) ||
      String.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientSecret))
      {
        var messageBox = new Flow.View.Dialogs.FlowMessageBox("Error", "Salesforce Settings are incomplete.");
        messageBox.ShowDialog();
        return;
      }

      var loginResponse = salesForceController.Login(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceURL,
      FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientKey,
      FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientSecret,
      FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceUsername,
      FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForcePassword,
      FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceAccessToken);

      // The token and instance URL from the login are passed to both job queries.
      var token = loginResponse.access_token;
      var url = loginResponse.instance_url;

      var jobInfo = salesForceController.GetJobInfo_LTPD(txtSalesForceJobNumber.Text, url, token);
      var jobInfoMELREVEX = salesForceController.GetJobInfo_LTUC(txtSalesForceJobNumber.Text, url, token);

      if (jobInfo == null)
      {
        var messageBox = new Flow.View.Dialogs.FlowMessageBox("Error", "Job not found!");
        messageBox.ShowDialog();
        return;
      }
      // With no LTUC result, jobInfo is used for both, so the fill-ins below change nothing and
      // the subjects come from jobInfo.
      if (jobInfoMELREVEX == null)
      {
        jobInfoMELREVEX = jobInfo;
      }

      // The subjects to import come from the LTUC result whenever one was found.
      LatestsubJson = jobInfoMELREVEX.Subjects;

      // Each empty field in jobInfo is filled from the second result; CenterName is filled from
      // that result's Job value.
      if (string.IsNullOrEmpty(jobInfo.LIDNumber) && !string.IsNullOrEmpty(jobInfoMELREVEX.LID))
        jobInfo.LIDNumber = jobInfoMELREVEX.LID;
      
      if (string.IsNullOrEmpty(jobInfo.JobNumber) && !string.IsNullOrEmpty(jobInfoMELREVEX.Job))
        jobInfo.JobNumber = jobInfoMELREVEX.Job;

     if (string.IsNullOrEmpty(jobInfo.CenterName) && !string.IsNullOrEmpty(jobInfoMELREVEX.Job))
        jobInfo.CenterName = jobInfoMELREVEX.Job;
     
     if (string.IsNullOrEmpty(jobInfo.ProgramType) && !string.IsNullOrEmpty(jobInfoMELREVEX.ProjectType))
        jobInfo.ProgramType = jobInfoMELREVEX.ProjectType;


      // "PrePay" is renamed so it matches the template text set below.
      if (jobInfo.ProgramType == "PrePay")
        jobInfo.ProgramType = "School Digital Proof";

      // The organization found or created below by LID name sets the organization key.
      FlowController.ProjectController.NewFlowProject.FlowProjectName = jobInfo.JobNumber;
      // The project name is the job number and the description is the center name.
      FlowController.ProjectController.NewFlowProject.FlowProjectDesc = jobInfo.CenterName;
      FlowController.ProjectController.NewFlowProject.SalesTax = jobInfo.SalesTaxInfo;
      FlowController.ProjectController.NewFlowProject.PayableTo = "Telvomex";


      // The project date comes from EndDate first, then StartDate; with neither, the picker keeps
      // its value. The due date is then set 7 days after whatever the picker holds.
      if (jobInfo.EndDate != null)
        this.calProjectDate.SelectedDate = Convert.ToDateTime(jobInfo.EndDate);
      else if (jobInfo.StartDate != null)
        this.calProjectDate.SelectedDate = Convert.ToDateTime(jobInfo.StartDate);

      FlowController.ProjectController.NewFlowProject.DueDate = Convert.ToDateTime(this.calProjectDate.SelectedDate).AddDays(7);


      //Map Project Template
      this.cmbProjectTemplate.Text = jobInfo.ProgramType;

      // Organizations are found by exact name equal to the LID number. If none exists, one is
      // created with that name and OrganizationTypeID 1, saved, and selected the same way
      // btnSaveOrg_Click does.
      var currentOrg = FlowMasterDataContext.Organizations.FirstOrDefault(o => o.OrganizationName == jobInfo.LIDNumber);
      if (currentOrg != null) 
      {
        this.cmbOrganization.SelectedValue = currentOrg.OrganizationID;
        FlowController.ProjectController.NewFlowProject.OrganizationID = currentOrg.OrganizationID;
      }
      else
      {
        //Create the organization..
        var newOrg = new Organization();
        newOrg.OrganizationName = jobInfo.LIDNumber;
        newOrg.DateCreated = DateTime.Now;
        newOrg.OrganizationGuid = Guid.NewGuid();
        newOrg.OrganizationTypeID = 1;

        FlowMasterDataContext.Organizations.InsertOnSubmit(newOrg);
        FlowMasterDataContext.SubmitChanges();

        FlowMasterDataContext.RefreshOrgList();
        cmbOrganization.UpdateLayout();
        cmbOrganization.SelectedValue = newOrg.OrganizationID;
        FlowController.ProjectController.NewFlowProject.OrganizationID = newOrg.OrganizationID;
      }
      // Only shows the count; the import itself runs on the background thread after Create.
      if (LatestsubJson != null && LatestsubJson.Count > 0)
      {
        var messageBox = new Flow.View.Dialogs.FlowMessageBox("Subjects To Import", "Subjects that will be imported: " + LatestsubJson.Count);
        messageBox.ShowDialog();
      }
    }

    #endregion
  }
}
