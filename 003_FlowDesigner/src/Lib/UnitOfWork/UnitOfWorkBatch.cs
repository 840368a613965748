using System;
using System.Collections.Generic;

namespace Flow.Lib.UnitOfWork
{
    /// <summary>
    /// Units of work, each an action with its own argument, run in the order submitted, followed
    /// by the actions to run when all are done.
    /// </summary>
    public class UnitOfWorkBatch
    {
        private readonly List<KeyValuePair<Action<object>, object>> _units = new List<KeyValuePair<Action<object>, object>>();
        private readonly List<Action> _whenFinished = new List<Action>();

        public void SubmitWork(Action<object> work, object argument)
        {
            _units.Add(new KeyValuePair<Action<object>, object>(work, argument));
        }

        public void WhenFinished(Action action)
        {
            _whenFinished.Add(action);
        }

        /// <summary>
        /// Runs every unit, then the finishing actions. A unit that throws stops the batch and the
        /// finishing actions are not run.
        /// </summary>
        public void Run()
        {
            foreach (var unit in _units)
                unit.Key(unit.Value);
            foreach (var action in _whenFinished)
                action();
        }
    }
}
