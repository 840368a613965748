using System.Collections.Generic;

namespace Flow.GreenScreen.Managers.Data
{
    /// <summary>
    /// A history of states: Push records a new one (dropping any that were undone), Undo and Redo
    /// step through them and return the state stepped to.
    /// </summary>
    public class UndoRedoManager<T> : GenericManager
    {
        List<T> _states = new List<T>();
        int _position = -1;

        /// <summary>
        /// Starts a new history whose only state is initial.
        /// </summary>
        public void Reset(T initial)
        {
            _states.Clear();
            _states.Add(initial);
            _position = 0;
        }

        public void Push(T state)
        {
            if (_position < _states.Count - 1)
                _states.RemoveRange(_position + 1, _states.Count - _position - 1);
            _states.Add(state);
            _position = _states.Count - 1;
        }

        public bool CanUndo
        {
            get { return _position > 0; }
        }

        public bool CanRedo
        {
            get { return _position < _states.Count - 1; }
        }

        public T Current
        {
            get { return _position < 0 ? default(T) : _states[_position]; }
        }

        /// <summary>
        /// At the first state, stays there.
        /// </summary>
        public T Undo()
        {
            if (CanUndo)
                _position--;
            return Current;
        }

        public T Redo()
        {
            if (CanRedo)
                _position++;
            return Current;
        }
    }
}
