/*
 * Ties a subject record panel to the project that ProjectController currently holds. Main must run
 * first, because most members reach the panel, its display and navigator through
 * SubjectRecordPanel. Edits are driven by the navigator's edit-state changes: moving to AddNew,
 * EditCurrent or DeletePrompt prepares the record, and moving from those states to Save, Cancel or
 * MoveToSubject commits, reverts or hides the prompt. SetDependencies rebinds the panel and
 * refreshes its pick lists; it runs from Main, on a CurrentFlowProject change, and after the first
 * subject is saved. The controller also assigns hotfolder and group images to subjects and runs
 * searches that filter the subject list and show the matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Flow.Controls.View.RecordDisplay;
using Flow.Schema.LinqModel.DataContext;
using System.Windows.Forms.VisualStyles;
using System.Windows;
using Flow.Controller;
using Flow.Controller.Project;
using Flow.View.Capture;
using Flow.View.Dialogs;
using NLog;
using Flow.Controls.View.ImageDisplay;
using System.IO;
using Flow.Lib.Helpers;

namespace Flow.Lib
{
    public class SubjectRecordController
    {
        #region fields and properties

        /// <summary>
        /// One logger shared by all instances; it records mode changes, image assignments, delete
        /// clicks and search outcomes.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This accessor and the three below forward subscriptions straight to the panel and keep
        /// no list of their own, so subscribing before Main sets SubjectRecordPanel throws a
        /// NullReferenceException.
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<IEnumerable<SubjectImage>>> ImageUnassigned
        {
            add => SubjectRecordPanel.ImageUnassigned += value;
            remove => SubjectRecordPanel.ImageUnassigned -= value;
        }

        public event EventHandler<Flow.Lib.Helpers.EventArgs<SubjectImage>> ToggleGreenscreenInvoked
        {
            add => SubjectRecordPanel.ToggleGreenscreenInvoked += value;
            remove => SubjectRecordPanel.ToggleGreenscreenInvoked -= value;
        }

        public event EventHandler<Flow.Lib.Helpers.EventArgs<SubjectImage>> ToggleFlagImageInvoked
        {
            add => SubjectRecordPanel.ToggleFlagImageInvoked += value;
            remove => SubjectRecordPanel.ToggleFlagImageInvoked -= value;
        }

        public event EventHandler<Flow.Lib.Helpers.EventArgs<SubjectImage>> ToggleRemoteImageServiceInvoked
        {
            add => SubjectRecordPanel.ToggleRemoteImageServiceInvoked += value;
            remove => SubjectRecordPanel.ToggleRemoteImageServiceInvoked -= value;
        }

        /// <summary>
        /// These three events start with an empty handler, so the methods below raise them without
        /// checking for subscribers.
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<Subject>> HotfolderAutoAssignRequested = (a, b) => { };
        public event EventHandler<Flow.Lib.Helpers.EventArgs<Subject>> ShowOrderEntryRequested = (a, b) => { };
        public event EventHandler<Flow.Lib.Helpers.EventArgs<string>> AutoPrint = (a, b) => { };

        /// <summary>
        /// This accessor and the two below subscribe on the display taken from the panel, so they
        /// have the same requirement that Main has already run.
        /// </summary>
        public event EventHandler ShowOrderEntry
        {
            add => SubjectRecordDisplay.ShowOrderEntry += value;
            remove => SubjectRecordDisplay.ShowOrderEntry -= value;
        }

        public event EventHandler ShowSubmitOrders
        {
            add => SubjectRecordDisplay.ShowSubmitOrders += value;
            remove => SubjectRecordDisplay.ShowSubmitOrders -= value;
        }

        public event EventHandler ShowAdjustImages
        {
            add => SubjectRecordDisplay.ShowAdjustImages += value;
            remove => SubjectRecordDisplay.ShowAdjustImages -= value;
        }

        public ProjectController ProjectController { get; set; }

        /// <summary>
        /// Yields null when no ProjectController is set. Callers below mostly dereference it
        /// without a check, so they need a loaded project.
        /// </summary>
        public FlowProject CurrentFlowProject
        {
            get
            {
                if (ProjectController != null)
                {
                    return ProjectController.CurrentFlowProject;
                }
                return null;
            }
        }

        private SubjectRecordPanel SubjectRecordPanel { get; set; }

        /// <summary>
        /// These derived properties read through the panel on every access rather than caching, so
        /// they always follow the panel's current display.
        /// </summary>
        private SubjectRecordDisplay SubjectRecordDisplay => SubjectRecordPanel.SubjectRecordDisplay;

        public CollectionNavigator CollectionNavigator => SubjectRecordDisplay.CollectionNavigator;

        private FlowImageListBoxSubjectRecordTemp SubjectImageList => SubjectRecordDisplay.SubjectImageList;

        private SubjectRecordWrapDisplay SubjectRecordWrapDisplay => SubjectRecordDisplay.SubjectRecordWrapDisplay;

        /// <summary>
        /// The current subject is the project's SubjectList.CurrentItem. It is null when there is
        /// no project or no subject list.
        /// </summary>
        public Subject CurrentSubject
        {
            get
            {
                if (CurrentFlowProject != null && CurrentFlowProject.SubjectList != null)
                {
                    return CurrentFlowProject.SubjectList.CurrentItem;
                }
                return null;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Stores the panel, then calls SetDependencies before hooking any handler. That call uses
        /// CurrentFlowProject without a null check, so a project must already be loaded.
        /// </summary>
        public void Main(SubjectRecordPanel pnl)
        {
            SubjectRecordPanel = pnl;
            SetDependencies();



            CollectionNavigator.EditStateChanged += CollectionNavigator_EditStateChanged;
            CollectionNavigator.SearchInvoked += CollectionNavigator_SearchInvoked;
            CollectionNavigator.AddImageInvoked += CollectionNavigator_AddImageInvoked;

            SubjectRecordDisplay.ConfirmDeleteButton.Click += ConfirmDeleteButton_Click;
            SubjectRecordDisplay.CancelDeleteButton.Click += CancelDeleteButton_Click;
            SubjectRecordWrapDisplay.ValidationInvoked += SubjectRecordWrapDisplay_ValidationInvoked;
        }

        /// <summary>
        /// The wrap display reports its validation result here, and that result becomes the
        /// navigator's DataIsValid flag.
        /// </summary>
        private void SubjectRecordWrapDisplay_ValidationInvoked(object sender, Helpers.EventArgs<bool> e)
        {
            CollectionNavigator.DataIsValid = e.Data;
        }

        /// <summary>
        /// Only a change of the CurrentFlowProject property triggers a rebind; every other property
        /// name is ignored.
        /// </summary>
        internal void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentFlowProject")
            {
                SetDependencies();
            }
        }

        private void SetDependencies()
        {
            // Resets the navigator to browsing mode before the panel is rebound to a possibly
            // different project.
            CollectionNavigator.EditState = EditState.MoveToSubject;

            // After the DataContext changes, the CurrentSubject binding is refreshed from its
            // source so the wrap display shows the new project's current subject.
            SubjectRecordPanel.DataContext = CurrentFlowProject;
            SubjectRecordDisplay.SubjectRecordWrapDisplay.GetBindingExpression(SubjectRecordWrapDisplay.CurrentSubjectProperty).UpdateTarget();
            // The six pick lists are read from the project's Unique* collections. The same refresh
            // happens on every edit-state change.
            SubjectRecordWrapDisplay.TeacherList = CurrentFlowProject.UniqueTeachers;
            SubjectRecordWrapDisplay.GradeList = CurrentFlowProject.UniqueGrades;
            SubjectRecordWrapDisplay.ClassList = CurrentFlowProject.UniqueClasses;
            SubjectRecordWrapDisplay.HomeroomList = CurrentFlowProject.UniqueHomerooms;
            SubjectRecordWrapDisplay.TeamList = CurrentFlowProject.UniqueTeams;
            SubjectRecordWrapDisplay.CoachList = CurrentFlowProject.UniqueCoaches;

        }

        /// <summary>
        /// Assigns the file to the current subject and returns the layout path that
        /// Subject.AssignImage produces. When event trigger setting 8 is on, it first requests
        /// order entry with a null subject. When the AutoPrintLayout preference is set, it then
        /// raises AutoPrint with that layout path. CurrentSubject must not be null.
        /// </summary>
        public string AssignHotfolderImage(string imageFileName)
        {
            logger.Info("Assigning hotfolder image: fileName='{0}'", imageFileName);

            string imageLayoutPath = CurrentSubject.AssignImage(imageFileName, ProjectController.FlowMasterDataContext.LoginID);

            if (CurrentFlowProject.GetEventTriggerSetting(8))
            {
                this.ShowOrderEntryRequested(this, new Lib.Helpers.EventArgs<Subject>(null));
            }

            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.AutoPrintLayout)
            {
                this.AutoPrint(this, new Lib.Helpers.EventArgs<string>(imageLayoutPath));
            }
            return imageLayoutPath;

        }

        /// <summary>
        /// Assigns the group image to the current subject only and returns that call's layout path.
        /// </summary>
        public string AssignGroupImage(GroupImage image)
        {
            logger.Info("Assigning group image: fileName='{0}'", image.ImageFileName);

            return CurrentSubject.AssignGroupImage(image, ProjectController.FlowMasterDataContext.LoginID);
        }

        /// <summary>
        /// Copies the subject list's View into a list before assigning, so changes made to subjects
        /// during the loop cannot disturb the enumeration of the view. Subjects that already hold
        /// an image with the same GroupImageGuid are skipped. The returned path comes from the last
        /// subject actually assigned, and it is "" if none was. For example, with subjects A, B and
        /// C where B already has the image, the method returns C's path. The filter is re-applied
        /// at the end.
        /// </summary>
        public string AssignAllGroupImage(GroupImage image)
        {
            logger.Info("Assigning group image to all: fileName='{0}'", image.ImageFileName);

            string layoutPath = "";
            List<Subject> list = new List<Subject>();

            foreach (Subject s in ProjectController.CurrentFlowProject.SubjectList.View)
            {
                list.Add(s);
            }

            foreach (Subject s in list)
            {
                if (s.ImageList.Count(i => i.GroupImageGuid == image.GroupImageGuid) == 0)
                {
                    layoutPath = s.AssignGroupImage(image, ProjectController.FlowMasterDataContext.LoginID);
                    s.FlagForMerge = true;
                }
            }
            ProjectController.CurrentFlowProject.SubjectList.ApplyFilter();

            return layoutPath;
        }

        /// <summary>
        /// Switches the navigator to AddNew and focuses the first field; the new-record setup
        /// itself happens in the edit-state handler.
        /// </summary>
        public void EnableAddNewSubjectMode()
        {
            CollectionNavigator.EditState = EditState.AddNew;
            SubjectRecordDisplay.SubjectRecordWrapDisplay.FocusFirstField();
            logger.Info("Enabled Add New Subject Mode");
        }

        public void EnableEditSubjectMode()
        {
            CollectionNavigator.EditState = EditState.EditCurrent;
            SubjectRecordDisplay.SubjectRecordWrapDisplay.FocusFirstField();
            logger.Info("Enabled Edit Subject Mode");
        }

        /// <summary>
        /// Delete mode is refused while a new subject is being added; the only effect in that case
        /// is a warning in the log.
        /// </summary>
        public void EnableDeleteSubjectMode()
        {
            if (CollectionNavigator.EditState != EditState.AddNew)
            {
                CollectionNavigator.EditState = EditState.DeletePrompt;
                SubjectRecordDisplay.ConfirmDeleteButton.Focus();
                logger.Info("Enabled Delete Subject Mode");
            }
            else
            {
                logger.Warn("Cannot enable Delete Subject Mode while subject is in Add Mode");
            }
        }

        /// <summary>
        /// When the edit state of the <see cref="CollectionNavigator"/> is changed, this method performs the specified operations
        /// on the current subject, if the operations are valid.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e"><see cref="EditState"/> event data.</param>
        private void CollectionNavigator_EditStateChanged(object sender, EditStateChangedEventArgs e)
        {
            // Records the subject that was current when the state changed, before any branch below
            // creates, reverts or deletes a record.
            CurrentFlowProject.LastSubjectViewed = CurrentSubject;

            // Fields are editable in every state except MoveToSubject.
            SubjectRecordWrapDisplay.IsReadOnly = (e.NewEditState == EditState.MoveToSubject);

            SubjectRecordWrapDisplay.TeacherList = CurrentFlowProject.UniqueTeachers;
            SubjectRecordWrapDisplay.GradeList = CurrentFlowProject.UniqueGrades;
            SubjectRecordWrapDisplay.ClassList = CurrentFlowProject.UniqueClasses;
            SubjectRecordWrapDisplay.HomeroomList = CurrentFlowProject.UniqueHomerooms;
            SubjectRecordWrapDisplay.TeamList = CurrentFlowProject.UniqueTeams;
            SubjectRecordWrapDisplay.CoachList = CurrentFlowProject.UniqueCoaches;

            // Cleared on every transition; only the MoveToSubject to AddNew branch can set it true
            // again.
            CurrentFlowProject.ShowNewSubjectGroupNow = false;

            // Based on the old edit state and the new edit state, use a case statement
            // to determine what operations to perform on a proposed new subject
            switch (e.OldEditState)
            {
                // The outer switch picks the state being left and the inner switch the state being
                // entered. Pairs not listed here, such as AddNew to DeletePrompt, leave the record
                // untouched apart from the common steps above and the Save tail below.
                case EditState.MoveToSubject:
                    switch (e.NewEditState)
                    {
                        #region AddNew
                        case EditState.AddNew:

                            // Initialize a new subject
                            CurrentFlowProject.SubjectList.ClearFilter();
                            // The Save branch later works on CurrentSubject, so the code relies on
                            // CreateNew leaving the new subject as the list's current item.
                            CurrentFlowProject.SubjectList.CreateNew();

                            // Enable edit fields
                            SubjectRecordWrapDisplay.IsNewAdd = true;

                            // If remember me is checked, copy values of remembered fields to the new subject
                            SubjectRecordDisplay.SubjectRecordWrapDisplay.CheckRememberme();

                            // Set Valid
                            CollectionNavigator.DataIsValid = false;

                            // DataIsValid was just set false, so the new record starts out as
                            // invalid until the wrap display's validation event reports otherwise.
                            SubjectRecordDisplay.SubjectRecordWrapDisplay.FocusFirstField();
                           
                            // The project setting turns on ShowNewSubjectGroupNow for this add
                            // only, since that flag was cleared above.
                            if (ProjectController.CurrentFlowProject.ShowNewSubjectGroup)
                            {

                                CurrentFlowProject.ShowNewSubjectGroupNow = true;
                            }


                            break;
                        #endregion
                        #region EditCurrent
                        case EditState.EditCurrent:


                            // If the current subject is not valid, revert to MoveToSubject mode
                            if (CurrentSubject == null)
                            {
                                // Editing needs an existing subject; with none, the navigator goes
                                // straight back to browsing.
                                CollectionNavigator.EditState = EditState.MoveToSubject;
                            }
                            else
                            {
                                // Unlike an add, an edit starts with a validity flag computed from
                                // the record's existing data.
                                CollectionNavigator.DataIsValid = SubjectRecordDisplay.SubjectRecordWrapDisplay.Validate();
                                SubjectRecordDisplay.SubjectRecordWrapDisplay.FocusFirstField();
                            }

                            break;
                        #endregion
                        #region DeletePrompt
                        case EditState.DeletePrompt:

                            // If the current subject is not valid, revert to MoveToSubject mode
                            if (CurrentSubject == null)
                            {
                                CollectionNavigator.EditState = EditState.MoveToSubject;
                            }
                            else
                            {
                                // Shows the confirmation prompt and puts focus on the cancel
                                // button rather than on the confirm button.
                                SubjectRecordDisplay.DeleteConfirmationPrompt.Visibility = Visibility.Visible;
                                SubjectRecordDisplay.CancelDeleteButton.Focus();
                            }

                            break;
                        #endregion
                    }
                    break;
                case EditState.AddNew:

                    // Any transition out of AddNew ends new-add mode, whether the record is saved,
                    // cancelled or left another way.
                    SubjectRecordWrapDisplay.IsNewAdd = false;
                    switch (e.NewEditState)
                    {
                        #region Save
                        case EditState.Save:


                            // Verify that the entire form is valid as whole


                            bool valid = false;
                            // The flag named valid ends up true when a required datum is invalid.
                            // For example, one required field with IsValid false sets it true and
                            // stops the loop, which sends the record down the discard path.
                            foreach (SubjectDatum d in CurrentSubject.SubjectData)
                            {
                                if (d.IsRequiredField && !d.IsValid)
                                {
                                    valid = true;
                                    break;
                                }
                            }

                            // A new subject that fails the check is discarded with CancelNew
                            // rather than saved.
                            if (valid) // Not Valid
                            {
                                // Since the current subject is not valid, reinit the subject list
                                if (CurrentFlowProject.SubjectList != null)
                                {
                                    CurrentFlowProject.SubjectList.CancelNew();
                                }

                                // Revert to MoveToSubject mode
                                CollectionNavigator.EditState = EditState.MoveToSubject;

                            }
                            else
                            {
                                // Determine if this is the first subject.  If it is, we'll need to rebind the edit fields after
                                // save to populate "remembered" fields.
                                bool isFirstSubject = (!CurrentFlowProject.HasSubjects);

                                // Generate the ticket code
                                CurrentSubject.TicketCode = TicketGenerator.GenerateTicketString(8);

                                // Commit
                                CurrentSubject.Save();

                                // isFirstSubject was read before Save, so it still reflects the
                                // project as it was before this subject was committed. Only in
                                // that case are the bindings and remembered fields rebuilt by
                                // SetDependencies. New subjects get an 8-character ticket code.
                                if (isFirstSubject)
                                {
                                    SetDependencies();
                                }

                                // The navigator returns to browsing before the new subject is
                                // added to any pending group.
                                CollectionNavigator.EditState = EditState.MoveToSubject;


                                // If it is selected in Add Subject Group menu, assign selected subjects as group images
                                if (ProjectController.CurrentFlowProject.NewSubjectGroup != null && ProjectController.CurrentFlowProject.NewSubjectGroup.FlowProjectDataContext == null)
                                {
                                    // A pending group with no data context is given the project's
                                    // context before it receives the subject.
                                    ProjectController.CurrentFlowProject.NewSubjectGroup.FlowProjectDataContext = CurrentFlowProject.FlowProjectDataContext;
                                }

                                if (ProjectController.CurrentFlowProject.NewSubjectGroup != null)
                                {
                                    // The newly saved subject joins the group chosen in the Add
                                    // Subject Group menu.
                                    ProjectController.CurrentFlowProject.NewSubjectGroup.AssignSubject(this.CurrentSubject);
                                }

                                // When the project has any groups, the no-group subject set is
                                // recomputed and the capture group panel is told of the change.
                                if (ProjectController.CurrentFlowProject.GroupList.Count > 0)
                                {
                                    ProjectController.CurrentFlowProject.UpdateSubjectsNoGroup();
                                    ProjectController.FlowController.CaptureController.CaptureDockPanel.GroupPanel.GroupChanged();

                                }

                                // The pending group is cleared, so it applies only to this one
                                // save.
                                ProjectController.CurrentFlowProject.NewSubjectGroup = null;
                            }

                            break;
                        #endregion
                        #region Cancel
                        case EditState.Cancel:

                            // Since the current subject is not valid, reinit the subject list
                            if (CurrentFlowProject.SubjectList != null)
                            {
                                // Cancelling an add discards the uncommitted new subject.
                                CurrentFlowProject.SubjectList.CancelNew();
                            }

                            // Revert to MoveToSubject mode
                            CollectionNavigator.EditState = EditState.MoveToSubject;

                            break;
                        #endregion
                    }
                    break;
                // Edits of an existing subject are reverted rather than discarded when they fail
                // the check or are cancelled.
                case EditState.EditCurrent:
                    switch (e.NewEditState)
                    {
                        #region Save
                        case EditState.Save:


                            // Create the ticket code if none exists
                            if (string.IsNullOrEmpty(CurrentSubject.TicketCode))
                            {
                                // A ticket code is created here, before validation, only when the
                                // subject has none, using GenerateTicketString's default overload.
                                CurrentSubject.TicketCode = TicketGenerator.GenerateTicketString();
                            }


                            // Verify that the entire form is valid as whole
                            bool invalid = false;
                            // Same required-field check as the add path; invalid becomes true on
                            // the first required datum that is not valid.
                            foreach (SubjectDatum d in CurrentSubject.SubjectData)
                            {
                                if (d.IsRequiredField && !d.IsValid)
                                {
                                    invalid = true;
                                    break;
                                }
                            }

                            if (invalid) // Not Valid
                            {

                                if (CurrentSubject != null)
                                {
                                    // An invalid edit is undone with Revert instead of being
                                    // saved.
                                    CurrentSubject.Revert();
                                }

                                // Revert to MoveToSubject mode
                                CollectionNavigator.EditState = EditState.MoveToSubject;
                            }
                            else
                            {
                                // Subjects that already have a SYDEVEX id are marked for re-sending
                                // after they are edited.
                                if (!string.IsNullOrEmpty(CurrentSubject.SydevexSubjectID))
                                {
                                    // A subject that has a SydevexSubjectID is flagged with
                                    // ReSydevex before it is saved.
                                    CurrentSubject.ReSydevex = true;
                                }

                                CurrentSubject.Save();

                                CollectionNavigator.EditState = EditState.MoveToSubject;
                            }
                            break;
                        #endregion
                        #region Cancel
                        case EditState.Cancel:

                            // Restore original subject detail
                            if (CurrentSubject != null)
                            {
                                // Cancelling restores the subject's values with Revert.
                                CurrentSubject.Revert();
                            }

                            // Revert to MoveToSubject mode
                            CollectionNavigator.EditState = EditState.MoveToSubject;
                            break;
                        #endregion
                    }
                    break;
                case EditState.DeletePrompt:
                    // Leaving DeletePrompt by any transition hides the confirmation prompt.
                    SubjectRecordDisplay.DeleteConfirmationPrompt.Visibility = Visibility.Collapsed;
                    break;
            } // End inner switch

            // This runs for every transition into Save, including those the switch rejected and
            // reverted. Order entry is shown only when trigger 4 is on and trigger 3 is off. The
            // data context changes are then submitted and the pick lists rebuilt.
            if (e.NewEditState == EditState.Save)
            {
                if (!CurrentFlowProject.GetEventTriggerSetting(3)
                    && CurrentFlowProject.GetEventTriggerSetting(4))
                {
                    ProjectController.FlowController.CaptureController.DisplayOrderEntry();
                }
                CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                SubjectRecordWrapDisplay.UpdatePickLists();

            }

        }

        /// <summary>
        /// When the delete current subject button is clicked, deletes the current subject, sets the edit state back to
        /// MoveToSubject, and performs all windows operations associated with the new state.  Only executes if there is
        /// at least one subject in the list.  If all subjects are deleted, the SubjectList enumerator will close automatically.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Click event data.</param>
        private void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while the subject list is empty, so the edit state is left unchanged in
            // that case.
            logger.Info("Clicked Confirm Delete button on current subject");

            if (CurrentFlowProject.SubjectList.Count > 0)
            {
                // Orders are deleted first. Then each image is detached in turn, with catalog
                // options removed, group membership dropped for group images, and the files of
                // other images moved back to the hotfolder.
                CurrentFlowProject.SubjectList.CurrentItem.DeleteOrders(true, true);
                // Always takes the first image and relies on DetachImage removing it from
                // SubjectImages; the loop ends only when that collection is empty.
                while (CurrentFlowProject.SubjectList.CurrentItem.SubjectImages.Count > 0)
                {
                    SubjectImage image = CurrentFlowProject.SubjectList.CurrentItem.SubjectImages[0];

                    // Remove catalog options
                    if (image.OrderImageOptions.Count > 0)
                    {
                        // The Count guard checks OrderImageOptions, while the loop walks
                        // OrderImageOptionList.
                        foreach (OrderImageOption o in image.OrderImageOptionList)
                        {
                            CurrentFlowProject.SubjectList.CurrentItem.RemoveCatalogOption(o);
                        }
                    }


                    // delete pointer and move actual image back to hotfolder

                    CurrentFlowProject.SubjectList.CurrentItem.DetachImage(image.ImageFileName);

                    // A group image removes the subject from the project's current group only, and
                    // only when there is a current group.
                    if (image.IsGroupImage && CurrentFlowProject.CurrentGroup != null)
                    {
                        CurrentFlowProject.CurrentGroup.RemoveSubject(CurrentFlowProject.SubjectList.CurrentItem);
                    }


                    // Only non-group images that have a path are moved. The target is the
                    // hotfolder directory combined with the image's original file name, so
                    // "HotDir" and "a.jpg" give "HotDir\a.jpg". That path is recorded as
                    // LastUnassignedImage before the file is moved.
                    if (image.ImagePath != null && !image.IsGroupImage)
                    {
                        FileInfo f = new FileInfo(image.ImagePath);
                        string unassignedPath = Path.Combine(ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory, image.ImageOriginalFileName);
                        ProjectController.FlowController.CaptureController.HotfolderController.LastUnassignedImage = unassignedPath;
                        ProjectController.MoveFile(image.ImagePath, unassignedPath);
                    }


                }
                // The subject is deleted only after all of its images have been detached, and then
                // the navigator returns to browsing.
                CurrentFlowProject.SubjectList.DeleteCurrent();
                CollectionNavigator.EditState = EditState.MoveToSubject;
            }
        }

        /// <summary>
        /// When the cancel delete button is clicked, resets the edit state back to MoveToSubject, and
        /// performs all windows operations associated with the new state.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Click event data.</param>
        private void CancelDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Delete button");
            // Returning to MoveToSubject lets the edit-state handler hide the delete prompt.
            CollectionNavigator.EditState = EditState.MoveToSubject;
        }

        /// <summary>
        /// Launches <see cref="ImageAssignmentDialog"/> to perform the rest of the SubjectImage assignment
        /// operation.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Custom event containing <see cref="Subject"/> and SubjectImage file path.</param>
        private void CollectionNavigator_AddImageInvoked(object sender, AddImageInvokedEventArgs e)
        {
            // The subject and image path from the navigator are handed to
            // ProjectController.AssignImage as they are.
            ProjectController.AssignImage(e.Subject, e.ImagePath);
        }

        private void CollectionNavigator_ImageSortOrderInvoked(object sender, ImageSortOrderInvokedEventArgs e)
        {
            new Flow.View.Dialogs.ImageSortOrder(e.Subject);
        }

        /// <summary>
        /// Searches the <see cref="Subject"/> list for a specific criterion, based on the specified search operator.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Custom event containing the search criterion and search operator.  The criterion can
        /// by any string, while the operator must be "Contains", "Equals", "Starts with", or "Ends with".</param>
        private void CollectionNavigator_SearchInvoked(object sender, SearchInvokedEventArgs e)
        {


            // Null criterion and field values are logged as "<null>" so that the message always
            // has both values.
            logger.Info("Subject record search invoked: criterion='{0}' field='{1}'",
                e.Criterion == null ? "<null>" : e.Criterion,
                e.FieldDesc == null ? "<null>" : e.FieldDesc);

            // When the project controller has already handled the scan as a special barcode, no
            // search runs and the panel is left unchanged.
            if (ProjectController.specialBarCodeHandled == true)
            {
                return;
            }

            // Auto-assignment is requested, with a null subject, before the lookup runs, so the
            // current subject has not yet changed when this event is raised.
            if (CurrentFlowProject.GetEventTriggerSetting(FlowEventTriggers.TriggerType.OnScanSubjectId))
            {
                HotfolderAutoAssignRequested(this, new Flow.Lib.Helpers.EventArgs<Subject>(null));
            }


            // Shows order entry only when a capture controller exists. The one- and many-result
            // branches below use that controller without this check.
            if (CurrentFlowProject.GetEventTriggerSetting(FlowEventTriggers.TriggerType.OnSearchSubjectId)
                && ProjectController.FlowController.CaptureController != null)
            {
                ProjectController.FlowController.CaptureController.DisplayOrderEntry();
            }

            // This pair of ApplyFilter calls, first with regular and image filters off and then
            // with a null criterion and field, runs before the lookup. It runs again after zero or
            // one result, but not after multiple results.
            CurrentFlowProject.SubjectList.ApplyFilter(regularFilters: false, imageFilters: false);
            CurrentFlowProject.SubjectList.ApplyFilter(null, null);


            IEnumerable<Subject> results = null;

            // results is still null here, so the old results list is emptied before the new
            // lookup.
            SubjectRecordPanel.SearchResultsList.ItemsSource = results;

            // A definite barcode scan uses the barcode lookup; any other search queries by
            // criterion within the chosen field.
            if (e.IsDefiniteBarcodeScan)
            {
                results = CurrentFlowProject.SubjectList.PerformBarcodeLookup(e.Criterion);
            }
            else
            {
                results = CurrentFlowProject.SubjectList.GetQueryResults(e.Criterion, false, e.FieldDesc);
            }


            // A null result set is counted as zero, and the count picks one of the three branches
            // below.
            int count = results == null ? 0 : results.Count();

            if (count == 0)
            {
                // No results

                logger.Info("Subject record search returned zero results");
                // With no match, focus returns to the search box so a new search can be typed.
                SetSearchFocus();
                CurrentFlowProject.SubjectList.ApplyFilter(regularFilters: false, imageFilters: false);
                CurrentFlowProject.SubjectList.ApplyFilter(null, null);
            }
            else if (count == 1)
            {
                // One result


                logger.Info("Subject record search returned one result");
                // IsChecked is a nullable bool, so comparing it with true treats null as
                // unchecked; the hotfolder is archived only when the box is definitely checked.
                if (ProjectController.FlowController.CaptureController.CaptureDockPanel.chkAutoClearHotfolder.IsChecked == true)
                {
                    ProjectController.FlowController.CaptureController.ArchiveHotFolder();
                }

                CurrentFlowProject.SubjectList.ApplyFilter(e.Criterion, e.FieldDesc);
                CurrentFlowProject.SubjectList.MoveCurrentToFirst();
                // For exactly one result the match is made current and the results panel is
                // hidden.
                SubjectRecordPanel.SearchResultsPanel.Visibility = Visibility.Collapsed;
                CurrentFlowProject.SubjectList.ApplyFilter(regularFilters: false, imageFilters: false);
                CurrentFlowProject.SubjectList.ApplyFilter(null, null);
            }
            else
            {
                // Multiple results


                logger.Info("Subject record search returned multiple results");


                // The hotfolder is archived under the same condition as in the one-result branch.
                if (ProjectController.FlowController.CaptureController.CaptureDockPanel.chkAutoClearHotfolder.IsChecked == true)
                {
                    ProjectController.FlowController.CaptureController.ArchiveHotFolder();
                }

                CurrentFlowProject.SubjectList.ApplyFilter(e.Criterion, e.FieldDesc);
                // For several results the list is bound to them, the first match becomes current,
                // and the results panel is shown.
                SubjectRecordPanel.SearchResultsList.ItemsSource = results;
                CurrentFlowProject.SubjectList.MoveCurrentToFirst();

                SubjectRecordPanel.SearchResultsPanel.Visibility = Visibility.Visible;
            }

            // The no-results label shows only when the lookup found nothing.
            SubjectRecordPanel.NoSearchResultsLabel.Visibility = count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetSearchFocus()
        {
            // Forwards to the panel, which the navigator's search UI belongs to.
            SubjectRecordPanel.SetSearchFocus();
        }

        public void SetSearchString(string text)
        {
            SubjectRecordPanel.SetSearchString(text);
        }

        /// <summary>
        /// Passes the scanned text and its carriage-return flag to the navigator, which decides how
        /// to run the search.
        /// </summary>
        public void InvokeScan(string scanText, bool endsWithCarriageReturn)
        {
            CollectionNavigator.InvokeScan(scanText, endsWithCarriageReturn);
        }


        #endregion
    }
}
