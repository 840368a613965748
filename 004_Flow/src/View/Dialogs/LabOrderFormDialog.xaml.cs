using System.Windows;
using Flow.Schema.LinqModel.DataContext;
using NLog;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// The lab's order form for a project: one entry per order form field of the project, filled
    /// into the field's SelectedValue. OK saves the project's data context; the callers check the
    /// required fields and show the form again while one is empty.
    /// </summary>
    public partial class LabOrderFormDialog : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowProjectDataContext FlowProjectDataContext { get; set; }

        public LabOrderFormDialog(FlowProjectDataContext flowProjectDataContext)
        {
            FlowProjectDataContext = flowProjectDataContext;
            DataContext = flowProjectDataContext;
            InitializeComponent();
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked OK on the lab order form");
            FlowProjectDataContext.SubmitChanges();
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel on the lab order form");
            DialogResult = false;
        }
    }
}
