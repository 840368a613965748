using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace Flow.Controller
{
    /// <summary>
    /// Background loop for projects made from an LT event: while auto LT upload is on it keeps the
    /// status text telling how many of the current project's images still wait for their upload
    /// (no upload id yet, or flagged for a new upload); "Photography Finished" in the event status
    /// dialog accepts the project only when none wait.
    /// </summary>
    public class AutoLTSync
    {
        private FlowBackgroundWorker bWorker;
        private FlowController FlowController { get; set; }
        private bool keepRunning;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private Dispatcher dispatcher { get; set; }

        public AutoLTSync(FlowController flowController, Dispatcher disp)
        {
            this.FlowController = flowController;
            dispatcher = disp;
        }

        public void Begin()
        {
            // Only one loop runs at a time.
            if (keepRunning == true) return;
            keepRunning = true;
            bWorker = FlowBackgroundWorkerManager.RunWorker(LTEngine, LTEngine_Stopped);
        }

        public void Stop()
        {
            keepRunning = false;
        }

        private void LTEngine_Stopped(object sender, RunWorkerCompletedEventArgs e)
        {
            keepRunning = false;
        }

        private void LTEngine(object sender, DoWorkEventArgs e)
        {
            while (keepRunning == true)
            {
                System.Threading.Thread.Sleep(10000);
                try
                {
                    if (FlowController.ProjectController == null || FlowController.ProjectController.AutoLTIsOn == false)
                        continue;

                    FlowProject project = FlowController.ProjectController.CurrentFlowProject;
                    if (project == null || project.ImageList == null)
                        continue;

                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        int waiting = project.ImageList.Count(i => string.IsNullOrEmpty(i.SydevexSubjectImageID) || i.ReSydevex == true);
                        FlowController.ProjectController.AutoLTStatus = "Auto LT Upload is On - " + waiting + " image(s) waiting";
                    }));
                }
                catch (Exception ex)
                {
                    logger.Error("Error in LT sync pass: " + ex.Message);
                }
            }
        }
    }
}
