using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Lib;
using Flow.Lib.Helpers;

namespace Flow.Controls.View.ImageDisplay
{
    /// <summary>
    /// The images waiting in the hot folder. The host decides what assigning, grouping and deleting
    /// do; this list only shows the images and reports the clicks.
    /// </summary>
    public partial class FlowImageListBoxHotFolderTemp : UserControl
    {
        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(FlowImageListBoxHotFolderTemp));
        public static DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(FlowImageListBoxHotFolderTemp));
        public static DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(FlowImageListBoxHotFolderTemp));
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(FlowImageListBoxHotFolderTemp));

        /// <summary>
        /// Handlers attach to the inner list box, so their sender is that ListBox.
        /// </summary>
        public event SelectionChangedEventHandler ListBoxSelectionChanged
        {
            add { lstImageListBox.SelectionChanged += value; }
            remove { lstImageListBox.SelectionChanged -= value; }
        }

        /// <summary>
        /// The event carries no image; handlers read the selection.
        /// </summary>
        public event EventHandler ImageDoubleClick = delegate { };

        /// <summary>
        /// Raised with the clicked Delete button as sender; its DataContext and CommandParameter are
        /// the image of its row.
        /// </summary>
        public event EventHandler DeleteImageClick = delegate { };

        /// <summary>
        /// Raised with the clicked Group button as sender; handlers read the selection.
        /// </summary>
        public event EventHandler GroupImageClick = delegate { };

        /// <summary>
        /// Raised with the clicked image, or null when the click selected nothing.
        /// </summary>
        public event EventHandler<EventArgs<FlowImage>> UpdateMainImage = delegate { };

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
                lstImageListBox.ItemsSource = ItemsSource;
            }
        }

        public int SelectedIndex
        {
            get => lstImageListBox.SelectedIndex;
            set => lstImageListBox.SelectedIndex = value;
        }

        public FlowImageListBoxHotFolderTemp()
        {
            InitializeComponent();
        }

        public void SelectAllItems()
        {
            lstImageListBox.SelectAll();
        }

        /// <summary>
        /// Deferred: the selection is read when the result is enumerated.
        /// </summary>
        public IEnumerable<T> GetSelectedItems<T>()
        {
            return lstImageListBox.SelectedItems.Cast<T>();
        }

        /// <summary>
        /// Items stack along the longer side and only that axis scrolls.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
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

        /// <summary>
        /// Keeps a right click from moving the selection.
        /// </summary>
        private void lstImageListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void lstImageListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ImageDoubleClick(this, new EventArgs());
        }

        private void lstImageListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMainImage(this, new EventArgs<FlowImage>(lstImageListBox.SelectedItem as FlowImage));
        }

        private void DeleteImageButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteImageClick(sender, e);
        }

        private void GroupImageButton_Click(object sender, RoutedEventArgs e)
        {
            GroupImageClick(sender, e);
        }
    }
}
