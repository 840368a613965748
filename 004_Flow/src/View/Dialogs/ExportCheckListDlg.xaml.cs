/*
 * Shows the project's export checklist and allows Done only while ExportCheckList.IsCompleted is
 * true. The completion state is checked when the dialog opens, after each Checked event and again
 * when Done is clicked. Cancel returns false.
 */
using System.Windows;
using System.Windows.Controls;
using Flow.Controller.Project;
using Flow.Schema.LinqModel.DataContext;
using NLog;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportCheckListDlg.xaml
    /// </summary>
    public partial class ExportCheckListDlg
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        ProjectController ProjectController { get; set; }

        public ExportCheckListDlg(ProjectController pc)
        {
            // DataContext is set before InitializeComponent so XAML bindings to the
            // ProjectController resolve on load.
            this.DataContext = pc;
            this.InitializeComponent();
            this.ProjectController = pc;
            if ((this.DataContext as ProjectController).ExportCheckList.IsCompleted)
                this.btnDone.IsEnabled = true;
            else
                this.btnDone.IsEnabled = false;
        }

        private void lstCheckBoxes_Loaded(object sender, RoutedEventArgs e)
        {
            // CheckListItems is assigned only if no ItemsSource is already set, so an existing
            // binding is not replaced.
            if (this.lstCheckBoxes.ItemsSource == null)
                this.lstCheckBoxes.ItemsSource = (this.DataContext as ProjectController).ExportCheckList.CheckListItems;
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Completion is checked again on click, so Done returns true only for a completed
            // checklist even if the button state is stale.
            if ((this.DataContext as ProjectController).ExportCheckList.IsCompleted)
                this.DialogResult = true;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Each Checked event re-evaluates completion, so ticking the last item enables Done.
            if ((this.DataContext as ProjectController).ExportCheckList.IsCompleted)
                this.btnDone.IsEnabled = true;
            else
                this.btnDone.IsEnabled = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
