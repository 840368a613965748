using System.Collections.Generic;

namespace Flow.Designer.Lib.Collections
{
    /// <summary>
    /// A history of states with a current position. Top is the state at that position; Undo and
    /// Redo move the position and say whether they could. Pushing a state drops every state that
    /// had been undone.
    /// </summary>
    public class UndoRedoStack<T> where T : class
    {
        private readonly List<T> _states = new List<T>();
        private int _position = -1;

        public T Top
        {
            get { return _position < 0 ? null : _states[_position]; }
        }

        public void Push(T state)
        {
            _states.RemoveRange(_position + 1, _states.Count - _position - 1);
            _states.Add(state);
            _position = _states.Count - 1;
        }

        public bool Undo()
        {
            if (_position <= 0) return false;
            _position--;
            return true;
        }

        public bool Redo()
        {
            if (_position >= _states.Count - 1) return false;
            _position++;
            return true;
        }
    }
}
