/*
 * Shows images in the current image panel, remembering which kind of source last filled it:
 * hotfolder, group photo or subject record. A display call goes through only when it comes from
 * that same source or forceChange is true. While the gray card panel is visible, each shown image
 * is also passed to the gray card view model. SetFlowController must run before Main or any
 * display call, since they all read FlowController.
 */
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using Flow.Schema.LinqModel.DataContext;
using Flow.Service;
using Flow.View.Capture;
using Flow.View.Dialogs;
using Flow.Model;

namespace Flow.Controller.Capture
{
    public class CurrentImageController
    {
        private CurrentImagePanel CurrentImagePanel { get; set; }
        private FlowController FlowController { get; set; }
        public string LastUnassignedImage = "";

        /// <summary>
        /// Empty until the first display; only DisplaySelectedImage accepts that empty state, so a
        /// flow or group image cannot be shown first without forceChange.
        /// </summary>
        string lastImageSource = "";

        public void Main(CurrentImagePanel pnl)
        {
            CurrentImagePanel = pnl;
            CurrentImagePanel.FlowController = FlowController;
            CurrentImagePanel.DataContext = FlowController.ProjectController.FlowMasterDataContext;

        }

        public void DisplaySelectedImage(HotfolderImage image, bool forceChange)
        {
            if (lastImageSource == "hotfolder" || lastImageSource == "" || forceChange==true)
            {
                if (image != null)
                {
                    // An image whose file name equals LastUnassignedImage is not redrawn, but
                    // still updates the gray card and the source.
                    if (CurrentImagePanel != null && image.ImageFilename != LastUnassignedImage)
                        CurrentImagePanel.DisplaySelectedImage(image);

                    if (FlowController.CaptureController.CaptureDockPanel.GrayCardPanel.IsVisible)
                        FlowController.CaptureController.GrayCardViewModel.MainImage = image == null ? null : image;

                    lastImageSource = "hotfolder";
                }
            }
        }

        /// <summary>
        /// Flow images count as hotfolder images for the source check.
        /// </summary>
        public void DisplaySelectedFlowImage(FlowImage image, bool forceChange)
        {
            if (lastImageSource == "hotfolder" || forceChange==true)
            {
                if (image != null)
                {
                    if (CurrentImagePanel != null)
                        CurrentImagePanel.DisplaySelectedImage(image);

                    if (FlowController.CaptureController.CaptureDockPanel.GrayCardPanel.IsVisible)
                        FlowController.CaptureController.GrayCardViewModel.MainImage = image == null ? null : image;

                    lastImageSource = "hotfolder";
                }
            }
        }

        public void DisplaySelectedGroupImage(GroupImage image, bool forceChange)
        {
            if (lastImageSource == "groupPhotos" || forceChange==true)
            {
                if (image != null)
                {
                    if (CurrentImagePanel != null)
                        CurrentImagePanel.DisplaySelectedGroupImage(image);

                    if (FlowController.CaptureController.CaptureDockPanel.GrayCardPanel.IsVisible)
                        FlowController.CaptureController.GrayCardViewModel.MainImage = image == null ? null : image.FlowImage;

                    // Group images set their own source, so later hotfolder calls are ignored
                    // until one passes forceChange.
                    lastImageSource = "groupPhotos";
                }
            }
        }
        public void DisplaySelectedSubjectImage(SubjectImage image, bool forceChange)
        {
            // Because the source is set before the check, the check always passes: a non-null
            // image is always shown, and null clears the panel.
            lastImageSource = "subjectRecord";
            if ((lastImageSource == "subjectRecord" || forceChange==true) && image != null)
            {
                if (CurrentImagePanel != null)
                    CurrentImagePanel.DisplaySelectedSubjectImage(image);
                if (FlowController.CaptureController.CaptureDockPanel.GrayCardPanel.IsVisible)
                    FlowController.CaptureController.GrayCardViewModel.MainImage = image == null ? null : image.FlowImage;

                lastImageSource = "subjectRecord";
            }
            else if (lastImageSource == "subjectRecord" || forceChange==true)
            {
                if (image == null)
                {
                    if (CurrentImagePanel != null)
                        CurrentImagePanel.ClearCurrentImage();
                }
            }
        }


        public void SetFlowController(FlowController fc)
        {
            FlowController = fc;
        }

    }
}
