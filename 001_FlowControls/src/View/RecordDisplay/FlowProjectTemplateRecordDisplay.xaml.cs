using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// One project template in the list of templates; the host opens it on a double click and
    /// deletes it when asked.
    /// </summary>
    public partial class FlowProjectTemplateRecordDisplay : UserControl
    {
        /// <summary>
        /// Raised with the bound template when its Delete button is clicked; the host confirms and
        /// deletes.
        /// </summary>
        public event EventHandler<EventArgs<ProjectTemplate>> DeleteProjectTemplateInvoked = delegate { };

        public FlowProjectTemplateRecordDisplay()
        {
            InitializeComponent();
        }

        private void btnDeleteProjectTemplate_Click(object sender, RoutedEventArgs e)
        {
            DeleteProjectTemplateInvoked(this, new EventArgs<ProjectTemplate>(DataContext as ProjectTemplate));
        }
    }
}
