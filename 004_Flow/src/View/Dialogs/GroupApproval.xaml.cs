/*
 * Lets an operator step through the current project's groups, view each group's images and
 * subjects, move subjects between groups, and record or clear a typed-signature approval. A
 * selection in lstGroupNames runs GroupChanged, which rebinds the detail panels to that group,
 * shows its first image, fills default caption lines and prefills the signature box.
 * ShowHideGroupData then shows or hides panels depending on whether cmbGroups has a selected group
 * and which class and teacher data the project holds. The window's DataContext is expected to be
 * the CaptureDockPanel, and most edits end with SubmitChanges on the project data context.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System;
using System.Linq;
using Flow.Controller;
using Flow.View.Capture;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib;
using System.Collections.Generic;
using System.ComponentModel;
using Flow.Lib.Helpers;
using System.Windows.Documents;
using Flow.Controls.View.OrderForm;
using System.Dynamic;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for GroupApproval.xaml
    /// </summary>
    public partial class GroupApproval : Window
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// FlowController must be set here, before Loaded fires, because _this_Loaded and
        /// ShowHideGroupData dereference it straight away.
        /// </summary>
        public GroupApproval(FlowController flowController)
        {
            InitializeComponent();
            FlowController = flowController;
        }

        /// <summary>
        /// Carries the progress reporter, target group and subject list as e.Argument into the
        /// DoWork handlers ApplyToTeacherThread and ApplyToGradeThread.
        /// </summary>
        private class AssignGroupThreadParameters
        {
            public NotificationProgressInfo NotificationProgressInfo;
            public string targetTeacher;
            public string targetGrade;
            public Flow.Schema.LinqModel.DataContext.Group g;
            public List<Subject> subjects;
        }

        public FlowController FlowController { get; set; }

        private string currentOverlayPng { get; set; }
        private bool UseOverlayPng { get; set; }

        /// <summary>
        /// Set after each approval, so the next group that is not yet approved opens with the same
        /// signature already typed in (see GroupChanged).
        /// </summary>
        public string lastSignatureUsed { get; set; }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {

            // Runs first so that DataContext is made the CaptureDockPanel before anything else
            // casts it.
            ShowHideGroupData();

            pnlDirector.Visibility = Visibility.Visible;

            // The director lookup runs only when the project has subjects and defines a subject
            // field described as "Director".
            if (FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects != null && FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.Count() > 0)
            {
                if (FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Director"))
                {
                    pnlDirector.Visibility = Visibility.Visible;

                    Subject sub = null;
                    // The first subject whose Director value reads exactly "True" wins; the rest
                    // are not checked.
                    foreach (var s in FlowController.ProjectController.CurrentFlowProject.SubjectList)
                    {
                        if (s.SubjectData["Director"] != null && s.SubjectData["Director"].Value != null && s.SubjectData["Director"].Value.ToString() == "True")
                        {
                            sub = s;
                            break;
                        }
                    }
                    if (sub != null)
                    {
                        // For example, "Ann" and "Lee" give "Ann Lee". A null first name leaves
                        // the result starting with a space.
                        DirectorName = sub.SubjectData["First Name"].Value?.ToString() + " " + sub.SubjectData["Last Name"].Value?.ToString();
                    }
                }
            }

            Title = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ApproveGroupsDescription;
            // The header shows only the last word of the description, so "Approve Class Groups"
            // becomes "Groups". An empty description splits to one empty string, which leaves the
            // header blank.
            lblGroupsHeader.Content = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ApproveGroupsDescription.Split(' ').LastOrDefault();

        }

        /// <summary>
        /// The group image shown in the large preview. GroupImage_MouseLeftButtonUp compares
        /// against it so it can skip reselecting the same image.
        /// </summary>
        private GroupImage GroupImage { get; set; }

        private void GroupPhotoListbox_DeleteImageClick(object sender, EventArgs e)
        {
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GroupChanged();
        }

        public void GroupChanged()
        {
            // Casts without a check, so it relies on ShowHideGroupData having already set
            // DataContext to the CaptureDockPanel.
            CaptureDockPanel captureDockPanel = (CaptureDockPanel)this.DataContext;

            Flow.Schema.LinqModel.DataContext.Group s = (Flow.Schema.LinqModel.DataContext.Group)lstGroupNames.SelectedValue;

            if (s != null)
            {
                // Attaches the project data context to the group before its members are read or
                // changed below.
                s.FlowProjectDataContext = captureDockPanel.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext;
                // All three detail areas bind to the same selected group.
                lstGroups.DataContext = lstGroupNames.SelectedValue;
                lstSubjects.DataContext = lstGroupNames.SelectedValue;
                grdGroupData.DataContext = lstGroupNames.SelectedValue;
                // Becomes the project's current group, which cmbChangeGroup_SelectionChanged later
                // treats as the group a subject is moved out of.
                captureDockPanel.CaptureController.FlowController.ProjectController.CurrentFlowProject.CurrentGroup = s;

                // Shows the group's first image, or clears the preview when the group has none.
                if (s.GroupImages != null && s.GroupImages.Count > 0)
                {
                    SelectGroupImage(s.GroupImages[0]);
                }
                else
                {
                    SelectGroupImage(null);
                }

                if (s.Subjects != null)
                {
                    // Counts members that have at least one non-group image against all members.
                    // For example, 12 of 15 photographed gives "12/15".
                    lblPhotoCount.Content = s.Subjects.Count(subject => subject.ImageListNoGroups.Count > 0).ToString() + "/" + s.Subjects.Count().ToString();
                }

                // Defaults apply only when a line is null, so a line the user cleared to an empty
                // string is kept. Line3 takes the director found on load, which may itself be
                // null.
                if (s.Line1 == null)
                {
                    s.Line1 = s.Attribute1;
                }
                if (s.Line2 == null)
                {
                    s.Line2 = s.Attribute2;
                }
                if (s.Line3 == null)
                {
                    s.Line3 = DirectorName;
                }



                s.UpdateGroupImages();

                // An approved group shows its stored signer; any other group shows the last
                // signature used in this window.
                if (s.IsApproved == true)
                {
                    txtApprovedSig.Text = s.ApprovedBy;
                }
                else
                {
                    txtApprovedSig.Text = lastSignatureUsed;
                }

            }

            // Runs whether or not a group was selected, so the panel visibility always follows the
            // combo state.
            ShowHideGroupData();

        }

        private void ShowHideGroupData()
        {
            // The exact type is checked, so any other DataContext object, including a subclass, is
            // replaced by the capture dock panel.
            if (this.DataContext == null || this.DataContext.GetType() != typeof(CaptureDockPanel))
            {
                this.DataContext = FlowController.CaptureController.CaptureDockPanel;
            }

            CaptureDockPanel captureDockPanel = (CaptureDockPanel)this.DataContext;

            if (captureDockPanel == null)
            {
                return;
            }
            if (captureDockPanel.FlowController == null)
            {
                return;
            }

            // When cmbGroups has items but nothing selected, the first item is chosen so a group
            // is shown.
            if (cmbGroups.HasItems && cmbGroups.SelectedIndex == -1)
            {
                cmbGroups.SelectedIndex = 0;
            }

            Group s = (Group)cmbGroups.SelectedValue;
            var project = captureDockPanel.FlowController.ProjectController.CurrentFlowProject;

            // Hidden by default; it is shown only in the branch below, when the combo has no
            // groups at all.
            pnlAutoCreateGroups.Visibility = Visibility.Collapsed;

            if (s == null)
            {
                grdCurrentGroup.Visibility = Visibility.Collapsed;

                // With no groups, the auto-create panel offers a checkbox for each kind of unique
                // data the project holds; the class option starts checked.
                if (cmbGroups.HasItems)
                {
                    pnlAutoCreateGroups.Visibility = Visibility.Collapsed;
                }
                else
                {
                    pnlAutoCreateGroups.Visibility = Visibility.Visible;
                    chkNewGroupClass.Visibility = Visibility.Collapsed;
                    chkNewGroupTeacher.Visibility = Visibility.Collapsed;
                    chkNewGroupHomeroom.Visibility = Visibility.Collapsed;
                    chkNewGroupTeam.Visibility = Visibility.Collapsed;
                    chkNewGroupCoach.Visibility = Visibility.Collapsed;

                    if (project.UniqueClasses != null && project.UniqueClasses.Count > 0)
                    {
                        chkNewGroupClass.Visibility = Visibility.Visible;
                        chkNewGroupClass.IsChecked = true;
                    }
                    if (project.UniqueTeachers != null && project.UniqueTeachers.Count > 0)
                    {
                        chkNewGroupTeacher.Visibility = Visibility.Visible;
                    }
                    if (project.UniqueHomerooms != null && project.UniqueHomerooms.Count > 0)
                    {
                        chkNewGroupHomeroom.Visibility = Visibility.Visible;
                    }
                    if (project.UniqueTeams != null && project.UniqueTeams.Count > 0)
                    {
                        chkNewGroupTeam.Visibility = Visibility.Visible;
                    }
                    if (project.UniqueCoaches != null && project.UniqueCoaches.Count > 0)
                    {
                        chkNewGroupCoach.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                grdCurrentGroup.Visibility = Visibility.Visible;
                pnlAutoCreateGroups.Visibility = Visibility.Collapsed;
            }

            // The class and teacher panels depend only on the project's unique data, not on
            // whether a group is selected.
            pnlClass.Visibility = Visibility.Collapsed;
            pnlTeacher.Visibility = Visibility.Collapsed;

            if (project.UniqueClasses != null && project.UniqueClasses.Count > 0)
            {
                pnlClass.Visibility = Visibility.Visible;
            }
            if (project.UniqueTeachers != null && project.UniqueTeachers.Count > 0)
            {
                pnlTeacher.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CaptureDockPanel captureDockPanel = (CaptureDockPanel)this.DataContext;
            // Changes are saved before the group's subject data is refreshed from the clicked
            // button's group.
            captureDockPanel.CaptureController.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

            Button b = (Button)sender;
            ((Group)b.DataContext).UpdateGroupSubjectsData();

            // A director name of one character or less is ignored.
            if (pnlDirector.IsVisible && txtDirector.Text.Length > 1)
            {
                FlowController.ProjectController.CurrentFlowProject.PrincipalName = txtDirector.Text;
            }

        }

        private void RemoveSub_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;

            CaptureDockPanel captureDockPanel = (CaptureDockPanel)this.DataContext;

            // The subject is removed from the group selected in cmbGroups, not from the one in
            // lstGroupNames.
            Group s = (Group)cmbGroups.SelectedValue;

            s.RemoveSubject((Subject)b.DataContext);

        }

        private void Label_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void Image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reacts only when the image is bound to a Subject, and opens that subject's primary
            // image in a modal order view.
            if (((Image)sender).DataContext.GetType() == typeof(Subject))
            {
                ShowAnOrder showAnOrder = new ShowAnOrder(((Subject)((Image)sender).DataContext).PrimaryImage);
                showAnOrder.ShowDialog();

            }


        }

        private void GroupImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only images bound to a GroupImage are handled; clicking the image already in the
            // preview does nothing.
            if (((Image)sender).DataContext.GetType() == typeof(GroupImage))
            {
                GroupImage g = (GroupImage)((Image)sender).DataContext;

                if (g == GroupImage)
                {
                    return;
                }

                SelectGroupImage(g);
            }
        }

        private void SelectGroupImage(GroupImage g)
        {
            // The selection is stored before the config check, so it is remembered even when the
            // large preview is disabled.
            GroupImage = g;


            if (ConfigUtil.GetBoolSetting("CAPTURE_CURRENT_IMG_DISABLED"))
            {
                return;
            }

            if (GroupImage == null)
            {
                imgGroupImageLarge.Source = null;
                return;
            }

            
            // Loads the image through the group image's processing view for the large preview.
            imgGroupImageLarge.Source = GroupImage.GetProcessingImage();
            
        }


        /// <summary>
        /// Event to handle Click in thumb menu
        /// </summary>
        private void DeleteGroupImage_Click(object sender, RoutedEventArgs e)
        {
            // Removes the image from the group, clears the preview, then has the capture
            // controller remove it as well.
            Group s = (Group)cmbGroups.SelectedValue;
            GroupImage i = (GroupImage)((Button)sender).DataContext;
            s.RemoveGroupImage(i);
            SelectGroupImage(null);
            FlowController.CaptureController.RemoveGroupImage(i);
        }


        private void cmbChangeGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            CaptureDockPanel captureDockPanel = (CaptureDockPanel)this.DataContext;

            ComboBox comboBox = sender as ComboBox;
            // Moves the subject bound to this combo from the project's current group to the chosen
            // one. A null selection or choosing the same group changes nothing.
            var targetGroup = comboBox.SelectedItem as Group;
            var oldGroup = captureDockPanel.FlowController.ProjectController.CurrentFlowProject.CurrentGroup;
            if (targetGroup == null) return;

            // A group that comes from the combo may lack its data context, so it is attached
            // before AssignSubject runs.
            if (targetGroup.FlowProjectDataContext == null)
            {
                targetGroup.FlowProjectDataContext = captureDockPanel.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext;
            }

            var sub = comboBox.DataContext as Subject;

            if (targetGroup != oldGroup)
            {
                oldGroup.RemoveSubject(sub);
                targetGroup.AssignSubject(sub);
            }

        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {

        }

        private void cmbAssignGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CaptureDockPanel captureDockPanel = (CaptureDockPanel)this.DataContext;

            // ensure subject has all required data
            ComboBox comboBox = sender as ComboBox;

            // A cleared selection raises this event with no item, which is ignored.
            if (comboBox.SelectedItem == null) return;

            var targetGroup = comboBox.SelectedItem as Group;
            if (targetGroup.FlowProjectDataContext == null)
            {
                targetGroup.FlowProjectDataContext = captureDockPanel.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext;
            }

            var sub = comboBox.DataContext as Subject;
            // Each check that fails shows an error, turns the application panel back on and
            // returns, so a subject missing a last name, first name or ticket code is never
            // assigned.
            if (string.IsNullOrEmpty(sub.SubjectDataRow["Last Name"].ToString()))
            {
                new FlowMessageBox("Error", "You may not assign to group when you have a Subject with a missing Last Name.") { CancelButtonVisible = false }.ShowDialog();
                FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }
            if (string.IsNullOrEmpty(sub.SubjectDataRow["First Name"].ToString()))
            {
                new FlowMessageBox("Error", "You may not assign to group when you have a Subject with a missing First Name.") { CancelButtonVisible = false }.ShowDialog();
                FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }
            if (string.IsNullOrEmpty(sub.TicketCode))
            {
                new FlowMessageBox("Error", "You may not assign to group when you have a Subject with a missing Ticket Code") { CancelButtonVisible = false }.ShowDialog();
                FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }


            targetGroup.AssignSubject(sub);

        }

        /// <summary>
        /// Runs off the UI thread. Each AssignSubject is marshalled synchronously onto the
        /// dispatcher, and the 200 ms pause per subject means 10 subjects take at least two
        /// seconds.
        /// </summary>
        private void ApplyToTeacherThread(object sender, DoWorkEventArgs e)
        {

            var param = (AssignGroupThreadParameters)e.Argument;
            var info = param.NotificationProgressInfo;
            // The progress template fills {0} and {1} with the current step and
            // param.subjects.Count.
            info.Update("Assigning Groups for Subject {0} of {1}", 0, param.subjects.Count, 1, true);
            int count = 0;

            foreach (Subject sub in param.subjects)
            {
                count++;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    param.g.AssignSubject(sub);
                }));

                info.Step();
                System.Threading.Thread.Sleep(200);

            }
            // All assignments are saved in a single SubmitChanges on the UI thread after the loop.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }));

            // count ends equal to the number of subjects, so an empty list neither completes the
            // progress nor shows the summary message.
            if (count > 0)
            {
                info.Complete("Assigning Group Complete");
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    new FlowMessageBox("Group Assigned", "Group has been assigned to " + count.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();
                }));
            }

        }


        /// <summary>
        /// Follows the same steps as ApplyToTeacherThread: assigns each subject on the dispatcher
        /// with a 200 ms pause, saves once, then reports the count.
        /// </summary>
        private void ApplyToGradeThread(object sender, DoWorkEventArgs e)
        {

            var param = (AssignGroupThreadParameters)e.Argument;
            var info = param.NotificationProgressInfo;
            info.Update("Assigning Groups for Subject {0} of {1}", 0, param.subjects.Count, 1, true);
            int count = 0;

            foreach (Subject sub in param.subjects)
            {
                count++;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    param.g.AssignSubject(sub);
                }));

                info.Step();
                System.Threading.Thread.Sleep(200);

            }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }));

            if (count > 0)
            {
                info.Complete("Assigning Group Complete");
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    new FlowMessageBox("Group Assigned", "Group has been assigned to " + count.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();
                }));
            }

        }

        private void pnlAddCurrentSub_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void txtGrpImageDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            // Saves the edited description, then refreshes the images of the group selected in
            // cmbGroups.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            (cmbGroups.SelectedItem as Group).UpdateGroupImages();
        }

        private void lstGroupNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GroupChanged();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // A typed name is required as the signature; without one, nothing is approved and the
            // selection stays put.
            if (string.IsNullOrEmpty(txtApprovedSig.Text))
            {
                new FlowMessageBox("No Signature", "Please type in your name as a digital signature") { CancelButtonVisible = false }.ShowDialog();
                return;
            }

            var q = (Group)lstGroupNames.SelectedValue;

            if (q != null)
            {
                if (!string.IsNullOrEmpty(txtApprovedSig.Text))
                {
                    q.ApprovedBy = txtApprovedSig.Text;
                    q.IsApproved = true;
                    // The approval time is stored as a string in the local current-culture format.
                    q.ApprovedByDate = DateTime.Now.ToString();
                    q.UpdateGroup();
                    // Remembered so GroupChanged can prefill the signature on the next unapproved
                    // group.
                    lastSignatureUsed = txtApprovedSig.Text;
                }
            }
            

            // Moves on to the next group, which runs GroupChanged through the selection event.
            // With five groups, index 3 becomes 4, and index 4, the last, stays where it is.
            if(lstGroupNames.SelectedIndex< lstGroupNames.Items.Count-1)
            {
                lstGroupNames.SelectedIndex++;
            }

            // Saved after advancing, so the approval and any defaults GroupChanged filled in for
            // the next group go in one submit.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
        }

        private void ApprovedIcon_Click(object sender, RoutedEventArgs e)
        {

            // Clears the approval on the clicked group, resetting the signer and date to empty
            // strings, then saves.
            Group g = (Group)((Button)sender).DataContext;
            g.ApprovedBy = "";
            g.IsApproved = false;
            g.ApprovedByDate = "";
            g.UpdateGroup();
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();


        }

        private void lstGroupNames_Loaded(object sender, RoutedEventArgs e)
        {
            // When nothing is selected the index moves from -1 to 0, picking the first group.
            if (lstGroupNames.SelectedIndex == -1 && lstGroupNames.Items.Count > 0)
            {
                lstGroupNames.SelectedIndex++;
            }
        }

        /// <summary>
        /// Filled on load from the first subject marked as director, and used as the default for a
        /// group's Line3.
        /// </summary>
        private string DirectorName { get; set; }

        private void txtDirector_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the director field only shows how to add a director; it edits nothing.
            new FlowMessageBox("No Director Found", "To add a Director, you must create a new subject and check the Director Checkbox") { CancelButtonVisible = false }.ShowDialog();
        }
    }
}
