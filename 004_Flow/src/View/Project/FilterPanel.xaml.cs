/*
 * Lets the user narrow the current project's subject list and hide individual images, in two ways.
 * The radio-button path (btnApplyFilter_Click) clears any filter and then applies each checked
 * option in turn through the project's SubjectList, building a display name as it goes. The list
 * path (btnApplyFilterNew_Click) evaluates every FilterSet in CurrentFilters against every subject
 * and intersects the per-filter results into one list of IDs. It also marks images that fail date
 * or photographer rules as suppressed. Both paths share the SubjectList filter state and the
 * images' IsSuppressed flags, and ClearFilter resets both. FlowController must already be resolved
 * from the DataContext before any button is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flow.Controller;
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using Flow.Lib.Preferences;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.Utility;
using Flow.View.Dialogs;
using Flow.View.Project.Base;
using DatePicker = Xceed.Wpf.Controls.DatePicker;
using Image = System.Windows.Controls.Image;
using NLog;
using System.Windows.Input;

namespace Flow.View.Project
{
    /// <summary>
    /// Interaction logic for FilterPanel.xaml
    /// </summary>
    public partial class FilterPanel : ProjectPanelBase
    {
        /// <summary>
        /// Shared logger for the class; only the catch block of btnApplyFilter_Click writes to it.
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Subscribes to DataContextChanged so that FlowController is set every time a controller
        /// is assigned as the panel's DataContext.
        /// </summary>
        public FilterPanel()
        {
            InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(FilterPanel_DataContextChanged);
        }
        #region Controls

        /// <summary>
        /// Resolves FlowController from the new DataContext. A ProjectController supplies its
        /// FlowController, and a FlowController is used directly. Any other type, or a null
        /// context, leaves the previously set FlowController unchanged.
        /// </summary>
        void FilterPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;
            // GetType() equality is an exact match, so an instance of a subclass of either
            // controller falls through both branches and is ignored.
            if (DataContext.GetType() == typeof(ProjectController))
            {
                this.FlowController = (DataContext as ProjectController).FlowController;
            }
            else if (DataContext.GetType() == typeof(FlowController))
            {
                this.FlowController = (DataContext as FlowController);
            }
        }

        /// <summary>
        /// Drop-down handler for the search field combo box; its body is empty, so opening the list
        /// has no effect here.
        /// </summary>
        private void cmbSearchField_DropDownOpened(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Focus handler for the search box; it performs no action.
        /// </summary>
        private void SearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void SearchTextBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void SearchTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void cmbImageSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Resets the project filter, then sets the "no filter" radio buttons so the next Apply
        /// starts from a neutral selection. It refreshes the current subject's images because
        /// ClearFilter has just unsuppressed every image.
        /// </summary>
        private void btnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            ClearFilter();
            rdoNoSubjectFilter.IsChecked = true;
            rdoNoImageFilter.IsChecked = true;
            rdoNoImageFlagFilter.IsChecked = true;
            // A subject list can have no current item, for example when it is empty, so the
            // refresh is guarded.
            if (CurrentFlowProject.SubjectList.CurrentItem != null)
                CurrentFlowProject.SubjectList.CurrentItem.RefreshSubjectImages();

            // Order packages and order filter values are recomputed only when the order view is
            // set to follow the filtered subjects; otherwise the order view is left as it was.
            if(CurrentFlowProject.FlowProjectDataContext.OrderFilterFilteredSubjects)
            {
                CurrentFlowProject.FlowProjectDataContext.UpdateFilteredOrderPackages();
                CurrentFlowProject.FlowProjectDataContext.UpdateOrderFilterValues();
            }
        }

        /// <summary>
        /// Returns the project to an unfiltered state. It removes the subject filter, sets both
        /// image date preferences to now, clears every image's suppression flag, resets the name
        /// and summary, and resets the filter criterion. Both apply paths call this, so any step
        /// added here also runs before every radio-button filter.
        /// </summary>
        public void ClearFilter()
        {
            // Without a ProjectController there is no subject list to reset, so nothing at all is
            // changed, including the image flags.
            if (ProjectController == null)
                return;
            ProjectController.CurrentFlowProject.SubjectList.ClearFilter();
            // Both bounds are set to the same moment, so the date range held in preferences starts
            // out with zero width.
            FlowMasterDataContext.PreferenceManager.Edit.ImageFilterBeginDate = DateTime.Now;
            FlowMasterDataContext.PreferenceManager.Edit.ImageFilterEndDate = DateTime.Now;
            
            // Images are unsuppressed across the whole project, not only for visible subjects,
            // because the list-based date and photographer filters can suppress images of any
            // subject.
            foreach (SubjectImage si in CurrentFlowProject.FlowProjectDataContext.SubjectImages)
            {
                si.IsSuppressed = false;
            }
            
            // After the filter is removed there may be no selected subject. The list is then moved
            // to position 1, but only when it holds more than one subject; with exactly one
            // subject the position is left alone.
            if (CurrentFlowProject.SubjectList.CurrentItem == null && CurrentFlowProject.SubjectList.Count > 1)
            {
                CurrentFlowProject.SubjectList.CurrentOrdinalPosition = 1;
            }
            // The display text for the unfiltered state; the apply paths overwrite it with their
            // own generated name.
            CurrentFlowProject.SubjectList.CurrentFilterName = "No Filter Set";
            CurrentFlowProject.SubjectList.UpdateFilterSummary();
            // This reaches the same subject list as CurrentFlowProject above, but through the
            // FlowController's ProjectController.
            FlowController.ProjectController.CurrentFlowProject.SubjectList.ResetFilterCriterion();
        }

        /// <summary>
        /// Applies the radio-button filters. Each checked option below runs in source order and
        /// either replaces or narrows the subject list, and most append their description to
        /// filterName. An empty result restores the unfiltered list and the earlier position and
        /// shows a message. Any exception is logged and reported in a dialog.
        /// </summary>
        private void btnApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            // The position is read before ClearFilter, because ClearFilter can move the list to
            // position 1 when no item is current.
            int currPos = CurrentFlowProject.SubjectList.CurrentOrdinalPosition; //if filtering doesn't work, we'll want to go back to this subject
            this.ClearFilter();
            // Accumulates the human-readable description of every option that was applied; it is
            // stored as CurrentFilterName at the end.
            string filterName = "";

            // Anything thrown inside, such as a null SelectedValue on one of the combo boxes,
            // lands in the catch. The order-filter refresh after the catch still runs.
            try
            {
                //By a field value being 'contained' within a string
                if (rdoStringMatch.IsChecked == true)
                {
                    // Only filter through the STUFF that's already filtered.
                    if (CurrentFlowProject.SubjectList.DataGridCollectionView != null && CurrentFlowProject.SubjectList.DataGridCollectionView.Count > 0)
                    {
                        //Get the subjects that are currently in the filtered list.
                        List<int> intSubjNarrow = CurrentFlowProject.SubjectList.GetQueryResultIndices(SearchTextBox.Text, false, cmbSearchField.SelectedValue.ToString()).ToList();
                        // ClearFilter ran just before, so the view here normally holds the whole
                        // list. The query result indices are passed on as subject IDs to narrow
                        // it.
                        CurrentFlowProject.SubjectList.NarrowFilterByTheseSubjectIDs(intSubjNarrow);
                    }
                    else
                        CurrentFlowProject.SubjectList.ApplyFilter(SearchTextBox.Text, cmbSearchField.SelectedValue.ToString());

                    // Only the string-match option records a record count on the
                    // ProjectController; the other options leave FilterRecordCount as it was.
                    FlowController.ProjectController.FilterRecordCount = CurrentFlowProject.SubjectList.RecordCount;
                    // For example, field "LastName" with text "Smi" produces "LastName contains
                    // Smi".
                    filterName += cmbSearchField.SelectedValue.ToString() + " contains " + SearchTextBox.Text;

                }

                // Keeps subjects that have an image whose SourceComputer equals the selected
                // source. Both sides are lower-cased, so the match ignores case.
                if (rdoPhotographedBy.IsChecked == true)
                {
                    FlowController.ProjectController.CurrentFlowProject.SubjectList
                    .FilterOnTheseImages(CurrentFlowProject.FlowProjectDataContext.SubjectImages
                                         .Where(i => i.SourceComputer.ToLower() == cmbImageSource.SelectedValue.ToString().ToLower()).ToList());
                    // The text is appended with no separator, so it runs straight on from a
                    // string-match description when both options are checked.
                    filterName += "Subjects Assinged By " + cmbImageSource.SelectedValue.ToString();
                }

                // Filters on the assigned time of images. It starts from all project images, or
                // only from images of subjects already in view when an earlier option in this
                // click has filtered the list.
                if (rdoDateRange.IsChecked == true)
                {
                    var imgs = CurrentFlowProject.FlowProjectDataContext.SubjectImages.ToList();

                    // ClearFilter at the top removed any older filter, so IsFiltered is true here
                    // only when string match or photographer filtering has just run. The date
                    // range then narrows their result instead of searching the whole project.
                    if(CurrentFlowProject.SubjectList.IsFiltered)
                    {

                        imgs = new List<SubjectImage>();

                        // Gathers every image of every subject currently shown in the data grid
                        // view.
                        foreach(var s in CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects())
                        {
                            foreach(var img in s.SubjectImages)
                            {
                                imgs.Add(img);
                            }
                        }
                    }
                    // With only "after" checked, the lower bound is inclusive (>=). With neither
                    // box checked, no date filter runs and nothing is added to the name.
                    if (chkAfterDate.IsChecked == true && chkBeforeDate.IsChecked == false)
                    {

                        
                        // SelectedDate is nullable. If no date is picked, the lifted comparison is
                        // false for every image, so no image passes.
                        FlowController.ProjectController.CurrentFlowProject.SubjectList.FilterOnTheseImages(imgs.Where(i => i.DateAssigned >= calAfterDate.SelectedDate).ToList());
                        filterName += "Images Assigned After " + calAfterDate.SelectedDate.ToString();
                    }
                    if (chkAfterDate.IsChecked == false && chkBeforeDate.IsChecked == true)
                    {
                        // With only "before" checked, the upper bound is inclusive (<=).
                        FlowController.ProjectController.CurrentFlowProject.SubjectList.FilterOnTheseImages(imgs.Where(i => i.DateAssigned <= calBeforeDate.SelectedDate).ToList());
                        filterName += "Images Assigned Before " + calBeforeDate.SelectedDate.ToString();
                    }
                    if (chkAfterDate.IsChecked == true && chkBeforeDate.IsChecked == true)
                    {
                        // Both bounds are inclusive here, unlike the strict comparisons used by
                        // the list-based date filter further down.
                        FlowController.ProjectController.CurrentFlowProject.SubjectList.FilterOnTheseImages(imgs.Where(
                            i => i.DateAssigned <= calBeforeDate.SelectedDate && i.DateAssigned >= calAfterDate.SelectedDate).ToList());
                        filterName += "Images Assigned Between " + calAfterDate.SelectedDate.ToString() + " and " + calBeforeDate.SelectedDate.ToString();
                    }
                }


                // Keeps subjects with at least one image that has any order product nodes.
                if (rdoImagesWithOrders.IsChecked == true)
                {
                    FlowController.ProjectController.CurrentFlowProject.SubjectList
                    .FilterOnTheseImages(CurrentFlowProject.ImageList
                                         .Where(si => si.OrderProductNodes.Count() > 0)
                                         .ToList());
                    filterName += "Images tied to orders";
                }

                if (rdoImagesWithColorCorrections.IsChecked == true)
                {
                    // An image counts as corrected when any one of the six adjustment values is
                    // non-zero; all six must be zero for it to be excluded.
                    FlowController.ProjectController.CurrentFlowProject.SubjectList
                    .FilterOnTheseImages(CurrentFlowProject.ImageList
                                         .Where(si => si.Density != 0 || si.Sharpen != 0 || si.Contrast != 0 || si.Red != 0 || si.Green != 0 || si.Blue != 0)
                                         .ToList());
                    filterName += "Images with color corrections";
                }

                // Adds a joining separator only when earlier text exists. The image-flag branches
                // below assign filterName instead of appending, so they replace the whole text.
                if (filterName.Length > 0)
                    filterName += " & ";
                if (rdoImageFlag.IsChecked == true)
                {
                    // Flags are recognised by a lower-cased substring test on the selected text.
                    // "is not hold image" does not contain "is hold image", so the two tests
                    // cannot both match.
                    if (cmbImageFlag.SelectedValue.ToString().ToLower().Contains("is hold image"))
                    {
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseImages(CurrentFlowProject.FlowProjectDataContext.HoldImageList);
                        filterName = "Images On Hold";
                    }
                    else if (cmbImageFlag.SelectedValue.ToString().ToLower().Contains("is not hold image"))
                    {
                        // Copies the project image list and removes each hold image from the copy,
                        // leaving only images not on hold. Remove takes out one matching entry per
                        // call.
                        List<SubjectImage> imgList = new List<SubjectImage>(CurrentFlowProject.ImageList);
                        foreach (var i in CurrentFlowProject.FlowProjectDataContext.HoldImageList)
                        {
                            imgList.Remove(i);
                        }

                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseImages(imgList);
                        filterName = "Images NOT On Hold";
                    }
                    else if (cmbImageFlag.SelectedValue.ToString().ToLower().Contains("is primary image"))
                    {
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseImages(CurrentFlowProject.ImageList.Where(i => i.IsPrimary).ToList());
                        filterName = "Is Primary Image";
                    }
                    else if (cmbImageFlag.SelectedValue.ToString().ToLower().Contains("is not primary image"))
                    {
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseImages(CurrentFlowProject.ImageList.Where(i => i.IsNotPrimary).ToList());
                        filterName = "Is NOT Primary Image";
                    }
                    else
                    {
                        // Any other selection names a project image type in the form "Is <type>"
                        // or "Is Not <type>".
                        string filter = cmbImageFlag.SelectedValue.ToString();
                        bool isNegation = false;

                        // The text is treated as a negation only when it starts with "is not " and
                        // the rest exactly equals a ProjectImageTypeDesc. For "Is Not X" with no
                        // type called "X", isNegation stays false, and the positive branch then
                        // looks for a type named "Not X".
                        if (filter.ToLower().StartsWith("is not "))
                        {
                            // Seven is the length of "is not ", so Substring(7) leaves only the
                            // type name.
                            if (CurrentFlowProject.FlowProjectDataContext.ProjectImageTypes.Any(pit => pit.ProjectImageTypeDesc == filter.Substring(7)))
                                isNegation = true;
                        }
                        if (!isNegation)
                        {
                            // Three is the length of "Is ", so for example "Is Foo" becomes "Foo".
                            string imageTypeName = filter.Substring(3);
                            FlowController.ProjectController.CurrentFlowProject.SubjectList
                            .FilterOnTheseImages(CurrentFlowProject.ImageList.Where(i => (i.SubjectImageTypes.Count(sit => sit.ProjectImageType.ImageTypeDesc == imageTypeName && sit.IsAssigned) > 0)).ToList());
                            filterName = filter;
                        }
                        else
                        {
                            string imageTypeName = filter.Substring(7);
                            // Builds the complement: every image that has no assigned entry of the
                            // named type, including images with no type entries at all.
                            List<SubjectImage> filteredImages = new List<SubjectImage>();
                            foreach (var si in CurrentFlowProject.ImageList)
                            {
                                if (!si.SubjectImageTypes.Any(sit => sit.ProjectImageType.ImageTypeDesc == imageTypeName && sit.IsAssigned))
                                {
                                    filteredImages.Add(si);
                                }
                            }
                            FlowController.ProjectController.CurrentFlowProject.SubjectList
                              .FilterOnTheseImages(filteredImages);
                            filterName = filter;
                            
                        }
                    }
                        
                }

                if (rdoWithOrders.IsChecked == true)
                {
                    // The combo box's SelectedValue is cast to ComboBoxItem and compared by its
                    // Content text. Renaming an item in the XAML therefore changes which branch
                    // runs, and any unlisted text falls to the "no orders" branch.
                    if (((ComboBoxItem)cmbOrders.SelectedValue).Content.ToString() == "New Orders")
                    {
                        // A subject qualifies when its order has at least one package with no
                        // LabOrderDate.
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.SubjectOrders
                                               .Where(o => o.OrderPackages.Count > 0 && o.OrderPackages.Count(p => p.LabOrderDate == null) > 0)
                                               .Select(so => so.Subject).ToList());
                        filterName += "Subjects With New Orders";
                    }
                    else if (((ComboBoxItem)cmbOrders.SelectedValue).Content.ToString() == "Submitted Orders")
                    {
                        // A subject qualifies when at least one package has a LabOrderDate. A
                        // subject with both kinds of package matches this branch and the previous
                        // one.
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.SubjectOrders
                                               .Where(o => o.OrderPackages.Count > 0 && o.OrderPackages.Count(p => p.LabOrderDate != null) > 0)
                                               .Select(so => so.Subject).ToList());
                        filterName += "Subjects With Submitted Orders";
                    }
                    else
                    {
                        // Every other selection keeps subjects whose PackageSummary text is
                        // exactly "No Packages", taken from the subject list itself.
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseSubjects(CurrentFlowProject.SubjectList
                                               .Where(s => s.PackageSummary == "No Packages").ToList());
                        filterName += "Subjects With No Orders";
                    }
                }

                if (rdoSubjectInMultipleGroups.IsChecked == true)
                {
                    // Counts GroupSubjects rows that carry the subject's guid; more than one row
                    // means the subject is in several groups. The whole GroupSubjects collection
                    // is scanned once per subject.
                    FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.Subjects
                                               .Where(s => CurrentFlowProject.FlowProjectDataContext.GroupSubjects.Count(ss => ss.SubjectGuid == s.SubjectGuid) > 1)
                                               .ToList());
                    filterName += "Subjects in Multiple Groups";
                }

                if (rdoSubjectsWithLargeImageGaps.IsChecked == true)
                {
                    // The initial 30 is only a placeholder. TryParse overwrites imageGap, and when
                    // the text is not an integer the whole branch is skipped, so no filter runs
                    // and no name is added.
                    int imageGap = 30;
                    if (int.TryParse(txtImageTimeGap.Text, out imageGap))
                    {
                        List<Subject> subjectsToFilterOn = new List<Subject>();
                        // Only subjects with two or more images can have a gap. DateAssigned.Value
                        // throws on an image with no assigned time, and that exception is handled
                        // by the catch below.
                        foreach (var s in CurrentFlowProject.FlowProjectDataContext.Subjects.Where(su => su.SubjectImages.Count > 1))
                        {
                            DateTime lastDate;
                            if (s.SubjectImages != null && s.SubjectImages.Count > 1)
                            {
                                // Images are compared in their collection order, not sorted by
                                // time, and the first comparison is the first image with itself,
                                // which is zero. For example, with a 30 second limit, images at
                                // 10:00:00, 10:00:20 and 10:01:00 give gaps of 20 and 40 seconds,
                                // so the subject is added.
                                lastDate = s.SubjectImages.First().DateAssigned.Value;
                                foreach (var i in s.SubjectImages)
                                {
                                    if ((i.DateAssigned.Value - lastDate).TotalSeconds > imageGap)
                                    {
                                        // A subject is appended once for every gap over the limit,
                                        // so it can occur more than once in the list.
                                        subjectsToFilterOn.Add(s);
                                    }
                                    lastDate = i.DateAssigned.Value;
                                }
                            }
                        }
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                            .FilterOnTheseSubjects(subjectsToFilterOn);
                        filterName += "Subjects With Large Image Gaps";
                    }
                    
                }

                if (rdoSubjectsWithImagesFromMultipleStations.IsChecked == true)
                {
                    List<Subject> subjectsToFilterOn = new List<Subject>();
                    // Walks each subject's images in collection order and records the subject
                    // whenever SourceComputer changes between neighbours. A subject is added once
                    // per change.
                    foreach (var s in CurrentFlowProject.FlowProjectDataContext.Subjects.Where(su => su.SubjectImages.Count > 1))
                    {
                        string station;
                        if (s.SubjectImages != null && s.SubjectImages.Count > 1)
                        {
                            station = s.SubjectImages.First().SourceComputer;
                            foreach (var i in s.SubjectImages)
                            {
                                if (i.SourceComputer != station)
                                {
                                    subjectsToFilterOn.Add(s);
                                }
                                station = i.SourceComputer;
                            }
                        }
                    }
                    FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseSubjects(subjectsToFilterOn);
                    filterName += "Images From Different Machines";
                }

                if (rdoSubjectFilterReady.IsChecked == true)
                {
                    // Ready is compared with true, so subjects whose Ready value is false, or null
                    // if it is nullable, are left out.
                    FlowController.ProjectController.CurrentFlowProject.SubjectList
                        .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.Subjects
                                               .Where(s => s.Ready == true)
                                               .ToList());
                    filterName += "Subjects Ready";
                }

                if (rdoNoSubjectFilter.IsChecked == true)
                {
                    // The image-count option runs here only when no other subject option was
                    // chosen. It then replaces the list with the matching subjects from the whole
                    // project.
                    if (rdoWithImages.IsChecked == true)
                    {
                        if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "With Images")
                        {
                            FlowController.ProjectController.CurrentFlowProject.SubjectList
                                .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                        .Where(s => s.SubjectImages.Count > 0).ToList());
                            filterName += "Subjects With Images";
                        }
                        else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "Without Images")
                        {
                            FlowController.ProjectController.CurrentFlowProject.SubjectList
                                .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                        .Where(s => s.SubjectImages.Count == 0).ToList());
                            filterName += "Subjects Without Images";
                        }
                        else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "With Group Images")
                        {
                            // The "With Group Images" variants count an image as a group image
                            // when its GroupImageGuid is set.
                            FlowController.ProjectController.CurrentFlowProject.SubjectList
                                .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                        .Where(s => s.SubjectImages.Count > 0 && s.SubjectImages.Any(si => si.GroupImageGuid != null)).ToList());
                            filterName += "Subjects With Group Images";
                        }
                        else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "Without Group Images")
                        {
                            // A subject passes when it has no images, or when none of its images
                            // has a GroupImageGuid.
                            FlowController.ProjectController.CurrentFlowProject.SubjectList
                                .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                        .Where(s => s.SubjectImages.Count == 0 || !s.SubjectImages.Any(si => si.GroupImageGuid != null)).ToList());
                            filterName += "Subjects Without Group Images";
                        }
                        else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "With Only 1 Image")
                        {
                            FlowController.ProjectController.CurrentFlowProject.SubjectList
                                .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                        .Where(s => s.SubjectImages.Count == 1).ToList());
                            filterName += "Subjects With Only 1 Image";
                        }
                        else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "With More Than 1 Image")
                        {
                            FlowController.ProjectController.CurrentFlowProject.SubjectList
                                .FilterOnTheseSubjects(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                        .Where(s => s.SubjectImages.Count > 1).ToList());
                            filterName += "Subjects With More Than 1 Image";
                        }
                    }
                }
                else if (rdoWithImages.IsChecked == true)
                {
                    // This branch runs when another subject option is also checked. The
                    // image-count rule then narrows by subject ID, and only subjects already in
                    // the grid view are kept, so it combines with the earlier subject filter.
                    if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "With Images")
                    {
                        // GetDataGridCollectionViewSubjects is called inside the predicate, so the
                        // view is read again for every subject in the project.
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                            .NarrowFilterByTheseSubjectIDs(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                    .Where(s => s.SubjectImages.Count > 0 
                                                        && CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects().Contains(s))
                                                    .Select(s => s.SubjectID).ToList());
                        filterName += "Subjects With Images";
                    }
                    else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "Without Images")
                    {
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                            .NarrowFilterByTheseSubjectIDs(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                    .Where(s => s.SubjectImages.Count == 0
                                                        && CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects().Contains(s))
                                                    .Select(s => s.SubjectID).ToList());
                        filterName += "Subjects Without Images";
                    }
                    if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "With Group Images")
                    {
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                            .NarrowFilterByTheseSubjectIDs(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                    .Where(s => s.SubjectImages.Count > 0 
                                                        && s.SubjectImages.Any(si => si.GroupImageGuid != null)
                                                        && CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects().Contains(s))
                                                    .Select(s => s.SubjectID).ToList());
                        filterName += "Subjects With Images";
                    }
                    else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "Without Group Images")
                    {
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                            .NarrowFilterByTheseSubjectIDs(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                    .Where(s => (s.SubjectImages.Count == 0 || !s.SubjectImages.Any(si => si.GroupImageGuid != null))
                                                        && CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects().Contains(s))
                                                    .Select(s => s.SubjectID).ToList());
                        filterName += "Subjects Without Images";
                    }
                    else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "With Only 1 Image")
                    {
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                            .NarrowFilterByTheseSubjectIDs(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                    .Where(s => s.SubjectImages.Count == 1
                                                        && CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects().Contains(s))
                                                    .Select(s => s.SubjectID).ToList());
                        filterName += "Subjects With Only 1 Image";
                    }
                    else if (((ComboBoxItem)cmbWithWithoutImages.SelectedValue).Content.ToString() == "With More Than 1 Image")
                    {
                        FlowController.ProjectController.CurrentFlowProject.SubjectList
                            .NarrowFilterByTheseSubjectIDs(CurrentFlowProject.FlowProjectDataContext.Subjects
                                                    .Where(s => s.SubjectImages.Count > 1
                                                        && CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects().Contains(s))
                                                    .Select(s => s.SubjectID).ToList());
                        filterName += "Subjects With More Than 1 Image";
                    }
                }
                // The name is stored before the empty-result check, and ClearFilter then replaces
                // it with the unfiltered label when nothing matched.
                CurrentFlowProject.SubjectList.CurrentFilterName = filterName;
                // With zero matches the filter is removed and the user is returned to the subject
                // they had. For example, with currPos 12 and 10 records after clearing, the
                // position is not restored.
                if (CurrentFlowProject.SubjectList.DataGridCollectionView.Count == 0)
                {
                    this.ClearFilter();
                    if(currPos <= CurrentFlowProject.SubjectList.RecordCount)
                        CurrentFlowProject.SubjectList.CurrentOrdinalPosition = currPos;
                    var noMatchMessage = new FlowMessageBox("Filter Results", "The current filter settings produced no matches") { CancelButtonVisible = false };
                    noMatchMessage.ShowDialog();
                }

                // The summary, the current subject's images and the gallery counts are refreshed
                // last, so they reflect the final list whether or not the filter was cleared.
                CurrentFlowProject.SubjectList.UpdateFilterSummary();
                if (CurrentFlowProject.SubjectList.CurrentItem != null)
                    CurrentFlowProject.SubjectList.CurrentItem.RefreshSubjectImages();

                CurrentFlowProject.UpdateGalleryCounts();
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, and the user only sees a generic message.
                logger.ErrorException("Exception occured when applying filter.", ex);
                var errorMessage = new FlowMessageBox("Error with filter", "There was an error running this filter.\n\nPlease check your filter settings and try again.") { CancelButtonVisible = false };
                errorMessage.ShowDialog();

            }

            // This runs after the try/catch, so the order view is refreshed even when the filter
            // failed part-way.
            if(CurrentFlowProject.FlowProjectDataContext.OrderFilterFilteredSubjects)
            {
                CurrentFlowProject.FlowProjectDataContext.UpdateFilteredOrderPackages();
                CurrentFlowProject.FlowProjectDataContext.UpdateOrderFilterValues();
            }
        }
        
        /// <summary>
        /// Checked handler for the hold-images option; its body is empty, so checking it has no
        /// effect here.
        /// </summary>
        private void rdoHoldImages_Checked(object sender, RoutedEventArgs e)
        {

        }
        #endregion


        /// <summary>
        /// The filters added through cmbNewFilters in the list-based path. The list stays null
        /// until cmbNewFilters_SelectionChanged creates it, and it is rebound to
        /// lstViewCurrentFilter after every change.
        /// </summary>
        public List<FilterSet> CurrentFilters { get; set; }

        /// <summary>
        /// Empties the list of filter entries, removes the project filter and unsuppresses images
        /// through ClearFilter, then rebinds the now-empty list to the view.
        /// </summary>
        private void btnClearFilterNew_Click(object sender, RoutedEventArgs e)
        {
            CurrentFilters.Clear();
            ClearFilter();
            UpdateCurrentFilterUI();
        }

        /// <summary>
        /// Applies every FilterSet at once. For each subject, each filter adds the subject's ID to
        /// its own slot in subjectIndices when the subject matches. The date and photographer
        /// filters also record images that fail in imagesIndices. The slots are then intersected,
        /// so a subject must pass every filter, and the recorded images are suppressed.
        /// </summary>
        private void btnApplyFilterNew_Click(object sender, RoutedEventArgs e)
        {
            List<int> filteredSubjectIndices = new List<int>();
            string filterName = "";
            // Slot k of both lists belongs to the k-th filter in index order, so both lists get
            // exactly one entry per filter.
            List<List<int>> subjectIndices = new List<List<int>>();
            List<List<SubjectImage>> imagesIndices = new List<List<SubjectImage>>();
            for (int i = 0; i < CurrentFilters.Count; i++)
            {
                subjectIndices.Add(new List<int>());
                imagesIndices.Add(new List<SubjectImage>());
            }
            // Counts subjects visited; it equals 1 only for the first subject, which lets the data
            // search run its query once instead of once per subject.
            int currFilterIndex = 0;
            foreach (var s in CurrentFlowProject.SubjectList)
            {
                currFilterIndex++;
                // The slot is advanced by the one block whose text matches the filter, so it stays
                // in step with the sorted filter order.
                int filterIndex = 0;
                // Sets are sorted by the index given when they were added, which is the list count
                // at that moment.
                foreach (FilterSet fset in CurrentFilters.OrderBy(i => i.index)) {
                    if (fset.filter == "New Orders") {
                        // A package with no LabOrderID counts as a new order; one such package is
                        // enough for the subject to match.
                        if (s.SubjectOrder.OrderPackageList.Any(opkg => opkg.LabOrderID == null)) {
                            subjectIndices[filterIndex].Add(s.SubjectID);                            
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Submitted Orders") {
                        // A null LabOrderID makes the lifted comparison false, so only packages
                        // with an ID match. A subject can match both this filter and "New Orders".
                        if (s.SubjectOrder.OrderPackageList.Any(opkg => opkg.LabOrderID >= 0)) {
                            subjectIndices[filterIndex].Add(s.SubjectID);                            
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "No Orders") {
                        // A null package list and an empty one are both treated as having no
                        // orders.
                        if (s.SubjectOrder.OrderPackageList == null || s.SubjectOrder.OrderPackageList.Count == 0) {
                            subjectIndices[filterIndex].Add(s.SubjectID);
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Orders with missing images") {
                        // Matches a subject whose order has any package with no FirstImage.
                        if (s.SubjectOrder.OrderPackageList.Any(opkg => opkg.FirstImage == null)) {
                            subjectIndices[filterIndex].Add(s.SubjectID);
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Online Orders") {
                        // "Online Orders" and "Manual Orders" each need only one package of their
                        // kind, so a subject with both kinds matches both.
                        if ( s.SubjectOrder.OrderPackageList.Any(opkg => opkg.IsOnlineOrder) ) {
                            subjectIndices[filterIndex].Add(s.SubjectID);                            
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Manual Orders") {
                        if (s.SubjectOrder.OrderPackageList.Any(opkg => !opkg.IsOnlineOrder)) {
                            subjectIndices[filterIndex].Add(s.SubjectID);                            
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "All subjects assigned to more than 1 group") {
                        // The same group-count rule as the radio-button path: more than one
                        // GroupSubjects row with this subject's guid.
                        if (CurrentFlowProject.FlowProjectDataContext.GroupSubjects.Count(ss => ss.SubjectGuid == s.SubjectGuid) > 1) {
                            subjectIndices[filterIndex].Add(s.SubjectID);                            
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Subjects with images from different cameras") {
                        // Compares neighbouring images' SourceComputer in collection order. The
                        // subject's ID is added once for every change, so the slot can hold it
                        // several times.
                        if (s.SubjectImages != null && s.SubjectImages.Count > 1) {
                            string station = s.SubjectImages.First().SourceComputer;
                            foreach (var i in s.SubjectImages) {
                                if (i.SourceComputer != station) {
                                    subjectIndices[filterIndex].Add(s.SubjectID);
                                }
                                station = i.SourceComputer;
                            }
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Large gap between image times") {
                        DateTime lastDate;
                        int timegap = 30;
                        // The gap comes from the filter entry's text. If it is not an integer the
                        // condition fails, and no subject can match this filter.
                        if (int.TryParse(fset.TimeGapSetting, out timegap) && s.SubjectImages != null && s.SubjectImages.Count > 1) {
                            lastDate = s.SubjectImages.First().DateAssigned.Value;
                            foreach (var i in s.SubjectImages) {
                                // The gap must be strictly greater than the limit; exactly 30
                                // seconds with a limit of 30 does not match.
                                if ((i.DateAssigned.Value - lastDate).TotalSeconds > timegap) {
                                    subjectIndices[filterIndex].Add(s.SubjectID);
                                }
                                lastDate = i.DateAssigned.Value;
                            }
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Subject Data Search") {
                        // The query already covers the whole list, so it runs once, on the first
                        // subject. Its result replaces the slot and is used as subject IDs, just
                        // as the radio-button path passes it to NarrowFilterByTheseSubjectIDs.
                        if (currFilterIndex == 1) {
                            subjectIndices[filterIndex] = CurrentFlowProject.SubjectList.GetQueryResultIndices(fset.searchText, false, fset.searchField).ToList();
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Images assigned by date") {
                        // Each bound is used only when its checkbox is set; a null bound means no
                        // limit on that side.
                        DateTime? before = fset.ImageFilterBeforeDate;
                        DateTime? after = fset.ImageFilterAfterDate;

                        if (!fset.afterDateChecked)
                        {
                            after = null;
                        }
                        if (!fset.beforeDateChecked)
                        {
                            before = null;
                        }

                        // Every image of the subject is first unsuppressed. The subject is then
                        // kept if any image falls in range, and images outside the range are
                        // collected for suppression. A subject with no images is never kept.
                        foreach (SubjectImage img in s.SubjectImages) {
                            //reset image to unsuppressed
                            img.IsSuppressed = false;

                            bool imageWithinBeforeDate = false;
                            bool imageWithinAfterDate = false;

                            if (before != null) {
                                // The comparisons are strict. For example, with after 09:00 and
                                // before 17:00, an image at 12:00 keeps the subject, while one at
                                // 08:30 is suppressed. A null DateAssigned makes both lifted
                                // comparisons false, so that image is suppressed when either bound
                                // is set.
                                if (img.DateAssigned < before) {
                                    imageWithinBeforeDate = true;
                                }
                            }

                            if (after != null) {
                                if (img.DateAssigned > after) {
                                    imageWithinAfterDate = true;
                                }
                            }

                            if (before == null) {
                                imageWithinBeforeDate = true;
                            }
                            if (after == null) {
                                imageWithinAfterDate = true;
                            }

                            if (imageWithinBeforeDate && imageWithinAfterDate) {
                                if (!subjectIndices[filterIndex].Contains(s.SubjectID))
                                    subjectIndices[filterIndex].Add(s.SubjectID);
                            }
                            else {
                                if (!imagesIndices[filterIndex].Contains(img))
                                    imagesIndices[filterIndex].Add(img);
                            }
                        }
                        filterIndex++;
                    }
                    if (fset.filter == "Images assigned by photographer") {
                        // Images are matched on SourceComputer, trimmed and lower-cased on both
                        // sides, so spacing and case differences are ignored.
                        string photographer = fset.FilteredPhotographer;

                        //reset the image to unsuppressed, and filter by photographer
                        foreach (SubjectImage img in s.SubjectImages) {
                            img.IsSuppressed = false;

                            if (img.SourceComputer.ToLower().Trim() == photographer.ToLower().Trim()) {
                                if (!subjectIndices[filterIndex].Contains(s.SubjectID))
                                    subjectIndices[filterIndex].Add(s.SubjectID);
                            }
                            else {
                                if (!imagesIndices[filterIndex].Contains(img))
                                    imagesIndices[filterIndex].Add(img);
                            }
                        }


                        filterIndex++;
                    }
                }
            }
            // Intersects the slots in order: the first slot is taken as is, and each later slot
            // keeps only IDs already present. For example, [1,2,3], [2,3,4] and [3,5] give [2,3]
            // and then [3]. With no filters at all the result is an empty list.
            bool firstList = true;
            foreach (var list in subjectIndices) {
                if (firstList) {
                    filteredSubjectIndices = list;
                    firstList = false;
                }
                else {
                    List<int> temp = new List<int>();
                    foreach (var i in list) {
                        if (filteredSubjectIndices.Contains(i)) {
                            temp.Add(i);
                        }
                    }
                    filteredSubjectIndices = temp;
                }
            }

            // The subject list's own ClearFilter resets only the list, not the image flags. The
            // narrowing by ID therefore starts from the full list.
            CurrentFlowProject.SubjectList.ClearFilter();
            CurrentFlowProject.SubjectList.NarrowFilterByTheseSubjectIDs(filteredSubjectIndices);

            // Suppression is applied after narrowing and covers images from every slot, including
            // images of subjects that were filtered out.
            foreach (var list in imagesIndices) {
                if (list.Count > 0) {
                    foreach (var img in list) {

                        img.IsSuppressed = true;
                    }
                }
            }


            // filterName is never added to in this path, so the stored name is empty.
            CurrentFlowProject.SubjectList.CurrentFilterName = filterName;
            // With no matches, the panel's ClearFilter removes the filter and also unsuppresses
            // the images just marked, before the message is shown.
            if (CurrentFlowProject.SubjectList.DataGridCollectionView.Count == 0) {
                this.ClearFilter();
                var noMatchMessage = new FlowMessageBox("Filter Results", "The current filter settings produced no matches") { CancelButtonVisible = false };
                noMatchMessage.ShowDialog();
            }

            CurrentFlowProject.SubjectList.UpdateFilterSummary();
            if (CurrentFlowProject.SubjectList.CurrentItem != null)
                CurrentFlowProject.SubjectList.CurrentItem.RefreshSubjectImages();

            CurrentFlowProject.UpdateGalleryCounts();
        }

        /// <summary>
        /// Adds a filter entry when a real option is picked. Index 0 acts as a placeholder. An
        /// option whose text is already in the list is ignored, so each filter text appears at most
        /// once.
        /// </summary>
        private void cmbNewFilters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentFilters == null)
                CurrentFilters = new List<FilterSet>();

            if (cmbNewFilters.SelectedIndex > 0)
            {
                string val = (cmbNewFilters.SelectedItem as ComboBoxItem).Content.ToString();
                if (!CurrentFilters.Any(fs => fs.filter == val))
                {
                    // The entry's index is the list count when it is added. After a deletion, a
                    // later entry can reuse an index that an existing entry already has.
                    FilterSet set = new FilterSet(CurrentFilters.Count, val);
                    // Extra inputs are turned on per filter type: a gap box with a 30 second
                    // default, search fields, date pickers defaulting to now, or a photographer
                    // choice.
                    if (val == "Large gap between image times")
                    {
                        set.ShowGapInput = true;
                        set.TimeGapSetting = "30";
                    }
                    if (val == "Subject Data Search")
                    {
                        set.ShowFieldSearch = true;
                    }
                    if (val == "Images assigned by date")
                    {
                        set.ImageFilterBeforeDate = DateTime.Now;
                        set.ImageFilterAfterDate = DateTime.Now;
                        set.ShowImageTimeStampFields = true;
                    }
                    if (val == "Images assigned by photographer")
                    {
                        set.ShowFilterByPhotographer = true;
                    }

                    CurrentFilters.Add(set);
                }

                // Resetting to the placeholder raises this handler again with index 0, which the
                // check above ignores, and it lets the same option be picked again later.
                cmbNewFilters.SelectedIndex = 0;
                UpdateCurrentFilterUI();
            }
        }

        /// <summary>
        /// Rebinds the filter list to the list view. CurrentFilters is a plain List&lt;T&gt; with
        /// no change notifications, so the source is set to null and then reassigned to make the
        /// view read the items again.
        /// </summary>
        private void UpdateCurrentFilterUI()
        {
            // Returns early while the list view field is not yet set.
            if (lstViewCurrentFilter == null)
                return;
            lstViewCurrentFilter.ItemsSource = null;
            lstViewCurrentFilter.UpdateLayout();
            lstViewCurrentFilter.ItemsSource = CurrentFilters;
            lstViewCurrentFilter.UpdateLayout();
        }

        /// <summary>
        /// Each row's delete button has its FilterSet as DataContext, and that entry is removed.
        /// The other entries keep their indexes, and the project filter is not reapplied until
        /// Apply is clicked.
        /// </summary>
        private void btnDeleteFilterItem_Click(object sender, RoutedEventArgs e)
        {
            FilterSet set = (sender as Button).DataContext as FilterSet;
            if (CurrentFilters.Contains(set))
            {
                CurrentFilters.Remove(set);
                UpdateCurrentFilterUI();
            }
        }


       
    }
}
