/*
 * Shows a list of images in an inner ListBox whose layout follows the control's longer side, and
 * gives each item action buttons. Most buttons raise an event that carries the item's
 * SubjectImage, and subscribers carry out the action. Deletion takes two steps: one button opens a
 * confirmation StackPanel that is passed as CommandParameter, and confirm or cancel then closes
 * it. The replic toggle is the exception: it changes the image and submits it to the project data
 * context itself. Seven Visibility dependency properties let a host hide actions, and items,
 * selection and the selection-changed event pass through to the inner list box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.ImageDisplay
{
    public partial class FlowImageListBoxEditTemp : UserControl
    {
        /// <summary>
        /// These have no metadata, so before the first size change they read Horizontal, Disabled,
        /// Disabled and null.
        /// </summary>
        public static DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(FlowImageListBoxEditTemp));
        public static DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(FlowImageListBoxEditTemp));
        public static DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(FlowImageListBoxEditTemp));
        public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(FlowImageListBoxEditTemp));
        /// <summary>
        /// Unlike the layout properties, these seven default to Visible through PropertyMetadata,
        /// so a host sets only the ones it wants hidden or collapsed.
        /// </summary>
        public static DependencyProperty UnAssignButtonVisibilityProperty = DependencyProperty.Register("UnAssignButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxEditTemp), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty DeleteButtonVisibilityProperty = DependencyProperty.Register("DeleteButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxEditTemp), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty RefreshButtonVisibilityProperty = DependencyProperty.Register("RefreshButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxEditTemp), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty GreenscreenButtonVisibilityProperty = DependencyProperty.Register("GreenscreenButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxEditTemp), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty OpenExternallyButtonVisibilityProperty = DependencyProperty.Register("OpenExternallyButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxEditTemp), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty FlagAsButtonVisibilityProperty = DependencyProperty.Register("FlagAsButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxEditTemp), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty AdjustButtonVisibilityProperty = DependencyProperty.Register("AdjustButtonVisibility", typeof(Visibility), typeof(FlowImageListBoxEditTemp), new PropertyMetadata(Visibility.Visible));


        /// <summary>
        /// Add and remove are forwarded, so handlers receive the inner ListBox as sender.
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
                // Only this setter pushes the value into the inner list box. A binding or a direct
                // SetValue on ItemsSourceProperty stores it without running this line.
                lstImageListBox.ItemsSource = ItemsSource;
            }
        }

        public Visibility UnAssignButtonVisibility
        {
            get => (Visibility) GetValue(UnAssignButtonVisibilityProperty);
            set => SetValue(UnAssignButtonVisibilityProperty, value);
        }

        public Visibility DeleteButtonVisibility
        {
            get => (Visibility) GetValue(DeleteButtonVisibilityProperty);
            set => SetValue(DeleteButtonVisibilityProperty, value);
        }

        public Visibility RefreshButtonVisibility
        {
            get => (Visibility) GetValue(RefreshButtonVisibilityProperty);
            set => SetValue(RefreshButtonVisibilityProperty, value);
        }

        public Visibility GreenscreenButtonVisibility
        {
            get => (Visibility) GetValue(GreenscreenButtonVisibilityProperty);
            set => SetValue(GreenscreenButtonVisibilityProperty, value);
        }

        public Visibility OpenExternallyButtonVisibility
        {
            get => (Visibility) GetValue(OpenExternallyButtonVisibilityProperty);
            set => SetValue(OpenExternallyButtonVisibilityProperty, value);
        }

        public Visibility FlagAsButtonVisibility
        {
            get => (Visibility) GetValue(FlagAsButtonVisibilityProperty);
            set => SetValue(FlagAsButtonVisibilityProperty, value);
        }

        public Visibility AdjustButtonVisibility
        {
            get => (Visibility) GetValue(AdjustButtonVisibilityProperty);
            set => SetValue(AdjustButtonVisibilityProperty, value);
        }

        public IEnumerable<T> GetSelectedItems<T>()
        {
            // This is deferred: the live selection is read on enumeration, and an item that is not
            // a T throws InvalidCastException then.
            return lstImageListBox.SelectedItems.Cast<T>();
        }

        public int SelectedIndex
        {
            // Returns -1 when nothing is selected.
            get => lstImageListBox.SelectedIndex;
            set => lstImageListBox.SelectedIndex = value;
        }

        /// <summary>
        /// Each action event starts with an empty handler, so it can be raised without a null
        /// check. The control only reports the request, with the image wrapped in
        /// EventArgs&lt;SubjectImage&gt;.
        /// </summary>
        public event EventHandler<EventArgs<SubjectImage>> OpenAdjustmentsInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> UnassignImageInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> DeleteImageInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> OpenExternalEditorInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> RefreshImageInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> ToggleGreenscreenInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> ToggleFlagImageInvoked = delegate { };
        public event EventHandler<EventArgs<SubjectImage>> ToggleRemoteImageServiceInvoked = delegate { };

        #region Constructor

        public FlowImageListBoxEditTemp()
        {
            InitializeComponent();
        }

        public void SelectAllItems()
        {
            lstImageListBox.SelectAll();
        }

        public void HideItem<T>(T item)
        {
            // Returns null when no container exists for the item, and nothing happens then. A
            // collapsed item stays in ItemsSource and in any selection.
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
            // Strictly wider goes horizontal. For example, 900 by 400 gives Horizontal with an
            // Auto horizontal bar, while a square 400 by 400 falls to Vertical.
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
            // Handling the tunnelling press keeps it from reaching the list box and its items.
            e.Handled = true;
        }

        /// <summary>
        /// Stub event handler for double mouse clicks on the ListBox/ListBoxItem level.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstImageListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion 

        #region BUTTON EVENTS

        /// <summary>
        /// Requests opening the adjustments for an image contained in the list.
        /// </summary>
        /// <param name="sender">Event owner</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OpenAdjustmentsButton_Click(object sender, RoutedEventArgs e)
        {
            // The Button comes from OriginalSource and the image from its CommandParameter, not
            // from DataContext. If either test fails, for example because the clicked element is
            // not itself a Button, no event is raised.
            if (e.OriginalSource is Button button && (button.CommandParameter is SubjectImage image))
            {
                OpenAdjustmentsInvoked(this, new EventArgs<SubjectImage>(image));
            }
        }

        /// <summary>
        /// This event handler provides the functionality for the un-assigneing of an image that is present in the list.
        /// </summary>
        /// <param name="sender">Event owner</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ReturnToHotfolderButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same OriginalSource and CommandParameter test as the adjustments button.
            // Subscribers decide what un-assigning does.
            if (e.OriginalSource is Button button && (button.CommandParameter is SubjectImage image))
            {
                UnassignImageInvoked(this, new EventArgs<SubjectImage>(image));
            }
        }

        /// <summary>
        /// Presents the user with the option to confirm/cancel the next stop in the image deletion process. Makes the
        /// delete image UI element visible. 
        /// </summary>
        /// <param name="sender">Event owner</param>
        /// <param name="e">RoutedEventArgs</param>
        private void DeleteImage_Click(object sender, RoutedEventArgs e)
        {
            // Here the image comes from the button's DataContext, while CommandParameter carries
            // the confirmation StackPanel, the reverse of the other action buttons.
            if (sender is Button deleteButton)
            {
                // A group image ends the flow here with a message box, so its confirmation panel
                // never opens and this path cannot reach DeleteImageInvoked for it.
                if ((deleteButton.DataContext as SubjectImage).IsGroupImage)
                {
                    MessageBox.Show("You can't delete a group image, you can only un-assign a group image", "Delete Image");
                    return;
                }

                if (deleteButton.CommandParameter is StackPanel currentStackPanel)
                {
                    // Showing the panel is this step's only effect; no event is raised until the
                    // user confirms.
                    currentStackPanel.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Continues the image deletion flow by requesting the deletion of the image and hides the confirmation panel.
        /// Program flow:
        ///     DeleteImage_Click => ConfirmDeleteImage_Click or CancelDeleteImage_Click
        ///
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmDeleteImage_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button imageButton)
            {
                // The event needs a SubjectImage as DataContext. Without one nothing is raised,
                // but the panel below is still collapsed.
                if (imageButton.DataContext is SubjectImage image)
                {
                    DeleteImageInvoked(this, new EventArgs<SubjectImage>(image));
                }

                if (imageButton.CommandParameter is StackPanel currentStackPanel)
                {
                    // Collapsing returns the item to how it looked before DeleteImage_Click opened
                    // the panel.
                    currentStackPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

      
        /// <summary>
        /// Cancels the image deletion flow. Program flow:
        ///     DeleteImage_Click => ConfirmDeleteImage_Click or CancelDeleteImage_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelDeleteImage_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button imageButton)
            {
                // Cancel only hides the panel: no event is raised and the image is left unchanged.
                if (imageButton.CommandParameter is StackPanel currentStackPanel)
                {
                    currentStackPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Requests opening an image with the external photo editor configured in the Flow application.
        /// </summary>
        /// <param name="sender">The event owner.</param>
        /// <param name="e">Instance of RoutedEventArgs.</param>
        private void OpenExternalEditor_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button && (button.CommandParameter is SubjectImage image))
            {
                // Raised only when the clicked element is a Button whose CommandParameter holds a
                // SubjectImage.
                OpenExternalEditorInvoked(this, new EventArgs<SubjectImage>(image));
            }
        }

        private void RefreshImage_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same OriginalSource and CommandParameter test. Subscribers decide what
            // refreshing means.
            if (e.OriginalSource is Button button && (button.CommandParameter is SubjectImage image))
            {
                RefreshImageInvoked(this, new EventArgs<SubjectImage>(image));
            }
        }

        /// <summary>
        /// Open context menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenContextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu belongs to the clicked button itself.
            Button openButton = sender as Button;

            openButton.ContextMenu.PlacementTarget = openButton;
            openButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            // Setting PlacementTarget and Placement before IsOpen opens the menu to the right of
            // the button on an ordinary click, instead of waiting for a right click.
            openButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Event handler for when a greenscreen button has been clicked
        /// </summary>
        /// <param name="sender">Event owner</param>
        /// <param name="e">Routed Event Arguments</param>
        private void IsGreenscreenButton_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button && (button.CommandParameter is SubjectImage image))
            {
                // Raises a toggle request only. The image's greenscreen state is not changed here.
                ToggleGreenscreenInvoked(this, new EventArgs<SubjectImage>(image));
            }
        }
        /// <summary>
        /// Event handler for when a Flag As button has been clicked
        /// </summary>
        /// <param name="sender">Event owner</param>
        /// <param name="e">Routed Event Arguments</param>
        private void IsFlagged_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button && (button.CommandParameter is SubjectImage image))
            {
                // Raises a toggle request only. The image's flag is not changed here.
                ToggleFlagImageInvoked(this, new EventArgs<SubjectImage>(image));
            }
        }

        /// <summary>
        /// This event handler requests toggling the Remote Image Service for an image.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IsRemoteImageService_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button && (button.CommandParameter is SubjectImage image))
            {
                // This request has no matching visibility property among the seven above.
                ToggleRemoteImageServiceInvoked(this, new EventArgs<SubjectImage>(image));
            }
        }

        private void ToggleReplic_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other actions, this handler raises no event. It reads the image from the
            // button's DataContext, changes it and saves it itself.
            SubjectImage subjectImage = ((Button)sender).DataContext as SubjectImage;

            // Flips the flag: true becomes false and false becomes true.
            if (!subjectImage.ReSydevex)
            {
                subjectImage.ReSydevex = true;
            }
            else
            {
                subjectImage.ReSydevex = false;
            }

            // Runs after the flip and before the submit, so it sees the new value.
            subjectImage.UpdateSYDEVEXStatus();
            // Submits through the project data context reached via the image's Subject, so the
            // change is written at once rather than left to a subscriber.
            subjectImage.Subject.FlowProjectDataContext.SubmitChanges();
        }

        #endregion END BUTTON EVENTS
    }
}
