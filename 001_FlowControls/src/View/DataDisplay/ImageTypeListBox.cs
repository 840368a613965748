using System;
using System.Windows.Controls;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.DataDisplay
{
    /// <summary>
    /// The common image types; a type is dragged from here onto a project's or template's image
    /// types.
    /// </summary>
    public class ImageTypeListBox : DragSourceListBox
    {
        /// <summary>
        /// Raised with the newly selected image type, or null when the selection is cleared.
        /// </summary>
        public event EventHandler<EventArgs<ImageType>> ImageTypeSelectionChanged = delegate { };

        public ImageTypeListBox()
        {
            DisplayMemberPath = "ImageTypeDesc";
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ImageTypeSelectionChanged(this, new EventArgs<ImageType>(SelectedItem as ImageType));
        }
    }
}
