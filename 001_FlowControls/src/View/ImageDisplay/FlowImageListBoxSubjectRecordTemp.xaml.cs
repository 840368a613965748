/*
 * Code-behind for a user control that wraps the list box lstImageListBox, whose items are
 * SubjectImage records. Outside code drives the inner list box through forwarded members:
 * ItemsSource, selection, and the SelectionChanged event. Clicks on per-item buttons become events
 * that carry the clicked SubjectImage, so the host does the actual work. Some handlers change the
 * image directly and save it through the subject's FlowProjectDataContext. Dragging one item image
 * onto another reorders the subject's ImageList, renumbers SortOrder, saves, refreshes, and raises
 * UpdateMainImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.ImageDisplay
{
    /// <summary>
    /// Interaction logic for FlowImageListBoxSubjectRecordTemp.xaml
    /// </summary>
    public partial class FlowImageListBoxSubjectRecordTemp
    {
        #region Events

        /// <summary>
        /// Handlers are attached straight to the inner list box's SelectionChanged, so the sender
        /// they receive is lstImageListBox, not this control.
        /// </summary>
        public event SelectionChangedEventHandler ListBoxSelectionChanged
        {
            add { this.lstImageListBox.SelectionChanged += value; }
            remove { this.lstImageListBox.SelectionChanged -= value; }
        }

        #endregion

        #region Dependency Properties
        /// <summary>
        /// Registered without metadata, so the value starts as the enum's default until
        /// UserControl_SizeChanged first assigns it.
        /// </summary>
        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(FlowImageListBoxSubjectRecordTemp));
        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(FlowImageListBoxSubjectRecordTemp));
        public System.Windows.Controls.ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (System.Windows.Controls.ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        public static DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(FlowImageListBoxSubjectRecordTemp));
        public System.Windows.Controls.ScrollBarVisibility VerticalScrollbarVisibility
        {
            get { return (System.Windows.Controls.ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        /// <summary>
        /// Holds the bound items; the CLR setter below also copies the value into the inner list
        /// box.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(FlowImageListBoxSubjectRecordTemp));
        public System.Collections.IEnumerable ItemsSource
        {
            get
            {
                return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                // WPF bindings and styles call SetValue directly and skip this setter, so only
                // code that assigns the CLR property pushes the items to lstImageListBox.
                SetValue(ItemsSourceProperty, value);
                this.lstImageListBox.ItemsSource = ItemsSource;
            }
        }

        /// <summary>
        /// Starts as Visible, so the unassign button shows unless the host turns it off.
        /// </summary>
        public static DependencyProperty UnAssignButtonVisibilityProperty = DependencyProperty.Register("UnAssignButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxSubjectRecordTemp), new PropertyMetadata(Visibility.Visible));
        public Visibility UnAssignButtonVisibility
        {
            get { return (Visibility)GetValue(UnAssignButtonVisibilityProperty); }
            set { SetValue(UnAssignButtonVisibilityProperty, value); }
        }

        public static DependencyProperty FlagAsButtonVisibilityProperty = DependencyProperty.Register("FlagAsButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxSubjectRecordTemp), new PropertyMetadata(Visibility.Visible));
        public Visibility FlagAsButtonVisibility
        {
            get { return (Visibility)GetValue(FlagAsButtonVisibilityProperty); }
            set { SetValue(FlagAsButtonVisibilityProperty, value); }
        }



        /// <summary>
        /// Cast is deferred: items are read, and cast to T, only when the result is enumerated, so
        /// the current selection at that time is used. An item that is not a T throws
        /// InvalidCastException during enumeration.
        /// </summary>
        public IEnumerable<T> GetSelectedItems<T>()
        {
            return this.lstImageListBox.SelectedItems.Cast<T>();
        }

        public int SelectedIndex
        {
            get { return lstImageListBox.SelectedIndex; }
            set { this.lstImageListBox.SelectedIndex = value; }
        }

        /// <summary>
        /// Each event starts with an empty delegate, so the handlers below can raise it with no
        /// null check even when nobody has subscribed.
        /// </summary>
        public event EventHandler ImageDoubleClick = delegate { };
        public event EventHandler<EventArgs<SubjectImage> > ToggleGreenscreenInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> ToggleFlagImageInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> ToggleRemoteImageServiceInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> UpdateMainImage = delegate { };

        #endregion
        
        public FlowImageListBoxSubjectRecordTemp()
        {
            InitializeComponent();
        }

        public void SelectAllItems()
        {
            this.lstImageListBox.SelectAll();
        }

        /// <summary>
        /// ContainerFromItem gives null when no ListBoxItem exists for the item, for example one
        /// not in the list; nothing is hidden then. Hidden keeps the item's layout slot, so the
        /// other items do not shift.
        /// </summary>
        public void HideItem<T>(T item)
        {
            var lbi =
       (this.lstImageListBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem);
            if (lbi != null)
            {
                lbi.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Lays the list out along the control's longer side and scrolls only that way. Example:
        /// 300 wide by 100 high gives Horizontal with horizontal scrolling; 100 by 100 counts as
        /// not wider and gives Vertical.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width>e.NewSize.Height)
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal;
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                VerticalScrollbarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                Orientation = System.Windows.Controls.Orientation.Vertical;
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                VerticalScrollbarVisibility = ScrollBarVisibility.Auto;
            }
        }

        private void lstImageListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling press handled keeps the right button from reaching the list
            // box and its items.
            e.Handled = true;
        }

        private void lstImageListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Selects the button's image first, so a listener reading SelectedIndex or
        /// GetSelectedItems sees it, then raises ImageDoubleClick. The event is raised even when
        /// the button or its parameter is missing.
        /// </summary>
        private void UnassignImageButton_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the element that actually raised Click; its CommandParameter is
            // expected to hold the row's SubjectImage.
            Button button = e.OriginalSource as Button;
            if (button != null)
            {
                SubjectImage image = button.CommandParameter as SubjectImage;
                if (image != null)
                {
                    this.lstImageListBox.SelectedItem = image;
                }
            }
            this.ImageDoubleClick(this, new EventArgs());
        }

        /// <summary>
        /// Raises ToggleGreenscreenInvoked only when the clicked element is a Button whose
        /// CommandParameter is a SubjectImage; otherwise the click is ignored.
        /// </summary>
        private void IsGreenscreenButton_Click(object sender, RoutedEventArgs e)
        {

            Button button = e.OriginalSource as Button;
            if (button != null)
            {
                SubjectImage image = button.CommandParameter as SubjectImage;
                if (image != null)
                {
                     this.ToggleGreenscreenInvoked(this, new EventArgs<SubjectImage>(image));
                }
            }
        }

        /// <summary>
        /// Opens the button's own context menu on a left click and places it to the button's right.
        /// The button is expected to have a ContextMenu.
        /// </summary>
        private void OpenContextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            button.ContextMenu.IsOpen = true;
        }

        private void lstImageListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes the list box's current SelectedItem. This is null when nothing is selected or
            // the selected item is not a SubjectImage.
            this.UpdateMainImage(this, new EventArgs<SubjectImage>((e.Source as ListBox).SelectedItem as SubjectImage));
        }

        private void _this_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.ImageDoubleClick(this, new EventArgs());
        }


        #region Events
        /// <summary>
        /// Same pattern as the green screen button: a SubjectImage CommandParameter raises
        /// ToggleFlagImageInvoked.
        /// </summary>
        private void IsFlagged_Click(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            if (button != null)
            {
                SubjectImage image = button.CommandParameter as SubjectImage;
                if (image != null)
                {
                    ToggleFlagImageInvoked(this, new EventArgs<SubjectImage>(image));
                }
            }
            
        }

        private void IsRemoteImageService_Click(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            if (button != null)
            {
                SubjectImage image = button.CommandParameter as SubjectImage;
                if (image != null)
                {
                    ToggleRemoteImageServiceInvoked(this, new EventArgs<SubjectImage>(image));
                }
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            
        }




        /// <summary>
        /// Calls RefreshFlags on the SubjectImage bound to the menu. The same call runs on
        /// LostFocus, so the image is refreshed however the menu is left.
        /// </summary>
        private void ContextMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            var imagedata = (sender as ContextMenu).DataContext as SubjectImage;
            imagedata.RefreshFlags();
        }

        private void ContextMenu_LostFocus(object sender, RoutedEventArgs e)
        {
            var imagedata = (sender as ContextMenu).DataContext as SubjectImage;
            imagedata.RefreshFlags();
        }
        #endregion

        private void Image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Matches only when Control is the sole modifier; Ctrl+Shift does not count. Explorer
            // gets an argument of the form /select, "<full-res path>", with the path quoted so
            // spaces survive, and opens the folder with that file highlighted.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
            {
                var data = ((sender as System.Windows.Controls.Image).DataContext as SubjectImage);
                string argument = "/select, \"" + data.ImagePathFullRes + "\"";
                System.Diagnostics.Process.Start("explorer.exe", argument);
            }
        }

        private void ToggleReplic_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row's SubjectImage.
            var data = ((sender as System.Windows.Controls.Button).DataContext as SubjectImage);
            // Flips ReSydevex, then refreshes the SYDEVEX status before saving, so the saved record
            // holds both changes.
            if (data.ReSydevex == false)
            {
                data.ReSydevex = true;
            }
            else
            {
                data.ReSydevex = false;
            }
            data.UpdateSYDEVEXStatus();
            data.Subject.FlowProjectDataContext.SubmitChanges();
        }

        public void SelectPrimary()
        {
            var count = 0;
            // The foreach casts every item to SubjectImage; null items pass the cast and are
            // skipped by the check below. Each primary image found overwrites SelectedItem, so
            // when several are primary, the last in list order ends up selected.
            foreach (SubjectImage dataContext in (System.Collections.IEnumerable)this.lstImageListBox.Items)
            {
                if (dataContext != null && dataContext.IsPrimary)
                {

                    this.lstImageListBox.SelectedItem = dataContext;
                }
                count++;
            }
        }

        private void HasPngEditurl_Click(object sender, RoutedEventArgs e)
        {
            var data = (sender as System.Windows.Controls.Button).DataContext as SubjectImage;
            // The URL is handed to Process.Start only when it is non-empty; otherwise the click
            // does nothing.
            if (String.IsNullOrEmpty(data.PngEditUrl) == false)
            { 
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(data.PngEditUrl));
            }
        }


        private void lstImageListBox_DragLeave(object sender, DragEventArgs e)
        {
        }

        private void lstImageListBox_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void lstImageListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Wired to the item's Image despite the name, so sender is cast to Image and its
            // DataContext gives the dragged SubjectImage.
            var node = (sender as System.Windows.Controls.Image).DataContext as Flow.Schema.LinqModel.DataContext.SubjectImage;


            if (node != null)
            {
                try
                {
                    ListBoxItem listBoxItem = new ListBoxItem();
                    listBoxItem.DataContext = node;
                    // DoDragDrop starts a Move drag with the SubjectImage as the data and returns
                    // once the drag ends. lstImageListBox_Drop reads that data back by type.
                    var input = DragDrop.DoDragDrop(listBoxItem, listBoxItem.DataContext, DragDropEffects.Move);
                    listBoxItem.IsSelected = true;
                }
                catch { }
            }
        }

        private void lstImageListBox_Drop(object sender, DragEventArgs e)
        {
            // dragNode comes from the drag data; dropNode is the image under the pointer.
            Flow.Schema.LinqModel.DataContext.SubjectImage dragNode = e.Data.GetData(typeof(SubjectImage)) as SubjectImage;
            Flow.Schema.LinqModel.DataContext.SubjectImage dropNode = (sender as System.Windows.Controls.Image).DataContext as Flow.Schema.LinqModel.DataContext.SubjectImage;

            // dropped onto itself: just show and select it
            if (dragNode == dropNode)
            {
                this.UpdateMainImage(this,new EventArgs<SubjectImage>(dragNode));
                this.lstImageListBox.SelectedItem = dragNode;
                return;
            }



            // Positions are taken from the list box's items and then used on Subject.ImageList, so
            // both lists are expected to be in the same order.
            int oldIndex = lstImageListBox.Items.IndexOf(dragNode);
            int newIndex = lstImageListBox.Items.IndexOf(dropNode);



            // Moving down: insert after the target first, then remove the old slot, which lies
            // before the insertion and so keeps its index. Example: A,B,C,D with A (0) dropped on
            // C (2): insert at 3 gives A,B,C,A,D; RemoveAt(0) gives B,C,A,D.
            if (oldIndex < newIndex)
            {
                dragNode.Subject.ImageList.Insert(newIndex+1, dragNode);
                dragNode.Subject.ImageList.RemoveAt(oldIndex);
            }
            else
            {
                // Moving up: inserting at newIndex shifts the old entry one place right, so it is
                // removed at oldIndex+1. Example: D (3) dropped on B (1): insert at 1 gives
                // A,D,B,C,D; RemoveAt(4) gives A,D,B,C. The guard checks SubjectImages.Count
                // against that shifted index.
                var p = oldIndex + 1;
                if (dragNode.Subject.SubjectImages.Count + 1 > p)
                {

                    dragNode.Subject.ImageList.Insert(newIndex, dragNode);
                    dragNode.Subject.ImageList.RemoveAt(p);
                }
            }

            // Renumbers SortOrder 0, 1, 2 and so on in the new list order, so the stored order
            // matches the list. This runs even if the guard above skipped the move.
            var x = 0;
            foreach (SubjectImage img in dragNode.Subject.ImageList)
            {
                img.SortOrder = x;
                x++;
            }


            // Saves first, then rebuilds the subject's image list, then shows and reselects the
            // dragged image.
            dragNode.Subject.FlowProjectDataContext.SubmitChanges();
            dragNode.Subject.RefreshImageList();
            this.UpdateMainImage(this, new EventArgs<SubjectImage>(dragNode));
            this.lstImageListBox.SelectedItem = dragNode;

        }

    }

    
}
