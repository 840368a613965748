/*
 * Shows a summary of a FlowProject for the user to confirm before going on. It covers the subject
 * total, photographed versus unphotographed subjects, assigned counts per image type, a class and
 * teacher table of groups, and staff versus non-staff counts among subjects with no group.
 * Window_Loaded computes every figure once from the project and its project data context. Continue
 * and Cancel only set the dialog result.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flow.Schema.LinqModel.DataContext;
using NLog;

namespace Flow.View.Dialogs
{
    public partial class ProjectVerificationDialog : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowProject _flowProject { get; set; }


        public ProjectVerificationDialog(FlowProject fp)
        {
            _flowProject = fp;
            this.DataContext = _flowProject;

            InitializeComponent();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Continue button clicked on Project Verification Form");
            
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Cancel button clicked on Project Verification Form");
            
            DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_flowProject == null)
            {
                // Closing without setting DialogResult makes ShowDialog return false, the same as
                // Cancel.
                Close();
                return;
            }
            
            lblTotalSubjects.Content = _flowProject.SubjectCount;

            // A subject counts as photographed when PrimaryImage is not null, so the two counts
            // always add up to the size of SubjectList.
            lblTotalSubjectsPhotographed.Content = (from Subject s in _flowProject.SubjectList where s.PrimaryImage != null select s).Count().ToString();
            lblTotalSubjectsNotPhotographed.Content = (from Subject s in _flowProject.SubjectList where s.PrimaryImage == null select s).Count().ToString();
            
            // Each image type gets a row built at runtime in pnlImageFlags. The row holds a
            // 150-wide description label and a 30-wide count of subject image types for that type
            // whose IsAssigned is true; unassigned entries are not counted.
            foreach (var pit in _flowProject.FlowProjectDataContext.ProjectImageTypes)
            {

                var pnl = new StackPanel();
                pnl.Orientation = Orientation.Horizontal;
                pnlImageFlags.Children.Add(pnl);

                var lblDesc = new Label();
                lblDesc.Width = 150;
                lblDesc.Content = pit.ImageTypeDesc;
                pnl.Children.Add(lblDesc);

                var lblCount = new Label();
                lblCount.Width = 30;
                lblCount.Content = _flowProject.FlowProjectDataContext.SubjectImageTypes.Where(sit => (sit.ProjectImageTypeID == pit.ProjectImageTypeID) && (sit.IsAssigned == true)).Count();
                pnl.Children.Add(lblCount);

            }

            // The grid is filled only when groups exist; otherwise grid1 keeps whatever
            // DataContext it already had.
            if (_flowProject.GroupList != null && _flowProject.GroupList.Count > 0)
            {
                System.Data.DataTable dt = new DataTable();
                dt.Columns.Add("Class");
                dt.Columns.Add("Teacher");
                dt.Columns.Add("Subjects");

                foreach (var g in _flowProject.GroupList)
                {
                    // A group that has no data context is given the project's one before its
                    // Subjects collection is read.
                    if (g.FlowProjectDataContext == null) g.FlowProjectDataContext = _flowProject.FlowProjectDataContext;

                    dt.Rows.Add(new object[] { g.Attribute1, g.Attribute2, g.Subjects.Count });
                }
                        
                grid1.DataContext = dt;                

            }
            
            
            int nonStaffNoGroup = 0;
            int staffNoGroup = 0;

            logger.Info("about to iterate over the subjects in no group");

            foreach(var s in _flowProject.SubjectsNoGroup)
            {
                // If the project has no field described as "Staff", no subject is counted and both
                // labels show 0.
                if (_flowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Staff"))
                {
                        try
                        {
                            // The Staff value is first cast to bool, and if that throws, to int,
                            // where 1 means staff; for example, an int 0 or 2 counts as non-staff.
                            // A value that fails both casts, or a lookup that throws, leaves the
                            // subject out of both counts.
                            if ((bool)s.SubjectData["Staff"].Value)
                            {
                                staffNoGroup++;
                            }
                            else
                            {
                                nonStaffNoGroup++;
                            }
                            logger.Info("staff was a bool");
                        }
                        catch
                        {
                            try
                            {
                                if ((int)s.SubjectData["Staff"].Value == 1)
                                {
                                    staffNoGroup++;
                                }
                                else
                                {
                                    nonStaffNoGroup++;
                                }
                                logger.Info("staff was an int");
                            }
                            catch
                            {
                                logger.Info("staff was not a bool or an int");
                            }
                        }
                }
            }

            logger.Info("done with subjects in no group");

            lblNonStaffNoGroup.Content = nonStaffNoGroup;
            lblStaffNoGroup.Content = staffNoGroup;
        }

        
    }
}
