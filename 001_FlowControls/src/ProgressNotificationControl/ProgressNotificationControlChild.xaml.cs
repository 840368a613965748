using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib.Helpers;

namespace Flow.Controls.ProgressNotificationControl
{
    /// <summary>
    /// One card of the progress notification container, showing the texts and progress of its data.
    /// </summary>
    public partial class ProgressNotificationControlChild : UserControl
    {
        private ProgressNotificationControlData _pnInfo;

        /// <summary>
        /// Raised when the card is finished with: at once when its job completes without a Done
        /// button, otherwise when Done is clicked. The container then removes the card.
        /// </summary>
        public event EventHandler<EventArgs<ProgressNotificationControlData>> Completed = delegate { };

        public ProgressNotificationControlChild(ProgressNotificationControlData pnInfo)
        {
            InitializeComponent();

            UpdatePnInfo(pnInfo);
        }

        public void UpdatePnInfo(ProgressNotificationControlData pnInfo)
        {
            _pnInfo = pnInfo;
            DataContext = pnInfo;

            if (pnInfo.IsComplete && !pnInfo.DoneButtonOn)
                Completed(this, new EventArgs<ProgressNotificationControlData>(pnInfo));
        }

        /// <summary>
        /// Only flags the data; the job's owner sees the flag on its next update and cancels the job.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _pnInfo.IsCanceled = true;
            btnCancel.IsEnabled = false;
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            Completed(this, new EventArgs<ProgressNotificationControlData>(_pnInfo));
        }
    }
}
