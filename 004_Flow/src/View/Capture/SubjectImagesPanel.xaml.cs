/*
 * Shows the current project's subject images and group photos and relays user actions outward as
 * events rather than acting on them. A double-click on subject images raises ImageUnassigned. The
 * list's greenscreen, flag and remote-service toggles are re-raised with this panel as sender, and
 * group-photo selection changes are logged and raised as SelectedGroupImageChanged. DataContext is
 * expected to be the current FlowProject, swapped by ProjectController_PropertyChanged, and
 * setting FlowController caches its preference manager.
 */
using NLog;
using Flow.Controller.Capture;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Flow.Controls.View.ImageDisplay;
using System.Windows.Input;
using System.Printing;
using System.Windows.Threading;
using System.Windows.Markup;
using System.ComponentModel;
using Rebex;
using Flow.Lib.Preferences;
using Flow.Schema;
using System.Web.UI.WebControls;
using Flow.Lib.Helpers;
using static System.Net.Mime.MediaTypeNames;
using LogLevel = NLog.LogLevel;

namespace Flow.View.Capture
{
    public partial class SubjectImagesPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private Flow.Controller.FlowController _flowController;
        public Flow.Controller.FlowController FlowController
        {
            get { return _flowController; }
            // The value must be non-null, with a project controller and a data context, because
            // the preference manager is read from it without checks; assigning null throws.
            set { _flowController = value; PreferenceManager = _flowController.ProjectController.FlowMasterDataContext.PreferenceManager; }
        }

        /// <summary>
        /// Only a CurrentFlowProject change swaps the DataContext. The sender is as-cast to
        /// ProjectController, so a sender of another type throws here.
        /// </summary>
        internal void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentFlowProject")
            {
                DataContext = (sender as Flow.Controller.Project.ProjectController).CurrentFlowProject;
            }
        }

        private PreferenceManager PreferenceManager { get; set; }

        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<IEnumerable<SubjectImage>>> ImageUnassigned = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<SubjectImage>> ToggleGreenscreenInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<SubjectImage>> ToggleFlagImageInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<SubjectImage>> ToggleRemoteImageServiceInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<GroupImage>> SelectedGroupImageChanged = delegate { };

        private FlowImage selectedFlowImage { get; set; }

        private string currentOverlayPng { get; set; }

        public SubjectImagesPanel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void uxSubjectImages_Drop(object sender, DragEventArgs e)
        {
        }

        private void uxSubjectImageList_ImageDoubleClick(object sender, EventArgs e)
        {
            // The event carries the collection returned by GetSelectedItems, so handlers must cope
            // with one image, several images or none.
            var items = SubjectImageList.GetSelectedItems<SubjectImage>();
            ImageUnassigned(this, new Lib.Helpers.EventArgs<IEnumerable<SubjectImage>>(items));
        }

        private void CollectionNavigator_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SubjectImageList_MouseEnter(object sender, MouseEventArgs e)
        {
            // Returns early when no project is bound, since the cast below needs a FlowProject.
            if (DataContext == null)
            {
                return;
            }

            FlowMasterDataContext dc = ((FlowProject)DataContext).FlowMasterDataContext;
        }

        private void GroupPhotoListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is reported, and an item that is not a GroupImage
            // becomes null through the as-cast. A change that only deselects reports null, so
            // listeners can clear their state.
            if (e.AddedItems.Count > 0)
            {
                var groupImage = e.AddedItems[0] as GroupImage;
                OnSelectedGroupImageChanged(groupImage);
            }
            else
            {
                OnSelectedGroupImageChanged(null);
            }
        }

        private void GroupPhotoListbox_ImageDoubleClick(object sender, EventArgs e)
        {
        }

        private void GroupPhotoListbox_DeleteImageClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Re-raises the list's request with this panel as sender and drops requests that carry no
        /// image.
        /// </summary>
        private void SubjectImageList_ToggleGreenscreenInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            if (e.Data != null)
            {
                SubjectImage subjectImage = e.Data;
                if (subjectImage != null)
                {
                    ToggleGreenscreenInvoked(this, new Lib.Helpers.EventArgs<SubjectImage>(subjectImage));
                }
            }
        }

        private void SubjectImageList_ToggleFlagImageInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            if (e.Data != null)
            {
                SubjectImage subjectImage = e.Data;
                if (subjectImage != null)
                {
                    ToggleFlagImageInvoked(this, new Lib.Helpers.EventArgs<SubjectImage>(subjectImage));
                }
            }
        }

        private void SubjectImageList_ToggleRemoteImageServiceInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            if (e.Data != null)
            {
                SubjectImage subjectImage = e.Data;
                if (subjectImage != null)
                {
                    ToggleRemoteImageServiceInvoked(this, new Lib.Helpers.EventArgs<SubjectImage>(subjectImage));
                }
            }
        }

        /// <summary>
        /// Logs the file name, or the text null when nothing is selected, before notifying
        /// listeners; a null image is passed on as is.
        /// </summary>
        protected void OnSelectedGroupImageChanged(GroupImage image)
        {
            logger.Info("Selected group image changed and is now {0}", image == null ? "null" : image.ImageFileName);
            SelectedGroupImageChanged(this, new Lib.Helpers.EventArgs<GroupImage>(image));
        }
    }
}
