using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flow.Controls.View.DataDisplay
{
    /// <summary>
    /// A list whose selected item can be dragged onto another list. The item travels as the data of
    /// the UnicodeText format, which is where the drop handlers of the template and project panels
    /// look for it.
    /// </summary>
    public class DragSourceListBox : ListBox
    {
        private Point? _dragStart;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(this);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _dragStart = null;
            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// A drag starts once the pressed mouse has moved past the system drag distance.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed || SelectedItem == null)
                return;

            Vector moved = _dragStart.Value - e.GetPosition(this);
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            _dragStart = null;
            DragDrop.DoDragDrop(this, new DataObject(DataFormats.UnicodeText, SelectedItem), DragDropEffects.Copy | DragDropEffects.Move);
        }
    }
}
