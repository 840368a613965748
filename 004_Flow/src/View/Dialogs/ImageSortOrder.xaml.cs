/*
 * Dialog bound to a single Subject, letting the user confirm or dismiss what the XAML shows for
 * it. Okay closes it with true. Cancel sets CancelClicked and closes it with false.
 */
using Flow.Controller.Project;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using System.Windows;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ImageSortOrder.xaml
    /// </summary>
    public partial class ImageSortOrder : Window
    {
        private bool CancelClicked = false;
        private FlowProjectDataContext FlowProjectDataContext { get; set; }

        /// <summary>
        /// The subject becomes the DataContext for the XAML bindings, and its project data context
        /// is kept in FlowProjectDataContext.
        /// </summary>
        public ImageSortOrder(Subject s)
        {
            FlowProjectDataContext = s.FlowProjectDataContext;
            this.DataContext = s;
            InitializeComponent();
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Okay button on login box");
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on login box");
            CancelClicked = true;
            DialogResult = false;
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
