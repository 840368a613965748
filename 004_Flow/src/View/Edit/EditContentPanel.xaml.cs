/*
 * Code-behind for the edit panel that turns button clicks and tab switches into calls on the edit
 * controller, the base class's FlowController and modal dialogs. Sorting is not done here: the
 * sort button builds a sort-key collection and raises SortInvoked for subscribers to apply. The
 * image-toggle, missing-images and dialog handlers all go through EditContentController, so that
 * property must be set before those buttons are used.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

using Flow.Controller.Edit;
using Flow.Schema.LinqModel;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Edit;
using Flow.View.Project.Base;
using Flow.View.Reports;
using FlowContentController = Flow.Controller.Edit.EditContentController;
using NLog;
using Flow.View.Dialogs;

namespace Flow.View.Edit
{
    /// <summary>
    /// Interaction logic for EditContentPanel.xaml
    /// </summary>
    public partial class EditContentPanel
    {
        /// <summary>
        /// One logger is shared by all instances, and most handlers log the user's action before
        /// acting.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();       
        
        /// <summary>
        /// This is assigned from outside; the toggle, missing-images and dialog handlers
        /// dereference it without a null check.
        /// </summary>
        public EditContentController EditContentController { get; set; }

        /// <summary>
        /// It starts with an empty handler, so SortButton_Click can raise it even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<SortDescriptionCollection>> SortInvoked = (a,b) => {};

        public EditContentPanel()
        {
            InitializeComponent();
        }

        protected override void OnSetFlowController()
        {
            base.OnSetFlowController();       
		}
        
        #region -- UI event methods --

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The navigator's editing is turned off while the subject-list tab is selected and
            // back on for any other tab.
            CollectionNavigator.IsEditingDisabled = SubjectListTabItem.IsSelected;
            if (EditContentTabControl.SelectedItem != null)
                {
                string tabItemTitle = (EditContentTabControl.SelectedItem as TabItem).Header as string;
                // The header is matched as text, so only a tab titled exactly "Green Screen" hides
                // the sort-and-filter strip; a non-string header gives null and leaves the strip
                // visible.
                stkSortAndFilter.Visibility = tabItemTitle == "Green Screen" ? Visibility.Collapsed : Visibility.Visible;
                logger.Info("Edit tab switched to '{0}'", tabItemTitle);
            }
        }

        private void SortButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Sort button");

            // The keys are applied in order: SortControl1 always, SortControl2 only when a
            // property is chosen, then last and first name as tie-breakers. For example, with
            // Grade picked first and nothing second, the keys are Grade, Last Name, First Name.
            var sdc = new SortDescriptionCollection();
            sdc.Add(SortControl1.SortDescription);
            if (!String.IsNullOrEmpty(SortControl2.SortDescription.PropertyName))
            {
                sdc.Add(SortControl2.SortDescription);
            }
            sdc.Add(new SortDescription("Last Name", ListSortDirection.Ascending));
            sdc.Add(new SortDescription("First Name", ListSortDirection.Ascending));

            SortInvoked(this, new Lib.Helpers.EventArgs<SortDescriptionCollection>(sdc));
        }

        private void buttonAdjustImages_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Adjust Images button");
            // FlowController comes from the base class, not from EditContentController.
            FlowController.ImageAdjustmentsCurrentView();          
        }

        internal void SetSearchFocus()
        {
            CollectionNavigator.SetSearchFocus();
        }   

        /// Invoked when user clicks 'Show Original Image' or 'Show Crop Image'
        private void buttonToggleShowOriginal_Click(object sender, RoutedEventArgs e)
        {
            // The flag lives on the master data context, so it is not kept per panel; the button
            // caption always names the mode the next click will switch to.
            if (EditContentController.CurrentFlowProject.FlowMasterDataContext.ShowOriginalFile)
            {
                EditContentController.CurrentFlowProject.FlowMasterDataContext.ShowOriginalFile = false;
                buttonToggleShowOriginal.Content = "Show Original Image";

                logger.Info("Switched to showing crop images");
            }
            else
            {
                EditContentController.CurrentFlowProject.FlowMasterDataContext.ShowOriginalFile = true;
                buttonToggleShowOriginal.Content = "Show Crop Image";

                logger.Info("Switched to showing original images");
            }


            //updates Full images
            if (EditContentController.CurrentFlowProject.SubjectList.Count() > 0 && EditContentController.CurrentFlowProject.SubjectList.CurrentItem != null)
            {
                EditContentController.CurrentFlowProject.SubjectList.CurrentItem.RefreshSubjectImages();
            }

        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void buttonShowMissingImages_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Show Missing Images button");
            EditContentController.ApplyMissingImageFilter();              
        }

        private void CreateLooks_Click(object sender, RoutedEventArgs e)
        {
            // Both dialogs are modal, so the handler blocks until the window closes.
            Dialogs.CreateLooks window = new Dialogs.CreateLooks(EditContentController.ProjectController);
            window.ShowDialog();
        }

        private void ApplyAlphaMasks_Click(object sender, RoutedEventArgs e)
        {
            Dialogs.ApplyAlphaMasks window = new Dialogs.ApplyAlphaMasks(EditContentController.ProjectController);
            window.ShowDialog();
        }

        #endregion
    }
}
