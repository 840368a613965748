/*
 * Links the current subject of a project to an embedded green-screen panel. When the DataContext
 * changes, the subject's green-screen images are filtered, their full-resolution paths go to the
 * panel, and the same images fill a list box. InitializeGreenScreenPanel registers callbacks that
 * the panel uses to read and save each image's settings XML and to load oriented bitmaps. Every
 * lookup uses one filter (not suppressed, not PNG, green-screen) sorted by SubjectImageID, so a
 * list-box index is also an index into the panel's files. While the panel is hidden, the file list
 * and selection are held in two fields and replayed when it becomes visible.
 */
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib;
using System.Xml.Serialization;
using NLog;

namespace Flow.View.Edit
{
    public partial class GreenScreenEditPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the file list while the panel is hidden; null means nothing is pending.
        /// </summary>
        private string[] _lastImageFiles;
        /// <summary>
        /// Holds the selection index while the panel is hidden; -1 means nothing is pending.
        /// </summary>
        private int _lastSelNdx = -1;

        public GreenScreenEditPanel()
        {
            this.InitializeComponent();
            // A DataContext that is not a FlowProject becomes null, which clears the panel.
            this.DataContextChanged += (s, e) => UpdatePanelWithProject(this.DataContext as FlowProject);
        }
        public void InitializeGreenScreenPanel(string defaultXmlSettings)
        {
            // This must be called after construction; until it runs, the panel has no callbacks
            // and list and visibility changes are not handled.
            GreenScreenPanel.Initialize(defaultXmlSettings);
            GreenScreenPanel.Data.SetConfigurationXml = SetConfigXml;
            GreenScreenPanel.Data.GetConfigurationXml = GetConfigXml;
            GreenScreenPanel.Data.GetAdjustmentBitmap = GetAdjustedBitmap;

            SubjectImageList.ListBoxSelectionChanged += SubjectImageList_ListBoxSelectionChanged;
            GreenScreenPanel.IsVisibleChanged += GreenScreenPanel_IsVisibleChanged;
        }

        private Bitmap GetAdjustedBitmap(string image)
        {
            // The loaded bitmap is copied and then disposed so the returned image does not keep
            // the file locked.
            Bitmap bmp = new Bitmap(image);
            var orig = new Bitmap(bmp);
            bmp.Dispose();
            FlowProject project = this.DataContext as FlowProject;
            if (project == null)
                return orig;

            SubjectImage[] images = project.SubjectList.CurrentItem.SubjectImages
                .Where(si => !si.IsSuppressed && !si.IsPng && si.IsGreenscreen)
                .OrderBy(si => si.SubjectImageID)
                .ToArray();
            SubjectImage currentImage = GetCurrentSubjectImage(images, image);
            if (currentImage == null)
                return orig;
            // Orientation is in degrees: 90, 180 and 270 rotate the bitmap clockwise by that
            // amount, and any other value leaves it unrotated.
            orig.RotateFlip(GetRotateFlip(currentImage.Orientation));
            return orig;
        }
        private SubjectImage GetCurrentSubjectImage(SubjectImage[] images, string image)
        {
            if (images.Count() == 0)
                return null;

            // The list-box selection decides which image is meant; the path argument is only
            // checked when nothing is selected. For example, with index -1 and a path equal to the
            // first image's path, the first image is returned; with index -1 and another path, or
            // with index 5 of 3 images, null is returned.
            int ndx = SubjectImageList.SelectedIndex;
            if ((ndx == -1) && (images[0].ImagePathFullRes == image))
                return images[0];
            if ((ndx < 0) || (ndx >= images.Length))
                return null;
            else
                return images[ndx];
        }
        private RotateFlipType GetRotateFlip(int orientation)
        {
            switch (orientation)
            {
                case 90: return RotateFlipType.Rotate90FlipNone;
                case 180: return RotateFlipType.Rotate180FlipNone;
                case 270: return RotateFlipType.Rotate270FlipNone;
                default: return RotateFlipType.RotateNoneFlipNone;
            }
        }
        private string GetConfigXml(string image)
        {
            FlowProject project = this.DataContext as FlowProject;
            // An empty string stands for no settings, whether there is no project, no matching
            // image or null settings.
            if (project == null)
                return "";

            SubjectImage[] images = project.SubjectList.CurrentItem.SubjectImages
                .Where(si => !si.IsSuppressed && !si.IsPng && si.IsGreenscreen)
                .OrderBy(si => si.SubjectImageID).ToArray();
            SubjectImage currentImage = GetCurrentSubjectImage(images, image);
            if (currentImage == null)
                return "";
            return currentImage.GreenScreenSettings ?? "";
        }
        private void SetConfigXml(string image, string xml, Flow.GreenScreen.Data.SaveGsSettingsTo applyTo)
        {
            FlowProject project = this.DataContext as FlowProject;
            if (project == null)
                return;
            if ((project.SubjectList.Count == 0) || (project.SubjectList.CurrentItem == null))
                return;

            SubjectImage[] images = project.SubjectList.CurrentItem.SubjectImages
                .Where(si => !si.IsSuppressed && !si.IsPng && si.IsGreenscreen)
                .OrderBy(si => si.SubjectImageID).ToArray();
            // The background path is taken from the settings panel manager only when XML is being
            // saved; clearing the settings also clears the background.
            string gsBackground = string.IsNullOrEmpty(xml) ? "" :
                (Flow.GreenScreen.Managers.ManagerTracker.SettingsPanelManager as Flow.GreenScreen.Managers.Panels.DRAROTIXSettingsPanelManager).BackgroundPath;

            // The scopes filter differently: the two current-subject cases use the filtered list;
            // all-subjects takes every green-screen image, including suppressed and PNG ones;
            // current-view skips suppressed images but keeps PNGs.
            switch (applyTo) {
                case Flow.GreenScreen.Data.SaveGsSettingsTo.XThisImage:
                    SubjectImage currentImage = GetCurrentSubjectImage(images, image);
                    ApplySettingsToSubjectImage(currentImage, xml, gsBackground, project);
                    break;
                case Flow.GreenScreen.Data.SaveGsSettingsTo.XAllImagesInThisSubject:
                    images.Where(si => si.IsGreenscreen).ToList().ForEach(subjImage => {
                        ApplySettingsToSubjectImage(subjImage, xml, gsBackground, project);
                    });
                    break;
                case Flow.GreenScreen.Data.SaveGsSettingsTo.XAllImagesAndAllSubjects:
                    project.SubjectList.SelectMany(s => s.SubjectImages.Where(si => si.IsGreenscreen))
                        .ToList().ForEach(subjImage => {
                            ApplySettingsToSubjectImage(subjImage, xml, gsBackground, project);
                        });
                    break;
                case Flow.GreenScreen.Data.SaveGsSettingsTo.XCurrentView:
                    project.GetFilteredSubjectList().SelectMany(s => s.SubjectImages.Where(si => !si.IsSuppressed && si.IsGreenscreen))
                        .ToList().ForEach(subjImage => {
                            ApplySettingsToSubjectImage(subjImage, xml, gsBackground, project);
                        });
                    break;
                default:
                    break;
            }
            // The changes are submitted once, after all images are updated, whatever the scope,
            // including an unknown one.
            project.FlowProjectDataContext.SubmitChanges();
        }
        private void ApplySettingsToSubjectImage(SubjectImage subjImage, string xml, 
            string bg, FlowProject project)
        {
            // Null arrives when the selected index falls outside the filtered images.
            if (subjImage == null)
                return;
            subjImage.Subject.ClearGSCache(null);
            subjImage.GreenScreenSettings = xml ?? "";
            subjImage.GreenScreenBackground = bg;  //null or empty when no settings 
            // These timestamps and flags mark both the image and its subject as changed, so the
            // image counts as not yet in the online gallery and the subject is flagged for merge.
            subjImage.DateModified = DateTime.Now;
            subjImage.Subject.DateModified = DateTime.Now;
            subjImage.ExistsInOnlineGallery = false;
            subjImage.Subject.FlagForMerge = true;
            logger.Info("Applying Green Screen settings to subject image: subjectName='{0}' imageFileName='{1}'",
                subjImage.Subject.FormalFullName, subjImage.ImageFileName);
            // Only images that already have a Sydevex ID are marked for re-Sydevex.
            if (!string.IsNullOrEmpty(subjImage.SydevexSubjectImageID))
            {
                subjImage.ReSydevex = true;
            }
        }
        private void SubjectImageList_ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A -1 selection is moved to the first item when there are items; otherwise the
            // handler returns without changing the panel.
            if (SubjectImageList.SelectedIndex == -1)  //bad state, fix it
                if (SubjectImageList.HasContent)  //move the cursor to the first item if any exist
                    SubjectImageList.SelectedIndex = 0;
                else  //otherwize no items exist leave the index alone
                    return;

            SetSelectedIndex(SubjectImageList.SelectedIndex);
        }
        private void UpdatePanelWithProject(FlowProject project)
        {
            if ((project == null) || (project.SubjectList == null) || (project.SubjectList.Count == 0))
            {
                UpdatePanelWithSubject(null);
                return;
            }

            // The handler keeps the panel following the project's current subject; a handler is
            // added each time a project is set.
            project.SubjectList.CurrentChanged += (ss, ee) => UpdatePanelWithSubject(ee.Data);
            UpdatePanelWithSubject(project.SubjectList.CurrentItem);
        }
        private void UpdatePanelWithSubject(Subject e)
        {
            if (e == null)
            {
                // An empty array rather than null is used, so a hidden panel still gets a pending
                // empty list and clears when it is shown.
                SetImageFiles(new string[0]);
                SubjectImageList.ItemsSource = null;
                return;
            }

            // The list box shows the same filtered images in the same order, so that its index is
            // a position in the green-screen panel's images.
            SubjectImage[] gsImages = e.ImageList
                .Where(si => !si.IsSuppressed && !si.IsPng && si.IsGreenscreen)
                .OrderBy(si => si.SubjectImageID)
                .ToArray();
            string[] selImages = gsImages.Select(si => si.ImagePathFullRes).ToArray();
            SetImageFiles(selImages);
            SubjectImageList.ItemsSource = gsImages;
            if (selImages.Count() > 0)
                SetSelectedIndex(0);
        }
        private void SetImageFiles(string[] files)
        {
            // A visible panel gets the files at once; a hidden one stores them, replacing any
            // earlier pending list.
            if (GreenScreenPanel.IsVisible)
            { GreenScreenPanel.Data.SetImageFiles(files); return; }
            _lastImageFiles = files;
        }
        private void SetSelectedIndex(int ndx)
        {
            if (GreenScreenPanel.IsVisible)
            { GreenScreenPanel.SelectedIndex = ndx; return; }
            _lastSelNdx = ndx;
        }
        private void GreenScreenPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (GreenScreenPanel.IsVisible)  //copy files to GSPanel
            {
                // The files are replayed before the index so that the index refers to the new
                // list; both buffers are then reset to their empty markers.
                if (_lastImageFiles != null)
                {
                    SetImageFiles(_lastImageFiles);
                    _lastImageFiles = null;
                }
                if (_lastSelNdx != -1)
                {
                    SetSelectedIndex(_lastSelNdx);
                    _lastSelNdx = -1;
                }
                // The panel is enabled only when it holds at least one image.
                GreenScreenPanel.IsEnabled = GreenScreenPanel.Data.Images.Count() != 0;
            }
        }
    }
}
