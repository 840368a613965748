/*
 * Shows a project's subjects in an Xceed data grid and turns user actions in it into events for a
 * listener. Columns are built from the FlowProject data context's field names each time the
 * context changes, or on load if the grid has none, and fixed columns are then made read-only. A
 * header click builds a SortDescriptionCollection and raises it through DataGridSortInvoked, while
 * buttons and checkboxes raise OrderEntryInvoked, UpdateVisibleColumns and ApplyFieldFilter.
 * lastSubject follows the current subject: its images are cleared when the image list moves to
 * another subject, and its data is saved on Return or Tab.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using Xceed.Wpf.DataGrid;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;
using Flow.Controls.View.RecordDisplay;
using System.Dynamic;
using Flow.Controls.View.ImageDisplay;

using NLog;
using System.Printing;


namespace Flow.View.Edit
{
    /// <summary>
    /// Interaction logic for SubjectListEditPanel.xaml
    /// </summary>
    public partial class SubjectListEditPanel : UserControl {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Header cell set by the preview mouse-down and cleared after a mouse-up turns it into a
        /// sort request; it is null when the press did not land on a ColumnManagerCell, so that
        /// mouse-up does nothing.
        /// </summary>
        private ColumnManagerCell ColumnHeader { get; set; }
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<System.ComponentModel.SortDescriptionCollection>>
            DataGridSortInvoked = (a, b) => { };

        public event EventHandler<System.Windows.RoutedEventArgs>
            UpdateVisibleColumns = (a, b) => { };

        public event EventHandler<Flow.Lib.Helpers.EventArgs<ProjectSubjectField>>
            ApplyFieldFilter = (a, b) => { };

        public event EventHandler OrderEntryInvoked = (a, b) => { };
               

        #region constructors

        public SubjectListEditPanel()
            : base() {
            this.InitializeComponent();
            this.SubjectListDataGrid.Loaded += new RoutedEventHandler(SubjectListDataGrid_Loaded);
            // Columns are rebuilt on every context change; BuildColumns returns at once when there
            // is no project or subject list.
            this.DataContextChanged += (s, e) => BuildColumns();
        }

        /// <summary>
        /// One column per name in the subject list's DataGridItemProperties (the project's fields),
        /// each showing and editing that field of the subject; the column's field name is the
        /// field's display name, which is how the columns are looked up.
        /// </summary>
        private void BuildColumns() {
            FlowProject project = this.DataContext as FlowProject;
            if ( project == null || project.SubjectList == null ) { return; }

            // With auto-generation off, only the columns built below appear.
            this.SubjectListDataGrid.AutoGenerateColumns = false;
            var gridColumns = ((System.Windows.Controls.DataGrid)this.SubjectListDataGrid).Columns;
            // Clearing first keeps repeated builds from stacking duplicate columns.
            gridColumns.Clear();
            foreach ( string name in project.SubjectList.DataGridItemProperties ) {
                // The binding indexes SubjectData by the field name, so a field named "Grade"
                // binds to SubjectData[Grade].Value.
                gridColumns.Add( new DataGridTextColumn {
                    Header = name,
                    SortMemberPath = name,
                    Binding = new System.Windows.Data.Binding( "SubjectData[" + name + "].Value" )
                } );
            }
        }

        /// <summary>
        /// Handles the data grid column sorting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>
        /// This is not the standard shift-click which is operated by the data grid.
        /// This only sorts the grid by the selected column
        /// </remarks>
        private void ColumnManagerCell_PreviewMouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e ) {
            ColumnHeader = sender as ColumnManagerCell;
        }
        private void ColumnManagerCell_PreviewMouseUp( object sender, System.Windows.Input.MouseButtonEventArgs e ) {
            // A drag that reorders the header still fires mouse-up, so it is excluded here and
            // does not sort.
            if ( ColumnHeader != null && !ColumnHeader.IsBeingDragged ) {
                // && binds tighter than ||, so the filter keeps every already-sorted column while
                // Shift is held, plus the clicked column either way.
                ColumnBase sortRequestColumn = ((Cell)ColumnHeader).ParentColumn;
                SortDescriptionCollection sortImageList = new SortDescriptionCollection();
                // Columns are ordered by ascending SortIndex, so the added descriptions follow the
                // grid's existing sort order; a column not yet sorted is added last.
                foreach ( Column column in SubjectListDataGrid.Columns.Cast<Column>()
                    .Where( c => System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift &&
                                c.SortDirection != SortDirection.None ||
                                c.FieldName == sortRequestColumn.FieldName )
                    .OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex ) ) {

                    // The clicked column cycles none → ascending → descending → removed; other
                    // kept columns keep their current direction.
                    ListSortDirection curSortDir = System.ComponentModel.ListSortDirection.Ascending;
                    if ( column.FieldName == sortRequestColumn.FieldName ) {
                        if ( column.SortDirection == SortDirection.Ascending ) {
                            curSortDir = ListSortDirection.Descending;
                        } else if ( column.SortDirection == SortDirection.Descending ) {
                            // A clicked column that is already descending drops out of the sort.
                            // For example, Shift-click on B (descending) while A is ascending
                            // yields only A ascending.
                            continue;
                        }
                    } else {
                        curSortDir = column.SortDirection == SortDirection.Ascending
                            ? ListSortDirection.Ascending
                            : ListSortDirection.Descending;
                    }
                    sortImageList.Add( new System.ComponentModel.SortDescription( column.FieldName, curSortDir ) );
                }

                // The collection is raised even when empty, as when a descending column is clicked
                // without Shift.
                DataGridSortInvoked( this, new Flow.Lib.Helpers.EventArgs<System.ComponentModel.SortDescriptionCollection>( sortImageList ));
                // Reset so a later mouse-up that did not start on a header is ignored.
                ColumnHeader = null;
            }
        }

        void SubjectListDataGrid_Loaded( object sender, RoutedEventArgs e ) {
            // Columns cleared while the grid was away (EditController.ClearDataGridColumns) are
            // built again.
            if ( this.SubjectListDataGrid.Columns.Count == 0 ) {
                BuildColumns();
            }

            //Make the columns that are always readonly

            if ( this.SubjectListDataGrid.Columns["SubjectID"] != null ) {
                this.SubjectListDataGrid.Columns["SubjectID"].ReadOnly = true;
            }

            if ( this.SubjectListDataGrid.Columns["Ticket Code"] != null ) {
                this.SubjectListDataGrid.Columns["Ticket Code"].ReadOnly = true;
            }
            if ( this.SubjectListDataGrid.Columns["Package Summary"] != null ) {
                this.SubjectListDataGrid.Columns["Package Summary"].ReadOnly = true;
            }

            if ( this.SubjectListDataGrid.Columns["Assigned Images"] != null ) {
                this.SubjectListDataGrid.Columns["Assigned Images"].ReadOnly = true;
            }


            this.SubjectListDataGrid.View.OverridesDefaultStyle = true;
        }

        /// <summary>
        /// Prints the current grid settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintDataGridButton_Click( object sender, RoutedEventArgs e ) {
            logger.Info( "Print Data Grid button clicked" );
            SubjectListDataGrid.Print();
        }

        #endregion

        /// <summary>
        /// Public so a listener can call it once the sort it applied has finished; it scrolls the
        /// still-selected row back into view after the rows reorder.
        /// </summary>
        public void OnSortCompleted( object sender, EventArgs e ) {
            this.SubjectListDataGrid.BringItemIntoView( this.SubjectListDataGrid.SelectedItem );
        }

        private void OrderEntryButton_Click( object sender, RoutedEventArgs e ) {
            logger.Info( "Clicked Order Entry button" );
            this.OrderEntryInvoked( this, new EventArgs() );
        }

        /// <summary>
        /// Permissions are read again on every hover, so changes take effect the next time the
        /// pointer enters. Hidden rather than Collapsed keeps each button's space in the layout.
        /// </summary>
        private void SubjectImageList_MouseEnter( object sender, MouseEventArgs e ) {
            // Beyond this check, the context is assumed to be a FlowProject; the casts below do
            // not check it.
            if (this.DataContext == null) { return; }

            FlowImageListBoxEditTemp imageList = (FlowImageListBoxEditTemp)sender;
            if (((FlowProject)this.DataContext).FlowMasterDataContext.PreferenceManager.Permissions.CanUnassignImagesFromSubjects) {
                imageList.UnAssignButtonVisibility = Visibility.Visible;
            } else {
                imageList.UnAssignButtonVisibility = Visibility.Hidden;
            }

            if (((FlowProject)this.DataContext).FlowMasterDataContext.PreferenceManager.Permissions.CanDeleteImages) {
                imageList.DeleteButtonVisibility = Visibility.Visible;
            } else {
                imageList.DeleteButtonVisibility = Visibility.Hidden;
            }
            if (((FlowProject)this.DataContext).FlowMasterDataContext.PreferenceManager.Permissions.CanFlagImageAs) {
                imageList.FlagAsButtonVisibility = Visibility.Visible;
            } else {
                imageList.FlagAsButtonVisibility = Visibility.Hidden;
            }
            if (((FlowProject)this.DataContext).FlowMasterDataContext.PreferenceManager.Permissions.CanViewImageAdjustments) {
                imageList.AdjustButtonVisibility = Visibility.Visible;
            } else {
                imageList.AdjustButtonVisibility = Visibility.Hidden;
            }
        }

        private void CheckBox_Click( object sender, RoutedEventArgs e ) {
            this.UpdateVisibleColumns( sender, e );
        }

        private void btnApplyFilter_Click( object sender, RoutedEventArgs e ) {
            logger.Info( "Clicked Apply Filter button" );
            // The button's own DataContext supplies the field; if it is not a ProjectSubjectField,
            // the event carries null.
            ProjectSubjectField field = (sender as Button).DataContext as ProjectSubjectField;
            ApplyFieldFilter( this, new Flow.Lib.Helpers.EventArgs<ProjectSubjectField>( field ) );
        }

        #region commits the images and sq when  change subjects. maybe should be saved in image list itself. commits the current data context image properteis
        private Subject lastSubject {
            get;
            set;
        }
        /// <summary>
        /// Fires when the image list moves to another subject. The images of the subject tracked
        /// until now are cleared before the project's current subject is tracked instead.
        /// </summary>
        private void SubjectImageList_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e ) {
            if ( lastSubject != null ) {
                foreach ( SubjectImage image in lastSubject.ImageList ) {
                    image.ClearImage();
                }
            }
            FlowProject fp = (FlowProject)this.DataContext;
            // A null project clears the tracking, so the next change has no images to clear.
            lastSubject = fp == null ? null : fp.SubjectList.CurrentItem;
        }
        private void SubjectListDataGrid_LostFocus( object sender, RoutedEventArgs e ) {
        }
        private void SubjectListDataGrid_KeyDown( object sender, KeyEventArgs e ) {
            // Return and Tab commit a cell edit and move on, so the tracked subject's fields are
            // saved at that point.
            if ( e.Key == Key.Return || e.Key == Key.Tab) {
                if ( this.lastSubject != null && !this.lastSubject.IsNew ) {
                    this.lastSubject.SaveSubjectData();     // Save to DB only if the record already exists
                }
            }
        }
        #endregion


        private void SubjectListDataGrid_InitializingInsertionRow(object sender, InitializingInsertionRowEventArgs e) {
            
        }
    }
}
