using System.ComponentModel;

namespace Flow.Lib
{
    /// <summary>
    /// A BackgroundWorker that can carry a value from its work to its completion handler
    /// (both receive the worker as sender).
    /// </summary>
    public class FlowBackgroundWorker : BackgroundWorker
    {
        public object RunParameter { get; set; }
    }
}
