/*
 * Hosts a subject record view whose DataContext is cast to FlowProject, and turns child-control
 * events into its own public events or into saves. Image actions from the image list are re-raised
 * with this control as sender, so an owner can act on them: double-click unassign, greenscreen,
 * flag and remote image service. The order-entry, submit-orders and adjust-images buttons raise
 * plain events. CheckBox_Click, chkIsReady_Click and check changes from the field area submit the
 * project data context at once, while a ticket scan asks the collection navigator to save the
 * record. On mouse entry, the image list's unassign and flag buttons are shown or hidden according
 * to the master data context's permissions.
 */
using Flow.Controls.View.ImageDisplay;
using Flow.Lib;
using Flow.Lib.Helpers;

using Flow.Schema.LinqModel.DataContext;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using NLog;
using System.Data.Linq;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// A control for displaying and editing Subject records
    /// </summary>
    public partial class SubjectRecordDisplay : System.Windows.Controls.UserControl
    {
        #region " Fields "

        /// <summary>
        /// The default is Visible when nothing sets or binds the property.
        /// </summary>
        protected static DependencyProperty CollectionNavigatorVisibilityProperty = DependencyProperty.Register(
            "CollectionNavigatorVisibility",
            typeof(Visibility),
            typeof(SubjectRecordDisplay),
            new PropertyMetadata(Visibility.Visible));

        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        public Visibility CollectionNavigatorVisibility
        {
            get { return (Visibility)GetValue(CollectionNavigatorVisibilityProperty); }
            set { SetValue(CollectionNavigatorVisibilityProperty, value); }
        }

        #region " Constructor "


        /// <summary>
        /// Initializes a new instance of the <see cref="SubjectRecordDisplay"/> class.
        /// </summary>
        public SubjectRecordDisplay()
        {
            InitializeComponent();
        }
        #endregion

        #region " Events "

        /// <summary>
        /// Occurs when [image unassigned].
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<IEnumerable<SubjectImage>>> ImageUnassigned = (e, g) => { };
        /// <summary>
        /// Like ImageUnassigned, each event starts with an empty handler, so raising it with no
        /// subscribers needs no null check.
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<SubjectImage>> ToggleGreenscreenInvoked = (e, g) => { };
        public event EventHandler<Lib.Helpers.EventArgs<SubjectImage>> ToggleFlagImageInvoked = (e, g) => { };
        public event EventHandler<Lib.Helpers.EventArgs<SubjectImage>> ToggleRemoteImageServiceInvoked = (e, g) => { };
        public event EventHandler ShowOrderEntry = (e, g) => { };
        public event EventHandler ShowSubmitOrders = (e, g) => { };
        public event EventHandler ShowAdjustImages = (e, g) => { };

        #endregion


        /// <summary>
        /// Handles the Drop event of the subject images.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void uxSubjectImages_Drop(object sender, DragEventArgs e)
        {
        }

        #region " Double Click "

        /// <summary>
        /// Handles the ImageDoubleClick event of the uxSubjectImageList control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void uxSubjectImageList_ImageDoubleClick(object sender, System.EventArgs e)
        {
            // The selection from SubjectImageList is passed on as one ImageUnassigned event, and
            // the actual unassigning is left to subscribers.
            IEnumerable<SubjectImage> SubjectImages = this.SubjectImageList.GetSelectedItems<SubjectImage>();

            ImageUnassigned(this, new Lib.Helpers.EventArgs<IEnumerable<SubjectImage>>(SubjectImages));
        }

        #endregion

        #region " Collection Navigator Loaded "

        private void CollectionNavigator_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region " Mouse Enter - Image List "

        private void SubjectImageList_MouseEnter(object sender, MouseEventArgs e)
        {
            // Without a DataContext there is no project to read permissions from, so the buttons
            // keep their current visibility.
            if (this.DataContext == null) return;
            // A non-null DataContext that is not a FlowProject throws InvalidCastException here.
            FlowMasterDataContext mdc = ((FlowProject)this.DataContext).FlowMasterDataContext;

            // The cast requires the sender to be a FlowImageListBoxSubjectRecordTemp; any other
            // sender type throws before the null check below.
            FlowImageListBoxSubjectRecordTemp control = (FlowImageListBoxSubjectRecordTemp)sender;

            if (mdc == null || control == null) return;

            //if unassigning images is allowed then set the block visibility true
            //we need to wrap this in a try-catch because if the user has just opened
            //up the app then the currentsubject may not yet have been set
            try
            {
                // A granted permission gives Visible, and a denied one gives Hidden, which keeps
                // the button's layout space instead of collapsing it.
                control.UnAssignButtonVisibility = mdc.PreferenceManager.Permissions.CanUnassignImagesFromSubjects ? Visibility.Visible : Visibility.Hidden;
                control.FlagAsButtonVisibility = mdc.PreferenceManager.Permissions.CanFlagImageAs ? Visibility.Visible : Visibility.Hidden;
            }
            catch (NullReferenceException exc)
            {
                // Only NullReferenceException is caught. A button set before the exception keeps
                // its new visibility, and the other keeps its previous one.
                logger.WarnException("Ignoring an exception: ", exc);
            }
        }

        #endregion

        /// <summary>
        /// Pending changes in the project data context are written straight away on each click.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ((FlowProject)this.DataContext).FlowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// The packages label and the add-package button both raise ShowOrderEntry, passing their
        /// mouse or routed args through as the EventArgs.
        /// </summary>
        private void lblPackages_Click(object sender, MouseButtonEventArgs e)
        {
            ShowOrderEntry(this, e);
        }

        private void AddPackageButton_Click(object sender, RoutedEventArgs e)
        {
            ShowOrderEntry(this, e);
        }

        private void SubmitOrdersButton_Click(object sender, RoutedEventArgs e)
        {
            ShowSubmitOrders(this, e);
        }

        /// <summary>
        /// Re-raises the list's request with this control as sender; a null payload is dropped.
        /// </summary>
        private void SubjectImageList_ToggleGreenscreenInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            if (e.Data != null)
            {
                SubjectImage SubjectImage = e.Data;

                if (SubjectImage != null)
                {
                    ToggleGreenscreenInvoked(this, new Lib.Helpers.EventArgs<SubjectImage>(SubjectImage));
                }
            }
        }

        /// <summary>
        /// Same pattern as the greenscreen handler, for the flag toggle.
        /// </summary>
        private void SubjectImageList_ToggleFlagImageInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            if (e.Data != null)
            {
                SubjectImage SubjectImage = e.Data;

                if(SubjectImage != null)
                {
                    ToggleFlagImageInvoked(this, new Lib.Helpers.EventArgs<SubjectImage>(SubjectImage));
                }
            }
        }

        /// <summary>
        /// Same pattern as the greenscreen handler, for the remote image service toggle.
        /// </summary>
        private void SubjectImageList_ToggleRemoteImageServiceInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            if (e.Data != null)
            {
                SubjectImage SubjectImage = e.Data;

                if(SubjectImage != null)
                {
                    ToggleRemoteImageServiceInvoked(this, new Lib.Helpers.EventArgs<SubjectImage>(SubjectImage));
                }
            }
        }

        private void SubjectRecordWrapDisplay_TicketScanTyped(object sender, Lib.Helpers.EventArgs<bool> e)
        {
            // A TicketScanTyped from the field area saves the record through the navigator instead of
            // submitting the data context directly.
            this.CollectionNavigator.SaveRecord();
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Same immediate submit as CheckBox_Click, for chkIsReady.
        /// </summary>
        private void chkIsReady_Click(object sender, RoutedEventArgs e)
        {
            ((FlowProject)this.DataContext).FlowProjectDataContext.SubmitChanges();
        }

        /// <summary>
        /// Raises ShowAdjustImages and passes the crop button's routed args through as EventArgs.
        /// </summary>
        private void btnCrop_Click(object sender, RoutedEventArgs e)
        {
            ShowAdjustImages(this, e);
        }

        /// <summary>
        /// Raised when a boolean field in SubjectRecordWrapDisplay changes; the change is committed
        /// at once through SubmitChanges on the project data context.
        /// </summary>
        private void SubjectRecordWrapDisplay_CheckChanged(object sender, Lib.Helpers.EventArgs<bool> e)
        {
            ((FlowProject)this.DataContext).FlowProjectDataContext.SubmitChanges();
        }

        private void SubjectImageList_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }
    }
}
