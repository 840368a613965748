/*
 * Shows the project's pre-capture checklist, bound to a ProjectController, and enables the Done
 * button only while the checklist reports itself completed. Each single checkbox event re-checks
 * completion. A master checkbox sets or clears every item and then rebinds the list so the rows
 * show the change. Done marks the current project's pre-check as finished and submits that to the
 * master data context. It then closes the window with true only if the list is complete.
 */
using System.Windows;
using System.Windows.Controls;
using Flow.Controller.Project;
using NLog;

namespace Flow.View.Dialogs
{
    public partial class PreCaptureCheckListDlg : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private ProjectController ProjectController { get; set; }

        public PreCaptureCheckListDlg(ProjectController pc)
        {
            // DataContext is assigned before InitializeComponent, so the controller is already in
            // place when the XAML loads; every handler below reads it back through DataContext.
            this.DataContext = pc;

            InitializeComponent();

            ProjectController = pc;



            if (((DataContext as ProjectController).PreCaptureCheckList.IsCompleted))
            {
                btnDone.IsEnabled = true;
            }
            else
            {
                btnDone.IsEnabled = false;
            }

        }
        private void lstCheckBoxes_Loaded(object sender, RoutedEventArgs e)
        {
            // The items source is assigned only the first time, so a later Loaded event keeps the
            // existing binding.
            if (lstCheckBoxes.ItemsSource == null) lstCheckBoxes.ItemsSource = (DataContext as ProjectController).PreCaptureCheckList.CheckListItems;
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ProjectController).CurrentFlowProject.CompletedPreCheck = true;
            (DataContext as ProjectController).FlowMasterDataContext.SubmitChanges();

            // CompletedPreCheck is saved before completion is tested; if the list is not complete,
            // the window stays open after the save.
            if ((DataContext as ProjectController).PreCaptureCheckList.IsCompleted)
            {
                this.DialogResult = true;
            }

        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if ((DataContext as ProjectController).PreCaptureCheckList.IsCompleted)
            {
                btnDone.IsEnabled = true;
            }
            else
            {
                btnDone.IsEnabled = false;
            }
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            foreach (var i in (DataContext as ProjectController).PreCaptureCheckList.CheckListItems)
            {
                i.IsChecked = true;
            }

            // Setting ItemsSource to null and then back to the same collection makes the list
            // rebuild its rows, so the IsChecked values set above appear.
            lstCheckBoxes.ItemsSource = null;
            lstCheckBoxes.ItemsSource = (DataContext as ProjectController).PreCaptureCheckList.CheckListItems;

            if ((DataContext as ProjectController).PreCaptureCheckList.IsCompleted)
            {
                btnDone.IsEnabled = true;
            }
            else
            {
                btnDone.IsEnabled = false;
            }

        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var i in (DataContext as ProjectController).PreCaptureCheckList.CheckListItems)
            {
                i.IsChecked = false;
            }

            lstCheckBoxes.ItemsSource = null;
            lstCheckBoxes.ItemsSource = (DataContext as ProjectController).PreCaptureCheckList.CheckListItems;

            if ((DataContext as ProjectController).PreCaptureCheckList.IsCompleted)
            {
                btnDone.IsEnabled = true;
            }
            else
            {
                btnDone.IsEnabled = false;
            }
        }
    }
}
