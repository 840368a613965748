/*
 * Maintains the organization list through a button strip whose edit state changes (Ready, Create,
 * Edit, Save, Cancel, Delete) drive a small state machine. That machine creates, commits, reverts
 * or deletes items in OrgList and submits the results to the master data context. InitButtonStrip
 * must run after DataContext holds a FlowMasterDataContext and before editing starts, because the
 * transition handlers read OrgList. Entering Create or Edit enables the field panel, and a
 * transition into Ready disables it. The name box and type combo decide whether Save is enabled.
 * Deletion needs a confirmation click and is refused while any project refers to the organization.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Controller;
using Flow.Controller.Preferences;
using Flow.Controls;
using Flow.Controls.View.RecordDisplay;
using Flow.Lib.Helpers;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using Flow.View.Project.ProjectTemplate.Base;
using NLog;
using Flow.Lib;
using User = Flow.Schema.LinqModel.DataContext.User;

namespace Flow.View.Preferences
{
    public partial class OrganizationPanel : ProjectTemplatePanelBase
    {
        #region Private Fields

        /// <summary>
        /// Records selections, state transitions and deletions.
        /// </summary>
        private NLog.Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Public Properties
        public PreferencesController PreferencesController { get; set; }

        public FlowController FlowController { get; set; }

        /// <summary>
        /// Registered without metadata, so it starts false; the XAML can bind the edit fields'
        /// enabled state to it.
        /// </summary>
        protected static readonly DependencyProperty EditFieldPanelEnabledProperty = DependencyProperty.Register("EditFieldPanelEnabled", typeof(Boolean), typeof(OrganizationPanel));

        public Boolean EditFieldPanelEnabled
        {
            get { return (Boolean)GetValue(EditFieldPanelEnabledProperty); }
            set { SetValue(EditFieldPanelEnabledProperty, value); }
        }

        /// <summary>
        /// Stays null until InitButtonStrip copies the data context's list into it.
        /// </summary>
        private FlowObservableCollection<Organization> OrgList { get; set; }
        #endregion

        #region Public Events
        /// <summary>
        /// Initialised with an empty delegate so both events can be raised without a null check
        /// when nothing subscribes.
        /// </summary>
        public event EventHandler<EventArgs<User>> AssignItemInvoked = delegate { };

        public event EventHandler<EventArgs<User>> DeleteItemInvoked = delegate { };
        #endregion

        #region Constructors
        public OrganizationPanel()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The cast throws unless DataContext is a FlowMasterDataContext. Unsubscribing before
        /// subscribing keeps exactly one handler attached when this runs again, as it does after a
        /// delete.
        /// </summary>
        public void InitButtonStrip() {
            OrgList = ((FlowMasterDataContext)this.DataContext).OrgList;
            OrganizationOptionsEditButtonStrip.SetSourceCollection(OrgList);
            OrganizationOptionsEditButtonStrip.EditStateChanged -=
                CollectionEditButtonStrip_EditStateChanged;
            OrganizationOptionsEditButtonStrip.EditStateChanged +=
                CollectionEditButtonStrip_EditStateChanged;
            OrganizationOptionsEditButtonStrip.EditState = EditState.Ready;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Only logs; the null checks cover selection changes that arrive before InitButtonStrip
        /// has set OrgList.
        /// </summary>
        private void cmbOrganization_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OrgList != null && OrgList.CurrentItem != null)
                logger.Info("Organization selection changed: name='{0}' id='{1}'",
                    OrgList.CurrentItem.OrganizationName,
                    OrgList.CurrentItem.OrganizationID);
        }

        /// <summary>
        /// Re-raises the child display's event as this panel's event, keeping the original sender.
        /// </summary>
        private void ProductRecordDisplay_AssignItemInvoked(object sender, EventArgs<User> e)
        {
            AssignItemInvoked(sender, e);
        }

        private void ProductCatalogItemDisplay_DeleteItemInvoked(object sender, EventArgs<User> e)
        {
            DeleteItemInvoked(sender, e);

        }

        /// <summary>
        /// Dispatches on the old state first, then the new one; pairs not listed do nothing apart
        /// from the final Ready check. For example, Edit to Save stamps DateModified, submits the
        /// change and sets the strip back to Ready.
        /// </summary>
        private void CollectionEditButtonStrip_EditStateChanged(object sender, EditStateChangedEventArgs e)
        {
            this.logger.Info("Organization edit state changed from {0} to {1}", e.OldEditState, e.NewEditState);
            switch (e.OldEditState)
            {
                #region ready
                case EditState.Ready:
                    switch (e.NewEditState)
                    {
                        #region create
                        // CreateNew starts a pending item. Save stays disabled until a name is
                        // typed and a type is chosen; the KeyUp and type-selection handlers below
                        // switch it back on.
                        case EditState.Create:
                            this.EditFieldPanelEnabled = true;
                            OrgList.CreateNew();
                            if (txtOrganizationName.Text.Length < 1)
                                OrganizationOptionsEditButtonStrip.SaveItemButton.IsEnabled = false;
                            if (cmbOrganizationType.SelectedIndex < 0)
                                OrganizationOptionsEditButtonStrip.SaveItemButton.IsEnabled = false;
                            break;
                        #endregion

                        // Only shows the prompt; the delete itself happens in
                        // ConfirmDeleteButton_Click.
                        case EditState.Delete:
                            DeleteConfirmationPrompt.Visibility = Visibility.Visible;
                            break;

                        #region edit
                        case EditState.Edit:
                            this.EditFieldPanelEnabled = true;
                            if (txtOrganizationName.Text.Length < 1)
                                OrganizationOptionsEditButtonStrip.SaveItemButton.IsEnabled = false;
                            if (cmbOrganizationType.SelectedIndex < 0)
                                OrganizationOptionsEditButtonStrip.SaveItemButton.IsEnabled = false;
                            break;
                        #endregion
                    }
                    break;
                #endregion

                #region create
                case EditState.Create:
                    switch (e.NewEditState)
                    {
                        #region save
                        case EditState.Save:
                            // With no pending item there is nothing to commit, so control falls
                            // through to Ready.
                            if (OrgList.NewItem != null)
                            {
                                // Studio organizations need every listed field. Other
                                // organizations need only the name and type, which the Save
                                // button's enablement already enforces.
                                if (OrgList.NewItem.IsStudio)
                                {
                                    if (txtOrganizationName.Text == null || txtOrganizationName.Text.Length < 1 ||
                                        txtOrganizationAddressLine1.Text == null || txtOrganizationAddressLine1.Text.Length < 1 ||
                                        txtOrganizationCity.Text == null || txtOrganizationCity.Text.Length < 1 ||
                                        txtOrganizationStateCode.Text == null || txtOrganizationStateCode.Text.Length < 1 ||
                                        txtOrganizationZipCode.Text == null || txtOrganizationZipCode.Text.Length < 1 ||
                                        txtOrganizationContactName.Text == null || txtOrganizationContactName.Text.Length < 1 ||
                                        txtOrganizationContactPhone.Text == null || txtOrganizationContactPhone.Text.Length < 1 ||
                                        txtOrganizationContactEmail.Text == null || txtOrganizationContactEmail.Text.Length < 1 ||
                                        textBox1.Text == null || textBox1.Text.Length < 1 ||
                                        textBox3.Text == null || textBox3.Text.Length < 1 ||
                                        textBox4.Text == null || textBox4.Text.Length < 1 ||
                                        textBox5.Text == null || textBox5.Text.Length < 1 ||
                                        this.txtLabCustomerID.Text == null || this.txtLabCustomerID.Text.Length < 1)
                                    {
                                        var message = new FlowMessageBox("Required Fields Missing",
                                            "Please fill in required fields before saving. All fields are required for Studio organizations.")
                                            { CancelButtonVisible = false };
                                        message.ShowDialog();
                                        // Returning the strip to Create keeps the pending item and
                                        // its typed values. The return skips both the commit and
                                        // the Ready handling below.
                                        OrganizationOptionsEditButtonStrip.EditState = EditState.Create;
                                        return;
                                    }
                                }
                                // Gives the new item a fresh Guid and the same local time as both
                                // its created and modified dates, then commits it to the list and
                                // submits it.
                                OrgList.CurrentItem.OrganizationGuid = Guid.NewGuid();
                                OrgList.CurrentItem.DateCreated = DateTime.Now;
                                OrgList.CurrentItem.DateModified = DateTime.Now;
                                OrgList.CommitNew();
                                FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                            }
                            OrganizationOptionsEditButtonStrip.EditState = EditState.Ready;
                            break;
                        #endregion

                        #region cancel
                        case EditState.Cancel:
                            // Discards the pending item instead of committing it.
                            OrgList.CancelNew();
                            OrganizationOptionsEditButtonStrip.EditState = EditState.Ready;
                            break;
                        #endregion
                    }
                    break;
                #endregion

                #region edit
                case EditState.Edit:
                    switch (e.NewEditState)
                    {
                        #region save
                        case EditState.Save:
                            // Only the modified date changes; DateCreated keeps its original
                            // value.
                            OrgList.CurrentItem.DateModified = DateTime.Now;
                            FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                            OrganizationOptionsEditButtonStrip.EditState = EditState.Ready;
                            break;
                        #endregion

                        #region cancel
                        case EditState.Cancel:
                            // Puts the current item's values back, dropping the unsaved edits.
                            OrgList.RevertCurrent();
                            OrganizationOptionsEditButtonStrip.EditState = EditState.Ready;
                            break;
                        #endregion
                    }
                    break;
                #endregion

                // Leaving Delete for any state hides the confirmation prompt, whether the user
                // confirmed or cancelled.
                case EditState.Delete:
                    DeleteConfirmationPrompt.Visibility = Visibility.Collapsed;
                    break;

            }

            // Disables the field panel on any transition that ends in Ready.
            if (e.NewEditState == EditState.Ready) {
                this.EditFieldPanelEnabled = false;
            }

        }


        /// <summary>
        /// Checks every project before deleting. The first project whose StudioID or OrganizationID
        /// equals the current item's ID blocks the delete: with ID 7 and a project whose StudioID
        /// is 7, the message appears and nothing is removed.
        /// </summary>
        private void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // make sure organization isn't tied to a project before deleting
            logger.Info("Clicked Confirm Delete button: organization='{0}' id='{1}'",
                OrgList.CurrentItem.OrganizationName,
                OrgList.CurrentItem.OrganizationID);
            foreach (FlowProject p in FlowController.ProjectController.FlowMasterDataContext.FlowProjects)
            {
                if (OrgList.CurrentItem.OrganizationID == p.StudioID ||
                    OrgList.CurrentItem.OrganizationID == p.OrganizationID)
                {
                    this.logger.Warn("Tried to delete an organization that is tied to a project: organization='{0}', project='{1}'",
                        OrgList.CurrentItem.OrganizationName, p.FullProjectDisplayName);
                    var message = new FlowMessageBox("Can't Delete Organization",
                        "Unable to delete this organization because it is currently assigned to one or more projects.")
                        { CancelButtonVisible = false };
                    message.ShowDialog();
                    this.OrganizationOptionsEditButtonStrip.EditState = EditState.Ready;
                    return;
                }
            }

            // Name and ID are read before DeleteCurrent so the final log entry can still report
            // them.
            var name = OrgList.CurrentItem.OrganizationName;
            var id = OrgList.CurrentItem.OrganizationID;
            OrgList.DeleteCurrent();
            FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
            // After the refresh, InitButtonStrip reads OrgList again from the data context and
            // rebinds the strip, so the panel follows the list as it now stands.
            FlowController.ProjectController.FlowMasterDataContext.RefreshOrgList();
            InitButtonStrip();
            OrganizationOptionsEditButtonStrip.EditState = EditState.Ready;
            this.logger.Info("Deleted organization: name='{0}' id='{1}'", name, id);
        }

        private void CancelDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Delete button");
            // Returning to Ready leaves the Delete state, and the state machine's Delete branch
            // hides the prompt.
            OrganizationOptionsEditButtonStrip.EditState = EditState.Ready;
        }

        /// <summary>
        /// Works on the Organization bound to the clicked button, which need not be
        /// OrgList.CurrentItem.
        /// </summary>
        private void CopyFromMainAddressButton_Click(object sender, RoutedEventArgs e)
        {
            (((sender as Button).DataContext) as Organization).CopyMainAddressToShipping();
            logger.Info("Copied main address from shipping");
        }


        /// <summary>
        /// Save is enabled only while the name is non-empty and a type is selected; both this
        /// handler and the type handler apply the rule because either control can be changed last.
        /// </summary>
        private void txtOrganizationName_KeyUp(object sender, KeyEventArgs e)
        {
            if (txtOrganizationName.Text.Length < 1 || cmbOrganizationType.SelectedIndex < 0)
                OrganizationOptionsEditButtonStrip.SaveItemButton.IsEnabled = false;
            else
            {
                OrganizationOptionsEditButtonStrip.SaveItemButton.IsEnabled = true;
            }
        }

        private void cmbOrganizationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (txtOrganizationName.Text.Length < 1 || cmbOrganizationType.SelectedIndex < 0)
                OrganizationOptionsEditButtonStrip.SaveItemButton.IsEnabled = false;
            else
                {
                    OrganizationOptionsEditButtonStrip.SaveItemButton.IsEnabled = true;
                }
        }
        #endregion

    }

}
