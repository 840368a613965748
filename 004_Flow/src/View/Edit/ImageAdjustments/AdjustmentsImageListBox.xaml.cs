using System;
using System.Collections;
using System.Windows.Controls;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// The image list of the adjustment screen: the edit image list with the actions that apply
    /// here (open externally, refresh, flag). While CurrentCropImage is set, the adjustment
    /// controller keeps that image in the tools whatever is selected in the list.
    /// </summary>
    public partial class AdjustmentsImageListBox : UserControl
    {
        public AdjustmentsImageListBox()
        {
            InitializeComponent();
        }

        public SubjectImage CurrentCropImage { get; set; }

        public IEnumerable ItemsSource
        {
            get { return ImageList.ItemsSource; }
            set { ImageList.ItemsSource = value; }
        }

        public int SelectedIndex
        {
            get { return ImageList.SelectedIndex; }
            set { ImageList.SelectedIndex = value; }
        }

        public event SelectionChangedEventHandler ListBoxSelectionChanged
        {
            add { ImageList.ListBoxSelectionChanged += value; }
            remove { ImageList.ListBoxSelectionChanged -= value; }
        }

        public event EventHandler<EventArgs<SubjectImage>> OpenExternalEditorInvoked
        {
            add { ImageList.OpenExternalEditorInvoked += value; }
            remove { ImageList.OpenExternalEditorInvoked -= value; }
        }

        public event EventHandler<EventArgs<SubjectImage>> RefreshImageInvoked
        {
            add { ImageList.RefreshImageInvoked += value; }
            remove { ImageList.RefreshImageInvoked -= value; }
        }

        public event EventHandler<EventArgs<SubjectImage>> ToggleFlagImageInvoked
        {
            add { ImageList.ToggleFlagImageInvoked += value; }
            remove { ImageList.ToggleFlagImageInvoked -= value; }
        }

        /// <summary>
        /// Reloads the crop image so its thumbnail shows its current crop and levels.
        /// </summary>
        public void RefreshCurrentCropImage()
        {
            CurrentCropImage.RefreshImage();
        }
    }
}
