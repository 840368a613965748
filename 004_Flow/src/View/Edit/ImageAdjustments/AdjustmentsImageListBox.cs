using Flow.Controls.View.ImageDisplay;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.View.Edit.ImageAdjustments
{
    /// <summary>
    /// The edit image list of the adjustment screen. While CurrentCropImage is set, the adjustment
    /// controller keeps that image in the tools whatever is selected in the list.
    /// </summary>
    public class AdjustmentsImageListBox : FlowImageListBoxEditTemp
    {
        public SubjectImage CurrentCropImage { get; set; }

        /// <summary>
        /// Reloads the crop image so its thumbnail shows its current crop and levels.
        /// </summary>
        public void RefreshCurrentCropImage()
        {
            CurrentCropImage.RefreshImage();
        }
    }
}
