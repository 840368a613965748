/*
 * Runs the subject edit screen. Main binds the controller to an EditContentPanel and its
 * sub-panels, and gives the same ProjectController to the order entry and green-screen
 * controllers. It then subscribes to navigator, delete-prompt, sort, search and per-image events.
 * Almost every handler works on CurrentFlowProject.SubjectList and its current subject, so a
 * project must be loaded before Main runs. The CollectionNavigator's edit state drives adding,
 * saving, cancelling and delete confirmation, and the save, cancel and delete paths set it back to
 * Browsing. The unassign and delete image handlers refuse to remove an image while an order still
 * uses it. After a removal they refilter and put the subject selection back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flow.Controller.Project;
using Flow.Controller;
using Flow.Controls.View.RecordDisplay;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel;
using Flow.View.Dialogs;
using Flow.View.Edit;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using Xceed.Wpf.DataGrid;
using MessageBox = Flow.View.Dialogs.FlowMessageBox;
using System.Diagnostics;

namespace Flow.Controller.Edit
{
    public class EditContentController
    {
        #region Private Variables
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Image filter state. In this class only the image source is written, in
        /// ImageFilter_ImageSourceChanged.
        /// </summary>
        private DateTime? _imageFilterBeginDate;
        private DateTime? _imageFilterEndDate;
        private string _imageFilterImageSource;
        private string _currentImageFilter = "No Filter";
        #endregion
        #region Public Properties
        public ProjectController ProjectController { get; set; }
        public Flow.Controller.Catalog.OrderEntryController OrderEntryController { get; set; }
        public EditContentPanel EditContentPanel { get; set; }
        /// <summary>
        /// Returns null when no ProjectController is set, so callers further down can test a single
        /// value.
        /// </summary>
        public FlowProject CurrentFlowProject
        {
            get
            {
                if (ProjectController != null)
                {
                    return ProjectController.CurrentFlowProject;
                }
                return null;
            }
        }
        /// <summary>
        /// These shortcuts read through EditContentPanel, so they can only be used after Main has
        /// assigned the panel.
        /// </summary>
        CollectionNavigator CollectionNavigator { get { return EditContentPanel.CollectionNavigator; } }
        SubjectListEditPanel SubjectListEditPanel { get { return EditContentPanel.SubjectListEditPanel; } }
        SubjectEditPanel SubjectEditPanel { get { return EditContentPanel.SubjectEditPanel; } }
        ImageEditPanel ImageEditPanel { get { return EditContentPanel.ImageEditPanel; } }
        public EditOrderEntryPanel EditOrderEntryPanel { get { return EditContentPanel.EditOrderEntryPanel; } }
        DataGridControl SubjectListDataGrid { get { return SubjectListEditPanel.SubjectListDataGrid; } }
        public GreenScreenEditController GreenScreenController { get; set; }

        #endregion

        #region Events
        /// <summary>
        /// Starts with an empty delegate, so raising the event never finds a null invocation list.
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<Subject>> CurrentSubjectChanged = delegate { };
        #endregion


        /// <summary>
        /// Public entry point for refiltering. The unassign and delete image handlers call it after
        /// they detach an image.
        /// </summary>
        public void ApplyFilter()
        {
            ApplyImageFilter();
        }

        /// <summary>
        /// Registers itself on the order entry controller as its edit controller. The green-screen
        /// controller's ProjectController stays unset until Main copies it across.
        /// </summary>
        public EditContentController(Flow.Controller.Catalog.OrderEntryController oec)
        {
            OrderEntryController = oec;
            OrderEntryController.EditContentController = this;
            GreenScreenController = new GreenScreenEditController();
        }
        /// <summary>
        /// The order matters. The panel is assigned first because SetDependencies and
        /// SetEventHandlers both read through it. SetEventHandlers subscribes to the current
        /// project's SubjectList. ProjectController is given to the green-screen controller before
        /// Initialize, because Initialize reads preferences through it.
        /// </summary>
        public void Main(EditContentPanel pnl)
        {
            EditContentPanel = pnl;
            SetDependencies();
            SetEventHandlers();
            pnl.EditContentController = this;
            OrderEntryController.ProjectController = this.ProjectController;
            EditOrderEntryPanel.OrderEntryController = OrderEntryController;
            // Column visibility is applied once the list panel has loaded, because
            // updateVisibleColumns looks up grid columns by display name.
            SubjectListEditPanel.Loaded += new RoutedEventHandler(SubjectListEditPanel_Loaded);
            GreenScreenController.ProjectController = this.ProjectController;
            GreenScreenController.Initialize(pnl.GreenScreenEditPanel, CurrentFlowProject.DefaultGSxml);
            SubjectListEditPanel.ApplyFieldFilter += new EventHandler<Lib.Helpers.EventArgs<ProjectSubjectField>>(SubjectListEditPanel_ApplyFieldFilter);
            
        }

        /// <summary>
        /// Hands the chosen subject field to the project's subject list, which applies the filter.
        /// </summary>
        void SubjectListEditPanel_ApplyFieldFilter(object sender, Lib.Helpers.EventArgs<ProjectSubjectField> e)
        {
            CurrentFlowProject.SubjectList.ApplyFieldFilter(e.Data);
        }

        void SubjectListEditPanel_Loaded(object sender, RoutedEventArgs e)
        {
            updateVisibleColumns();
        }

        /// <summary>
        /// First submits pending changes locally, so each field's IsShownInEdit reflects recent
        /// edits. It then sets the visibility of the grid column whose name equals the field's
        /// display name. Any exception ends the loop in the empty catch, and fields not yet reached
        /// keep their previous visibility.
        /// </summary>
        public void updateVisibleColumns()
        {
            try
            {
                // Returns without doing anything when no project is open.
                if (ProjectController.CurrentFlowProject == null) return;
                ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();
                foreach (var pfield in ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields)
                {
                    
                    if (pfield.IsShownInEdit)
                    {
                        SubjectListDataGrid.Columns[pfield.ProjectSubjectFieldDisplayName].Visible = true;
                    }
                    else
                    {
                        SubjectListDataGrid.Columns[pfield.ProjectSubjectFieldDisplayName].Visible = false;
                    }
                }
                SubjectListEditPanel.SubjectListDataGrid.UpdateLayout();
            }
            catch { }
        }
        

        #region Helpers

        /// <summary>
        /// The same handler is attached to the image lists of several panels, so a menu action
        /// behaves the same from any of them. Calling this method a second time attaches every
        /// handler again, and each event would then run its handler twice.
        /// </summary>
        protected void SetEventHandlers()
        {
            CollectionNavigator.EditStateChanged += new EventHandler<EditStateChangedEventArgs>(CollectionNavigator_EditStateChanged);
            EditContentPanel.ConfirmDeleteButton.Click += new RoutedEventHandler(ConfirmDeleteButton_Click);
            EditContentPanel.CancelDeleteButton.Click += new RoutedEventHandler(CancelDeleteButton_Click);
            EditContentPanel.SortInvoked += new EventHandler<Lib.Helpers.EventArgs<SortDescriptionCollection>>(EditContentPanel_SortInvoked);
            EditContentPanel.CollectionNavigator.SearchInvoked += new EventHandler<SearchInvokedEventArgs>(CollectionNavigator_SearchInvoked);

            EditContentPanel.SubjectEditPanel.SubjectImageList.UnassignImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_UnassignImageInvoked);
            EditContentPanel.SubjectListEditPanel.SubjectImageList.UnassignImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_UnassignImageInvoked);
            EditContentPanel.SubjectEditPanel.SubjectImageList.DeleteImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_DeleteImageInvoked);
            SubjectListEditPanel.SubjectImageList.DeleteImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_DeleteImageInvoked);
            EditContentPanel.SubjectEditPanel.SubjectImageList.OpenExternalEditorInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_OpenExternalEditorInvoked);
            EditContentPanel.SubjectListEditPanel.SubjectImageList.OpenExternalEditorInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_OpenExternalEditorInvoked);
            EditContentPanel.SubjectEditPanel.SubjectImageList.ToggleGreenscreenInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_ToggleGreenscreenInvoked);
            EditContentPanel.SubjectListEditPanel.SubjectImageList.ToggleGreenscreenInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_ToggleGreenscreenInvoked);
            EditContentPanel.GreenScreenEditPanel.SubjectImageList.ToggleGreenscreenInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_ToggleGreenscreenInvoked);
            EditContentPanel.SubjectEditPanel.SubjectImageList.ToggleFlagImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_ToggleFlagImageInvoked);
            EditContentPanel.SubjectListEditPanel.SubjectImageList.ToggleFlagImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_ToggleFlagImageInvoked);
            EditContentPanel.GreenScreenEditPanel.SubjectImageList.ToggleFlagImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_ToggleFlagImageInvoked);
            EditContentPanel.SubjectEditPanel.SubjectImageList.ToggleRemoteImageServiceInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_ToggleRemoteImageServiceInvoked);
            EditContentPanel.SubjectListEditPanel.SubjectImageList.ToggleRemoteImageServiceInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_ToggleRemoteImageServiceInvoked);
            EditContentPanel.SubjectEditPanel.SubjectImageList.RefreshImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_RefreshImageInvoked);
            EditContentPanel.SubjectListEditPanel.SubjectImageList.RefreshImageInvoked += new EventHandler<Lib.Helpers.EventArgs<SubjectImage>>(SubjectImageList_RefreshImageInvoked);

            SubjectListEditPanel.DataGridSortInvoked += new EventHandler<Lib.Helpers.EventArgs<SortDescriptionCollection>>(SubjectListEditPanel_DataGridSortInvoked);
            SubjectListEditPanel.UpdateVisibleColumns += new EventHandler<RoutedEventArgs>(SubjectListEditPanel_UpdateVisibleColumns);
           
            // The subscription goes to whichever SubjectList is current at this moment.
            // SetDependencies does not move it when the project changes later.
            CurrentFlowProject.SubjectList.SortCompleted += new EventHandler(SubjectListEditPanel.OnSortCompleted);
        }


        /// <summary>
        /// Assumes the sender is a ComboBox. A null selection keeps the previously chosen source,
        /// but the filter is still reapplied.
        /// </summary>
        private void ImageFilter_ImageSourceChanged(object sender, EventArgs e)
        {
            if (CurrentFlowProject != null && CurrentFlowProject.FlowMasterDataContext != null)
            {
                if (((ComboBox)sender).SelectedValue != null)
                {
                    _imageFilterImageSource = (string)((ComboBox)sender).SelectedValue;
                }
                ApplyImageFilter();
            }
        }

        void SubjectListEditPanel_UpdateVisibleColumns(object sender, RoutedEventArgs e)
        {
            updateVisibleColumns();
        }


        /// <summary>
        /// Reacts only to a change of CurrentFlowProject. The column refresh is skipped while the
        /// grid has one column or none.
        /// </summary>
        internal void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentFlowProject")
            {
                SetDependencies();
                if (SubjectListDataGrid.Columns.Count > 1)
                {
                    updateVisibleColumns();
                }
            }
        }


        /// <summary>
        /// Puts the navigator back in Browsing and rebinds the panel's DataContext to the current
        /// project, which may be null. For a project that already exists, it also removes the
        /// "Formal Name" item property from the subject list. New projects skip that step.
        /// </summary>
        private void SetDependencies()
        {
            if (CollectionNavigator != null)
            {
                CollectionNavigator.EditState = Flow.Controls.View.RecordDisplay.EditState.Browsing;
            }
            if (EditContentPanel != null)
            {
                EditContentPanel.DataContext = CurrentFlowProject;
            }

            if (CurrentFlowProject != null && !CurrentFlowProject.IsNew && CurrentFlowProject.SubjectList != null)
            {
                CurrentFlowProject.SubjectList.RemoveDataGridItemProperty("Formal Name");
            }
        }

        /// <summary>
        /// Dispatches on the old state first and then on the new one. Any pair not listed does
        /// nothing. The default branch handles every other old state but only acts when leaving
        /// ConfirmingDelete, where it hides the prompt that the Browsing to ConfirmingDelete
        /// transition showed.
        /// </summary>
        void CollectionNavigator_EditStateChanged(object sender, EditStateChangedEventArgs e)
        {
            switch (e.OldEditState)
            {
                case EditState.Browsing:
                    switch (e.NewEditState)
                    {
                        case EditState.Adding:
                            // The filter is cleared before CreateNew, so the list is unfiltered
                            // while the new record is added.
                            CurrentFlowProject.SubjectList.ClearFilter();
                            CurrentFlowProject.SubjectList.CreateNew();
                            break;
                        case EditState.ConfirmingDelete:
                            EditContentPanel.DeleteConfirmationPrompt.Visibility = Visibility.Visible;
                            break;
                    }
                    break;
                case EditState.Adding:
                    switch (e.NewEditState)
                    {
                        case EditState.Saving:
                            //check for zero count list
                            bool isNew = !CurrentFlowProject.HasSubjects;
                            // Only newly added subjects get an 8-character ticket code. Saving an
                            // edit keeps the existing code.
                            CurrentFlowProject.SubjectList.CurrentItem.TicketCode = TicketGenerator.GenerateTicketString(8);
                            CurrentFlowProject.SubjectList.SaveCurrent();
                            if(isNew)
                                SetDependencies();
                            CollectionNavigator.EditState = Flow.Controls.View.RecordDisplay.EditState.Browsing;
                            break;
                        case EditState.Cancelling:
                            CurrentFlowProject.SubjectList.CancelNew();
                            CollectionNavigator.EditState = Flow.Controls.View.RecordDisplay.EditState.Browsing;
                            break;
                    }
                    break;
                case EditState.Editing:
                    switch (e.NewEditState)
                    {
                        case EditState.Saving:
                            CurrentFlowProject.SubjectList.SaveCurrent();
                            CollectionNavigator.EditState = Flow.Controls.View.RecordDisplay.EditState.Browsing;
                            break;
                        case EditState.Cancelling:
                            CurrentFlowProject.SubjectList.RevertCurrent();
                            CollectionNavigator.EditState = Flow.Controls.View.RecordDisplay.EditState.Browsing;
                            break;
                    }
                    break;
                default:
                    if (e.OldEditState == EditState.ConfirmingDelete)
                    {
                        EditContentPanel.DeleteConfirmationPrompt.Visibility = Visibility.Collapsed;
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletes the current subject's tickets and submits them before calling DeleteCurrent. The
        /// query is deferred, so Count and the foreach each run it again. SubmitChanges is only
        /// called when at least one ticket exists. The prompt itself is hidden in
        /// CollectionNavigator_EditStateChanged whenever the old state is ConfirmingDelete.
        /// </summary>
        void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Confirm Delete button");

            //delete tickets first
            IEnumerable<SubjectTicket> tickets = from t in CurrentFlowProject.FlowProjectDataContext.SubjectTickets
                                                 where t.SubjectID == CurrentFlowProject.SubjectList.CurrentItem.SubjectID
                                                 select t;

            if (tickets.Count() > 0)
            {
                foreach (SubjectTicket ticket in tickets)
                {
                    CurrentFlowProject.FlowProjectDataContext.SubjectTickets.DeleteOnSubmit(ticket);
                }
                CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }
            //delete the subject
            CurrentFlowProject.SubjectList.DeleteCurrent();

            CollectionNavigator.EditState = Flow.Controls.View.RecordDisplay.EditState.Browsing;
        }

        void CancelDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Delete button");
            CollectionNavigator.EditState = Flow.Controls.View.RecordDisplay.EditState.Browsing;
        }

        /// <summary>
        /// Sorts requested by the panel pass false as the second argument to Sort, and sorts from
        /// the data grid header pass true.
        /// </summary>
        private void EditContentPanel_SortInvoked(object sender, Lib.Helpers.EventArgs<SortDescriptionCollection> e)
        {
            CurrentFlowProject.SubjectList.Sort(e.Data, false);
        }
        private void SubjectListEditPanel_DataGridSortInvoked(object sender, Lib.Helpers.EventArgs<SortDescriptionCollection> e)
        {
            CurrentFlowProject.SubjectList.Sort(e.Data, true);
        }

        private void FilterOnImagesCheckbox_CheckedChanged(object sender, RoutedEventArgs e)
        {
        }

        private void FilterBeginDate_Changed(object sender, EventArgs e)
        {
        }

        private void FilterEndDate_Changed(object sender, EventArgs e)
        {
        }

        private void ImageFilter_Changed(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Delegates directly to the subject list. CurrentFlowProject must not be null here.
        /// </summary>
        public void ApplyMissingImageFilter()
        {
            CurrentFlowProject.SubjectList.ApplyMissingImageFilter();
        }

        private void ApplyImageFilter()
        {
        }

        /// <summary>
        /// Removal is refused when the image has order product nodes and the current subject's
        /// order is not marked for deletion and still has packages. Note that the check reads the
        /// current subject's order, not the order of the image's own subject. If removal goes
        /// ahead, the image options are cleared, the image is detached, and a non-group image file
        /// is moved back to the capture hot folder.
        /// </summary>
        void SubjectImageList_UnassignImageInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            if (e.Data.OrderProductNodes.Count > 0 && ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SubjectOrder != null)
            {
                if (ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SubjectOrder.IsMarkedForDeletion == false)
                {
                    if (ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SubjectOrder.OrderPackages.Count > 0)
                    {
                        FlowMessageBox mb = new Flow.View.Dialogs.FlowMessageBox(
                                                "Remove Image",
                                                "You may not remove an image when there is still an order attached to the image.\nYou must first delete the order");
                        mb.CancelButtonVisible = false;
                        mb.ShowDialog();
                        return;
                    }
                }
            }

            // Clear is repeated while options remain, but the loop stops after at most 21 passes.
            int clearcount = 0;
            while (e.Data.OrderImageOptions.Count > 0)
            {
                e.Data.OrderImageOptions.Clear();
                if (++clearcount > 20) break;
            }
            
            Subject currentsub = ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
            // The subject and its position are captured before the detach, because refiltering may
            // drop this subject from the view.
            int SubIndex = ProjectController.CurrentFlowProject.SubjectList.DataGridCollectionView.CurrentPosition;
            SubjectImage imgToRemove = e.Data;
            FileInfo imageRemoved = new FileInfo(imgToRemove.ImagePath);
            if (imgToRemove != null)
            {
                CurrentFlowProject.SubjectList.CurrentItem.DetachImage(imgToRemove.ImageFileName);
                
                if (!imgToRemove.IsGroupImage)
                {
                    // The file goes into the hot folder under its original file name, while the
                    // source path is built from the current file name in the project image
                    // directory.
                    string hf = Path.Combine(ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory, imgToRemove.ImageOriginalFileName);
                    string imagePath = Path.Combine(ProjectController.CurrentFlowProject.ImageDirPath, imgToRemove.ImageFileName);
                    ProjectController.MoveFile(imagePath, hf);
                }
            }

            ApplyFilter();

            // If the subject is still visible it stays selected. Otherwise the old position is
            // reused. For example, position 4 in a view that shrinks to 4 items steps back to 3,
            // and a result of -1 is raised to 0. Any exception from the move is ignored.
            if (ProjectController.CurrentFlowProject.SubjectList.DataGridCollectionView.Contains(currentsub))
            {
                ProjectController.CurrentFlowProject.SubjectList.CurrentItem = currentsub;
            }
            else
            {
                if (SubIndex >= ProjectController.CurrentFlowProject.SubjectList.DataGridCollectionView.Count)
                {
                    SubIndex--;
                }
                if (SubIndex < 0) SubIndex = 0;
                if (SubIndex >= 0)
                {
                    try
                    {
                        ProjectController.CurrentFlowProject.SubjectList.DataGridCollectionView.MoveCurrentToPosition(SubIndex);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Starts the external editor on the full-resolution file only when both the editor and the
        /// image file exist. If either check fails, the same message about the editor preference is
        /// shown. Process.Start does not wait for the editor to exit, so the thumbnail deletion and
        /// green-screen cache clearing below run straight away in either case.
        /// </summary>
        void SubjectImageList_OpenExternalEditorInvoked(object sender, Flow.Lib.Helpers.EventArgs<SubjectImage> e)
        {
            SubjectImage imgToEdit = e.Data;
            var flowImage = new FileInfo(imgToEdit.ImagePathFullRes);
            
            var ExternalEditorPath = ProjectController.FlowMasterDataContext.PreferenceManager.Edit.ExternalEditorPath;
            if (ExternalEditorPath != null && File.Exists(ExternalEditorPath) && null != flowImage.FullName && File.Exists(flowImage.FullName))
            {
                Process p = System.Diagnostics.Process.Start(new ProcessStartInfo(ExternalEditorPath, flowImage.FullName));
            }
            else
            {
                System.Windows.MessageBox.Show("An External Editor has not been specified in Preferences->Edit");
            }

            // A file is only deleted when it lies under a thumbnails folder and is a separate file
            // from the full-resolution image.
            if (imgToEdit.ImagePath.Contains(@"\thumbnails\") && imgToEdit.ImagePath != imgToEdit.ImagePathFullRes)
                File.Delete(imgToEdit.ImagePath);
            imgToEdit.Subject.ClearGSCache(Path.Combine(CurrentFlowProject.ImageDirPath, "PLCache", "GreenScreen"));
        }
        /// <summary>
        /// Toggles the flag and stamps DateModified, then refreshes the project's hold image list.
        /// Nothing is submitted to the data context here.
        /// </summary>
        void SubjectImageList_ToggleFlagImageInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            SubjectImage img = e.Data;
            if (img.ImageFlagged == true)
                img.ImageFlagged = false;
            else
                img.ImageFlagged = true;

            // Any flag change marks the subject for merge, and an image already sent out under a
            // SYDEVEX id is marked to be sent again.
            img.Subject.FlagForMerge = true;
            if (!string.IsNullOrEmpty(img.SydevexSubjectImageID))
                img.ReSydevex = true;

            img.DateModified = DateTime.Now;

            ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateHoldImageList();
        }
        /// <summary>
        /// Turning the service on always succeeds. Turning it off only works while the status is
        /// null or "new". For example, any other status, such as one set after processing started,
        /// leaves it true and only DateModified changes.
        /// </summary>
        void SubjectImageList_ToggleRemoteImageServiceInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            SubjectImage img = e.Data;
            if (img.RemoteImageService == true)
            {
                if (img.RemoteImageServiceStatus == null || img.RemoteImageServiceStatus == "new")
                    img.RemoteImageService = false;
                else //recompute, don't uncheck... no way to know if it got started on another computer
                    img.RemoteImageService = true;
            }
            else
                img.RemoteImageService = true;
            img.DateModified = DateTime.Now;
        }
        /// <summary>
        /// An image with no settings gets the project's default green-screen XML, and one with
        /// settings has them removed. For a group image, the same value is copied to every subject
        /// image in the group and each of those subjects is flagged for merge. The result is
        /// submitted at once.
        /// </summary>
        void SubjectImageList_ToggleGreenscreenInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            SubjectImage img = e.Data;
            if (string.IsNullOrEmpty(img.GreenScreenSettings))
                img.GreenScreenSettings = ProjectController.CurrentFlowProject.DefaultGSxml;
            else
                img.GreenScreenSettings = null;

            img.Subject.FlagForMerge = true;
            img.UpdateGS();

            if (img.IsGroupImage)
            {
                foreach (var gi in img.GroupImage.GetSubjectImageList)
                {
                    gi.GreenScreenSettings = img.GreenScreenSettings;
                    gi.Subject.FlagForMerge = true;
                }
            }
            ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
        }
        /// <summary>
        /// Refreshes the file information before reloading the image. The green-screen cache is
        /// cleared only for green-screen images.
        /// </summary>
        void SubjectImageList_RefreshImageInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            SubjectImage img = e.Data;
            img.FlowImage.Refresh();
            img.RefreshImage();
            if (img.IsGreenscreen)
            {
                img.Subject.ClearGSCache(Path.Combine(CurrentFlowProject.ImageDirPath, "PLCache", "GreenScreen"));
            }
        }
        /// <summary>
        /// Uses the same order check as unassign, but also refuses removal while image options
        /// remain instead of clearing them. If removal goes ahead, the image is detached and its
        /// full-resolution file is deleted.
        /// </summary>
        void SubjectImageList_DeleteImageInvoked(object sender, Lib.Helpers.EventArgs<SubjectImage> e)
        {
            if (e.Data.OrderProductNodes.Count > 0 &&
                ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SubjectOrder != null &&
                ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SubjectOrder.IsMarkedForDeletion == false)
            {
                if (ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SubjectOrder.OrderPackages.Count > 0)
                {
                    FlowMessageBox mb = new Flow.View.Dialogs.FlowMessageBox(
                                            "Remove Image",
                                            "You may not remove an image when there is still an order attached to the image.\nYou must first delete the order");
                    mb.CancelButtonVisible = false;
                    mb.ShowDialog();
                    return;
                }
            }

            // The check reads the image passed in the event.
            if (e.Data.OrderImageOptions.Count > 0)
            {
                FlowMessageBox mb = new Flow.View.Dialogs.FlowMessageBox(
                                        "Remove Image",
                                        "You may not remove an image when there is still an Image Option attached to the image.\nYou must first delete the Image Option in Order Entry");
                mb.CancelButtonVisible = false;
                mb.ShowDialog();
                return;
            }
            
            
            Subject currentsub = ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
            int SubIndex = ProjectController.CurrentFlowProject.SubjectList.DataGridCollectionView.CurrentPosition;
            SubjectImage imgToRemove = e.Data;
            FileInfo imageRemoved = new FileInfo(imgToRemove.ImagePath);
            if (imgToRemove != null)
            {
                CurrentFlowProject.SubjectList.CurrentItem.DetachImage(imgToRemove.ImageFileName);

                string fullresPath = imgToRemove.ImagePathFullRes;

                // With no full-resolution path, the file is taken to be the image file name in the
                // project image directory.
                if (string.IsNullOrEmpty(fullresPath))
                {
                    fullresPath = Path.Combine(ProjectController.CurrentFlowProject.ImageDirPath, imgToRemove.ImageFileName);

                }
                DeleteFileAfterGC(fullresPath);
            }

            ApplyFilter();

            // Restores the selection as unassign does, with two differences. A position of -1
            // skips the move instead of being raised to 0, and exceptions from the move are not
            // caught here.
            if (ProjectController.CurrentFlowProject.SubjectList.DataGridCollectionView.Contains(currentsub))
            {
                ProjectController.CurrentFlowProject.SubjectList.CurrentItem = currentsub;
            }
            else
            {
                if (SubIndex >= ProjectController.CurrentFlowProject.SubjectList.DataGridCollectionView.Count)
                {
                    SubIndex--;
                }
                if (SubIndex >= 0)
                {
                    ProjectController.CurrentFlowProject.SubjectList.DataGridCollectionView.MoveCurrentToPosition(SubIndex);
                }
            }            
        }

        /// <summary>
        /// Forces a full collection and waits for pending finalizers before deleting, so finalizers
        /// of unreferenced objects still holding the file run first. FileInfo.Delete throws
        /// IOException if the file is still in use, and does nothing if the file is absent.
        /// </summary>
        internal void DeleteFileAfterGC(string path)
        {
            var fi = new FileInfo(path);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            fi.Delete();

        }
        /// <summary>
        /// Toggles the Order Entry tab. Any state other than Visible, whether Hidden or Collapsed,
        /// becomes Visible.
        /// </summary>
        internal void DisplayOrderEntry()
        {
            if (EditContentPanel.OrderEntryTabItem.Visibility == System.Windows.Visibility.Visible)
            {
                EditContentPanel.OrderEntryTabItem.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                EditContentPanel.OrderEntryTabItem.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// A definite barcode scan moves the current item to the first match and leaves the filter
        /// alone, and finding no match leaves the selection unchanged. Any other search filters the
        /// list by the criterion and the field description.
        /// </summary>
        void CollectionNavigator_SearchInvoked(object sender, SearchInvokedEventArgs e)
        {
            IEnumerable<Subject> matchingSubject = null;
            if (e.IsDefiniteBarcodeScan)
            {
                matchingSubject = CurrentFlowProject.SubjectList.PerformBarcodeLookup(e.Criterion);
                if (matchingSubject != null && matchingSubject.Count() > 0)
                {
                    //mark as current
                    CurrentFlowProject.SubjectList.MoveCurrentTo(matchingSubject.ElementAt(0));
                }
            }
            else
            {
                CurrentFlowProject.SubjectList.ApplyFilter(e.Criterion, e.FieldDesc);
            }
        }

        /// <summary>
        /// Passes scanner text to the navigator, together with whether it ended with a carriage
        /// return.
        /// </summary>
        public void InvokeScan(String scanText, bool endsWithCarriageReturn)
        {
            CollectionNavigator.InvokeScan(scanText, endsWithCarriageReturn);
        }

        #endregion

    }
}
