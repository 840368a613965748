using System;
using System.Threading;
using System.Windows.Threading;
using StructureMap;
using Flow.Lib.Exceptions;
using System.ComponentModel;

namespace Flow.Designer.Lib.Service
{
    /// <summary>
    /// A minimal BackgroundWorker-like class whose work runs on a new STA thread, as WPF rendering
    /// needs. ProgressChanged is raised on the worker thread, not marshalled to the UI. The two
    /// Worker flags are only stored.
    /// </summary>
    public class StaBackgroundWorker
    {
        public event DoWorkEventHandler DoWork;
        protected void OnDoWork(object argument)
        {
            if (DoWork != null)
                DoWork(this, new DoWorkEventArgs(argument));
        }

        public event ProgressChangedEventHandler ProgressChanged;
        protected void OnProgressChanged(int p,object s)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, new ProgressChangedEventArgs(p, s));
        }

        public bool WorkerReportsProgress {get;set;}
        public bool WorkerSupportsCancellation {get;set;}

        public void RunWorker()
        {
            OnDoWork(null);
        }

        public void RunWorkerAsync() 
        {
            RunWorkerAsync(null);
        }

        protected Thread Thread {get;set;}

        public void RunWorkerAsync(object argument) 
        {
            var startThread = Thread.CurrentThread;

            Thread t = new Thread(delegate()
            {
                try
                {
                    OnDoWork(argument);
                }
                catch (Exception e)
                {
                    // Exceptions are handed to the starting thread's dispatcher. If that thread
                    // has no dispatcher, FromThread returns null and the Invoke call throws on the
                    // worker thread. The handler is queued asynchronously so that a starting thread
                    // blocked in Wait does not deadlock with this worker.
                    Dispatcher.FromThread(startThread).BeginInvoke(new Action(delegate
                    {
                        StructureMap.ObjectFactory.GetInstance<IExceptionHandler>().HandleException(this, e);
                    }));
                }
            });

            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Thread = t;

        }

        /// <summary>
        /// Wait requires RunWorkerAsync to have been called first, because Thread is null until
        /// then.
        /// </summary>
        public void Wait()
        {
            Thread.Join();
        }

        public void ReportProgress(int percentage, object state) {
            OnProgressChanged(percentage, state);
        }
    }
}
