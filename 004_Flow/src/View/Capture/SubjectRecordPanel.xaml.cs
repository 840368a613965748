/*
 * Wraps a SubjectRecordDisplay, exposes its events as its own, and shows the current FlowProject's
 * subject record and search results. CurrentFlowProject is taken from the DataContext and is read
 * by the close-search and Loaded handlers. The Loaded handler shows or hides the navigator's edit,
 * add and delete buttons according to the project's permissions. On each DataContext change of the
 * record display, the images of the previously recorded subject are disposed and the project's
 * current subject is recorded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.Controls.View.RecordDisplay;
using NLog;


namespace Flow.View.Capture
{
    /// <summary>
    /// Interaction logic for SubjectRecordPanel.xaml
    /// </summary>
    public partial class SubjectRecordPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These events forward add and remove to SubjectRecordDisplay, so handlers attach to the
        /// inner control and the panel keeps no handler list of its own.
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<IEnumerable<SubjectImage>>> ImageUnassigned
        {
            add { this.SubjectRecordDisplay.ImageUnassigned += value; }
            remove { this.SubjectRecordDisplay.ImageUnassigned -= value; }
        }

        public event EventHandler<Flow.Lib.Helpers.EventArgs<SubjectImage>> ToggleGreenscreenInvoked
        {
            add { this.SubjectRecordDisplay.ToggleGreenscreenInvoked += value; }
            remove { this.SubjectRecordDisplay.ToggleGreenscreenInvoked -= value; }
        }

        public event EventHandler<Flow.Lib.Helpers.EventArgs<SubjectImage>> ToggleFlagImageInvoked
        {
            add { this.SubjectRecordDisplay.ToggleFlagImageInvoked += value; }
            remove { this.SubjectRecordDisplay.ToggleFlagImageInvoked -= value; }
        }

        /// <summary>
        /// event invoked when Remote Image Service (aka ImagingWorkflow) option is toggled in MainWindow
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<SubjectImage>> ToggleRemoteImageServiceInvoked
        {
            add { this.SubjectRecordDisplay.ToggleRemoteImageServiceInvoked += value; }
            remove { this.SubjectRecordDisplay.ToggleRemoteImageServiceInvoked -= value; }
        }
        public event EventHandler ShowOrderEntry
        {
            add { this.SubjectRecordDisplay.ShowOrderEntry += value; }
            remove { this.SubjectRecordDisplay.ShowOrderEntry -= value; }
        }

        /// <summary>
        /// Set from the search results list's DataContext change handler.
        /// </summary>
        protected static DependencyProperty CurrentFlowProjectProperty = DependencyProperty.Register("CurrentFlowProject", typeof(FlowProject), typeof(SubjectRecordPanel));
        public FlowProject CurrentFlowProject
        {
            get { return (FlowProject)this.GetValue(CurrentFlowProjectProperty); }
            set { this.SetValue(CurrentFlowProjectProperty, value); }
        }

        public SubjectRecordPanel()
        {
            this.InitializeComponent();
        }

        private void SearchResultsList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast throws when the DataContext is neither null nor a FlowProject.
            this.CurrentFlowProject = (FlowProject)this.DataContext;
        }

        private void CloseSearchResultsButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Close Search Results button");
            this.SearchResultsPanel.Visibility = System.Windows.Visibility.Collapsed;
            // Needs CurrentFlowProject to be set; closing the results also clears the filter on
            // its subject list.
            this.CurrentFlowProject.SubjectList.ClearFilter();
        }

        internal void SetSearchFocus()
        {
            // The panel takes focus first, then the navigator's search box.
            this.Focus();
            this.SubjectRecordDisplay.CollectionNavigator.SetSearchFocus();
        }

        internal void SetSearchString(string text)
        {
             this.SubjectRecordDisplay.CollectionNavigator.SetSearchString(text);            
        }

        /// <summary>
        /// When CurrentFlowProject is null at load, the buttons keep their existing visibility.
        /// Hidden, unlike Collapsed, keeps each button's layout space.
        /// </summary>
        private void SubjectRecordDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            //Permissions for adding / deleting records
            if (CurrentFlowProject != null)
            {
                if (CurrentFlowProject.FlowMasterDataContext.PreferenceManager.Permissions.CanModifySubjectData)
                {
                    ((SubjectRecordDisplay)sender).CollectionNavigator.EditItemButtonVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ((SubjectRecordDisplay)sender).CollectionNavigator.EditItemButtonVisibility = System.Windows.Visibility.Hidden;
                }

                if (CurrentFlowProject.FlowMasterDataContext.PreferenceManager.Permissions.CanAddSubjects)
                {
                    ((SubjectRecordDisplay)sender).CollectionNavigator.AddItemButtonVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ((SubjectRecordDisplay)sender).CollectionNavigator.AddItemButtonVisibility = System.Windows.Visibility.Hidden;
                }

                if (CurrentFlowProject.FlowMasterDataContext.PreferenceManager.Permissions.CanDeleteSubjects)
                {
                    ((SubjectRecordDisplay)sender).CollectionNavigator.DeleteItemButtonVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ((SubjectRecordDisplay)sender).CollectionNavigator.DeleteItemButtonVisibility = System.Windows.Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Subject whose images are disposed at the next DataContext change.
        /// </summary>
        Subject lastSubject
        {
            get;set;
        }
        private void SubjectRecordDisplay_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Disposes the recorded subject's images before moving on. When the DataContext is not
            // a FlowProject or has no subject list, lastSubject keeps its old value, so the same
            // subject's images are disposed again on the next change.
            if (this.lastSubject != null)
            {
                // Runtime memory leak
                foreach (var image in this.lastSubject.ImageList)
                {
                    image.DisposeImages();
                }   
            }
            // Reads the panel's own DataContext, not the record display's.
            var v = this.DataContext as FlowProject;

            if (v != null && v.SubjectList != null)
                this.lastSubject = v.SubjectList.CurrentItem;
        }
    }
}
