using System.Windows.Threading;
using NLog;

namespace Flow.Controller
{
    /// <summary>
    /// The automatic event sync with LT, the counterpart of AutoSYDEVEXSync. FlowController keeps
    /// it switched off (doAutoLTSync is fixed false), and LT events are sent from the event status
    /// dialog; Begin only records that it was asked to run.
    /// </summary>
    public class AutoLTSync
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private FlowController FlowController { get; set; }
        private Dispatcher dispatcher { get; set; }

        public AutoLTSync(FlowController flowController, Dispatcher disp)
        {
            this.FlowController = flowController;
            dispatcher = disp;
        }

        public void Begin()
        {
            logger.Info("Auto LT sync requested; LT events are sent from the event status dialog");
        }
    }
}
