/*
 * Stacks progress notification panels vertically in a grid and lets the user drag the stack up and
 * down. A list of data objects mirrors the grid's children. A new notification is added to the
 * list, and its child is registered under a name built from the data's Id. Updates and removals
 * find the child again by that name. A child's Completed event leads to removal, which re-stacks
 * the remaining children and collapses the container once the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flow.Lib.Helpers;

namespace Flow.Controls.ProgressNotificationControl
{
    /// <summary>
    /// Interaction logic for ProgressNotificationControlContainer.xaml
    /// </summary>
    public partial class ProgressNotificationControlContainer : UserControl
    {
        /// <summary>
        /// Holds the data for each child currently in the grid, in insertion order. Its Count
        /// decides the vertical placement of a newly added child.
        /// </summary>
        private List<ProgressNotificationControlData> _notificationCollection;

        /// <summary>
        /// Sits inside the RenderTransform group built in the constructor, so changing its Y moves
        /// the whole container without a new layout pass.
        /// </summary>
        private TranslateTransform _translate = new TranslateTransform();

        private double _top;
        private double _left;

        private double _topOffset;
        private double _leftOffset;
        private const double _separation = 4;

        /// <summary>
        /// Prefix for child names registered in the grid's name scope. The Id's "N" format gives 32
        /// hex digits without hyphens, so the combined name starts with a letter and holds only
        /// letters, digits and underscores.
        /// </summary>
        private const string _childNamePrefix = "pnc_child_";
        private bool _isMouseDown = false;


        public ProgressNotificationControlContainer()
        {
            InitializeComponent();

            _notificationCollection = new List<ProgressNotificationControlData>();

            TransformGroup group = new TransformGroup();
            group.Children.Add(_translate);
            RenderTransform = group;
        }

        ~ProgressNotificationControlContainer()
        {
            _notificationCollection = null;

            _translate = null;
        }

        public Visibility ContainerVisibility
        {
            get
            {
                return Visibility;
            }
            set
            {
                Visibility = value;
            }
        }

        /// <summary>
        /// Adds a child for pnInfo. If an entry with the same Id is already listed, as matched by
        /// ProgressNotificationInfoComparer, it goes to UpdateNotification instead. This Id check
        /// also keeps RegisterName from being called twice with the same name, which would throw.
        /// </summary>
        public void CreateNotification(ProgressNotificationControlData pnInfo)
        {
            ProgressNotificationControlChild child = null;

            try
            {
                if (_notificationCollection.Contains(pnInfo, new ProgressNotificationInfoComparer()))
                {
                    UpdateNotification(pnInfo);

                    return;
                }

                child = new ProgressNotificationControlChild(pnInfo);
                child.Name = _childNamePrefix + pnInfo.Id.ToString("N");

                gridMain.RegisterName(_childNamePrefix + pnInfo.Id.ToString("N"), child);
                // The data is listed before addChildInGrid runs, so Count already includes this
                // child when its offset is computed.
                _notificationCollection.Add(pnInfo);

                child.Completed += new EventHandler<EventArgs<ProgressNotificationControlData>>(child_Completed);

                addChildInGrid(child);
            }
            finally
            {
                child = null;
            }
        }

        void child_Completed(object sender, EventArgs<ProgressNotificationControlData> e)
        {
            RemoveNotification(e.Data);
        }

        /// <summary>
        /// Replaces the listed entry and refreshes the matching child. The lookup here uses the
        /// data type's default equality, not the Id comparer. When nothing matches, nothing
        /// happens.
        /// </summary>
        public void UpdateNotification(ProgressNotificationControlData pnInfo)
        {
            if (_notificationCollection.Contains(pnInfo))
            {
                _notificationCollection[_notificationCollection.IndexOf(pnInfo)] = pnInfo;
                updateChildInGrid(pnInfo);
            }
        }

        /// <summary>
        /// Removes the entry and its child, matching by default equality. An entry that cannot be
        /// found is ignored.
        /// </summary>
        public void RemoveNotification(ProgressNotificationControlData pnInfo)
        {
            if (_notificationCollection.Contains(pnInfo))
            {
                _notificationCollection.Remove(pnInfo);
                removeChildFromGrid(pnInfo);
            }
        }

        /// <summary>
        /// The list is cleared before the grid, so removeAllChildrenFromGrid sees it empty and
        /// collapses the container.
        /// </summary>
        public void RemoveAllNotifications()
        {
            _notificationCollection.Clear();
            removeAllChildrenFromGrid();
        }

        private void addChildInGrid(ProgressNotificationControlChild child)
        {
            child.VerticalAlignment = VerticalAlignment.Top;
            child.HorizontalAlignment = HorizontalAlignment.Left;

            this.HorizontalContentAlignment = HorizontalAlignment.Left;
            this.VerticalContentAlignment = VerticalAlignment.Top;

            // Places the child below all earlier ones. With a child Height of 50, the third
            // notification gets (3 - 1) * (50 + 4) = 108, and the 4-unit margin puts its top at
            // 112.
            double offsetTop = ((_notificationCollection.Count - 1) * (child.Height + _separation));

            child.Margin = new Thickness(_separation, offsetTop + _separation, 0, _separation);
            // The first child fits inside the starting height. From the second child on, the
            // container and the grid each grow by one child height plus separation, so each later
            // 50-high child adds 54.
            Height += _notificationCollection.Count <= 1 ? 0 : child.Height + _separation;
            gridMain.Height += _notificationCollection.Count <= 1 ? 0 : child.Height + _separation;

            gridMain.Children.Add(child);
            gridMain.UpdateLayout();
            UpdateLayout();
        }

        private void updateChildInGrid(ProgressNotificationControlData pnInfo)
        {
            try
            {
                ProgressNotificationControlChild child = (ProgressNotificationControlChild)gridMain.FindName(_childNamePrefix + pnInfo.Id.ToString("N"));
                child.UpdatePnInfo(pnInfo);
            }
            finally
            {

            }
        }

        private void removeChildFromGrid(ProgressNotificationControlData pnInfo)
        {
            ProgressNotificationControlChild child = null;

            try
            {
                child = (ProgressNotificationControlChild)gridMain.FindName(_childNamePrefix + pnInfo.Id.ToString("N"));

                gridMain.Children.Remove(child);
                gridMain.UnregisterName(_childNamePrefix + pnInfo.Id.ToString("N"));

                // Heights drop back to their minimums. The loop then re-stacks every remaining
                // child from the top and grows the heights again, closing the gap left by the
                // removed child.
                Height = MinHeight;
                gridMain.Height = gridMain.MinHeight;

                for (int i = 0; i < gridMain.Children.Count; i++)
                {
                    child = (ProgressNotificationControlChild)gridMain.Children[i];
                    // Uses the same spacing rule as addChildInGrid, keyed by position i. The child
                    // at index 1 with Height 50 gets offset 54 and top margin 58, and it adds 54
                    // to both heights. The cast above expects every grid child to be a
                    // ProgressNotificationControlChild.
                    double offsetTop = (i * (child.Height + _separation));

                    child.Margin = new Thickness(_separation, offsetTop + _separation, 0, _separation);
                    Height += i < 1 ? 0 : child.Height + _separation;
                    gridMain.Height += i < 1 ? 0 : child.Height + _separation;
                }

                gridMain.UpdateLayout();
                UpdateLayout();
            }
            finally
            {
                child = null;
            }

            // Collapses the container once the last notification is gone. CreateNotification does
            // not change Visibility.
            if (_notificationCollection.Count == 0)
                this.Visibility = Visibility.Collapsed;
        }

        private void removeAllChildrenFromGrid()
        {
            gridMain.Children.Clear();

            Height = MinHeight;
            gridMain.Height = gridMain.MinHeight;

            gridMain.UpdateLayout();
            UpdateLayout();

            if (_notificationCollection.Count == 0)
                this.Visibility = Visibility.Collapsed;
        }

        /*---------------------------------------------------------------------
         * While the mouse button is held down, moving the mouse over the
         * container shifts the TranslateTransform vertically.
         *-------------------------------------------------------------------*/
        protected void OnMouseMove(
            object sender,
            MouseEventArgs e)
        {
            // GetPosition is measured relative to this control, which the transform itself moves.
            // After each update the pointer sits near the recorded offset again, so the difference
            // is only the movement since the last event. For example, pressing at Y = 10 and
            // moving down 5 gives Y = 15. Then _top grows by 5 and the control shifts 5, leaving
            // the pointer at Y = 10 again.
            if (_isMouseDown)
            {
                _left = _left + e.GetPosition(this).X - _leftOffset;
                _top = _top + e.GetPosition(this).Y - _topOffset;

                _translate.Y = _top;
            }
        }


        /*---------------------------------------------------------------------
         * When the mouse button is pressed the pointer offset within the
         * container is recorded and dragging begins.
         *-------------------------------------------------------------------*/
        protected void OnMouseDown(
            object sender,
            MouseButtonEventArgs e)
        {
            _leftOffset = e.GetPosition(this).X;
            _topOffset = e.GetPosition(this).Y;

            _isMouseDown = true;
        }


        /*---------------------------------------------------------------------
         * The mouse is released and dragging stops.
         *-------------------------------------------------------------------*/
        protected void OnMouseUp(
            object sender,
            MouseButtonEventArgs e)
        {
            _isMouseDown = false;
        }

        /// <summary>
        /// Hides the container but leaves the notification list and its children in place.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            ContainerVisibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Treats two data objects as the same notification when their Ids match, and derives the hash
    /// code from the Id to stay consistent with that. Two nulls are equal, and a null never equals
    /// a non-null.
    /// </summary>
    internal class ProgressNotificationInfoComparer : IEqualityComparer<ProgressNotificationControlData>
    {
        public bool Equals(ProgressNotificationControlData x, ProgressNotificationControlData y)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;

            //Check whether the Ids are equal.
            return x.Id == y.Id;
        }

        public int GetHashCode(ProgressNotificationControlData obj)
        {
            //Check whether the object is null
            if (Object.ReferenceEquals(obj, null)) return 0;

            //Calculate the hash code for the object.
            return obj.Id.GetHashCode();
        }
    }
}
