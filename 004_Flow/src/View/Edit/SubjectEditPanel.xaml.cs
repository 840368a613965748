using System;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace Flow.View.Edit
{
    /// <summary>
    /// The Subject Detail tab: the current subject's fields and its images. Its DataContext is the
    /// current project (inherited from the edit content panel).
    /// </summary>
    public partial class SubjectEditPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler OrderEntryInvoked = (a, b) => { };

        public SubjectEditPanel()
        {
            InitializeComponent();
        }

        private void OrderEntryButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Order Entry button");
            OrderEntryInvoked(this, new EventArgs());
        }
    }
}
