/*
 * Asks for a project ID for the current project and accepts only a trimmed value exactly 36
 * characters long. It saves the ID, prepares the project for export, saves again, and closes with
 * true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Controller;
using NLog;

namespace Flow.View.Dialogs
{
    public partial class SydevexAddProjectID : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowController FlowController { get; set; }

        public SydevexAddProjectID(FlowController fc)
        {
            FlowController = fc;

            InitializeComponent();

            logger.Info("Sydevex Add Project ID");

            txtSydevexPojID.Focus();
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            // Hides the error label left over from an earlier failed attempt.
            lblRequired.Visibility = Visibility.Hidden;

            logger.Info("Clicked Okay button on Sydevex add proj id box");

            String sydevexPojID = txtSydevexPojID.Text.Trim();

            // Only the length is checked: a hyphenated GUID string (36 characters) passes, while
            // the same GUID without hyphens (32 characters) shows the error label.
            if (sydevexPojID.Length != 36)
            {
                lblRequired.Visibility = Visibility.Visible;
                return;
            }

            FlowController.ProjectController.CurrentFlowProject.SydevexProjectID = sydevexPojID;
            // The ID is submitted before PrepareForExport runs; the second SubmitChanges then
            // saves whatever that call changed.
            FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

            //Update data for export
            FlowController.ProjectController.CurrentFlowProject.PrepareForExport();
            FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on Sydevex add proj id box");

            DialogResult = false;
        }
    }
}
