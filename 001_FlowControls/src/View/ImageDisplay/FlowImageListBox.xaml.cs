/*
 * Wraps an inner ListBox named lstImageListBox and shows it as a list of images that follows the
 * control's longer side. Each size change picks an orientation and decides which scroll bar may
 * appear, then stores both in dependency properties that the markup can bind to. Items, selection
 * and the selection-changed event pass straight through to the inner list box. A double click is
 * raised again as ImageDoubleClick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flow.Controls.View.ImageDisplay
{
    public partial class FlowImageListBox : UserControl
    {
        /// <summary>
        /// These are registered without metadata, so before the first size change they hold the
        /// type defaults: Horizontal for Orientation, Disabled for both scroll bars and null for
        /// ItemsSource.
        /// </summary>
        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(FlowImageListBox));
        public static DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(FlowImageListBox));
        public static DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(FlowImageListBox));
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(FlowImageListBox));


        /// <summary>
        /// Add and remove are forwarded to the inner list box, so subscribers get its
        /// SelectionChanged with the inner ListBox as sender.
        /// </summary>
        public event SelectionChangedEventHandler ListBoxSelectionChanged
        {
            add { lstImageListBox.SelectionChanged += value; }
            remove { lstImageListBox.SelectionChanged -= value; }
        }

        public Orientation Orientation
        {
            get => (System.Windows.Controls.Orientation) GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => (ScrollBarVisibility) GetValue(HorizontalScrollBarVisibilityProperty);
            set => SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        public ScrollBarVisibility VerticalScrollbarVisibility
        {
            get => (ScrollBarVisibility) GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable) GetValue(ItemsSourceProperty);
            set
            {
                SetValue(ItemsSourceProperty, value);
                // Only assignments made through this setter reach the inner list box. A binding or
                // a SetValue call on ItemsSourceProperty stores the value without running this
                // line.
                lstImageListBox.ItemsSource = ItemsSource;
            }
        }

        public IEnumerable<T> GetSelectedItems<T>()
        {
            // Cast is deferred, so the selection is read when the sequence is enumerated. An item
            // that is not a T throws InvalidCastException at that point.
            return lstImageListBox.SelectedItems.Cast<T>();
        }

        public int SelectedIndex
        {
            // This reads and writes the inner list box directly and is -1 when nothing is
            // selected.
            get => lstImageListBox.SelectedIndex;
            set => lstImageListBox.SelectedIndex = value;
        }

        /// <summary>
        /// The event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler ImageDoubleClick = delegate { };
        #region Constructor

        public FlowImageListBox()
        {
            InitializeComponent();
        }

        public void SelectAllItems()
        {
            lstImageListBox.SelectAll();
        }

        public void HideItem<T>(T item)
        {
            // ContainerFromItem gives null for an item that has no generated container, and the
            // call then does nothing. Collapsing only drops the item from layout: it stays in
            // ItemsSource and in any selection.
            if (lstImageListBox.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem listBoxItem)
            {
                listBoxItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Adjusts and binds the visibility of scrollable elements depending on the size of the area they can occupy
        /// currently.
        /// </summary>
        /// <param name="sender">Event owner</param>
        /// <param name="e">Triggered event arguments</param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only a strictly wider area goes horizontal. For example, 800 by 600 gives Horizontal
            // with a horizontal scroll bar as needed, while 500 by 500 or 300 by 600 gives
            // Vertical.
            if (e.NewSize.Width > e.NewSize.Height)
            {
                Orientation = Orientation.Horizontal;
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                VerticalScrollbarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                Orientation = Orientation.Vertical;
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                VerticalScrollbarVisibility = ScrollBarVisibility.Auto;
            }
        }
        #endregion

        #region ListBox Events

        /// <summary>
        /// This event handler disables automatic scrolling on right click.
        /// </summary>
        /// <param name="sender">The event owner</param>
        /// <param name="e">Mouse button event arguments</param>
        private void lstImageListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling press as handled keeps it from reaching the list box and its
            // items.
            e.Handled = true;
        }

        /// <summary>
        /// Raises ImageDoubleClick for double mouse clicks on the ListBox/ListBoxItem level.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstImageListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ImageDoubleClick(this, new EventArgs());
        }

        #endregion END LISTBOX EVENTS
    }
}
