using System;
using System.Collections.Generic;

namespace Flow.Lib.UnitOfWork
{
    /// <summary>
    /// Units of work (each an action and its parameter) run in the order submitted, and the
    /// actions to run once all of them have.
    /// </summary>
    public class UnitOfWorkBatch
    {
        private readonly List<KeyValuePair<Action<object>, object>> _works = new List<KeyValuePair<Action<object>, object>>();
        private readonly List<Action> _whenFinished = new List<Action>();

        public void SubmitWork(Action<object> work, object parameter)
        {
            _works.Add(new KeyValuePair<Action<object>, object>(work, parameter));
        }

        public void WhenFinished(Action finished)
        {
            _whenFinished.Add(finished);
        }

        internal IEnumerable<KeyValuePair<Action<object>, object>> Works
        {
            get { return _works; }
        }

        internal IEnumerable<Action> FinishedActions
        {
            get { return _whenFinished; }
        }
    }
}
