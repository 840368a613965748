using System.Collections.Generic;
using System.ComponentModel;

namespace Flow.Designer.Model
{
    /// <summary>
    /// Raises PropertyChanged unless the property's name, or "*" for every name, is suspended.
    /// Names raised while suspended are held back; resuming either raises them or drops them.
    /// </summary>
    public class SuspendableNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly HashSet<string> _suspended = new HashSet<string>();
        private readonly List<string> _heldBack = new List<string>();

        public bool IsNotifyingSuspended(string propname)
        {
            return _suspended.Contains("*") || _suspended.Contains(propname);
        }

        public virtual void SuspendPropertyNotifying(string propname)
        {
            _suspended.Add(propname);
        }

        /// <summary>
        /// Resumes without raising what was held back.
        /// </summary>
        public void ResumePropertyNotifying(string propname)
        {
            ResumePropertyNotifying(propname, false);
        }

        /// <summary>
        /// With throwEvent, "*" raises every name held back since the suspend, and any other name
        /// raises that one name once.
        /// </summary>
        public virtual void ResumePropertyNotifying(string propname, bool throwEvent)
        {
            _suspended.Remove(propname);

            string[] toRaise;
            if (propname == "*")
            {
                toRaise = _heldBack.ToArray();
                _heldBack.Clear();
            }
            else
            {
                _heldBack.RemoveAll(n => n == propname);
                toRaise = new[] { propname };
            }

            if (!throwEvent) return;
            foreach (var name in toRaise)
                OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string propname)
        {
            if (IsNotifyingSuspended(propname))
            {
                if (!_heldBack.Contains(propname)) _heldBack.Add(propname);
                return;
            }
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }
    }
}
