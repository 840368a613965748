/*
 * Shows the image the capture view has selected (a FlowImage, GroupImage or SubjectImage) in
 * imgCurrentImage, either as the image's processing image or decoded from disk at full resolution
 * and turned for 90 or 270 orientations. After each display, CheckOverlay lays a portrait or
 * landscape PNG over the picture, kept the same size as the rendered image by MatchImageSizes and
 * the SizeChanged hook. For group images with new features on, it also fills a settings panel
 * where the operator picks a flag and assigns or unassigns the image for every subject sharing a
 * teacher, grade, class, homeroom, team or coach, saving through the project data context. The
 * fields lastShownImage, GroupImage, UseFullRes, UseOverlayPng and currentOverlayPng are shared
 * between the display methods and the checkbox, combobox and button handlers. FlowController must
 * be set before any overlay can load, because the preference paths come from it, and toggling
 * full-res redraws lastShownImage.
 */
using Flow.Lib;
using Flow.Lib.Preferences;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Flow.Controller;
using Flow.Lib.Helpers;
using Flow.Model;

namespace Flow.View.Capture
{
    /// <summary>
    /// Interaction logic for CurrentImagePanel.xaml
    /// </summary>
    public partial class CurrentImagePanel : UserControl
    {
        /// <summary>
        /// Backing field for FlowController; the apply and remove handlers reach the project, its
        /// subject list, its data contexts and the capture controller through it.
        /// </summary>
        FlowController _flowController;
        /// <summary>
        /// Setting this also caches the master data context's PreferenceManager, which CheckOverlay
        /// reads for overlay paths. The value must be non-null, since its ProjectController is read
        /// at once. Until it is set, CheckOverlay's catch just leaves no overlay.
        /// </summary>
        public FlowController FlowController
        {
            get { return _flowController; }
            set
            {
                _flowController = value;
                PreferenceManager = _flowController.ProjectController.FlowMasterDataContext.PreferenceManager;
            }
        }
        /// <summary>
        /// Taken from the FlowController setter and null until that setter runs.
        /// </summary>
        PreferenceManager PreferenceManager { get; set; }


        FlowImage selectedFlowImage { get; set; }
        /// <summary>
        /// The last image object passed to any display method, kept as object because it may be a
        /// FlowImage, GroupImage or SubjectImage. It is recorded before the disabled-setting check
        /// and even when null, so checkBoxUseFullRes_Checked can redraw whatever was last
        /// requested.
        /// </summary>
        object lastShownImage { get; set; }

        /// <summary>
        /// Hooks the image's SizeChanged so the overlay follows every resize. The group settings
        /// panel starts hidden until a group image is shown with new features on.
        /// </summary>
        public CurrentImagePanel()
        {
            InitializeComponent();
            this.imgCurrentImage.SizeChanged += imgCurrentImage_SizeChanged;
            this.pnlGroupImageSettings.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Path of the overlay PNG now loaded in imgOverlay; CheckOverlay compares against it so
        /// the file is loaded again only when the wanted path differs or the overlay was cleared.
        /// </summary>
        string currentOverlayPng { get; set; }

        /// <summary>
        /// When true, CheckOverlay lays a PNG over the image; set from checkBoxCropOverlay.
        /// </summary>
        public bool UseOverlayPng { get; set; }

        /// <summary>
        /// When true, the display methods decode the file on disk and turn it themselves instead of
        /// using the image's GetProcessingImage; set from checkBoxUseFullRes.
        /// </summary>
        public bool UseFullRes { get; set; }


        /// <summary>
        /// Shows a FlowImage. Null clears both the picture and the overlay, while the
        /// CAPTURE_CURRENT_IMG_DISABLED setting leaves the current picture in place but still
        /// records the image and hides the group panel. GroupImage is not touched, so isGroupImage
        /// keeps reporting the last group image shown.
        /// </summary>
        internal void DisplaySelectedImage(FlowImage selectedImage)
        {
            lastShownImage = selectedImage;
            this.pnlGroupImageSettings.Visibility = Visibility.Collapsed;
            if (ConfigUtil.GetBoolSetting("CAPTURE_CURRENT_IMG_DISABLED"))
            {
                return;
            }
            if (selectedImage != null)
            {
                if (UseFullRes)
                {
                    // ImageFilename must be an absolute path or URI string, because the Uri
                    // constructor rejects relative ones and nothing in this method catches that.
                    BitmapImage bitmapImage = new BitmapImage(new Uri(selectedImage.ImageFilename));
                    // Only 90 and 270 are turned; 0, 180 or any other value shows the file as
                    // decoded. Turning swaps the reported size, e.g. a 4000×6000 file at 90
                    // becomes 6000 wide and 4000 high, which CheckOverlay then treats as
                    // landscape.
                    if (selectedImage.Orientation == 90 || selectedImage.Orientation == 270)
                    {
                        // Source and Transform are set inside the BeginInit/EndInit pair so the
                        // bitmap is built once with both in place.
                        TransformedBitmap transformedBitmap = new TransformedBitmap();
                        transformedBitmap.BeginInit();
                        transformedBitmap.Source = bitmapImage;

                        RotateTransform transform = new RotateTransform(selectedImage.Orientation);
                        transformedBitmap.Transform = transform;
                        transformedBitmap.EndInit();
                        this.imgCurrentImage.Source = transformedBitmap;
                    }
                    else
                    {
                        this.imgCurrentImage.Source = bitmapImage;
                    }
                }
                else
                {
                    // Outside full-res mode, orientation is left to the image's own
                    // GetProcessingImage.
                    this.imgCurrentImage.Source = selectedImage.GetProcessingImage();
                }

                // Called only after Source is set, because CheckOverlay chooses the overlay from
                // the new source's height and width.
                CheckOverlay();
            }
            else
            {
                this.imgCurrentImage.Source = null;
                this.imgOverlay.Source = null;
            }
        }

        /// <summary>
        /// Assigned only by DisplaySelectedGroupImage; the flag combobox and every apply or remove
        /// handler act on it.
        /// </summary>
        public GroupImage GroupImage { get; set; }

        /// <summary>
        /// True whenever the last call to DisplaySelectedGroupImage passed a non-null image, even
        /// if a plain or subject image has been shown since.
        /// </summary>
        public bool isGroupImage
        {
            get
            {
                return (GroupImage != null);
            }
        }

        /// <summary>
        /// Draws a group image from its ImagePath the same way DisplaySelectedImage draws a
        /// FlowImage, and when FlowContext.ShowNewFeatures is true also fills the group settings
        /// panel. GroupImage and lastShownImage are updated before the disabled-setting check, so
        /// the handlers target this image even when nothing is drawn.
        /// </summary>
        internal void DisplaySelectedGroupImage(GroupImage selectedImage)
        {
            GroupImage = selectedImage;
            lastShownImage = selectedImage;
            if (ConfigUtil.GetBoolSetting("CAPTURE_CURRENT_IMG_DISABLED"))
            {
                return;
            }
            if (selectedImage != null)
            {
                if (FlowContext.ShowNewFeatures)
                {
                    #region

                    if (UseFullRes)
                    {
                        BitmapImage bitmapImage = new BitmapImage(new Uri(selectedImage.ImagePath));
                        if (selectedImage.Orientation == 90 || selectedImage.Orientation == 270)
                        {
                            TransformedBitmap transformedBitmap = new TransformedBitmap();
                            transformedBitmap.BeginInit();
                            transformedBitmap.Source = bitmapImage;

                            RotateTransform transform = new RotateTransform((int)selectedImage.Orientation);
                            transformedBitmap.Transform = transform;
                            transformedBitmap.EndInit();
                            this.imgCurrentImage.Source = transformedBitmap;
                        }
                        else
                        {
                            this.imgCurrentImage.Source = bitmapImage;
                        }
                    }
                    else
                    {
                        this.imgCurrentImage.Source = selectedImage.GetProcessingImage();
                    }

                    CheckOverlay();

                    #endregion

                    #region

                    // The panel is made visible here; ClearCurrentImage, a null group image and
                    // the other display methods collapse it again.
                    this.pnlGroupImageSettings.Visibility = Visibility.Visible;
                    this.cmbGroupImageFlag.ItemsSource = FlowController.ProjectController.CurrentFlowProject.SelectedGroupImageFlags;
                    // Setting SelectedValue may raise cmbGroupImageFlag_SelectionChanged; since
                    // GroupImage already holds this image and the value equals its SelectedFlag,
                    // that handler finds nothing changed and skips the save.
                    this.cmbGroupImageFlag.SelectedValue = selectedImage.SelectedFlag;

                    // The flag chooser appears only with two or more project flags; with 0 or 1
                    // there is nothing to choose between.
                    if (FlowController.ProjectController.CurrentFlowProject.SelectedGroupImageFlags.Count > 1)
                    {
                        pnlSelectedFlag.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        pnlSelectedFlag.Visibility = Visibility.Collapsed;
                    }

                    // Teachers
                    if (FlowController.ProjectController.CurrentFlowProject.UniqueTeachers != null)
                    {
                        this.pnlApplyToTeacher.Visibility = Visibility.Visible;
                        // ItemsSource is cleared first so the combobox rebinds even when the
                        // project returns the same list instance, which a plain reassignment of
                        // the same reference would treat as no change.
                        this.cmbAllTeachers.ItemsSource = null;
                        this.cmbAllTeachers.ItemsSource = FlowController.ProjectController.CurrentFlowProject.UniqueTeachers;
                    }
                    else
                    {
                        this.pnlApplyToTeacher.Visibility = Visibility.Collapsed;
                    }
                    // Grades
                    if (FlowController.ProjectController.CurrentFlowProject.UniqueGrades != null)
                    {
                        this.pnlApplyToGrade.Visibility = Visibility.Visible;
                        this.cmbAllGrades.ItemsSource = null;
                        this.cmbAllGrades.ItemsSource = FlowController.ProjectController.CurrentFlowProject.UniqueGrades;
                    }
                    else
                    {
                        this.pnlApplyToGrade.Visibility = Visibility.Collapsed;
                    }
                    // Classes
                    if (FlowController.ProjectController.CurrentFlowProject.UniqueClasses != null)
                    {
                        this.pnlApplyToClass.Visibility = Visibility.Visible;
                        this.cmbAllClasses.ItemsSource = null;
                        this.cmbAllClasses.ItemsSource = FlowController.ProjectController.CurrentFlowProject.UniqueClasses;
                    }
                    else
                    {
                        this.pnlApplyToClass.Visibility = Visibility.Collapsed;
                    }
                    // assigned to
                    lblAssignedTo.Content = GroupImage.AssignedTo;
                    // Homerooms
                    if (FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms != null)
                    {
                        this.pnlApplyToHomeroom.Visibility = Visibility.Visible;
                        this.cmbAllHomerooms.ItemsSource = null;
                        this.cmbAllHomerooms.ItemsSource = FlowController.ProjectController.CurrentFlowProject.UniqueHomerooms;
                    }
                    else
                    {
                        this.pnlApplyToHomeroom.Visibility = Visibility.Collapsed;
                    }
                    // AssignedTo holds the category value last applied through an apply button, or
                    // an empty string after a matching remove; the label is set to the same value
                    // again after each later category block.
                    lblAssignedTo.Content = GroupImage.AssignedTo;

                    // Teams
                    if (FlowController.ProjectController.CurrentFlowProject.UniqueTeams != null)
                    {
                        this.pnlApplyToTeam.Visibility = Visibility.Visible;
                        this.cmbAllTeams.ItemsSource = null;
                        this.cmbAllTeams.ItemsSource = FlowController.ProjectController.CurrentFlowProject.UniqueTeams;
                    }
                    else
                    {
                        this.pnlApplyToTeam.Visibility = Visibility.Collapsed;
                    }
                    lblAssignedTo.Content = GroupImage.AssignedTo;

                    // Coaches
                    if (FlowController.ProjectController.CurrentFlowProject.UniqueCoaches != null)
                    {
                        this.pnlApplyToCoach.Visibility = Visibility.Visible;
                        this.cmbAllCoaches.ItemsSource = null;
                        this.cmbAllCoaches.ItemsSource = FlowController.ProjectController.CurrentFlowProject.UniqueCoaches;
                    }
                    else
                    {
                        this.pnlApplyToCoach.Visibility = Visibility.Collapsed;
                    }
                    lblAssignedTo.Content = GroupImage.AssignedTo;


                    #endregion
                }
                else
                {

                    // Without new features the group image is drawn like any other image and the
                    // settings panel keeps whatever visibility it already had.
                    if (UseFullRes)
                    {
                        BitmapImage bitmapImage = new BitmapImage(new Uri(selectedImage.ImagePath));
                        if (selectedImage.Orientation == 90 || selectedImage.Orientation == 270)
                        {
                            TransformedBitmap transformedBitmap = new TransformedBitmap();
                            transformedBitmap.BeginInit();
                            transformedBitmap.Source = bitmapImage;

                            RotateTransform transform = new RotateTransform((int)selectedImage.Orientation);
                            transformedBitmap.Transform = transform;
                            transformedBitmap.EndInit();
                            this.imgCurrentImage.Source = transformedBitmap;
                        }
                        else
                        {
                            this.imgCurrentImage.Source = bitmapImage;
                        }
                    }
                    else
                    {
                        this.imgCurrentImage.Source = selectedImage.GetProcessingImage();
                    }

                    CheckOverlay();
                }
            }
            else
            {
                // A null group image also hides the settings panel, since there is nothing left to
                // assign.
                this.imgCurrentImage.Source = null;
                this.imgOverlay.Source = null;

                this.pnlGroupImageSettings.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows a SubjectImage from its ImagePath. The frame is cleared not only for null but also
        /// when ImageFileExists is false, so a subject whose file is missing shows an empty frame
        /// instead of attempting a load.
        /// </summary>
        internal void DisplaySelectedSubjectImage(SubjectImage selectedImage)
        {
            lastShownImage = selectedImage;
            this.pnlGroupImageSettings.Visibility = Visibility.Collapsed;
            if (ConfigUtil.GetBoolSetting("CAPTURE_CURRENT_IMG_DISABLED"))
            {
                return;
            }
            if (selectedImage != null && selectedImage.ImageFileExists)
            {
                if (UseFullRes)
                {
                    BitmapImage bitmapImage = new BitmapImage(new Uri(selectedImage.ImagePath));
                    if (selectedImage.Orientation == 90 || selectedImage.Orientation == 270)
                    {
                        TransformedBitmap transformedBitmap = new TransformedBitmap();
                        transformedBitmap.BeginInit();
                        transformedBitmap.Source = bitmapImage;

                        RotateTransform transform = new RotateTransform((int)selectedImage.Orientation);
                        transformedBitmap.Transform = transform;
                        transformedBitmap.EndInit();
                        this.imgCurrentImage.Source = transformedBitmap;
                    }
                    else
                    {
                        this.imgCurrentImage.Source = bitmapImage;
                    }
                }
                else
                {
                    this.imgCurrentImage.Source = selectedImage.GetProcessingImage();
                }

                CheckOverlay();

            }
            else
            {
                this.imgCurrentImage.Source = null;
                this.imgOverlay.Source = null;
            }
        }

        /// <summary>
        /// Redraws from a SubjectImage that raised PropertyChanged, using ImagePathFullRes rather
        /// than ImagePath in full-res mode. A sender that is not a SubjectImage makes the as-cast
        /// null and the Subject read throw, which the empty catch swallows along with any load
        /// error. The overlay is not rechecked here.
        /// </summary>
        void selectedImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ConfigUtil.GetBoolSetting("CAPTURE_CURRENT_IMG_DISABLED"))
            {
                return;
            }
            try
            {
                // Only an image still attached to a subject is redrawn and recorded; otherwise the
                // current picture stays.
                if ((sender as SubjectImage).Subject != null)
                {
                    lastShownImage = (sender as SubjectImage);

                    if (UseFullRes)
                    {
                        BitmapImage bitmapImage = new BitmapImage(new Uri((sender as SubjectImage).ImagePathFullRes));
                        if ((sender as SubjectImage).Orientation == 90 || (sender as SubjectImage).Orientation == 270)
                        {
                            TransformedBitmap transformedBitmap = new TransformedBitmap();
                            transformedBitmap.BeginInit();
                            transformedBitmap.Source = bitmapImage;

                            RotateTransform transform = new RotateTransform((int)(sender as SubjectImage).Orientation);
                            transformedBitmap.Transform = transform;
                            transformedBitmap.EndInit();
                            this.imgCurrentImage.Source = transformedBitmap;
                        }
                        else
                        {
                            this.imgCurrentImage.Source = bitmapImage;
                        }
                    }
                    else
                    {
                        this.imgCurrentImage.Source = (sender as SubjectImage).GetProcessingImage();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Chooses and loads the overlay: a source at least as tall as it is wide gets
        /// PreferenceManager.Capture.OverlayPngPath, a wider one gets HorizontalOverlayPngPath. For
        /// example 400×600 and 500×500 both use the vertical path, 600×400 the horizontal one. With
        /// overlays off, no source, or any exception, imgOverlay is cleared.
        /// </summary>
        public void CheckOverlay()
        {
            if (this.UseOverlayPng)
            {
                try
                {
                    if (this.UseOverlayPng && this.imgCurrentImage.Source != null && this.imgCurrentImage.Source.Height >= this.imgCurrentImage.Source.Width)
                    {
                        string overlaypngpath = PreferenceManager.Capture.OverlayPngPath;

                        // Loading is skipped when the wanted path is already loaded, so moving
                        // between images of the same orientation keeps the existing overlay; a
                        // change of orientation changes the path and forces a load.
                        if (overlaypngpath != this.currentOverlayPng || this.imgOverlay.Source == null)
                        {
                            // The overlay is sized to the rendered image before its new source is
                            // set, so it covers the same area as the picture.
                            MatchImageSizes();

                            this.currentOverlayPng = overlaypngpath;
                            this.imgOverlay.Source = Flow.Lib.ImageUtils.ImageLoader.LoadImage(this.currentOverlayPng);
                        }

                    }
                    else if (this.UseOverlayPng && this.imgCurrentImage.Source != null && this.imgCurrentImage.Source.Height < this.imgCurrentImage.Source.Width)
                    {
                        string overlaypngpath = PreferenceManager.Capture.HorizontalOverlayPngPath;

                        if (overlaypngpath != this.currentOverlayPng || this.imgOverlay.Source == null)
                        {
                            MatchImageSizes();

                            this.currentOverlayPng = overlaypngpath;
                            this.imgOverlay.Source = Flow.Lib.ImageUtils.ImageLoader.LoadImage(this.currentOverlayPng);
                        }
                    }
                    else
                    {
                        // currentOverlayPng is left as it was; the Source == null test above makes
                        // the next suitable call load the overlay again anyway.
                        this.imgOverlay.Source = null;
                    }
                }
                catch
                {
                    // Any failure, such as an unreadable file or PreferenceManager not yet set,
                    // leaves no overlay rather than a stale one.
                    this.imgOverlay.Source = null;
                }
            }
            else
            {
                this.imgOverlay.Source = null;
            }

        }

        /// <summary>
        /// Keeps the overlay the same size as the image whenever layout resizes it.
        /// </summary>
        private void imgCurrentImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MatchImageSizes();
        }

        /// <summary>
        /// Copies the image's rendered size, not its pixel size, so the overlay scales with the
        /// control; before the first layout pass RenderSize is 0×0.
        /// </summary>
        private void MatchImageSizes()
        {
            imgOverlay.Width = this.imgCurrentImage.RenderSize.Width;
            imgOverlay.Height = this.imgCurrentImage.RenderSize.Height;
        }

        /// <summary>
        /// Reads IsChecked instead of assuming true, so the box's current state becomes
        /// UseOverlayPng, then submits the master data context and redraws the overlay. A null
        /// IsChecked makes .Value throw, and the empty catch then leaves UseOverlayPng unchanged.
        /// </summary>
        private void checkBoxCropOverlay_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.UseOverlayPng = checkBoxCropOverlay.IsChecked.Value;
                this.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                this.CheckOverlay();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Switches between full-res and processing images and redraws lastShownImage at once. The
        /// frame is cleared first, then lastShownImage is dispatched by its exact runtime type, so
        /// an object whose type is none of the four listed ones stays cleared.
        /// </summary>
        private void checkBoxUseFullRes_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.UseFullRes = checkBoxUseFullRes.IsChecked.Value;
                this.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

                // ClearCurrentImage empties the picture and hides the group panel; the matching
                // display call below restores both where they apply.
                this.ClearCurrentImage();

                if (lastShownImage != null && lastShownImage.GetType() == typeof(SubjectImage))
                {
                    this.DisplaySelectedSubjectImage(lastShownImage as SubjectImage);
                }
                else if (lastShownImage != null && lastShownImage.GetType() == typeof(FlowImage))
                {
                    this.DisplaySelectedImage(lastShownImage as FlowImage);
                }
                else if (lastShownImage != null && lastShownImage.GetType() == typeof(HotfolderImage))
                {
                    // The HotfolderImage case goes through an as-FlowImage cast; if that type is
                    // not a FlowImage the cast yields null and DisplaySelectedImage clears the
                    // frame.
                    this.DisplaySelectedImage(lastShownImage as FlowImage);
                }
                else if (lastShownImage != null && lastShownImage.GetType() == typeof(GroupImage))
                {
                    this.DisplaySelectedGroupImage(lastShownImage as GroupImage);
                }

            }
            catch (Exception) { }
        }

        private void imgOverlay_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Saves a new flag choice for GroupImage through the project data context; an empty
        /// selection, or the flag it already has, causes no write.
        /// </summary>
        private void cmbGroupImageFlag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.GroupImage != null)
            {
                string updatedFlag = cmbGroupImageFlag.SelectedValue as string;
                if (!string.IsNullOrEmpty(updatedFlag) && updatedFlag != GroupImage.SelectedFlag)
                {
                    GroupImage.SelectedFlag = updatedFlag;
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Assigns GroupImage to every project subject whose Teacher field equals the chosen value,
        /// compared as a case-sensitive string after an as-string cast, so non-string values never
        /// match. After confirmation each subject gets AssignGroupImage with the master context's
        /// LoginID, and one SubmitChanges saves everything. AssignedTo is set even when no subject
        /// matched; the summary appears only when at least one did.
        /// </summary>
        private void btnApplyToTeacher_Click(object sender, RoutedEventArgs e)
        {
            string targetTeacher = this.cmbAllTeachers.SelectedValue as string;

            // An empty or non-string selection does nothing.
            if (!string.IsNullOrEmpty(targetTeacher))
            {
                List<Subject> subjectsToAssign = (from s in FlowController.ProjectController.CurrentFlowProject.SubjectList
                                                  where (s.SubjectData["Teacher"].Value as string) == targetTeacher
                                                  select s).ToList();
                // ShowDialog returns bool?, so a null result goes ahead as if confirmed; only
                // false returns. The count shown may be 0.
                if (new FlowMessageBox("Group Image Assigned", "You are about to assign this image to " + subjectsToAssign.Count().ToString() + " Subjects.\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                int subjectsAdded = 0;
                foreach (var s in subjectsToAssign)
                {
                    // subjectsAdded ends equal to subjectsToAssign.Count; it counts calls made,
                    // not what AssignGroupImage changed.
                    subjectsAdded++;
                    s.AssignGroupImage(this.GroupImage, FlowController.ProjectController.FlowMasterDataContext.LoginID);
                }

                this.GroupImage.AssignedTo = targetTeacher;
                this.lblAssignedTo.Content = targetTeacher;

                // A single submit after the loop and the AssignedTo update saves all assignments
                // together.
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                if (subjectsAdded > 0)
                    new FlowMessageBox("Group Image Assigned", "Group image has been assigned to " + subjectsAdded.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnApplyToTeacher_Click, keyed on the Grade field and cmbAllGrades, with
        /// AssignedTo and the label set to the grade.
        /// </summary>
        private void btnApplyToGrade_Click(object sender, RoutedEventArgs e)
        {
            string targetGrade = this.cmbAllGrades.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetGrade))
            {
                List<Subject> subjectsToAssign = (from s in FlowController.ProjectController.CurrentFlowProject.SubjectList
                                                  where (s.SubjectData["Grade"].Value as string) == targetGrade
                                                  select s).ToList();
                if (new FlowMessageBox("Group Image Assigned", "You are about to assign this image to " + subjectsToAssign.Count().ToString() + " Subjects.\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                int subjectsAdded = 0;
                foreach (var s in subjectsToAssign)
                {
                    subjectsAdded++;
                    s.AssignGroupImage(this.GroupImage, FlowController.ProjectController.FlowMasterDataContext.LoginID);
                }

                this.GroupImage.AssignedTo = targetGrade;
                this.lblAssignedTo.Content = targetGrade;

                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                if (subjectsAdded > 0)
                    new FlowMessageBox("Group Image Assigned", "Group image has been assigned to " + subjectsAdded.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnApplyToTeacher_Click, keyed on the Class field and cmbAllClasses.
        /// </summary>
        private void btnApplyToClass_Click(object sender, RoutedEventArgs e)
        {
            string targetClass = this.cmbAllClasses.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetClass))
            {
                List<Subject> subjectsToAssign = (from s in FlowController.ProjectController.CurrentFlowProject.SubjectList
                                                  where (s.SubjectData["Class"].Value as string) == targetClass
                                                  select s).ToList();

                if (new FlowMessageBox("Group Image Assigned", "You are about to assign this image to " + subjectsToAssign.Count().ToString() + " Subjects.\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                int subjectsAdded = 0;
                foreach (var s in subjectsToAssign)
                {
                    subjectsAdded++;
                    s.AssignGroupImage(this.GroupImage, FlowController.ProjectController.FlowMasterDataContext.LoginID);
                }

                this.GroupImage.AssignedTo = targetClass;
                this.lblAssignedTo.Content = targetClass;

                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                if (subjectsAdded > 0)
                    new FlowMessageBox("Group Image Assigned", "Group image has been assigned to " + subjectsAdded.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Empties the main picture and hides the group panel; imgOverlay is left for the next
        /// CheckOverlay call to replace or clear.
        /// </summary>
        internal void ClearCurrentImage()
        {
            this.imgCurrentImage.Source = null;
            this.pnlGroupImageSettings.Visibility = Visibility.Collapsed;

        }


        /// <summary>
        /// Unassigns GroupImage from each of its subject images whose subject's Grade equals the
        /// chosen value. Each one is passed to
        /// CaptureController.SubjectRecordController_ImageUnassigned in its own one-element list,
        /// then one SubmitChanges saves the result. GroupImage must be non-null here.
        /// </summary>
        private void btnRemovefromGrade_Click(object sender, RoutedEventArgs e)
        {
            string targetGrade = this.cmbAllGrades.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetGrade))
            {
                int imagesRemoved = 0;
                // Materialized with ToList before the loop, so changes the unassignment makes to
                // the group image's list cannot disturb the iteration.
                List<SubjectImage> siToRemove = (from s in this.GroupImage.GetSubjectImageList
                                                 where (s.Subject.SubjectData["Grade"].Value as string) == targetGrade
                                                 select s).ToList();
                // The confirmation names the grade and the count, which may be 0; only an explicit
                // false cancels.
                if (new FlowMessageBox("Group Image UnAssigned", "You are about to REMOVE this image from " + siToRemove.Count().ToString() + " Subjects.\n\nGrade: " + targetGrade + "\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                foreach (var si in siToRemove)
                {
                    imagesRemoved++;

                    List<SubjectImage> sis = new List<SubjectImage>();
                    sis.Add(si);

                    FlowController.CaptureController.SubjectRecordController_ImageUnassigned(this, new EventArgs<IEnumerable<SubjectImage>>(sis));
                }

                // AssignedTo is cleared only when it holds this same value; e.g. with AssignedTo
                // "3", removing grade "4" leaves the label as "3". The match is by string alone,
                // whichever category set it.
                if (this.GroupImage.AssignedTo == targetGrade)
                {
                    this.GroupImage.AssignedTo = "";
                    this.lblAssignedTo.Content = "";
                }
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                // The done message appears even when no subject image matched.
                new FlowMessageBox("Group Image Remove", "Done Removing Group Image from Grade: " + targetGrade) { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnRemovefromGrade_Click, keyed on the Teacher field and cmbAllTeachers.
        /// </summary>
        private void btnRemovefromTeacher_Click(object sender, RoutedEventArgs e)
        {
            string targetTeacher = this.cmbAllTeachers.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetTeacher))
            {
                int imagesRemoved = 0;
                List<SubjectImage> siToRemove = (from s in this.GroupImage.GetSubjectImageList
                                                 where (s.Subject.SubjectData["Teacher"].Value as string) == targetTeacher
                                                 select s).ToList();
                if (new FlowMessageBox("Group Image UnAssigned", "You are about to REMOVE this image from " + siToRemove.Count().ToString() + " Subjects.\n\nTeacher: " + targetTeacher + "\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                foreach (var si in siToRemove)
                {
                    imagesRemoved++;

                    List<SubjectImage> sis = new List<SubjectImage>();
                    sis.Add(si);

                    FlowController.CaptureController.SubjectRecordController_ImageUnassigned(this, new EventArgs<IEnumerable<SubjectImage>>(sis));
                }

                if (this.GroupImage.AssignedTo == targetTeacher)
                {
                    this.GroupImage.AssignedTo = "";
                    this.lblAssignedTo.Content = "";
                }
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                new FlowMessageBox("Group Image Remove", "Done Removing Group Image from Teacher: " + targetTeacher) { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnRemovefromGrade_Click, keyed on the Class field and cmbAllClasses.
        /// </summary>
        private void btnRemovefromClass_Click(object sender, RoutedEventArgs e)
        {
            string targetClass = this.cmbAllClasses.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetClass))
            {
                int imagesRemoved = 0;
                List<SubjectImage> siToRemove = (from s in this.GroupImage.GetSubjectImageList
                                                 where (s.Subject.SubjectData["Class"].Value as string) == targetClass
                                                 select s).ToList();
                if (new FlowMessageBox("Group Image UnAssigned", "You are about to REMOVE this image from " + siToRemove.Count().ToString() + " Subjects.\n\nClass: " + targetClass + "\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                foreach (var si in siToRemove)
                {
                    imagesRemoved++;

                    List<SubjectImage> sis = new List<SubjectImage>();
                    sis.Add(si);

                    FlowController.CaptureController.SubjectRecordController_ImageUnassigned(this, new EventArgs<IEnumerable<SubjectImage>>(sis));
                }

                if (this.GroupImage.AssignedTo == targetClass)
                {
                    this.GroupImage.AssignedTo = "";
                    this.lblAssignedTo.Content = "";
                }
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                new FlowMessageBox("Group Image Remove", "Done Removing Group Image from Class: " + targetClass) { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnApplyToTeacher_Click, keyed on the Homeroom field and cmbAllHomerooms.
        /// </summary>
        private void btnApplyToHomeroom_Click(object sender, RoutedEventArgs e)
        {
            string targetHomeroom = this.cmbAllHomerooms.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetHomeroom))
            {
                List<Subject> subjectsToAssign = (from s in FlowController.ProjectController.CurrentFlowProject.SubjectList
                                                  where (s.SubjectData["Homeroom"].Value as string) == targetHomeroom
                                                  select s).ToList();

                if (new FlowMessageBox("Group Image Assigned", "You are about to assign this image to " + subjectsToAssign.Count().ToString() + " Subjects.\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                int subjectsAdded = 0;
                foreach (var s in subjectsToAssign)
                {
                    subjectsAdded++;
                    s.AssignGroupImage(this.GroupImage, FlowController.ProjectController.FlowMasterDataContext.LoginID);
                }

                this.GroupImage.AssignedTo = targetHomeroom;
                this.lblAssignedTo.Content = targetHomeroom;

                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                if (subjectsAdded > 0)
                    new FlowMessageBox("Group Image Assigned", "Group image has been assigned to " + subjectsAdded.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnRemovefromGrade_Click, keyed on the Homeroom field and cmbAllHomerooms.
        /// </summary>
        private void btnRemovefromHomeroom_Click(object sender, RoutedEventArgs e)
        {
            string targetHomeroom = this.cmbAllHomerooms.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetHomeroom))
            {
                int imagesRemoved = 0;
                List<SubjectImage> siToRemove = (from s in this.GroupImage.GetSubjectImageList
                                                 where (s.Subject.SubjectData["Homeroom"].Value as string) == targetHomeroom
                                                 select s).ToList();
                if (new FlowMessageBox("Group Image UnAssigned", "You are about to REMOVE this image from " + siToRemove.Count().ToString() + " Subjects.\n\nHomeroom: " + targetHomeroom + "\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                foreach (var si in siToRemove)
                {
                    imagesRemoved++;

                    List<SubjectImage> sis = new List<SubjectImage>();
                    sis.Add(si);

                    FlowController.CaptureController.SubjectRecordController_ImageUnassigned(this, new EventArgs<IEnumerable<SubjectImage>>(sis));
                }

                if (this.GroupImage.AssignedTo == targetHomeroom)
                {
                    this.GroupImage.AssignedTo = "";
                    this.lblAssignedTo.Content = "";
                }
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                new FlowMessageBox("Group Image Remove", "Done Removing Group Image from Homeroom: " + targetHomeroom) { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnApplyToTeacher_Click, keyed on the Team field and cmbAllTeams.
        /// </summary>
        private void btnApplyToTeam_Click(object sender, RoutedEventArgs e)
        {
            string targetTeam = this.cmbAllTeams.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetTeam))
            {
                List<Subject> subjectsToAssign = (from s in FlowController.ProjectController.CurrentFlowProject.SubjectList
                                                  where (s.SubjectData["Team"].Value as string) == targetTeam
                                                  select s).ToList();

                if (new FlowMessageBox("Group Image Assigned", "You are about to assign this image to " + subjectsToAssign.Count().ToString() + " Subjects.\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                int subjectsAdded = 0;
                foreach (var s in subjectsToAssign)
                {
                    subjectsAdded++;
                    s.AssignGroupImage(this.GroupImage, FlowController.ProjectController.FlowMasterDataContext.LoginID);
                }

                this.GroupImage.AssignedTo = targetTeam;
                this.lblAssignedTo.Content = targetTeam;

                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                if (subjectsAdded > 0)
                    new FlowMessageBox("Group Image Assigned", "Group image has been assigned to " + subjectsAdded.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnRemovefromGrade_Click, keyed on the Team field and cmbAllTeams.
        /// </summary>
        private void btnRemovefromTeam_Click(object sender, RoutedEventArgs e)
        {
            string targetTeam = this.cmbAllTeams.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetTeam))
            {
                int imagesRemoved = 0;
                List<SubjectImage> siToRemove = (from s in this.GroupImage.GetSubjectImageList
                                                 where (s.Subject.SubjectData["Team"].Value as string) == targetTeam
                                                 select s).ToList();
                if (new FlowMessageBox("Group Image UnAssigned", "You are about to REMOVE this image from " + siToRemove.Count().ToString() + " Subjects.\nTeam: " + targetTeam + "\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                foreach (var si in siToRemove)
                {
                    imagesRemoved++;

                    List<SubjectImage> sis = new List<SubjectImage>();
                    sis.Add(si);

                    FlowController.CaptureController.SubjectRecordController_ImageUnassigned(this, new EventArgs<IEnumerable<SubjectImage>>(sis));
                }

                if (this.GroupImage.AssignedTo == targetTeam)
                {
                    this.GroupImage.AssignedTo = "";
                    this.lblAssignedTo.Content = "";
                }
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                new FlowMessageBox("Group Image Remove", "Done Removing Group Image from Team: " + targetTeam) { CancelButtonVisible = false }.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as btnApplyToTeacher_Click, keyed on the Coach field and cmbAllCoaches.
        /// </summary>
        private void btnApplyToCoach_Click(object sender, RoutedEventArgs e)
        {
            string targetCoach = this.cmbAllCoaches.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetCoach))
            {
                List<Subject> subjectsToAssign = (from s in FlowController.ProjectController.CurrentFlowProject.SubjectList
                                                  where (s.SubjectData["Coach"].Value as string) == targetCoach
                                                  select s).ToList();

                if (new FlowMessageBox("Group Image Assigned", "You are about to assign this image to " + subjectsToAssign.Count().ToString() + " Subjects.\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                int subjectsAdded = 0;
                foreach (var s in subjectsToAssign)
                {
                    subjectsAdded++;
                    s.AssignGroupImage(this.GroupImage, FlowController.ProjectController.FlowMasterDataContext.LoginID);
                }

                this.GroupImage.AssignedTo = targetCoach;
                this.lblAssignedTo.Content = targetCoach;

                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                if (subjectsAdded > 0)
                    new FlowMessageBox("Group Image Assigned", "Group image has been assigned to " + subjectsAdded.ToString() + " Subjects.") { CancelButtonVisible = false }.ShowDialog();

            }
        }


        /// <summary>
        /// Same flow as btnRemovefromGrade_Click, keyed on the Coach field and cmbAllCoaches.
        /// </summary>
        private void btnRemovefromCoach_Click(object sender, RoutedEventArgs e)
        {
            string targetCoach = this.cmbAllCoaches.SelectedValue as string;

            if (!string.IsNullOrEmpty(targetCoach))
            {
                int imagesRemoved = 0;
                List<SubjectImage> siToRemove = (from s in this.GroupImage.GetSubjectImageList
                                                 where (s.Subject.SubjectData["Coach"].Value as string) == targetCoach
                                                 select s).ToList();
                if (new FlowMessageBox("Group Image UnAssigned", "You are about to REMOVE this image from " + siToRemove.Count().ToString() + " Subjects.\n\nCoach: " + targetCoach + "\n\nAre you sure you want to do this?").ShowDialog() == false)
                {
                    return;
                }

                foreach (var si in siToRemove)
                {
                    imagesRemoved++;

                    List<SubjectImage> sis = new List<SubjectImage>();
                    sis.Add(si);

                    FlowController.CaptureController.SubjectRecordController_ImageUnassigned(this, new EventArgs<IEnumerable<SubjectImage>>(sis));
                }

                if (this.GroupImage.AssignedTo == targetCoach)
                {
                    this.GroupImage.AssignedTo = "";
                    this.lblAssignedTo.Content = "";
                }
                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                new FlowMessageBox("Group Image Remove", "Done Removing Group Image from Coach: " + targetCoach) { CancelButtonVisible = false }.ShowDialog();

            }
        }
    }
}
