/*
 * Holds the observable state of one progress notification and raises change notifications for
 * bound views. Each instance gets a fresh Guid Id in its constructor, which the container uses to
 * match entries and name their child controls. Setting ProgressBarValue also sets
 * ProgressBarVisibility. The derived StatusTextTopVisibility and SpinnerVisibility have no backing
 * fields, so they are announced whenever a value they read changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib;

namespace Flow.Controls.ProgressNotificationControl
{
    /// <summary>
    /// Data describing a single progress notification shown in the
    /// ProgressNotificationControlContainer.
    /// </summary>
    public class ProgressNotificationControlData : NotifyPropertyBase
    {
        private bool _isComplete = false;
        private bool _allowCancel = false;
        private bool _doneButtonOn = false;        
        private Guid _id;

        private Image _iconImage;

        private double _progressBarValue;
        /// <summary>
        /// Starts at the enum default, Visible. StatusTextTopVisibility therefore stays Collapsed
        /// until the bar is switched off through ProgressBarValue or ProgressBarVisibility.
        /// </summary>
        private Visibility _progressBarVisible;

        private Image _thumbImage;

        public ProgressNotificationControlContainer ControlContainer { get; set; }

        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }
            set
            {
                _isComplete = value;
                SendPropertyChanged("IsComplete");
            }
        }

        /// <summary>
        /// Set without a change notification, so bindings do not see changes to it.
        /// </summary>
        public bool IsCanceled { get; set; }

        public bool AllowCancel
        {
            get
            {
                return _allowCancel;
            }
            set
            {
                _allowCancel = value;
                SendPropertyChanged("AllowCancel");
            }
        }

        public bool DoneButtonOn
        {
            get
            {
                return _doneButtonOn;
            }
            set
            {
                _doneButtonOn = value;
                SendPropertyChanged("DoneButtonOn");
            }
        }

        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                SendPropertyChanged("Id");
            }
        }

        private string _statusTextTop = string.Empty;
        public string StatusTextTop
        {
            get
            {
                return _statusTextTop;
            }
            set
            {
                _statusTextTop = value;
                // StatusTextTopVisibility depends on this text, so its change is announced as
                // well.
                SendPropertyChanged("StatusTextTop");
                SendPropertyChanged("StatusTextTopVisibility");
            }
        }

        /// <summary>
        /// Shows the top text only when the text is non-empty and the progress bar is not Visible.
        /// An empty string or a showing bar collapses it.
        /// </summary>
        public Visibility StatusTextTopVisibility
        {
            get
            {
                if (!string.IsNullOrEmpty(StatusTextTop) && ProgressBarVisibility != Visibility.Visible)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        private string _statusTextBottom = string.Empty;
        public string StatusTextBottom
        {
            get
            {
                return _statusTextBottom;
            }
            set
            {
                _statusTextBottom = value;
                SendPropertyChanged("StatusTextBottom");
            }
        }

        public Image IconImage
        {
            get
            {
                return _iconImage;
            }
            set
            {
                _iconImage = value;
                SendPropertyChanged("IconImage");
            }
        }

        public double ProgressBarValue
        {
            get
            {
                return _progressBarValue;
            }
            set
            {
                // Any negative value collapses the bar and hides the spinner, and zero or more
                // shows both. For example, setting -1 collapses the bar, hides the spinner and
                // lets non-empty top text appear.
                _progressBarValue = value;

                SendPropertyChanged("ProgressBarValue");
                //maybe a little hokey, but since the value = -1 is a highly-coupled special meaning
                //just go ahead and update the progress bar visibility here
                ProgressBarVisibility = _progressBarValue < 0 ? Visibility.Collapsed : Visibility.Visible;
                // SpinnerVisibility is computed from this value, so it is announced after the bar
                // visibility update.
                SendPropertyChanged("SpinnerVisibility");
            }
        }

        public Visibility ProgressBarVisibility
        {
            get
            {
                return _progressBarVisible;
            }
            set
            {
                _progressBarVisible = value;
                // StatusTextTopVisibility reads this value, so setting it also announces that
                // derived property.
                SendPropertyChanged("StatusTextTopVisibility");
                SendPropertyChanged("ProgressBarVisibility");
            }
        }

        public Visibility SpinnerVisibility
        {
            get
            {
                // Negative values give Hidden rather than Collapsed, so the spinner keeps its
                // layout space while invisible.
                return ProgressBarValue >= 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Image ThumbsImage
        {
            get
            {
                return _thumbImage;
            }
            set
            {
                _thumbImage = value;
                SendPropertyChanged("ThumbsImage");
            }
        }

        public ProgressNotificationControlData()
        {
            // Each new instance gets a unique Id, which the container's comparer and child names
            // depend on.
            Id = Guid.NewGuid();
        }
    }
}
