using System;
using System.Threading;

namespace Flow.Lib.AsyncWorker
{
    /// <summary>
    /// Runs DoWork on a background thread from Start; DoWork loops while ShouldRun, which Stop
    /// turns off. Start while the work still runs does nothing.
    /// </summary>
    public class BackgroundWorker
    {
        private Thread _thread;

        public Action DoWork { get; set; }

        public bool ShouldRun { get; private set; }

        public void Start()
        {
            if (_thread != null && _thread.IsAlive)
            {
                ShouldRun = true;
                return;
            }
            ShouldRun = true;
            _thread = new Thread(() => DoWork()) { IsBackground = true, Name = "Flow.Lib.AsyncWorker" };
            _thread.Start();
        }

        public void Stop()
        {
            ShouldRun = false;
        }
    }
}
