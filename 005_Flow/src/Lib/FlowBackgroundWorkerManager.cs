/*
 * Starts a FlowBackgroundWorker for a work handler and returns it already running. The shorter
 * overloads pass null for the completion handler and the argument, and completion errors are
 * rethrown as an exception.
 */
using System.ComponentModel;

namespace Flow.Lib
{
  using System;
  using AsyncWorker;

  public static class FlowBackgroundWorkerManager
	{
    public static FlowBackgroundWorker RunWorker(DoWorkEventHandler doWorkEventHandler)
    {
      return RunWorker(doWorkEventHandler, null);
    }

		public static FlowBackgroundWorker RunWorker(DoWorkEventHandler doWorkEventHandler,
			RunWorkerCompletedEventHandler runWorkerCompletedEventHandler)
		{
		  return RunWorker(doWorkEventHandler, runWorkerCompletedEventHandler, null);
		}

		public static FlowBackgroundWorker RunWorker(DoWorkEventHandler doWorkEventHandler,
			RunWorkerCompletedEventHandler runWorkerCompletedEventHandler, object runWorkerParamter)
		{
			var backgroundWorker = new FlowBackgroundWorker();
			backgroundWorker.DoWork += doWorkEventHandler.Invoke;
			if (runWorkerCompletedEventHandler != null)
				backgroundWorker.RunWorkerCompleted += runWorkerCompletedEventHandler.Invoke;
			// Subscribed after the caller's handler, so that handler sees the completion before
			// the error is rethrown here.
			backgroundWorker.RunWorkerCompleted += worker_RunWorkerCompleted;

			// A null argument selects the parameterless RunWorkerAsync, so null itself is never
			// passed through as the argument.
			if (runWorkerParamter != null)
				backgroundWorker.RunWorkerAsync(runWorkerParamter);
			else
				backgroundWorker.RunWorkerAsync();	

			return backgroundWorker;
		}

		private static void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				throw new Exception("Exception occurred in background worker.", e.Error);
			}
		}

	}
}
