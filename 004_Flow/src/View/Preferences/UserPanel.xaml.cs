/*
 * Maintains the user list in a WPF preferences panel, backed by the collection that the
 * FlowMasterDataContext exposes. InitButtonStrip binds the edit button strip to that collection
 * and subscribes to its edit-state changes. The state-change handler then drives adding, editing,
 * cancelling and saving, and it submits saved changes through FlowController's master data
 * context. Deletion is a two-step flow: the Delete state shows a confirmation prompt, and its
 * confirm button removes the current user unless a project's owner ID refers to that user.
 * InitButtonStrip must run after DataContext holds a FlowMasterDataContext, because every handler
 * uses UserList.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NLog;
using Flow.Controller;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Persister;
using Flow.View.Project.ProjectTemplate.Base;
using Flow.Lib.Helpers;
using Flow.Lib;
using Flow.Controls.View.RecordDisplay;
using System.Reflection;
using Flow.View.Dialogs;
using Flow.Schema.LinqModel;
using Flow.Controller.Preferences;

namespace Flow.View.Preferences
{
    /// <summary>
    /// Interaction logic for UserPanel.xaml
    /// </summary>
    public partial class UserPanel : ProjectTemplatePanelBase
    {
        #region Fields/Enums
        /// <summary>
        /// Used to log a warning when a delete is refused because the user owns a project.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public PreferencesController PreferencesController { get; set; }

        /// <summary>
        /// Only InitButtonStrip assigns this, and the state handler and delete handlers dereference
        /// it.
        /// </summary>
        private FlowObservableCollection<User> UserList { get; set; }

        #endregion Fields/Enums

        #region Shell Hookups

        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<User>> AssignItemInvoked = delegate { };


        public event EventHandler<Lib.Helpers.EventArgs<User>> DeleteItemInvoked = delegate { };

        #endregion Popup Windows Hookup

        /// <summary>
        /// Must be assigned before any save or delete, because those paths reach the master data
        /// context and its project table through it.
        /// </summary>
        public FlowController FlowController { get; set; }


        /// <summary>
        /// The Add and Edit transitions set this to true, and any transition into View sets it back
        /// to false.
        /// </summary>
        protected static readonly DependencyProperty EditFieldPanelEnabledProperty = DependencyProperty.Register("EditFieldPanelEnabled", typeof(bool), typeof(UserPanel));
        public bool EditFieldPanelEnabled
        {
            get { return (bool)GetValue(EditFieldPanelEnabledProperty); }
            set { SetValue(EditFieldPanelEnabledProperty, value); }
        }

        #region contructors

        public UserPanel()
        {
            InitializeComponent();
        }
        #endregion



        public void InitButtonStrip()
        {
            // A DataContext of another type throws InvalidCastException here, and a null
            // DataContext fails when UserList is read.
            UserList = ((FlowMasterDataContext)DataContext).UserList;
            this.UserOptionsEditButtonStrip.SetSourceCollection(UserList);
            // Each call adds another subscription, so calling InitButtonStrip twice runs the
            // handler twice for each change.
            UserOptionsEditButtonStrip.EditStateChanged += new EventHandler<EditStateChangedEventArgs>(CollectionEditButtonStrip_EditStateChanged);

            UserOptionsEditButtonStrip.EditState = EditState.View;

            EnableFields(false);
        }

        private void cmbUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ProductRecordDisplay_AssignItemInvoked(object sender, Flow.Lib.Helpers.EventArgs<User> e)
        {
            this.AssignItemInvoked(sender, e);
        }

        private void ProductCatalogItemDisplay_DeleteItemInvoked(Object sender, Flow.Lib.Helpers.EventArgs<User> e)
        {
            this.DeleteItemInvoked(sender, e);
        }

        /// <summary>
        /// Dispatches first on the state being left and then on the state being entered. Any
        /// pairing not listed does nothing beyond the final View check.
        /// </summary>
        private void CollectionEditButtonStrip_EditStateChanged(object sender, EditStateChangedEventArgs e)
        {
            switch (e.OldEditState)
            {
                #region From: View
                case EditState.View:
                    switch (e.NewEditState)
                    {
                        case EditState.Add:
                            EditFieldPanelEnabled = true;
                            // The pending new item stays open until CommitNew or CancelNew
                            // resolves it from the Add branch below.
                            UserList.CreateNew();
                            break;

                        case EditState.Delete:
                            // Entering Delete removes nothing; it only shows the prompt whose
                            // buttons decide the outcome.
                            DeleteConfirmationPrompt.Visibility = Visibility.Visible;

                            break;

                        case EditState.Edit:
                            this.EditFieldPanelEnabled = true;
                            break;
                    }
                    break;
                #endregion

                #region From: EditStateAdd
                case EditState.Add:

                    switch (e.NewEditState)
                    {
                        case EditState.Save:
                            // Each name needs at least one character, and whitespace counts. For
                            // example, a first name of " " passes, but an empty last name sends
                            // the user to the message box.
                            if (txtUserFirstName.Text != null && txtUserFirstName.Text.Length >= 1 &&
                               txtUserLastName.Text != null && txtUserLastName.Text.Length >= 1)
                            {
                                // The new item is committed to the collection before the data
                                // context submits.
                                UserList.CommitNew();
                                FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                                UserOptionsEditButtonStrip.EditState = EditState.View;
                            }
                            else
                            {
                               new FlowMessageBox("Required Fields Missing", "Please fill in required fields before saving. First Name and Last Name are required.") { CancelButtonVisible = false }.ShowDialog();
                               // Returning to Add keeps the pending new user so the missing fields
                               // can be filled in.
                               UserOptionsEditButtonStrip.EditState = EditState.Add;
                            }
                            break;

                        case EditState.Cancel:
                            UserList.CancelNew();
                            UserOptionsEditButtonStrip.EditState = EditState.View;
                            break;
                    }
                    break;
                #endregion

                #region From: EditStateEdit
                case EditState.Edit:
                    switch (e.NewEditState)
                    {
                        case EditState.Save:
                            if (txtUserFirstName.Text != null && txtUserFirstName.Text.Length >= 1 &&
                               txtUserLastName.Text != null && txtUserLastName.Text.Length >= 1)
                            {
                                // Nothing is committed on the collection in this branch; the Edit
                                // path relies only on SubmitChanges.
                                FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                                UserOptionsEditButtonStrip.EditState = EditState.View;

                            }
                            else
                            {
                               new FlowMessageBox("Required Fields Missing", "Please fill in required fields before saving. First Name and Last Name are required.") { CancelButtonVisible = false }.ShowDialog();

                               UserOptionsEditButtonStrip.EditState = EditState.Edit;
                            }
                            break;

                        case EditState.Cancel:
                           // Discards the unsaved changes to the current item before returning to
                           // View.
                           UserList.RevertCurrent();
                           UserOptionsEditButtonStrip.EditState = EditState.View;
                            break;
                    }
                    break;
                #endregion

                #region From: Delete
                case EditState.Delete:
                    // Leaving Delete for any state hides the prompt, whether the user was deleted
                    // or the delete was cancelled.
                    this.DeleteConfirmationPrompt.Visibility = Visibility.Collapsed;
                    break;
                    #endregion
            }

            // This runs after the branch logic, so every path that lands in View disables the edit
            // fields.
            if (e.NewEditState == EditState.View)
            {
                this.EditFieldPanelEnabled = false;
            }
        }


        private void EnableFields(bool state)
        {

        }


        private void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            //Check if the user being deleted is currently set as photographer for any projects; if so, inform them and do not delete the user
            foreach (FlowProject p in FlowController.ProjectController.FlowMasterDataContext.FlowProjects)
            {
                // Any single match blocks the delete. For example, if the current user's ID is 7
                // and one project's OwnerUserID is 7, the handler warns, returns to View and
                // removes nothing.
                if (UserList.CurrentItem.UserID == p.OwnerUserID)
                {
                    logger.Warn("Tried to delete a user that is set as a photographer on a project: user='{0}', project='{1}'", UserList.CurrentItem.FormalFullName, p.FullProjectDisplayName);
                    new FlowMessageBox("Can't Delete User", "Unable to delete this user because it is currently assigned as a photographer to one or more projects.") { CancelButtonVisible = false }.ShowDialog();
                    UserOptionsEditButtonStrip.EditState = EditState.View;
                    return;
                }
            }

            // no projects use this user; proceed to delete
            UserList.DeleteCurrent();
            // The ownership scan above has passed, so the removal is written to the database here.
            FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
            UserOptionsEditButtonStrip.EditState = EditState.View;

        }

            private void CancelDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Switching to View leaves the user in place, because only the confirm button deletes.
            this.UserOptionsEditButtonStrip.EditState = EditState.View;
        }
    }
}
