/*
 * Wraps the group photo list and turns clicks into events that carry the GroupImage concerned. The
 * control changes no data itself and leaves every action to its subscribers. Row buttons find
 * their image through their CommandParameter, while clicks on the list itself use the list's
 * selection.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.View.Capture
{
    /// <summary>
    /// The project's group photos, each with its buttons: assign to the current subject or group,
    /// assign to every subject in the filter, remove back to the hot folder.
    /// </summary>
    public partial class GroupPhotoListBox : UserControl
    {
        /// <summary>
        /// Lets ItemsSource be set through a binding, with the value held in the dependency
        /// property system rather than in a field.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(GroupPhotoListBox));

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscriber never calls
        /// through null.
        /// </summary>
        public event EventHandler<EventArgs<GroupImage>> UpdateMainImage = delegate { };
        public event EventHandler<EventArgs<GroupImage>> AssignGroupImage = delegate { };
        public event EventHandler<EventArgs<GroupImage>> AssignAllGroupImage = delegate { };
        public event EventHandler<EventArgs<GroupImage>> RemoveGroupImage = delegate { };
        /// <summary>
        /// Raised after a group photo's description was edited, so the project saves it.
        /// </summary>
        public event EventHandler SaveProjectDataContextInvoked = delegate { };

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public GroupImage SelectedItem
        {
            get { return lstGroupPhotos.SelectedItem as GroupImage; }
        }

        public GroupPhotoListBox()
        {
            InitializeComponent();
        }

        private void lstGroupPhotos_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Raised even when nothing is selected, in which case the image is null, so
            // subscribers must allow for that.
            UpdateMainImage(this, new EventArgs<GroupImage>(SelectedItem));
        }

        private void lstGroupPhotos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click that leaves no selection assigns nothing.
            if (SelectedItem != null)
                AssignGroupImage(this, new EventArgs<GroupImage>(SelectedItem));
        }

        private void AssignButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the row's own image rather than the selection, so a button acts on its row even
            // when that row is not selected.
            AssignGroupImage(this, new EventArgs<GroupImage>(ItemOf(sender)));
        }

        private void AssignAllButton_Click(object sender, RoutedEventArgs e)
        {
            AssignAllGroupImage(this, new EventArgs<GroupImage>(ItemOf(sender)));
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveGroupImage(this, new EventArgs<GroupImage>(ItemOf(sender)));
        }

        private void GroupImageDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            SaveProjectDataContextInvoked(this, EventArgs.Empty);
        }

        private static GroupImage ItemOf(object button)
        {
            // Gives null when CommandParameter is not a GroupImage, and the cast throws if the
            // sender is not a Button.
            return ((Button)button).CommandParameter as GroupImage;
        }
    }
}
