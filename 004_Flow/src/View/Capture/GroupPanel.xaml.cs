/*
 * Manages the groups of subjects in the current project. It creates, deletes and selects groups,
 * adds or removes subjects one at a time or in batches, and picks, flags and describes a group's
 * images. DataContext is expected to be a CaptureDockPanel, and most handlers reach through it to
 * the current project's data context, change Group or Subject objects, then call SubmitChanges and
 * often RefreshGroupList. ShowHideGroupData is the shared refresh step: it rebinds the group combo
 * box, forces a selection, and shows or hides panels according to which unique value lists the
 * project has. Picking a group flows through GroupChanged, which makes that group the project's
 * current group and previews its first image. Teacher and grade batch assignment run on a
 * BackgroundWorker and send every group change back to the UI thread through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using NLog;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using Flow.Controller;
using System.Windows.Controls.Primitives;
using Flow.Designer.Lib.SurfaceUi;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.View.Capture;
using StructureMap;
using Flow.Schema.LinqModel;

namespace Flow.View.Capture
{
    /// <summary>
    /// Interaction logic for GroupPanel.xaml
    /// </summary>
    public partial class GroupPanel : UserControl
    {
        private SurfaceSelectionAdorner SelectionAdorner { get; set; }
        private AreaSelectionBand SelectionBand { get; set; }

        /// <summary>
        /// Runs ShowHideGroupData right after InitializeComponent. If DataContext is still null at
        /// this point, the method stops right after setting the combo box binding, so only that
        /// binding is applied.
        /// </summary>
        public GroupPanel()
        {
            InitializeComponent();

            ShowHideGroupData();
        }

        /// <summary>
        /// Runs the refresh again once the control is loaded, when DataContext may now hold the
        /// CaptureDockPanel, and then attaches three bindings in code. Each binding uses
        /// ElementName "_this" with a path that starts at DataContext. It is therefore resolved
        /// against this control's own DataContext and keeps following property changes along the
        /// chain down to the current group or the capture preferences.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            ShowHideGroupData();

            // grdGroupData is visible only while the current group's GroupNotApproved is true.
            // BooleanToVisibilityConverter maps true to Visible and false to Collapsed, so the
            // grid takes no layout space when hidden.
            var groupDataBinding = new Binding("DataContext.CaptureController.FlowController.ProjectController.CurrentFlowProject.CurrentGroup.GroupNotApproved");
            groupDataBinding.ElementName = "_this";
            groupDataBinding.Converter = new BooleanToVisibilityConverter();
            groupDataBinding.Mode = BindingMode.OneWay;
            groupDataBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(grdGroupData, UIElement.VisibilityProperty, groupDataBinding);

            // grdGroupData2 follows IsApproved in the same way, with the same converter and
            // one-way mode, so each grid tracks its own approval flag independently.
            var groupData2Binding = new Binding("DataContext.CaptureController.FlowController.ProjectController.CurrentFlowProject.CurrentGroup.IsApproved");
            groupData2Binding.ElementName = "_this";
            groupData2Binding.Converter = new BooleanToVisibilityConverter();
            groupData2Binding.Mode = BindingMode.OneWay;
            groupData2Binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(grdGroupData2, UIElement.VisibilityProperty, groupData2Binding);

            // No mode is set here. ToggleButton.IsChecked binds two-way by default, so ticking the
            // checkbox writes straight back to the AllowVertGroupImages capture preference.
            var allowVertBinding = new Binding("DataContext.CaptureController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.AllowVertGroupImages");
            allowVertBinding.ElementName = "_this";
            allowVertBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(chkAllowVertGroups, ToggleButton.IsCheckedProperty, allowVertBinding);
        }

        #region Dialogs
        /// <summary>
        /// Casts DataContext to CaptureDockPanel and returns its FlowController, or null when
        /// DataContext is null. A non-null DataContext of any other type makes the cast throw
        /// InvalidCastException instead of returning null.
        /// </summary>
        private FlowController FlowController
        {
            get
            {
                var captureVM = (CaptureDockPanel)DataContext;
                if (captureVM != null)
                {
                    return captureVM.FlowController;
                }

                return null;
            }
        }

        /// <summary>
        /// The group image currently chosen for the large preview. Within this control it is
        /// assigned only by SelectGroupImage, and it is read by the flag combo box and description
        /// box handlers to know which image to update.
        /// </summary>
        internal GroupImage GroupImage
        {
            get;
            set;
        }

        private void GroupPhotoListbox_DeleteImageClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only reveals the new-group panel. The group itself is created later, when
        /// CreateNewGroup_Click runs with the typed name.
        /// </summary>
        private void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            pnlNewGroup.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Deletes the group selected in the combo box after the user confirms. Before the Group
        /// row is deleted, RemoveSubject is called for each of its subjects, and both
        /// RemoveGroupImage calls are made for each of its images. The delete is then submitted,
        /// the group list reloaded and the panel refreshed.
        /// </summary>
        private void DeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is nothing to delete, and no warning dialog is shown.
            var g = (Group)cmbGroups.SelectedValue;
            if (g == null)
            {
                return;
            }

            FlowMessageBox fmb = new FlowMessageBox("Delete Warning", "You are about to Delete a Group, are you sure you want to do this?");
            var result = fmb.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true continues, so closing the
            // dialog without confirming leaves the group and its members untouched.
            if (result == true)
            {
                var captureVM = (CaptureDockPanel)DataContext;

                foreach (var s in g.Subjects)
                {
                    g.RemoveSubject(s);
                }

                foreach (var i in g.GroupImages)
                {
                    g.RemoveGroupImage(i);
                    FlowController.CaptureController.RemoveGroupImage(i);
                }

                // DeleteOnSubmit only marks the row for deletion; SubmitChanges writes the delete.
                // RefreshGroupList then runs before ShowHideGroupData reads the combo box
                // selection again.
                captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.DeleteOnSubmit(g);
                captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.RefreshGroupList();

                // After the delete the combo box may have no selection. ShowHideGroupData selects
                // index 0 if any groups remain, or shows the auto-create panel when none remain.
                ShowHideGroupData();
            }
        }

        /// <summary>
        /// Creates a group from the typed name and makes it the project's current group. When the
        /// text box is empty, CreateNewGroup returns null, and that null is what gets assigned as
        /// the current group.
        /// </summary>
        private void CreateNewGroup_Click(object sender, RoutedEventArgs e)
        {
            var newGroup = CreateNewGroup(txtNewGroupName.Text);
            ((CaptureDockPanel)(this.DataContext)).FlowController.ProjectController.CurrentFlowProject.CurrentGroup = newGroup;
        }

        /// <summary>
        /// Inserts a new Group named newName, with a fresh GUID, into the current project's data
        /// context and submits it at once. It then clears and hides the new-group panel, reloads
        /// the group list, refreshes the panel and returns the group. A null or empty name creates
        /// nothing, leaves the panel as it is and returns null. Names are not checked against
        /// existing groups, so two groups can share a GroupDesc. AutoGroups_Click calls this once
        /// per unique value, so each auto-created group has its own SubmitChanges.
        /// </summary>
        private Group CreateNewGroup(string newName)
        {
            if (!String.IsNullOrEmpty(newName))
            {
                Group g = new Group();
                var captureVM = (CaptureDockPanel)DataContext;
                g.GroupDesc = newName;
                g.GroupGuid = Guid.NewGuid();
                // Groups in this panel are given FlowProjectDataContext before their methods are
                // called. GroupChanged and the per-subject combo box handlers set it again for
                // groups taken from the list.
                g.FlowProjectDataContext = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext;

                captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.InsertOnSubmit(g);
                captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                txtNewGroupName.Text = "";
                pnlNewGroup.Visibility = Visibility.Hidden;
                captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.RefreshGroupList();

                ShowHideGroupData();

                return g;
            }

            return null;
        }

        /// <summary>
        /// Every selection change in the group combo box runs GroupChanged. That includes the
        /// change ShowHideGroupData makes when it sets SelectedIndex to 0.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GroupChanged();
        }

        /// <summary>
        /// Brings the rest of the panel into line with the group picked in cmbGroups. It points the
        /// group list, subject list and group data grid at that group and makes it the project's
        /// current group. It then previews the group's first image, or clears the preview when the
        /// group has none, asks the group to update itself and finally refreshes panel visibility.
        /// When nothing is selected, only the refresh runs. The method is public, so it can also be
        /// called from outside this control.
        /// </summary>
        public void GroupChanged()
        {
            var captureVM = (CaptureDockPanel)DataContext;
            Group g = (Group)cmbGroups.SelectedValue;
            if (g != null)
            {
                // The data context is overwritten on every selection here. By contrast,
                // cmbChangeGroup_SelectionChanged and cmbAssignGroup_SelectionChanged set it only
                // when it is null.
                g.FlowProjectDataContext = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext;
                lstGroups.DataContext = cmbGroups.SelectedValue;
                lstSubjects.DataContext = cmbGroups.SelectedValue;
                grdGroupData.DataContext = cmbGroups.SelectedValue;

                // The project's current group follows the group picked in the combo box.
                if (captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.CurrentGroup != g)
                {
                    // The inequality check above skips the setter when the group is already
                    // current, so picking the same group again does not reassign it.
                    captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.CurrentGroup = g;
                }

                // The first entry in GroupImages becomes the preview. For example, a group with
                // three images shows GroupImages[0]. A group whose list is null or empty clears
                // the preview and hides the image settings panel.
                if (g.GroupImages != null && g.GroupImages.Count > 0)
                {
                    this.SelectGroupImage(g.GroupImages[0]);
                }
                else
                {
                    this.SelectGroupImage(null);
                }

                g.UpdateGroup();
            }

            // Runs even when no group is selected. An empty selection still gets index 0 forced
            // when groups exist, or the auto-create panel shown when none do.
            this.ShowHideGroupData();
        }

        /// <summary>
        /// The central refresh, used after any group change. It always rebinds cmbGroups to the
        /// project's GroupList first. It then stops early unless DataContext is exactly a
        /// CaptureDockPanel with a FlowController and a current project. Past that point it forces
        /// a group selection when groups exist and copies the selected group's three text lines. It
        /// then chooses between the current-group grid and the auto-create panel, and shows the
        /// per-field panels and batch-assign rows according to which Unique lists the project has.
        /// </summary>
        private void ShowHideGroupData()
        {
            // This binding has no ElementName or Source, so its path is resolved against
            // cmbGroups' own DataContext. This differs from the Loaded bindings, which start from
            // the DataContext of _this. A new binding object replaces the old one on every call.
            var cmbGroupSource = new Binding("CaptureController.FlowController.ProjectController.CurrentFlowProject.GroupList");
            BindingOperations.SetBinding(cmbGroups, ComboBox.ItemsSourceProperty, cmbGroupSource);


            if (this.DataContext == null)
            {
                return;
            }
            else if (this.DataContext.GetType() != typeof(CaptureDockPanel))
            {
                return;
            }

            var captureVM = (CaptureDockPanel)DataContext;

            if (captureVM == null)
            {
                return;
            }

            if (captureVM.FlowController == null)
            {
                return;
            }

            var currentProject = captureVM.FlowController.ProjectController.CurrentFlowProject;

            if (currentProject == null)
            {
                return;
            }

            // Always have a group selected
            if (cmbGroups.HasItems && cmbGroups.SelectedIndex == -1)
            {
                // Setting SelectedIndex raises SelectionChanged, so GroupChanged runs and calls
                // this method again. By then SelectedIndex is 0, so this branch does not repeat
                // and the recursion ends after one extra pass.
                cmbGroups.SelectedIndex = 0;
            }

            var g = (Group)cmbGroups.SelectedValue;

            if (g != null)
            {
                // The three line boxes are filled only when a group is selected. With no group
                // selected they keep whatever text they held before.
                txtLine1.Text = g.Line1;
                txtLine2.Text = g.Line2;
                txtLine3.Text = g.Line3;
            }

            // Hidden by default here. The auto-create panel is turned back on below only when no
            // group is selected and the combo box has no items at all.
            pnlAutoCreateGroups.Visibility = Visibility.Hidden;

            if (g == null)
            {
                grdCurrentGroup.Visibility = Visibility.Hidden;
                if (cmbGroups.HasItems)
                {
                    pnlAutoCreateGroups.Visibility = Visibility.Hidden;
                }
                else
                {
                    // No groups exist, so the auto-create panel is offered. Each field checkbox
                    // starts hidden and appears only if the project has at least one value for
                    // that field. The class checkbox is the only one this code also checks, so by
                    // default AutoGroups_Click builds one group per class.
                    pnlAutoCreateGroups.Visibility = Visibility.Visible;
                    chkNewGroupClass.Visibility = Visibility.Hidden;
                    chkNewGroupTeacher.Visibility = Visibility.Hidden;
                    chkNewGroupHomeroom.Visibility = Visibility.Hidden;
                    chkNewGroupTeam.Visibility = Visibility.Hidden;
                    chkNewGroupCoach.Visibility = Visibility.Hidden;

                    if (captureVM.FlowController != null)
                    {
                        if (captureVM != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueClasses != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueClasses.Count > 0)
                        {
                            chkNewGroupClass.Visibility = Visibility.Visible;
                            chkNewGroupClass.IsChecked = true;
                        }

                        if (captureVM != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeachers != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeachers.Count > 0)
                        {
                            chkNewGroupTeacher.Visibility = Visibility.Visible;
                        }

                        if (captureVM != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms.Count > 0)
                        {
                            chkNewGroupHomeroom.Visibility = Visibility.Visible;
                        }

                        if (captureVM != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeams != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeams.Count > 0)
                        {
                            chkNewGroupTeam.Visibility = Visibility.Visible;
                        }

                        if (captureVM != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueCoaches != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueCoaches.Count > 0)
                        {
                            chkNewGroupCoach.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            else
            {
                grdCurrentGroup.Visibility = Visibility.Visible;
                pnlAutoCreateGroups.Visibility = Visibility.Hidden;
            }

            // The per-field panels are reset to hidden, and each is shown again when its Unique
            // list is non-null and has at least one entry. For example, a project with one teacher
            // value and an empty coach list shows pnlTeacher but not pnlCoach.
            pnlClass.Visibility = Visibility.Hidden;
            pnlTeacher.Visibility = Visibility.Hidden;
            pnlHomeroom.Visibility = Visibility.Hidden;
            pnlTeam.Visibility = Visibility.Hidden;
            pnlCoach.Visibility = Visibility.Hidden;

            if (captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueClasses != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueClasses.Count > 0)
            {
                pnlClass.Visibility = Visibility.Visible;
            }
            if (captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeachers != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeachers.Count > 0)
            {
                pnlTeacher.Visibility = Visibility.Visible;
            }
            if (captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms.Count > 0)
            {
                pnlHomeroom.Visibility = Visibility.Visible;
            }
            if (captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeams != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeams.Count > 0)
            {
                pnlTeam.Visibility = Visibility.Visible;
            }
            if (captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueCoaches != null && captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueCoaches.Count > 0)
            {
                pnlCoach.Visibility = Visibility.Visible;
            }

            #region Batch Assign

            // The batch-assign rows test only for null, so a list that exists but is empty still
            // shows its row, with an empty combo box. ItemsSource is cleared before it is
            // reassigned because assigning the same collection instance again raises no property
            // change, and the combo box would not re-read the list.
            if (this.FlowController.ProjectController.CurrentFlowProject.UniqueTeachers != null)
            {
                pnlApplyToTeacher.Visibility = Visibility.Visible;
                cmbAllTeachers.ItemsSource = null;
                cmbAllTeachers.ItemsSource = this.FlowController.ProjectController.CurrentFlowProject.UniqueTeachers;
            }
            else
            {
                pnlApplyToTeacher.Visibility = Visibility.Hidden;
            }

            // Grade has a batch-assign row but no matching display panel or auto-create checkbox
            // above.
            if (this.FlowController.ProjectController.CurrentFlowProject.UniqueGrades != null)
            {
                pnlApplyToGrade.Visibility = Visibility.Visible;
                cmbAllGrades.ItemsSource = null;
                cmbAllGrades.ItemsSource = this.FlowController.ProjectController.CurrentFlowProject.UniqueGrades;
            }
            else
            {
                pnlApplyToGrade.Visibility = Visibility.Hidden;
            }

            if (this.FlowController.ProjectController.CurrentFlowProject.UniqueClasses != null)
            {
                pnlApplyToClass.Visibility = Visibility.Visible;
                cmbAllClasses.ItemsSource = null;
                cmbAllClasses.ItemsSource = this.FlowController.ProjectController.CurrentFlowProject.UniqueClasses;
            }
            else
            {
                pnlApplyToClass.Visibility = Visibility.Hidden;
            }

            if (this.FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null)
            {
                pnlApplyToHomeroom.Visibility = Visibility.Visible;
                cmbAllHomerooms.ItemsSource = null;
                cmbAllHomerooms.ItemsSource = this.FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms;
            }
            else
            {
                pnlApplyToHomeroom.Visibility = Visibility.Hidden;
            }

            if (this.FlowController.ProjectController.CurrentFlowProject.UniqueTeams != null)
            {
                pnlApplyToTeam.Visibility = Visibility.Visible;
                cmbAllTeams.ItemsSource = null;
                cmbAllTeams.ItemsSource = this.FlowController.ProjectController.CurrentFlowProject.UniqueTeams;
            }
            else
            {
                pnlApplyToTeam.Visibility = Visibility.Hidden;
            }

            if (this.FlowController.ProjectController.CurrentFlowProject.UniqueCoaches != null)
            {
                pnlApplyToCoach.Visibility = Visibility.Visible;
                cmbAllCoaches.ItemsSource = null;
                cmbAllCoaches.ItemsSource = this.FlowController.ProjectController.CurrentFlowProject.UniqueCoaches;
            }
            else
            {
                pnlApplyToCoach.Visibility = Visibility.Hidden;
            }

            #endregion

            // The no-group subject list is reloaded only when the project has subjects. Otherwise
            // lstNoGroupSubjects keeps the items it already had.
            if (FlowController.ProjectController.CurrentFlowProject.HasSubjects)
            {
                UpdateNoGroupList();
            }
        }

        /// <summary>
        /// Reloads lstNoGroupSubjects from the project's SubjectsNoGroup. Nulling ItemsSource first
        /// forces the list to re-read it even when the property returns the same collection
        /// instance. The assign and remove handlers call this so the list reflects what they just
        /// changed.
        /// </summary>
        private void UpdateNoGroupList()
        {
            var captureVM = (CaptureDockPanel)DataContext;

            // Unlike ShowHideGroupData, this method casts DataContext without a type check and
            // reads CurrentFlowProject directly from the CaptureDockPanel.
            if (captureVM.CurrentFlowProject == null)
            {
                return;
            }

            lstNoGroupSubjects.ItemsSource = null;
            lstNoGroupSubjects.ItemsSource = captureVM.CurrentFlowProject.SubjectsNoGroup;
        }

        /// <summary>
        /// Submits every pending change in the project data context, then asks the Group bound to
        /// the clicked button to update its subjects' data. The submit comes first, so
        /// UpdateGroupSubjectsData runs after the edits are written.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var captureVM = (CaptureDockPanel)this.DataContext;
            captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

            Group g = ((Button)sender).DataContext as Group;
            g.UpdateGroupSubjectsData();
        }

        /// <summary>
        /// Adds the subject bound to the clicked button to the group selected in cmbGroups. Two
        /// guards each show a one-button message and stop. First, the subject must exist and have a
        /// TicketCode, since an empty TicketCode is treated as not saved. Second, a group must be
        /// selected. The subject check runs first, so an unsaved subject with no group selected
        /// shows only the save message.
        /// </summary>
        private void AddSub_Click(object sender, RoutedEventArgs e)
        {
            var but = (Button)sender;
            var captureVM = (CaptureDockPanel)this.DataContext;
            var g = (Group)cmbGroups.SelectedValue;

            // Make sure to save before adding to group.
            if ((Subject)but.DataContext == null || String.IsNullOrEmpty(((Subject)but.DataContext).TicketCode))
            {
                new FlowMessageBox("Image Not Saved", "You must save the current subject before you can assign to a group") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            if (g == null)
            {
                new FlowMessageBox("No Group Selected", "You must first select a group before you can assign an image to it") { CancelButtonVisible = false }.ShowDialog();
                return;
            }


            g.AssignSubject((Subject)but.DataContext);
            UpdateNoGroupList();
        }

        /// <summary>
        /// Removes the button's subject from the selected group and reloads the no-group list.
        /// There are no guards here, so a group must be selected when this runs.
        /// </summary>
        private void RemoveSub_Click(object sender, RoutedEventArgs e)
        {
            var but = (Button)sender;
            var captureVM = (CaptureDockPanel)this.DataContext;
            var g = (Group)cmbGroups.SelectedValue;


            g.RemoveSubject((Subject)but.DataContext);
            UpdateNoGroupList();
        }

        /// <summary>
        /// Clicking a subject row navigates the project to that subject by its TicketCode. The
        /// sender must be a StackPanel whose DataContext is a Subject.
        /// </summary>
        private void Label_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var sub = (Subject)((StackPanel)sender).DataContext;
            var captureVM = (CaptureDockPanel)this.DataContext;

            captureVM.CaptureController.FlowController.ProjectController.GotoTicketID(sub.TicketCode);
        }

        /// <summary>
        /// Opens ShowAnOrder for the clicked subject's PrimaryImage as a modal dialog. The exact
        /// type check ignores images bound to anything other than a Subject, including subclasses.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (((System.Windows.Controls.Image)sender).DataContext.GetType() == typeof(Subject))
            {
                Subject mySub = (Subject)((System.Windows.Controls.Image)sender).DataContext;
                ShowAnOrder saio = new ShowAnOrder(mySub.PrimaryImage);
                saio.ShowDialog();
            }
        }

        /// <summary>
        /// Clicking a group image thumbnail makes it the preview. Clicking the image already shown
        /// returns early, so the preview and its settings are not reloaded.
        /// </summary>
        private void GroupImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (((System.Windows.Controls.Image)sender).DataContext.GetType() == typeof(GroupImage))
            {
                var imgObj = (GroupImage)((System.Windows.Controls.Image)sender).DataContext;

                if (imgObj == this.GroupImage)
                {
                    return;
                }

                this.SelectGroupImage(imgObj);
            }
        }

        /// <summary>
        /// Records g as the current GroupImage and updates the large preview and its settings to
        /// match. The property is set before the CAPTURE_CURRENT_IMG_DISABLED check. With that
        /// setting on, the selection is still tracked, and the flag and description handlers still
        /// act on it, but the preview, flag combo box and description box are left unchanged.
        /// Passing null clears the preview, hides the settings panel, resets the flag combo box to
        /// its first item when it has any, and empties the description.
        /// </summary>
        private void SelectGroupImage(GroupImage g)
        {
            this.GroupImage = g;

            if (ConfigUtil.GetBoolSetting("CAPTURE_CURRENT_IMG_DISABLED"))
            {
                return;
            }

            if (this.GroupImage == null)
            {
                imgGroupImageLarge.Source = null;
                pnlGroupImageSettings.Visibility = Visibility.Hidden;
                if (cmbGroupImageFlag.Items.Count > 0)
                {
                    cmbGroupImageFlag.SelectedIndex = 0;
                }
                txtGrpImageDesc.Text = "";
            }
            else
            {
                imgGroupImageLarge.Source = GroupImage.GetProcessingImage();

                pnlGroupImageSettings.Visibility = Visibility.Visible;
                // ItemsSource is set before SelectedValue so that the image's SelectedFlag can be
                // matched against the project's flag list. Setting SelectedValue raises
                // SelectionChanged, but cmbGroupImageFlag_SelectionChanged ignores it because the
                // drop-down is closed, so selecting an image never writes its flag back.
                cmbGroupImageFlag.ItemsSource = FlowController.ProjectController.CurrentFlowProject.SelectedGroupImageFlags;
                cmbGroupImageFlag.SelectedValue = this.GroupImage.SelectedFlag;

                txtGrpImageDesc.Text = GroupImage.GroupImageDesc;

                // With one flag or none in SelectedGroupImageFlags, the flag row is hidden. With
                // two or more, it is shown.
                if (FlowController.ProjectController.CurrentFlowProject.SelectedGroupImageFlags.Count > 1)
                {
                    pnlSelectedFlag.Visibility = Visibility.Visible;
                }
                else
                {
                    pnlSelectedFlag.Visibility = Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// Removes the button's image from the selected group, clears the preview, then removes the
        /// image through the capture controller as well. DeleteGroup_Click makes the same two
        /// removal calls for each image. The preview is cleared even when the deleted image was not
        /// the one being shown.
        /// </summary>
        private void DeleteGroupImage_Click(object sender, RoutedEventArgs e)
        {
            var g = (Group)cmbGroups.SelectedValue;
            var imgObj = (GroupImage)((System.Windows.Controls.Button)sender).DataContext;

            g.RemoveGroupImage(imgObj);
            
            SelectGroupImage(null);

            FlowController.CaptureController.RemoveGroupImage(imgObj);
        }

        /// <summary>
        /// Builds groups from the project's unique field values when the project has no groups yet.
        /// If GroupList already has entries, it only submits, reloads the list and refreshes, so
        /// pressing it again does not create duplicates. Otherwise each checked field is handled in
        /// turn: class, teacher, homeroom, team, coach. For each, it creates one group per unique
        /// value and makes each new group current in turn. If auto-assign is checked, it then adds
        /// each subject to the group whose GroupDesc equals that subject's value for the field.
        /// </summary>
        private void AutoGroups_Click(object sender, RoutedEventArgs e)
        {
            var captureVM = (CaptureDockPanel)this.DataContext;

            if (captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.GroupList != null && captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.GroupList.Count > 0)
            {
                captureVM.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.RefreshGroupList();
                ShowHideGroupData();
                return;
            }

            // First class
            if (chkNewGroupClass.IsChecked == true)
            {
                // CreateNewGroup returns null for an empty value, so blank entries in
                // UniqueClasses make no group and do not change the current group. After the loop,
                // the current group is the one made from the last non-empty value.
                foreach (string c in captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueClasses)
                {
                    var newGroup = CreateNewGroup(c);
                    if (newGroup != null)
                    {
                        captureVM.FlowController.ProjectController.CurrentFlowProject.CurrentGroup = newGroup;
                    }
                }

                if (chkAutoAssignSubjects.IsChecked == true)
                {
                    foreach (Subject s in captureVM.FlowController.ProjectController.CurrentFlowProject.SubjectList)
                    {
                        // Not all files have 'Class'
                        if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Class"))
                        {
                            // Subjects are matched to groups by exact GroupDesc text through
                            // FirstOrDefault. If two groups share a name, for example because the
                            // same value appears under two checked fields, the subject goes to
                            // whichever group the query returns first.
                            string cw = s.SubjectData["Class"].Value as string;
                            Group g = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == cw);
                            // A blank value, or a value with no group of that name, leaves the
                            // subject unassigned.
                            if (!String.IsNullOrWhiteSpace(cw) && g != null)
                            {
                                g.AssignSubject(s);
                            }
                        }
                    }
                }
            }

            // Teacher
            if (chkNewGroupTeacher.IsChecked == true)
            {
                foreach (string c in captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeachers)
                {
                    var newGroup = CreateNewGroup(c);
                    if (newGroup != null)
                    {
                        captureVM.FlowController.ProjectController.CurrentFlowProject.CurrentGroup = newGroup;
                    }
                }

                if (chkAutoAssignSubjects.IsChecked == true)
                {
                    foreach (Subject s in captureVM.FlowController.ProjectController.CurrentFlowProject.SubjectList)
                    {
                        // This branch reads the Teacher field directly, with no
                        // ProjectSubjectFields check before it.
                        string cw = s.SubjectData["Teacher"].Value as string;
                        Group g = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == cw);
                        if (!String.IsNullOrWhiteSpace(cw) && g != null)
                        {
                            g.AssignSubject(s);
                        }
                    }
                }
            }


            // Homeroom
            if (chkNewGroupHomeroom.IsChecked == true)
            {
                foreach (string c in captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms)
                {
                    var newGroup = CreateNewGroup(c);
                    if (newGroup != null)
                    {
                        captureVM.FlowController.ProjectController.CurrentFlowProject.CurrentGroup = newGroup;
                    }
                }

                if (chkAutoAssignSubjects.IsChecked == true)
                {
                    foreach (Subject s in captureVM.FlowController.ProjectController.CurrentFlowProject.SubjectList)
                    {
                        // Only do this for certain project with 'Homeroom'
                        if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Homeroom"))
                        {
                            // Homeroom and Home Room are each tried only when the project defines
                            // that field name. When both fields exist, both lookups run for every
                            // subject.
                            string cw = s.SubjectData["Homeroom"].Value as string;
                            Group g = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == cw);
                            if (!String.IsNullOrWhiteSpace(cw) && g != null)
                            {
                                g.AssignSubject(s);
                            }
                        }
                        // Only do this for certain project with 'Home Room'
                        if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Home Room"))
                        {
                            string cw = s.SubjectData["Home Room"].Value as string;
                            Group g = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == cw);
                            if (!String.IsNullOrWhiteSpace(cw) && g != null)
                            {
                                g.AssignSubject(s);
                            }
                        }

                    }
                }
            }


            // Team
            if (chkNewGroupTeam.IsChecked == true)
            {
                foreach (string c in captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueTeams)
                {
                    var newGroup = CreateNewGroup(c);
                    if (newGroup != null)
                    {
                        captureVM.FlowController.ProjectController.CurrentFlowProject.CurrentGroup = newGroup;
                    }
                }

                if (chkAutoAssignSubjects.IsChecked == true)
                {
                    foreach (Subject s in captureVM.FlowController.ProjectController.CurrentFlowProject.SubjectList)
                    {
                        // Only do this for certain project with 'Team'
                        if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Team"))
                        {
                            // Three spellings are tried, Team, Team Name and TeamName, each behind
                            // its own field check, so projects that use any one of them get
                            // auto-assignment.
                            string cw = s.SubjectData["Team"].Value as string;
                            Group g = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == cw);
                            if (!String.IsNullOrWhiteSpace(cw) && g != null)
                            {
                                g.AssignSubject(s);
                            }
                        }
                        // Only do this for certain project with 'Team Name'
                        if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "Team Name"))
                        {
                            string cw = s.SubjectData["Team Name"].Value as string;
                            Group g = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == cw);
                            if (!String.IsNullOrWhiteSpace(cw) && g != null)
                            {
                                g.AssignSubject(s);
                            }
                        }
                        // Only do this for certain project with 'TeamName'
                        if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields.Any(psf => psf.ProjectSubjectFieldDisplayName == "TeamName"))
                        {
                            string cw = s.SubjectData["TeamName"].Value as string;
                            Group g = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == cw);
                            if (!String.IsNullOrWhiteSpace(cw) && g != null)
                            {
                                g.AssignSubject(s);
                            }
                        }
                    }
                }
            }

            // Coach
            if (chkNewGroupCoach.IsChecked == true)
            {
                foreach (string c in captureVM.FlowController.ProjectController.CurrentFlowProject.UniqueCoaches)
                {
                    var newGroup = CreateNewGroup(c);
                    if (newGroup != null)
                    {
                        captureVM.FlowController.ProjectController.CurrentFlowProject.CurrentGroup = newGroup;
                    }
                }

                if (chkAutoAssignSubjects.IsChecked == true)
                {
                    foreach (Subject s in captureVM.FlowController.ProjectController.CurrentFlowProject.SubjectList)
                    {
                        // Like the teacher branch, this reads the Coach field directly, with no
                        // field-name check.
                        string cw = s.SubjectData["Coach"].Value as string;
                        Group g = captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Groups.FirstOrDefault(gp => gp.GroupDesc == cw);
                        if (!String.IsNullOrWhiteSpace(cw) && g != null)
                        {
                            g.AssignSubject(s);
                        }
                    }
                }
            }

            // One final submit covers the subject assignments, since the groups themselves were
            // already submitted one by one inside CreateNewGroup.
            captureVM.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            captureVM.CaptureController.FlowController.ProjectController.CurrentFlowProject.RefreshGroupList();
            ShowHideGroupData();
        }

        #endregion

        /// <summary>
        /// Moves the subject bound to a per-subject combo box from the project's current group to
        /// the group picked there. Picking the current group again only reloads the no-group list.
        /// The current group must be non-null whenever a different group is picked, because
        /// RemoveSubject is called on it.
        /// </summary>
        private void cmbChangeGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var captureVM = (CaptureDockPanel)this.DataContext;
            var cb = sender as System.Windows.Controls.ComboBox;
            var selectedGroup = cb.SelectedItem as Group;
            var currentGroup = captureVM.FlowController.ProjectController.CurrentFlowProject.CurrentGroup;

            if (selectedGroup == null)
            {
                return;
            }

            // The data context is filled only when missing, so any context a group already carries
            // is kept.
            if (selectedGroup.FlowProjectDataContext == null)
            {
                selectedGroup.FlowProjectDataContext = captureVM.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext;
            }

            var thisSubject = cb.DataContext as Subject;

            if (selectedGroup != currentGroup)
            {
                currentGroup.RemoveSubject(thisSubject);
                selectedGroup.AssignSubject(thisSubject);
            }

            UpdateNoGroupList();
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Assigns the subject behind a per-subject combo box to the chosen group after three
        /// checks, in order. The Last Name column in SubjectDataRow must be non-empty, then the
        /// First Name column, then the TicketCode. The first check that fails shows its message,
        /// sets ApplicationPanel enabled and stops without assigning.
        /// </summary>
        private void cmbAssignGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var captureVM = (CaptureDockPanel)this.DataContext;
            var cb = sender as System.Windows.Controls.ComboBox;
            if (cb.SelectedItem == null)
            {
                return;
            }
            var g = cb.SelectedItem as Group;

            if (g.FlowProjectDataContext == null)
            {
                g.FlowProjectDataContext = captureVM.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext;
            }
            
            var thisSubject = cb.DataContext as Subject;

            if (String.IsNullOrEmpty(thisSubject.SubjectDataRow["Last Name"].ToString()))
            {
                new FlowMessageBox("Error", "You may not assign to group when you have a Subject with a missing Last Name.") { CancelButtonVisible = false }.ShowDialog();
                FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }

            if (String.IsNullOrEmpty(thisSubject.SubjectDataRow["First Name"].ToString()))
            {
                new FlowMessageBox("Error", "You may not assign to group when you have a Subject with a missing First Name.") { CancelButtonVisible = false }.ShowDialog();
                FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }

            if (String.IsNullOrEmpty(thisSubject.TicketCode))
            {
                new FlowMessageBox("Error", "You may not assign to group when you have a Subject with a missing Ticket Code") { CancelButtonVisible = false }.ShowDialog();
                FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }
            
            g.AssignSubject(thisSubject);
            UpdateNoGroupList();
        }

        /// <summary>
        /// Writes the picked flag to the current group image and submits, but only while the
        /// drop-down is open. Selection changes made in code, such as those from SelectGroupImage,
        /// happen with it closed and are ignored. An empty flag, no current image, or the same flag
        /// as before also leave the data unchanged.
        /// </summary>
        private void cmbGroupImageFlag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbGroupImageFlag.IsDropDownOpen == false)
            {
                return;
            }

            if (this.GroupImage == null)
            {
                return;
            }

            string newFlag = cmbGroupImageFlag.SelectedValue as string;

            if (String.IsNullOrEmpty(newFlag))
            {
                return;
            }

            if (newFlag != this.GroupImage.SelectedFlag)
            {
                this.GroupImage.SelectedFlag = newFlag;
                this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }
        }

        #region BatchAssign

        /// <summary>
        /// Assigns every subject whose Teacher field equals the chosen teacher to the selected
        /// group. The progress notification is shown before the confirmation dialog, so cancelling
        /// completes it with a cancelled message. Only an explicit false result cancels; a null
        /// dialog result continues. On confirmation, the matching subjects, the group and the
        /// notification are passed to ApplyToTeacherThread on a BackgroundWorker.
        /// </summary>
        private void btnApplyToTeacher_Click(object sender, RoutedEventArgs e)
        {
            var g = (Group)cmbGroups.SelectedValue;
            string targetTeacher = cmbAllTeachers.SelectedValue as string;
            
            if (String.IsNullOrEmpty(targetTeacher))
            {
                return;
            }

            var notificationProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            var notificationProgressInfo = new NotificationProgressInfo("Assigning Groups", "Assigning...", 0);
            notificationProgressInfo.NotificationProgress = notificationProgress;
            notificationProgress.ShowNotification(notificationProgressInfo);
            notificationProgressInfo.Update();

            // Subjects are filtered and counted on the UI thread before the dialog, so the number
            // in the message is exactly the number the worker will process. For example, 24
            // matches gives "assign 24 subjects".
            var subjects = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Where(s => s.SubjectData["Teacher"].Value as string == targetTeacher).ToList();

            FlowMessageBox fmb = new FlowMessageBox("Group Image Assigned", "You are about to assign " + subjects.Count.ToString() + " subjects to this group.\n\nAre you sure you want to do this?");
            var result = fmb.ShowDialog();

            if (result == false)
            {
                notificationProgressInfo.Complete("Assigning Group Cancelled");
                return;
            }

            var param = new AssignGroupThreadParameters();
            param.NotificationProgressInfo = notificationProgressInfo;
            param.targetTeacher = targetTeacher;
            param.g = g;
            param.subjects = subjects;

            // Start the worker thread
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            // No RunWorkerCompleted handler is attached, so the worker method itself completes the
            // notification and shows the final message.
            backgroundWorker.DoWork += new DoWorkEventHandler(this.ApplyToTeacherThread);
            backgroundWorker.RunWorkerAsync(param);
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. Each AssignSubject call and the final SubmitChanges
        /// are sent through Dispatcher.Invoke, so every Group change runs on the UI thread like the
        /// rest of this panel's data access. Invoke blocks until each call finishes, then the
        /// worker steps the progress and sleeps 200 ms, so 50 subjects take at least 10 seconds.
        /// The completion notice and message box appear only if at least one subject was processed.
        /// </summary>
        private void ApplyToTeacherThread(object sender, DoWorkEventArgs e)
        {
            var param = (AssignGroupThreadParameters)e.Argument;
            var notificationProgressInfo = param.NotificationProgressInfo;

            notificationProgressInfo.Update("Assigning Groups for Subject {0} of {1}", 0, param.subjects.Count, 1, true);

            int count = 0;

            foreach (var sub in param.subjects)
            {
                count++;

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                     delegate()
                     {
                         param.g.AssignSubject(sub);
                     }));

                notificationProgressInfo.Step();
                Thread.Sleep(200);
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                 delegate()
                 {
                     this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                 }));

            // With zero matching subjects, the notification is not completed here and no message
            // appears.
            if (count > 0)
            {
                notificationProgressInfo.Complete("Assigning Group Complete");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                     delegate()
                     {
                         new FlowMessageBox("Group Assigned", "Group has been assigned to " + count.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();
                     }));
            }
        }

        /// <summary>
        /// Bundles what a batch worker needs into the single object that RunWorkerAsync accepts.
        /// The worker methods read NotificationProgressInfo, g and subjects from it.
        /// </summary>
        private class AssignGroupThreadParameters
        {
            public NotificationProgressInfo NotificationProgressInfo;

            public string targetTeacher;
            public string targetGrade;
            public Group g;
            public List<Subject> subjects;
        }

        /// <summary>
        /// Follows the same flow as the teacher batch but filters on the Grade field and hands off
        /// to ApplyToGradeThread. As there, only an explicit false from the dialog cancels.
        /// </summary>
        private void btnApplyToGrade_Click(object sender, RoutedEventArgs e)
        {
            var g = (Group)cmbGroups.SelectedValue;
            string targetGrade = cmbAllGrades.SelectedValue as string;
            
            if (String.IsNullOrEmpty(targetGrade))
            {
                return;
            }

            var notificationProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            var notificationProgressInfo = new NotificationProgressInfo("Assigning Groups", "Assigning...", 0);
            notificationProgressInfo.NotificationProgress = notificationProgress;
            notificationProgress.ShowNotification(notificationProgressInfo);
            notificationProgressInfo.Update();

            var subjects = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Where(s => s.SubjectData["Grade"].Value as string == targetGrade).ToList();
                        
            FlowMessageBox fmb = new FlowMessageBox("Group Assigned", "You are about to assign this group to " + subjects.Count.ToString() + " Subjects.\n\nAre you sure you want to do this?");
            var result = fmb.ShowDialog();

            if (result == false)
            {
                notificationProgressInfo.Complete("Assigning Group Cancelled");
                return;
            }

            var param = new AssignGroupThreadParameters();
            param.NotificationProgressInfo = notificationProgressInfo;
            param.targetGrade = targetGrade;
            param.g = g;
            param.subjects = subjects;

            // Start the worker thread
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(this.ApplyToGradeThread);
            backgroundWorker.RunWorkerAsync(param);
        }

        /// <summary>
        /// Same steps as ApplyToTeacherThread: per-subject assignment through the Dispatcher with a
        /// 200 ms pause, one submit on the UI thread, and a final message only when count is above
        /// zero.
        /// </summary>
        private void ApplyToGradeThread(object sender, DoWorkEventArgs e)
        {
            var param = (AssignGroupThreadParameters)e.Argument;
            var notificationProgressInfo = param.NotificationProgressInfo;

            notificationProgressInfo.Update("Assigning Groups for Subject {0} of {1}", 0, param.subjects.Count, 1, true);

            int count = 0;

            foreach (var sub in param.subjects)
            {
                count++;

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                     delegate()
                     {
                         param.g.AssignSubject(sub);
                     }));

                notificationProgressInfo.Step();
                Thread.Sleep(200);
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                 delegate()
                 {
                     this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                 }));

            if (count > 0)
            {
                notificationProgressInfo.Complete("Assigning Group Complete");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                     delegate()
                     {
                         new FlowMessageBox("Group Assigned", "Group has been assigned to " + count.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();
                    }));
            }
        }


        /// <summary>
        /// Class batch assignment runs synchronously on the UI thread, with no progress
        /// notification. Any dialog result other than an explicit false proceeds. The selected
        /// group is given every matching subject, and one SubmitChanges after the loop saves them.
        /// </summary>
        private void btnApplyToClass_Click(object sender, RoutedEventArgs e)
        {
            string targetClass= cmbAllClasses.SelectedValue as string;

            if (!String.IsNullOrEmpty(targetClass))
            {
                var g = (Group)cmbGroups.SelectedValue;
                // Matching compares the Class value as a string using ==, so case and spacing must
                // match exactly. A non-string value becomes null after the as-cast and never
                // matches a non-empty target.
                var subjects = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Where(s => s.SubjectData["Class"].Value as string == targetClass).ToList();

                FlowMessageBox fmb = new FlowMessageBox("Group Assigned", "You are about to assign this group to " + subjects.Count.ToString() + " Subjects.\n\nAre you sure you want to do this?");
                var result = fmb.ShowDialog();
                if (result != false)
                {
                    int count = 0;
                    foreach (var sub in subjects)
                    {
                        count++;
                        g.AssignSubject(sub);
                    }

                    this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                    if (count > 0)
                    {
                        new FlowMessageBox("Group Assigned", "Group has been assigned to " + count.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Clears the current image for callers outside the control. It hides pnlGroupImageSettings
        /// explicitly because SelectGroupImage returns before hiding it when
        /// CAPTURE_CURRENT_IMG_DISABLED is on.
        /// </summary>
        internal void ClearCurrentImage()
        {
            this.SelectGroupImage(null);
            this.pnlGroupImageSettings.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Tries the Homeroom field first. ToList runs the query inside the try, so any exception
        /// thrown while reading SubjectData is caught here. The Home Room field is then tried, and
        /// if that also throws, a message box is shown and subjects stays empty. The confirmation
        /// then reports 0, and accepting it assigns nothing and shows no completion message.
        /// </summary>
        private void btnApplyToHomeroom_Click(object sender, RoutedEventArgs e)
        {
            string targetHomeroom = cmbAllHomerooms.SelectedValue as string;

            if (!String.IsNullOrEmpty(targetHomeroom))
            {
                var g = (Group)cmbGroups.SelectedValue;
                var subjects = new List<Subject>();
                try
                {
                    subjects = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Where(s => s.SubjectData["Homeroom"].Value as string == targetHomeroom).ToList();
                }
                catch
                {
                    // Overkill, but we may need this later
                    try
                    {
                        subjects = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Where(s => s.SubjectData["Home Room"].Value as string == targetHomeroom).ToList();
                    }
                    catch
                    {
                        MessageBox.Show("Error applying value to Home Room Field");
                    }
                }

                FlowMessageBox fmb = new FlowMessageBox("Group Assigned", "You are about to assign this group to " + subjects.Count.ToString() + " Subjects.\n\nAre you sure you want to do this?");
                var result = fmb.ShowDialog();
                if (result != false)
                {
                    int count = 0;
                    foreach (var sub in subjects)
                    {
                        count++;
                        g.AssignSubject(sub);
                    }

                    this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                    if (count > 0)
                    {
                        new FlowMessageBox("Group Assigned", "Group has been assigned to " + count.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Only the Team field is matched here, not the Team Name or TeamName spellings that the
        /// auto-create path also tries. The flow is otherwise the same as the class batch.
        /// </summary>
        private void btnApplyToTeam_Click(object sender, RoutedEventArgs e)
        {
            string targetTeam = cmbAllTeams.SelectedValue as string;

            if (!String.IsNullOrEmpty(targetTeam))
            {
                var g = (Group)cmbGroups.SelectedValue;
                var subjects = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Where(s => s.SubjectData["Team"].Value as string == targetTeam).ToList();

                FlowMessageBox fmb = new FlowMessageBox("Group Assigned", "You are about to assign this group to " + subjects.Count.ToString() + " Subjects.\n\nAre you sure you want to do this?");
                var result = fmb.ShowDialog();
                if (result != false)
                {
                    int count = 0;
                    foreach (var sub in subjects)
                    {
                        count++;
                        g.AssignSubject(sub);
                    }

                    this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                    if (count > 0)
                    {
                        new FlowMessageBox("Group Assigned", "Group has been assigned to " + count.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Same synchronous flow as the class batch, matching on the Coach field.
        /// </summary>
        private void btnApplyToCoach_Click(object sender, RoutedEventArgs e)
        {
            string targetCoach = cmbAllCoaches.SelectedValue as string;

            if (!String.IsNullOrEmpty(targetCoach))
            {
                var g = (Group)cmbGroups.SelectedValue;
                var subjects = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Where(s => s.SubjectData["Coach"].Value as string == targetCoach).ToList();

                FlowMessageBox fmb = new FlowMessageBox("Group Assigned", "You are about to assign this group to " + subjects.Count.ToString() + " Subjects.\n\nAre you sure you want to do this?");
                var result = fmb.ShowDialog();
                if (result != false)
                {
                    int count = 0;
                    foreach (var sub in subjects)
                    {
                        count++;
                        g.AssignSubject(sub);
                    }

                    this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                    if (count > 0)
                    {
                        new FlowMessageBox("Group Assigned", "Group has been assigned to " + count.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();
                    }
                }
            }
        }


        /// <summary>
        /// Reloads the no-group list when the add-current-subject panel gets a new DataContext, but
        /// only once lstGroups has items.
        /// </summary>
        private void pnlAddCurrentSub_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (lstGroups.HasItems == true)
            {
                UpdateNoGroupList();
            }
        }

        /// <summary>
        /// Saves the description box into the current group image and submits, then asks the
        /// selected group to refresh its images. A current image and a selected group must both
        /// exist when focus leaves the box.
        /// </summary>
        private void txtGrpImageDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            GroupImage.GroupImageDesc = txtGrpImageDesc.Text;
            this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

            var g = (cmbGroups.SelectedItem as Group);

            g.UpdateGroupImages();
        }
    }
}
