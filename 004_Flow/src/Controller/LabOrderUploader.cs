using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace Flow.Controller
{
    /// <summary>
    /// The background sender of the lab order queue: FlowController.Main makes it and StartUploader
    /// begins it; from then on it looks at the queue every few seconds and sends what is ready
    /// (LabOrderQueue does the sending). The upload status panel cancels jobs through it.
    /// </summary>
    public class LabOrderUploader
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private FlowBackgroundWorker bWorker;
        private bool keepRunning;
        private LabOrderQueue Queue { get; set; }

        /// <summary>
        /// The dispatcher is the one the master data context belongs to; without one (a quick S3
        /// lookup) the context is used on the calling thread.
        /// </summary>
        public LabOrderUploader(FlowController flowController, Dispatcher disp)
        {
            Queue = new LabOrderQueue(flowController.ProjectController.FlowMasterDataContext, disp);
        }

        public void Begin()
        {
            if (keepRunning)
                return;
            keepRunning = true;
            bWorker = FlowBackgroundWorkerManager.RunWorker(UploaderEngine, UploaderEngine_Stopped);
        }

        private void UploaderEngine(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(5000);
            while (keepRunning)
            {
                try
                {
                    int sent = Queue.SendReadyJobs();
                    if (sent > 0)
                        logger.Info("Lab order uploader sent {0} job(s)", sent);
                }
                catch (Exception ex)
                {
                    logger.Error("Error in the lab order uploader: " + ex.Message);
                }
                Thread.Sleep(10000);
            }
        }

        private void UploaderEngine_Stopped(object sender, RunWorkerCompletedEventArgs e)
        {
            keepRunning = false;
        }

        /// <summary>
        /// Takes a job out of the queue (its folder and its row).
        /// </summary>
        public void CancelOrder(OrderUploadHistory orderUploadHistory)
        {
            Queue.Cancel(orderUploadHistory);
        }

        /// <summary>
        /// Whether the lab's S3 bucket already holds the file (a project uploaded before).
        /// </summary>
        public bool S3ExistsFile(string fileName, bool isNewProject)
        {
            return Queue.S3ExistsFile(fileName, isNewProject);
        }
    }
}
