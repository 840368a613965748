using System;
using StructureMap;

namespace Flow.Lib
{
    /// <summary>
    /// The state of one progress notice (title, message, percentage, done) and the calls that
    /// hand it to whatever shows it (NotificationProgress). Counted work sets Index, Count and a
    /// step size; each Step (or ++) moves Index on, recomputes Progress as a percentage and, when a
    /// message format is set, the message ("Importing {0} of {1}" with Index and Count).
    /// A Progress of -1 means no percentage (the display shows no bar, or a failure).
    /// </summary>
    public class NotificationProgressInfo
    {
        private int _stepSize = 1;
        private string _messageFormat;

        public NotificationProgressInfo(string title, string message)
            : this(title, message, -1)
        {
        }

        public NotificationProgressInfo(string title, string message, int progress)
        {
            Title = title;
            Message = message;
            Progress = progress;
        }

        public NotificationProgressInfo(string title, string message, int index, int count, int stepSize)
            : this(title, message, 0)
        {
            SetCount(index, count, stepSize);
        }

        public NotificationProgressInfo(string title, int index, int count, int stepSize, string messageFormat)
            : this(title, null, 0)
        {
            _messageFormat = messageFormat;
            SetCount(index, count, stepSize);
        }

        public string Title { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Percent done, 0 to 100; -1 for none.
        /// </summary>
        public int Progress { get; set; }

        public int Index { get; set; }
        public int Count { get; set; }

        public bool AllowCancel { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsComplete { get; set; }
        public bool DoneButtonOn { get; set; }

        /// <summary>
        /// Shows the notice; Display resolves the program's one (IShowsNotificationProgress) when
        /// none was set.
        /// </summary>
        public IShowsNotificationProgress NotificationProgress { get; set; }

        #region Showing

        public void Display()
        {
            Display(true);
        }

        /// <summary>
        /// Shows the notice when show is true.
        /// </summary>
        public void Display(bool show)
        {
            if (!show)
                return;
            if (NotificationProgress == null)
                NotificationProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            NotificationProgress.ShowNotification(this);
        }

        /// <summary>
        /// Passes the current state on to the display, if there is one.
        /// </summary>
        public void Update()
        {
            if (NotificationProgress != null)
                NotificationProgress.UpdateNotification(this);
        }

        public void Update(string message)
        {
            Message = message;
            Update();
        }

        /// <summary>
        /// Starts counted work: the message becomes messageFormat with the index and count put in
        /// when formatMessage is true, else messageFormat as it is.
        /// </summary>
        public void Update(string messageFormat, int index, int count, int stepSize, bool formatMessage)
        {
            _messageFormat = formatMessage ? messageFormat : null;
            if (!formatMessage)
                Message = messageFormat;
            SetCount(index, count, stepSize);
            Update();
        }

        /// <summary>
        /// One step of counted work done.
        /// </summary>
        public void Step()
        {
            SetCount(Index + _stepSize, Count, _stepSize);
            Update();
        }

        public static NotificationProgressInfo operator ++(NotificationProgressInfo info)
        {
            info.Step();
            return info;
        }

        public void Complete(string message)
        {
            Message = message;
            Progress = 100;
            IsComplete = true;
            Update();
        }

        public void ShowDoneButton()
        {
            DoneButtonOn = true;
            Update();
        }

        /// <summary>
        /// Called by the display when the user cancels; the work reads IsCanceled.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
        }

        /// <summary>
        /// Lets go of the display once the work is over (after Complete).
        /// </summary>
        public void Dispose()
        {
            NotificationProgress = null;
        }

        /// <summary>
        /// A short notice that is done as soon as it shows, e.g. "Project Saved".
        /// </summary>
        public static void QuickStatus(string title, string message)
        {
            NotificationProgressInfo info = new NotificationProgressInfo(title, message);
            info.Display();
            info.Complete(message);
        }

        #endregion

        private void SetCount(int index, int count, int stepSize)
        {
            Index = index;
            Count = count;
            _stepSize = stepSize;
            if (count > 0)
                Progress = (int)Math.Min(100L, Math.Max(0L, (long)index * 100 / count));
            if (_messageFormat != null)
                Message = String.Format(_messageFormat, index, count);
        }
    }
}
