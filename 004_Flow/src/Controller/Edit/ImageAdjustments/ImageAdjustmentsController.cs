/*
 * Drives the image-adjustment editor. Main connects the panel's keys, mouse wheel, buttons and
 * image list to a display controller, an image list controller and a ToolController. The
 * ToolController applies the crop, levels, exposure and green-screen tools to the selected
 * SubjectImage. Changing the list selection first saves pending project edits, then passes the new
 * image to SelectImage, which sets CurrentImage, raises PropertyChanged and pushes the image into
 * the tools. Buttons and keys step through the list, clear or bulk-copy crop and colour settings,
 * flag images or open an external editor, and edits are written through the current project's
 * FlowProjectDataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Flow.Schema.LinqModel.DataContext;

using Flow.View.Edit.ImageAdjustments;
using Flow.View.Dialogs;
using Flow.Lib;
using Flow.Lib.Persister;
using System.Diagnostics;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using System.Data.Linq;
using Flow.Schema;

using StructureMap;
using NLog;


using Flow.Lib.Helpers;

using Microsoft.VisualBasic.FileIO;

using System.ComponentModel;

using System.Threading.Tasks;

namespace Flow.Controller.Edit.ImageAdjustments
{
    public class ImageAdjustmentsController : INotifyPropertyChanged
    {
        #region Properties
        public ImageAdjustmentsPanel ImageAdjustmentsPanel { get; set; }
        public ImageDisplayController ImageDisplayController { get; set; }
        public ImageListController ImageListContoller { get; set; }
        public ToolController ToolController { get; set; }
        public FlowController FlowController { get; set; }
        /// <summary>
        /// Null while there is no ProjectController. FlowController must already have been set by
        /// Main, or reading this throws.
        /// </summary>
        public FlowProject CurrentFlowProject
        {
            get
            {
                if (this.FlowController.ProjectController != null)
                {
                    return this.FlowController.ProjectController.CurrentFlowProject;
                }
                else
                {
                    return null;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void SendPropertyChanged(string propName)
        {
            // Checking for null first makes raising with no subscribers a no-op.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion
        public Boolean ShowCropOverlay { get; set; }

        /// <summary>
        /// Re-reads the overlays directory every time the getter runs and returns bare file names
        /// without the directory, in the order Directory.GetFiles yields them. A missing directory
        /// makes GetFiles throw.
        /// </summary>
        public List<string> AvailableOverlays
        {
            get
            {
                List<string> ret = new List<string>();

                string[] fileArray = Directory.GetFiles(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Edit.OverlaysDirectory);
                foreach (string file in fileArray)
                {
                    ret.Add((new FileInfo(file)).Name);
                }

                return ret;
            }
        }


        /// <summary>
        /// The image the tools edit. SelectImage may set it to the list box's crop image instead of
        /// the image that was selected.
        /// </summary>
        public SubjectImage CurrentImage { get; set; }
        public SubjectImage CurrentCropImage { get; set; }


        /// <summary>
        /// Does no setup. Main must be called with the panel before any handler or public method
        /// here is used, because they reach through FlowController and the controllers that Main
        /// creates.
        /// </summary>
        public ImageAdjustmentsController(FlowController fc)
        {
        }

        public void Main(ImageAdjustmentsPanel pnl, FlowController fc)
        {
            this.FlowController = fc;

            ImageAdjustmentsPanel = pnl;

            // Holding C or O turns the mouse wheel into a selector for the crop preset combo or
            // the overlay combo; see pnl_MouseWheel.
            pnl.KeyDown += pnl_KeyDown;
            pnl.KeyUp += pnl_KeyUp;

            pnl.MouseWheel += pnl_MouseWheel;

            // The display controller must exist before the list controller, which receives it, and
            // before the ToolController, which takes its panel.
            ImageDisplayController = new ImageDisplayController(ImageAdjustmentsPanel.CurrentImagePanel);
            ImageListContoller = new ImageListController(ImageAdjustmentsPanel.ImageListPanel, ImageDisplayController);
            ImageListContoller.ImageListPanel.ImageListbox.ListBoxSelectionChanged += imageListbox_ListBoxSelectionChanged;
         

            ImageAdjustmentsPanel.ImageListPanel.ImageListbox.OpenExternalEditorInvoked += SubjectImageList_OpenExternalEditorInvoked;

            ImageAdjustmentsPanel.ImageListPanel.ImageListbox.RefreshImageInvoked += SubjectImageList_RefreshImageInvoked;
            ImageAdjustmentsPanel.ImageListPanel.ImageListbox.ToggleFlagImageInvoked += SubjectImageList_ToggleFlagImageInvoked;

            ToolController = new ToolController(ImageDisplayController.ImageDisplayPanel);
            ToolController.ImageAdjustmentsController = this;

          

            // These panels are attached before the first image is selected. Selecting an image
            // runs ToolController.SelectImage, which needs the crop controller that the
            // CropToolPanel setter creates.
            ToolController.LevelsToolPanel = ImageAdjustmentsPanel.ColorToolPanel;
            ToolController.CropToolPanel = ImageAdjustmentsPanel.CropToolPanel;
            ToolController.ExposureToolPanel = ImageAdjustmentsPanel.ExposureToolPanel;
            ToolController.GreenScreenSettingsPanel = ImageAdjustmentsPanel.GreenScreenSettingsPanel;

 
                    
            ImageListContoller.ImageListPanel.ImageListbox.SelectedIndex = 0;

            pnl.LostFocus += pnl_LostFocus;

            ImageDisplayController.ImageDisplayPanel.buttonNext.Click += buttonNext_Click;
            ImageDisplayController.ImageDisplayPanel.buttonPrev.Click += buttonPrev_Click;

            ImageDisplayController.ImageDisplayPanel.buttonApplyToAll.Click += buttonApplyToAll_Click;
            ImageDisplayController.ImageDisplayPanel.buttonClearSettings.Click += buttonClearSettings_Click;

            // Lets the panel's bindings read this controller's properties, such as CurrentImage
            // and AvailableOverlays.
            pnl.DataContext = this;

            pnl.cmbAvailableOverlays.SelectionChanged += cmbAvailableOverlays_SelectionChanged;

            ImageDisplayController.ImageDisplayPanel.Image.DataContextChanged += Image_DataContextChanged;

            this.ShowCropOverlay = true;
        }

        /// <summary>
        /// Any flag toggle marks the subject for merge and stamps the modified date. It also marks
        /// the image for re-SYDEVEX when it has a SydevexSubjectImageID.
        /// </summary>
        private void SubjectImageList_ToggleFlagImageInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            SubjectImage image = e.Data;

            // Only a value equal to true is cleared; any other value becomes true.
            if(image.ImageFlagged == true)
            {
                image.ImageFlagged = false;
            }
            else
            {
                image.ImageFlagged = true;
            }

            image.Subject.FlagForMerge = true;

            if(!string.IsNullOrEmpty(image.SydevexSubjectImageID)){
                image.ReSydevex = true;
            }
            
            image.DateModified = DateTime.Now;

            // Runs after the flag has changed, so the hold list is rebuilt from the new value.
            FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateHoldImageList();
        }

        private void SubjectImageList_OpenExternalEditorInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            SubjectImage image = e.Data;

            FileInfo fi = new FileInfo(image.ImagePathFullRes);

            string externalEditor = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Edit.ExternalEditorPath;

            // The editor is launched only when both the configured editor and the full-resolution
            // file exist. The path is wrapped in quotes so a path containing spaces reaches the
            // editor as one argument.
            if (externalEditor != null && File.Exists(externalEditor) && fi.FullName != null && File.Exists(fi.FullName))
            {
                Process.Start(new ProcessStartInfo(externalEditor, "\"" + fi.FullName + "\""));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("An External Editor has not been specified in Preferences->Edit");
            }

            // Runs whether or not the editor started. A separate thumbnail copy under a
            // \thumbnails\ folder is deleted, but never when ImagePath is the full-resolution file
            // itself.
            if (image.ImagePath.Contains(@"\thumbnails\") && image.ImagePath != image.ImagePathFullRes)
            {
                File.Delete(image.ImagePath);
            }


            //clear the green screen cache for this image
            string cacheFolder = System.IO.Path.Combine(this.CurrentFlowProject.ImageDirPath, "PLCache", "GreenScreen");
            // The cache lives under the project's ImageDirPath in PLCache\GreenScreen, and it is
            // cleared even when the editor check failed.
            image.Subject.ClearGSCache(cacheFolder);
        }

        private void SubjectImageList_RefreshImageInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            // Reselects CurrentImage rather than the event's image, so the tools reload its stored
            // values and bindings are told it changed.
            ToolController.SelectImage(CurrentImage);
            SendPropertyChanged("CurrentImage");
        }

        private void pnl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up (positive Delta) moves to the previous entry and wheel down moves to the
            // next. For example, with O held and overlay index 3, one notch up gives 2, and index
            // 0 stays at 0. With C held, crop presets step the same way, but only while Lock Ratio
            // is unchecked. With both keys held, both combos move.
            if(oDown)
            {
                if (e.Delta > 0)
                {
                    if (ImageAdjustmentsPanel.cmbAvailableOverlays.SelectedIndex > 0)
                    {
                        ImageAdjustmentsPanel.cmbAvailableOverlays.SelectedIndex--;
                    }
                }
                else if (e.Delta < 0)
                {
                    if (ImageAdjustmentsPanel.cmbAvailableOverlays.SelectedIndex < ImageAdjustmentsPanel.cmbAvailableOverlays.Items.Count)
                    {
                        ImageAdjustmentsPanel.cmbAvailableOverlays.SelectedIndex++;
                    }
                }
            }

            if (cDown)
            {
                if (ImageAdjustmentsPanel.CropToolPanel.chkLockRatio.IsChecked != true)
                {
                    if (e.Delta > 0)
                    {
                        if (ImageAdjustmentsPanel.CropToolPanel.comboBoxCropPresets.SelectedIndex > 0)
                        {
                            ImageAdjustmentsPanel.CropToolPanel.comboBoxCropPresets.SelectedIndex--;
                        }
                    }
                    else if (e.Delta < 0)
                    {
                        if (ImageAdjustmentsPanel.CropToolPanel.comboBoxCropPresets.SelectedIndex < ImageAdjustmentsPanel.CropToolPanel.comboBoxCropPresets.Items.Count)
                        {
                            ImageAdjustmentsPanel.CropToolPanel.comboBoxCropPresets.SelectedIndex++;
                        }
                    }
                }
            }
        }

        private void pnl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C)
            {
                cDown = false;
            }

            if (e.Key == Key.O)
            {
                oDown = false;
            }
        }

        /// <summary>
        /// Held-key flags read by pnl_MouseWheel. Each is true between the KeyDown and the KeyUp of
        /// its key.
        /// </summary>
        public bool cDown = false;
        public bool oDown = false;

        private void pnl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C)
            {
                cDown = true;
            }

            if (e.Key == Key.O)
            {
                oDown = true;
            }


            // N or Right and B or Left step through the image list. Marking the event handled
            // stops it from reaching handlers further along the route.
            if (e.Key == Key.N || e.Key == Key.Right)
            {
                MoveNext();
                e.Handled = true;
            }

            if (e.Key == Key.B || e.Key == Key.Left)
            {
                MovePrevious();
                e.Handled = true;
            }
        }

        private void cmbAvailableOverlays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every overlay change persists preferences and submits the master data context before
            // the project controller redraws the overlay.
            FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
            FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

            this.FlowController.ProjectController.UpdateOverlayImage();


        }

        void buttonClearSettings_Click(object sender, RoutedEventArgs e)
        {
            // The crop preset resets to its first entry unless Lock Ratio is checked, and this
            // happens even when no image is selected.
            if (ImageAdjustmentsPanel.CropToolPanel.chkLockRatio.IsChecked != true)
            {
                this.ToolController.CropToolPanel.comboBoxCropPresets.SelectedIndex = 0;
            }

            logger.Info("Clicked Clear Settings button");
            if (CurrentImage == null) { return; }

            FlowMessageBox fmb = new FlowMessageBox("Clear Settings", "Which settings do you want to clear?");
            fmb.buttonOkay.Content = "Crop Settings";
            fmb.buttonCancel.Content = "Color Settings";
            fmb.pnlButtons.HorizontalAlignment = HorizontalAlignment.Center;

            // OK is relabelled Crop Settings and Cancel is relabelled Color Settings. A result of
            // true clears the crop rectangle, while false or a closed dialog (null) clears the
            // colour values; zero is the cleared state for every one of them.
            if (fmb.ShowDialog() == true)
            {
                CurrentImage.CropW = 0;
                CurrentImage.CropL = 0;
                CurrentImage.CropT = 0;
                CurrentImage.CropH = 0;
            }
            else
            {
                CurrentImage.Red = 0;
                CurrentImage.Green = 0;
                CurrentImage.Blue = 0;
                CurrentImage.Sharpen = 0;
                CurrentImage.Density = 0;
                CurrentImage.Contrast = 0;
            }
            

            // Reloads the tools from the cleared values, then marks the image as no longer
            // matching the online gallery.
            this.ToolController.SelectImage(CurrentImage);

            CurrentImage.ExistsInOnlineGallery = false;
        }

        void buttonApplyToAll_Click(object sender, RoutedEventArgs e)
        {
            // The async method is not awaited. The dialogs run synchronously, and control returns
            // to the UI when the method first awaits.
            buttonApplyToAll_ClickAsync();
        }
        /// <summary>
        /// Copies the current image's crop or colour settings to other images. Crops go only to
        /// images with the same orientation as the current one; colours go to every image. A square
        /// image counts as portrait. Every target, including the current image, is flagged for
        /// merge and re-SYDEVEX and gets a new modified date.
        /// </summary>
        private async Task buttonApplyToAll_ClickAsync()
        {
            bool docrops = false;
            bool docolors = false;

            FlowMessageBox fmb = new FlowMessageBox("Apply To All", "Which settings do you want to apply to all?");
            fmb.buttonOkay.Content = "Crop Settings";
            fmb.buttonCancel.Content = "Color Settings";
            fmb.pnlButtons.HorizontalAlignment = HorizontalAlignment.Center;

            // Same convention as Clear Settings: OK picks crops, while Cancel or closing picks
            // colours, so exactly one of the two flags ends up set.
            if (fmb.ShowDialog() == true)
            {
                docrops = true;
            }
            else
            {
                docolors = true;
            }


    
            IShowsNotificationProgress progressNotification = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            NotificationProgressInfo prog = new NotificationProgressInfo("Apply Crop To All", "Please wait while we examine all images...");
            progressNotification.ShowNotification(prog);
            progressNotification.UpdateNotification(prog);
            ImageAdjustmentsPanel.UpdateLayout();
            logger.Info("Clicked Apply to All button");


            bool isLandscape = false;
            bool isPortrait = false;
            int sameRotationCount = 0;
            
            SubjectImage sourceImage = CurrentImage;
            // Example: a 4000×3000 source is landscape, so only images wider than they are tall
            // receive its crop.
            var tmpBI = sourceImage.GetProcessingImage();

            if (tmpBI.Width > tmpBI.Height) { isLandscape = true; }
            else { isPortrait = true; }
            // Only the dimensions are needed, so the image's stream is released straight away.
            tmpBI.StreamSource.Dispose();
            tmpBI = null;


            
            List<SubjectImage> ImagesToModify = new List<SubjectImage>();
            // Colours go to the whole list without opening any image. For crops, every image is
            // opened on a worker thread to test its orientation.
            if (docolors)
            {
                ImagesToModify = ImageListContoller.ProjectImageList.ToList();
            } else
            {
                await Task.Run(() =>
                {
                    foreach (SubjectImage image in ImageListContoller.ProjectImageList)
                    {

                        bool imageLandscape = false;
                        bool imagePortrait = false;
                        var imageBI = image.GetProcessingImage();

                        if (imageBI.Width > imageBI.Height) { imageLandscape = true; }
                        else { imagePortrait = true; }
                        imageBI.StreamSource.Dispose();
                        imageBI = null;

                        if ((isLandscape && imageLandscape) || (isPortrait && imagePortrait))
                        {
                            ImagesToModify.Add(image);
                        }
                    }
                }).ConfigureAwait(false);
            }
            // The count includes the source image, which is in the list as well; for colours it
            // equals the number of images in the project.
            sameRotationCount = ImagesToModify.Count;

            
            // After ConfigureAwait(false) the crop path may resume on a worker thread, so each
            // confirmation goes through MainDispatcher.Invoke, which waits for the user's answer.
            // The bail flag carries a Cancel out of the lambda. Cancelling completes the progress
            // notification and leaves every image unchanged.
            if (docrops)
            {
                bool bail = false;
                this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    FlowMessageBox fmsg = new FlowMessageBox("Apply Crop To All", "You are about to apply this crop to " + sameRotationCount.ToString()
                        + " Images.\n\n(Only Images with the same Orientation will be affected)");
                    if (fmsg.ShowDialog() == false)
                    {
                        prog.Complete("Canceled Apply Crop To All");
                        progressNotification.UpdateNotification(prog);
                        bail = true;
                    }                   
                }));

                if (bail) { return; }
            } else
            {
                bool bail = false;
                this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    FlowMessageBox fmsg = new FlowMessageBox("Apply Color Settings To All", "You are about to apply these color settings to " + sameRotationCount.ToString() + " Images.");
                    if (fmsg.ShowDialog() == false)
                    {
                        prog.Complete("Canceled Apply Color To All");
                        progressNotification.UpdateNotification(prog);
                        bail = true;
                    }
                }));

                if (bail) { return; }
            }

            // The loop runs on a worker thread over the list in reverse order. Flags and values
            // are set on that thread, while the progress step, RefreshImage and the gallery flag
            // go through the UI dispatcher with one Invoke per image.
            await Task.Run(() =>
            {
                prog.Update("Applying Settings...", 0, ImagesToModify.Count, 1, false);
                ImagesToModify.Reverse();
                foreach (SubjectImage image in ImagesToModify)
                {
                    image.Subject.FlagForMerge = true;

                    image.DateModified = DateTime.Now;
                    if (!string.IsNullOrEmpty(image.SydevexSubjectImageID))
                    {
                        image.ReSydevex = true;
                    }

                    //skip the original
                    if (sourceImage != image)
                    {
                        if (docrops)
                        {
                            // A negative or NaN source height is stored back as 0 before copying,
                            // as ToolController does when it loads an image. The other three crop
                            // values are copied unchanged.
                            if (sourceImage.CropH < 0 || double.IsNaN(sourceImage.CropH))
                            {
                                sourceImage.CropH = 0;
                            }
                            image.CropL = sourceImage.CropL;
                            image.CropT = sourceImage.CropT;
                            image.CropH = sourceImage.CropH;
                            image.CropW = sourceImage.CropW;
                        }

                        if (docolors)
                        {
                            image.Green = sourceImage.Green;
                            image.Red = sourceImage.Red;
                            image.Blue = sourceImage.Blue;
                            image.Contrast = sourceImage.Contrast;
                            image.Density = sourceImage.Density;
                            image.Sharpen = sourceImage.Sharpen;
                        }
                    }

                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {

                        prog.Step();
                        progressNotification.UpdateNotification(prog);
                        image.RefreshImage();
                        image.ExistsInOnlineGallery = false;
                    }));
                }

            }).ConfigureAwait(false);

            prog.Complete("Done Applying Settings");
            progressNotification.UpdateNotification(prog);

            // Submits only when LINQ to SQL tracks updated rows, so nothing is sent when no row
            // changed.
            if (this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.GetChangeSet().Updates.Count > 0)
            {
                this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }
            
        }

        void buttonPrev_Click(object sender, RoutedEventArgs e)
        {
            MovePrevious();
        }

        public void MovePrevious()
        {
            logger.Info("Clicked Previus button");
            // Stops at the first item: index 0 stays at 0.
            if (ImageListContoller.ImageListPanel.ImageListbox.SelectedIndex > 0)
            {
                ImageListContoller.ImageListPanel.ImageListbox.SelectedIndex--;
            }
        }

        void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            MoveNext();
        }

        public void MoveNext()
        {
            logger.Info("Clicked Next button");
            // Stops at the last item: with 10 images, index 9 is not advanced.
            if (ImageListContoller.ImageListPanel.ImageListbox.SelectedIndex < ImageListContoller.ProjectImageList.Count - 1)
            {
                ImageListContoller.ImageListPanel.ImageListbox.SelectedIndex++;
            }

        }

        void Image_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        void imageListbox_ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Edits to the image being left are submitted before the new image loads. The crop
            // preset then resets unless Lock Ratio is checked, and only the first added item is
            // selected.
            if(e.RemovedItems.Count > 0)
            {
                SaveChanges();
            }

            if (e.AddedItems.Count > 0)
            {
                if (ImageAdjustmentsPanel.CropToolPanel.chkLockRatio.IsChecked != true)
                {
                    this.ToolController.CropToolPanel.comboBoxCropPresets.SelectedIndex = 0;
                }
                SelectImage(e.AddedItems[0] as SubjectImage);
            }
        }

        public void SetCurrentCropImage()
        {
            // Does nothing unless the list box holds a crop image; the refresh itself is done by
            // the list box.
            if (ImageAdjustmentsPanel.ImageListPanel.ImageListbox.CurrentCropImage != null)
            {
                this.ImageAdjustmentsPanel.ImageListPanel.ImageListbox.RefreshCurrentCropImage();
            }
        }

        void pnl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the panel also submits pending edits.
            SaveChanges();
        }

        public void SelectImage(SubjectImage image, bool forceThisImage = false)
        {
            // A crop image held by the list box takes precedence over the requested image unless
            // forceThisImage is true.
            if(ImageAdjustmentsPanel.ImageListPanel.ImageListbox.CurrentCropImage != null && !forceThisImage)
            {
                CurrentImage = ImageAdjustmentsPanel.ImageListPanel.ImageListbox.CurrentCropImage;
            }
            else
            {
                CurrentImage = image;
            }
            
            // PropertyChanged is raised both before and after the tools load the image, so
            // bindings see the new image and then any values the tools adjusted, such as a reset
            // crop height. The overlay is then redrawn for it.
            SendPropertyChanged("CurrentImage");
            
            ToolController.SelectImage(CurrentImage);
            SendPropertyChanged("CurrentImage");
            this.FlowController.ProjectController.UpdateOverlayImage();
        }

        void SaveChanges()
        {
            try
            {
                // The first attempt records conflicts instead of stopping at the first one. On any
                // exception it waits 500 ms, resolves every conflict by keeping this context's
                // values over the database's, and submits again. A second failure propagates to
                // the caller.
                this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
            }
            catch (Exception)
            {
                System.Threading.Thread.Sleep(500);
                try
                {
                    this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ChangeConflicts.ResolveAll(RefreshMode.KeepCurrentValues);
                    this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            
        }
    }
}
