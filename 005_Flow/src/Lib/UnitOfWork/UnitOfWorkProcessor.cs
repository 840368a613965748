/*
 * Queues batches submitted from any thread and runs them on one worker thread. The worker is
 * started when a batch arrives and ends when the queue is empty. The _batches lock guards both the
 * queue and _thread, so a batch is never left queued with no worker to run it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace Flow.Lib.UnitOfWork
{
    /// <summary>
    /// Runs submitted batches on one background STA thread (the work renders WPF layouts), in
    /// the order they come. A unit of work that fails is logged and the batch goes on.
    /// </summary>
    public class UnitOfWorkProcessor : IUnitOfWorkProcessor
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Queue<UnitOfWorkBatch> _batches = new Queue<UnitOfWorkBatch>();
        private Thread _thread;

        public void SubmitBatch(UnitOfWorkBatch batch)
        {
            lock (_batches)
            {
                _batches.Enqueue(batch);
                // A running worker will still reach this batch, because it checks the queue under
                // this same lock before it exits.
                if (_thread != null)
                    return;
                _thread = new Thread(ProcessBatches) { IsBackground = true, Name = "UnitOfWorkProcessor" };
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
            }
        }

        private void ProcessBatches()
        {
            while (true)
            {
                UnitOfWorkBatch batch;
                lock (_batches)
                {
                    if (_batches.Count == 0)
                    {
                        // Clearing _thread while the lock is held lets the next SubmitBatch start
                        // a new worker, so no batch enqueued after this point is missed.
                        _thread = null;
                        return;
                    }
                    batch = _batches.Dequeue();
                }
                // Works run outside the lock, so SubmitBatch calls, including ones made from
                // inside a work, do not wait for the batch to finish.
                foreach (KeyValuePair<Action<object>, object> work in batch.Works)
                {
                    try
                    {
                        work.Key(work.Value);
                    }
                    catch (Exception e)
                    {
                        logger.ErrorException("A unit of work failed.", e);
                    }
                }
                // Finished actions run on this worker thread after every work in the batch has
                // run, whether or not it failed.
                foreach (Action finished in batch.FinishedActions)
                    finished();
            }
        }
    }
}
