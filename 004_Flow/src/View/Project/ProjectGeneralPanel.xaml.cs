/*
 * Code-behind for a project's general settings panel: it binds the panel to the project
 * controller, fills the photographer combo, and manages inline forms for new organizations and
 * photographers, the default green screen background and the project's group image flags. The two
 * add forms are grids that toggle themselves and hide each other. Saving validates the text boxes,
 * inserts a row through FlowMasterDataContext, submits, and then selects the new row in its combo.
 * RefreshBindings re-pulls lists and bound values when the project data changes outside the panel.
 */
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Flow.Schema.LinqModel.DataContext.FlowMaster;

namespace Flow.View.Project
{
    /// <summary>
    /// Preferences Window's General Panel
    /// </summary>
    public partial class ProjectGeneralPanel
    {
        public ProjectGeneralPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set the project controller as the data context when it comes from the container
        /// </summary>
        protected override void OnSetFlowController()
        {
            // Runs once the controller is available, so the bindings and the photographer list can
            // then resolve.
            DataContext = ProjectController;
            // Users are ordered by last name, only those flagged as photographers are kept, and
            // each is projected to a PhotographerName/PhotographerID pair for the combo.
            cmbPhotographer.ItemsSource =
                FlowMasterDataContext.UserList.OrderBy(u => u.UserLastName).Where(u => u.IsPhotographer).
                                        Select(u => new {PhotographerName = u.FormalFullName, PhotographerID = u.UserID});
        }
        
        /// <summary>
        /// Rebuilds the photographer list and re-reads the bound selections and background so the
        /// panel reflects the current project.
        /// </summary>
        public void RefreshBindings()
        {
            cmbPhotographer.ItemsSource =
                FlowMasterDataContext.UserList.OrderBy(u => u.UserLastName).Where(u => u.IsPhotographer).
                                        Select(u => new { PhotographerName = u.FormalFullName, PhotographerID = u.UserID });
            // UpdateTarget pushes the current source values back into the combos, so a selection
            // that points at a re-pulled item is shown again.
            cmbStudio.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();
            cmbOrganization.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();
            cmbPhotographer.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();
            DefaultBackgroundThumbnail.DataContext = CurrentFlowProject.DefaultGreenScreenBackgroundObject;
            BackgroundThumbnailBig.DataContext = CurrentFlowProject.DefaultGreenScreenBackgroundObject;
            // Clearing ItemsSource first forces a full rebind even when
            // SelectedGroupImageFlagsNoBlank returns the same collection instance.
            cmbSelectedGroupImageFlags.ItemsSource = null;
            cmbSelectedGroupImageFlags.ItemsSource = CurrentFlowProject.SelectedGroupImageFlagsNoBlank;

        }



        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            // A second click on the same button closes the form, so the button acts as a toggle.
            if (gridAddPhotographer.Visibility == Visibility.Visible)
            {
                gridAddPhotographer.Visibility = Visibility.Hidden;
                return;
            }
            // Only one add form is shown at a time, so opening this one hides the organization
            // form.
            gridAddOrg.Visibility = Visibility.Hidden;
            gridAddPhotographer.Visibility = Visibility.Visible;
            txtNewPhotographerFirstName.Text = "";
            txtNewPhographertLastName.Text = "";
            txtNewPhotographerFirstName.Focus();
        }

        private void btnAddOrganization_Click(object sender, RoutedEventArgs e)
        {
            if (gridAddOrg.Visibility == Visibility.Visible)
            {
                gridAddOrg.Visibility = Visibility.Hidden;
                return;
            }

            // The form is reset on every open, with the first type preselected so SelectedValue
            // has a value when saving.
            txtNewOrgName.Text = "";
            cmbNewOrgType.SelectedIndex = 0;
            gridAddPhotographer.Visibility = Visibility.Hidden;
            gridAddOrg.Visibility = Visibility.Visible;
            txtNewOrgName.Focus();

        }

        private void btnSaveOrg_Click(object sender, RoutedEventArgs e)
        {
            // Only a null or zero-length name is rejected; a name of spaces passes.
            if (txtNewOrgName.Text == null || txtNewOrgName.Text.Length == 0)
            {
                var msg = new FlowMessageBox("Add Organization", "You must enter an organization name before saving") { CancelButtonVisible = false };
                msg.ShowDialog();
                return;
            }

            // Insert new organization to organization table
            string name = txtNewOrgName.Text;
            // This cast needs the type combo's SelectedValue to be a boxed int.
            int type = (int) cmbNewOrgType.SelectedValue;

            var newOrg = new Organization();
            newOrg.OrganizationName = name;
            newOrg.OrganizationTypeID = type;
            newOrg.DateCreated = DateTime.Now;
            newOrg.OrganizationGuid = Guid.NewGuid();
            FlowMasterDataContext.Organizations.InsertOnSubmit(newOrg);
            FlowMasterDataContext.SubmitChanges();

            // Select new organization in Organization Combo
            CurrentFlowProject.OrganizationID = newOrg.OrganizationID;
            // These values are read after SubmitChanges, so any values the database assigned to
            // the new row are present when they are copied to the project.
            CurrentFlowProject.OrganizationGuid = newOrg.OrganizationGuid;
            CurrentFlowProject.OrganizationName = newOrg.OrganizationName;

            FlowMasterDataContext.RefreshOrgList();
            // The layout pass lets the combo pick up the refreshed list before the new
            // organization's ID is selected.
            cmbOrganization.UpdateLayout();
            cmbOrganization.SelectedValue = newOrg.OrganizationID;
            gridAddOrg.Visibility = Visibility.Hidden;
        }

        private void btnSavePhotographer_Click(object sender, RoutedEventArgs e)
        {
            // Both names are required; each is checked for null and zero length.
            if (txtNewPhotographerFirstName.Text == null || txtNewPhotographerFirstName.Text.Length == 0 || txtNewPhographertLastName.Text == null || txtNewPhographertLastName.Text.Length == 0)
            {
                var msg = new FlowMessageBox("Add Photographer", "You must enter first and last name before saving") { CancelButtonVisible = false };
                msg.ShowDialog();
                return;
            }

            // Insert new user to user table
            string first = txtNewPhotographerFirstName.Text;
            string last = txtNewPhographertLastName.Text;

            var newUser = new User();
            newUser.UserFirstName = first;
            newUser.UserLastName = last;
            newUser.IsPhotographer = true;
            FlowMasterDataContext.Users.InsertOnSubmit(newUser);
            FlowMasterDataContext.SubmitChanges();

            // Select new user in User Combo
            cmbPhotographer.ItemsSource =
                FlowMasterDataContext.Users.OrderBy(u => u.UserLastName).AsEnumerable().Where(u => u.IsPhotographer).Select(u => new { PhotographerName = u.FormalFullName, PhotographerID = u.UserID });
            // The combo is filled straight from the Users table just above, so the new user can be
            // selected here before RefreshUserList runs.
            cmbPhotographer.UpdateLayout();
            cmbPhotographer.SelectedValue = newUser.UserID;

            FlowMasterDataContext.RefreshUserList();

            gridAddPhotographer.Visibility = Visibility.Hidden;

        }

        #region GreenScreen

        private void lbxPackageGreenScreen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // DataContext is null until OnSetFlowController runs, and CurrentFlowProject would not
            // be usable before then.
            if (DataContext == null) return;
            // A cleared selection raises this event with no item; it is ignored, so the project
            // keeps its previous background.
            if ((sender as ListBox).SelectedItem == null) return;
            CurrentFlowProject.DefaultGreenScreenBackgroundObject = (sender as ListBox).SelectedItem as GreenScreenBackground;
            // Both thumbnails are pointed at the new object directly, matching what
            // RefreshBindings does.
            DefaultBackgroundThumbnail.DataContext = CurrentFlowProject.DefaultGreenScreenBackgroundObject;
            BackgroundThumbnailBig.DataContext = CurrentFlowProject.DefaultGreenScreenBackgroundObject;
        }
        #endregion

        #region GroupImageFlags

        private void btnShowGroupImageFlags_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the full flag list so the same button opens and closes it.
            cmbAllGroupImageFlags.IsDropDownOpen = ! cmbAllGroupImageFlags.IsDropDownOpen;
        }

        private void btnAddGroupImageFlag_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in an item template, so its DataContext is the flag string of that
            // row.
            var flag = (sender as Button).DataContext as string;
            CurrentFlowProject.SelectedGroupImageFlags.Add(flag);
            cmbAllGroupImageFlags.IsDropDownOpen = false;
            cmbSelectedGroupImageFlags.ItemsSource = null;
            cmbSelectedGroupImageFlags.ItemsSource = CurrentFlowProject.SelectedGroupImageFlagsNoBlank;

        }

        private void btnRemoveGroupImageFlag_Click(object sender, RoutedEventArgs e)
        {
            var flag = (sender as Button).DataContext as string;
            // List Remove drops only the first matching entry; if the flag is not there, nothing
            // changes.
            CurrentFlowProject.SelectedGroupImageFlags.Remove(flag);
            cmbSelectedGroupImageFlags.ItemsSource = null;
            cmbSelectedGroupImageFlags.ItemsSource = CurrentFlowProject.SelectedGroupImageFlagsNoBlank;

        }
        #endregion

        private void calProjectDate_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // No date, so the due date is left as it is.
            if (!calProjectDate.SelectedDate.HasValue) return;
            // The due date follows the project date by one week, so a project date on the 28th of
            // a 30-day month gives a due date on the 5th of the next month.
            calDueDate.SelectedDate = calProjectDate.SelectedDate.Value.AddDays(7);
        }


        /// <summary>
        /// Clicking a flag's text in the full list adds it with the same steps as the add button.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var flag = (sender as TextBlock).DataContext as string;
            CurrentFlowProject.SelectedGroupImageFlags.Add(flag);
            cmbAllGroupImageFlags.IsDropDownOpen = false;
            cmbSelectedGroupImageFlags.ItemsSource = null;
            cmbSelectedGroupImageFlags.ItemsSource = CurrentFlowProject.SelectedGroupImageFlagsNoBlank;
        }
    }
}
