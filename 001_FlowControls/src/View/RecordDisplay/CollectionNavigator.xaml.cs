/*
 * Provides a record navigator control. Its buttons and position box move the current item of the
 * INavigable held in DataContext. The search box and field combo raise SearchInvoked, and the add,
 * edit, save, delete and cancel buttons drive the EditState property. The EditState setter enables
 * or disables the navigation grid and slider, swaps the enter and exit edit buttons, logs the
 * change and raises EditStateChanged; Save and Cancel only record the state and raise the event,
 * leaving any work to listeners. A host can also call SaveRecord, CancelEdit, ResetEditState,
 * SetSearchString and InvokeScan directly. Duplicating a subject writes a copy to the project data
 * context and passes each copied image to AddImageInvoked through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;
using Flow.Lib;
using System.IO;
using Flow.Controls.View.Dialogs;


namespace Flow.Controls.View.RecordDisplay
{
    public partial class CollectionNavigator : UserControl
    {

        #region Constructor

        public CollectionNavigator()
        {
            this.InitializeComponent();

            // Loaded can fire again whenever the control re-enters the visual tree, so focus
            // returns to the search box each time.
            this.Loaded += CollectionNavigator_Loaded;
        }

        private void CollectionNavigator_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the focus in the search box when the control loads
            SetSearchFocus();
        }

        #endregion


        #region Dependency Properties

        /// <summary>
        /// Shared by all instances; records navigation clicks, search actions and every edit state
        /// transition.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        protected static readonly DependencyProperty IsEditingDisabledProperty =
            DependencyProperty.Register("IsEditingDisabled", typeof(bool), typeof(CollectionNavigator));

        /// <summary>
        /// Registered without metadata, so this and the other Visibility properties start as
        /// Visible, the first Visibility value, and IsEditingDisabled starts as false until set.
        /// </summary>
        protected static readonly DependencyProperty EnterEditStateButtonVisibilityProperty =
            DependencyProperty.Register("EnterEditStateButtonVisibility", typeof(Visibility), typeof(CollectionNavigator));

        protected static readonly DependencyProperty ExitEditStateButtonVisibilityProperty =
            DependencyProperty.Register("ExitEditStateButtonVisibility", typeof(Visibility), typeof(CollectionNavigator));

        protected static readonly DependencyProperty AddItemButtonVisibilityProperty =
            DependencyProperty.Register("AddItemButtonVisibility", typeof(Visibility), typeof(CollectionNavigator));

        protected static readonly DependencyProperty DeleteItemButtonVisibilityProperty =
            DependencyProperty.Register("DeleteItemButtonVisibility", typeof(Visibility), typeof(CollectionNavigator));

        protected static readonly DependencyProperty EditItemButtonVisibilityProperty =
            DependencyProperty.Register("EditItemButtonVisibility", typeof(Visibility), typeof(CollectionNavigator));

        protected static readonly DependencyProperty ClearFilterButtonVisibilityProperty =
            DependencyProperty.Register("ClearFilterButtonVisibility", typeof(Visibility), typeof(CollectionNavigator));

        /// <summary>
        /// Unlike the other properties, this one gets an explicit default of true through its
        /// metadata.
        /// </summary>
        protected static readonly DependencyProperty DataIsValidProperty =
            DependencyProperty.Register("DataIsValid", typeof(bool), typeof(CollectionNavigator), new PropertyMetadata(true));

        #endregion

        #region public Properties

        /// <summary>
        /// Setting this through the CLR wrapper also shows or hides the enter-edit button and
        /// forces the View state. A binding or a direct SetValue writes the dependency property
        /// without running that logic.
        /// </summary>
        public bool IsEditingDisabled
        {
            get
            {
                return (bool)GetValue(IsEditingDisabledProperty);
            }
            set
            {
                SetValue(IsEditingDisabledProperty, value);

                if (value == true)
                {
                    EnterEditStateButtonVisibility = Visibility.Collapsed;
                }
                else
                {
                    EnterEditStateButtonVisibility = Visibility.Visible;
                }

                // If the control was in Add or Edit, this goes through the View case's redirect
                // and ends in Cancel rather than View.
                EditState = EditState.View;
            }
        }

        public Visibility EnterEditStateButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(EnterEditStateButtonVisibilityProperty);
            }
            set
            {
                SetValue(EnterEditStateButtonVisibilityProperty, value);
            }
        }

        public Visibility ExitEditStateButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ExitEditStateButtonVisibilityProperty);
            }
            set
            {
                SetValue(ExitEditStateButtonVisibilityProperty, value);
            }
        }

        public Visibility AddItemButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(AddItemButtonVisibilityProperty);
            }
            set
            {
                SetValue(AddItemButtonVisibilityProperty, value);
            }
        }

        public Visibility DeleteItemButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(DeleteItemButtonVisibilityProperty);
            }
            set
            {
                SetValue(DeleteItemButtonVisibilityProperty, value);
            }
        }

        public Visibility EditItemButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(EditItemButtonVisibilityProperty);
            }
            set
            {
                SetValue(EditItemButtonVisibilityProperty, value);
            }
        }

        public Visibility ClearFilterButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ClearFilterButtonVisibilityProperty);
            }
            set
            {
                SetValue(ClearFilterButtonVisibilityProperty, value);
            }
        }

        public bool DataIsValid
        {
            get
            {
                return (bool)GetValue(DataIsValidProperty);
            }
            set
            {
                SetValue(DataIsValidProperty, value);
            }
        }

        /// <summary>
        /// Null when DataContext is unset or does not implement INavigable; the navigation and
        /// position handlers below call it directly, so they need such a DataContext.
        /// </summary>
        public INavigable SourceCollection
        {
            get
            {
                return this.DataContext as INavigable;
            }
        }

        /// <summary>
        /// Starts at the enum's default value and is written only by the EditState setter and
        /// ResetEditState.
        /// </summary>
        private EditState _editState;
        public EditState EditState
        {
            get
            {
                return _editState;
            }
            set
            {
                // Assigning the current state does nothing: no control changes, no log and no
                // event. ResetEditState gets around this check.
                if (_editState == value)
                    return;

                EditState oldEditState = _editState;

                // Save, Cancel and any other value match no case, so the controls stay as they
                // were and only the field, the log and the event are updated.
                switch (value)
                {
                    case EditState.ReadOnly:
                        this.IsEnabled = true;
                        this.grdNavigationControls.IsEnabled = true;
                        this.uxNavigationSlider.IsEnabled = true;
                        break;

                    case EditState.View:
                        // leaving an add or edit goes through cancel first
                        if (oldEditState == EditState.Add || oldEditState == EditState.Edit)
                        {
                            // Recursive assignment: the state becomes Cancel, EditStateChanged
                            // fires with the old state and Cancel, and this call returns before
                            // the View work below. For example, Edit followed by View ends as
                            // Cancel.
                            EditState = EditState.Cancel;
                            return;
                        }

                        this.grdNavigationControls.IsEnabled = true;
                        this.uxNavigationSlider.IsEnabled = true;

                        // Re-derive the enter button from IsEditingDisabled, because Add and Edit
                        // collapse it.
                        if (IsEditingDisabled)
                            EnterEditStateButtonVisibility = Visibility.Collapsed;
                        else
                            EnterEditStateButtonVisibility = Visibility.Visible;

                        ExitEditStateButtonVisibility = Visibility.Collapsed;
                        this.IsEnabled = true;
                        break;

                    case EditState.Delete:
                        // Disables the whole control, buttons included, until a later state
                        // assignment re-enables it.
                        this.IsEnabled = false;
                        break;

                    case EditState.Add:
                    case EditState.Edit:
                        // The navigation grid and slider are disabled while the control itself
                        // stays enabled, so the remaining buttons stay usable during an add or
                        // edit.
                        this.grdNavigationControls.IsEnabled = false;
                        this.uxNavigationSlider.IsEnabled = false;
                        EnterEditStateButtonVisibility = Visibility.Collapsed;
                        ExitEditStateButtonVisibility = Visibility.Visible;
                        this.IsEnabled = true;
                        break;
                }

                // The field is set only after the UI changes, so EditStateChanged handlers read
                // the new state through the property.
                _editState = value;
                logger.Info("Switched edit state from {0} to {1}", oldEditState.ToString(), value.ToString());
                EditStateChanged(this, new EditStateChangedEventArgs(oldEditState, _editState));
            }
        }

        #endregion


        #region Events

        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event EventHandler<EditStateChangedEventArgs> EditStateChanged = delegate { };

        public event EventHandler<SearchInvokedEventArgs> SearchInvoked = delegate { };

        public event EventHandler<AddImageInvokedEventArgs> AddImageInvoked = delegate { };

        public event EventHandler<ImageSortOrderInvokedEventArgs> ImageSortOrderInvoked = delegate { };

        #endregion


        #region Methods

        /// <summary>
        /// Setting the field to Unknown first defeats the equality check, so the given state is
        /// applied and announced even if it is already current. Because the old state is then
        /// Unknown, passing View while in Add or Edit applies View directly without the Cancel
        /// redirect, and the event reports Unknown as the old state.
        /// </summary>
        public void ResetEditState(EditState editState)
        {
            _editState = EditState.Unknown;
            EditState = editState;
        }



        private void AddItemButton_Click(object sender, RoutedEventArgs e)
        {
            EditState = EditState.Add;
        }

        private void EditItemButton_Click(object sender, RoutedEventArgs e)
        {
            EditState = EditState.Edit;
        }

        /// <summary>
        /// this is basically here so we can get directly to SaveRecord from flowmainwindow to prompt the user to save unsaved changes
        /// </summary>
        public void SaveRecord()
        {
            // Nothing in this control saves data; it only sets the state and raises
            // EditStateChanged.
            EditState = EditState.Save;
        }

        private void SaveItemButton_Click(object sender, RoutedEventArgs e)
        {
            EditState = EditState.Save;
        }
        private void DeleteItemButton_Click(object sender, RoutedEventArgs e)
        {
            EditState = EditState.Delete;
        }

        /// <summary>
        /// this is basically here so we can get directly to EditState from flowmainwindow to prompt the user Cancel
        /// </summary>
        public void CancelEdit()
        {
            EditState = EditState.Cancel;
        }

        private void CancelItemButton_Click(object sender, RoutedEventArgs e)
        {
            EditState = EditState.Cancel;
        }



        /// <summary>
        /// The four move handlers only log and delegate to SourceCollection.
        /// </summary>
        private void btnMoveFirst_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Move to First Subject button");
            this.SourceCollection.MoveCurrentToFirst();
        }

        private void btnMovePrevious_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Move to Previus Subject button");
            this.SourceCollection.MoveCurrentToPrevious();
        }

        private void btnMoveNext_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Move to Next Subject button");
            this.SourceCollection.MoveCurrentToNext();
        }

        private void btnMoveLast_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Move to Last Subject button");
            this.SourceCollection.MoveCurrentToLast();
        }



        /// <summary>
        /// True between a Delete or Backspace key-down and the next key-up, which lets TextChanged
        /// tell deletions apart from typed input.
        /// </summary>
        bool _deletionInvoked;
        private void txtRecordPosition_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
                _deletionInvoked = true;
        }

        private void txtRecordPosition_KeyUp(object sender, KeyEventArgs e)
        {
            _deletionInvoked = false;
        }

        private void txtRecordPosition_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typed characters are handled by PreviewTextInput, so only deletions are validated
            // here. For example, deleting the 2 from "12" validates "1" and moves to the first
            // record. Deleting everything leaves "", which fails parsing, so nothing moves until
            // LostFocus refills the box.
            if (_deletionInvoked)
            {
                ValidateCurrentPositionTextBoxInput(this.txtRecordPosition.Text); 
            }   
        }

        private void txtRecordPosition_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Builds the text as it would read after the keystroke, with the selection removed and
            // the typed text inserted at the caret. For example, "12" with the caret at 2 and "3"
            // typed gives "123", and "12" fully selected with "7" typed gives "7".
            int insertionPoint = this.txtRecordPosition.SelectionStart;
            string provisionalRecordPositionText = this.txtRecordPosition.Text.Remove(insertionPoint, this.txtRecordPosition.SelectionLength);
            provisionalRecordPositionText = provisionalRecordPositionText.Insert(insertionPoint, e.Text);

            // Validation also moves the current item when the text is a valid position, so a valid
            // keystroke navigates immediately.
            bool valid = ValidateCurrentPositionTextBoxInput(provisionalRecordPositionText);
            if (valid)
            {
                // if the field is empty and we move the insertion point back and then forward one and it goes into the valid range
                // then we move it to the text being inserted..  eg .  if the current item is 1 subject
                // put cursor at point before it, backpspace, forward key, then press 1, it should not
                // insert a zero before the 1.. 
                if (this.txtRecordPosition.Text == "")
                {
                    if (provisionalRecordPositionText == this.SourceCollection.CurrentOrdinalPosition.ToString())
                        this.txtRecordPosition.Text = provisionalRecordPositionText;
                }
                // The caret goes after the inserted text; apart from the empty case above, the
                // box's text is not written here.
                this.txtRecordPosition.SelectionStart = insertionPoint + e.Text.Length;
            }
            
            // Always handled, so the TextBox never inserts the character itself, and invalid input
            // such as a letter or an out-of-range number is dropped.
            e.Handled = true;
        }

        private bool ValidateCurrentPositionTextBoxInput(string provisionalRecordPositionText)
        {
            // Positions in the box are 1-based and may equal RecordCount, while the collection is
            // 0-based. With RecordCount 10, "5" moves to index 4, while "0", "11", "-3", "" or "x"
            // return false and leave the current item alone.
            int provisionalRecordPosition = 0;
            bool isNumeric = Int32.TryParse(provisionalRecordPositionText, out provisionalRecordPosition);

            if (isNumeric == true)
            {
                if (provisionalRecordPosition > 0 &&
                    provisionalRecordPosition <= this.SourceCollection.RecordCount)
                {
                    this.SourceCollection.MoveCurrentToPosition(provisionalRecordPosition - 1);

                    return true;
                }
            }

            return false;
        }

        private void txtRecordPosition_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box is refilled with the current 1-based position when focus leaves it.
            if (this.txtRecordPosition.Text == "")
                this.txtRecordPosition.Text = this.SourceCollection.CurrentOrdinalPosition.ToString();
        }


        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Search button");
            // A button search is never flagged as a barcode scan; the selected field comes through
            // as null if it is not a string.
            SearchInvoked(this, new SearchInvokedEventArgs(false, this.SearchTextBox.Text, this.cmbSearchField.SelectedValue as string));
        }

        private void SearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            logger.Info("Search text box focused");
            this.SearchTextBox.SelectAll();
        }

        private void SearchTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Set by InvokeScan when the scanned text ends with a carriage return; read and cleared by
        /// the next Return key-up in the search box.
        /// </summary>
        bool _scanInvoked;
        private void SearchTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Return leads to a search; other keys just edit the text.
            if (e.Key == Key.Return)
            {

                // special toggle keys are swallowed instead of being searched for
                if (this.SearchTextBox.Text.ToLower().StartsWith(".nst."))
                {
                    this.SearchTextBox.Text = "";
                }
                else if (this.SearchTextBox.Text.ToLower().StartsWith(".s."))
                {
                    this.SearchTextBox.Text = "";
                }


                else
                {

                    // Passes the scan flag, so the Return after an InvokeScan is reported as a
                    // barcode scan, while a Return typed without a preceding scan reports false.
                    SearchInvoked(this, new SearchInvokedEventArgs(_scanInvoked, this.SearchTextBox.Text, this.cmbSearchField.SelectedValue as string));
                    _scanInvoked = false;
                }
            }
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Clear Filter button");
            this.SearchTextBox.Text = "";
            // Listeners receive null for both the criterion and the field.
            SearchInvoked(this, new SearchInvokedEventArgs(false, null, null));
        }



        /// <summary>
        /// Called on load and by InvokeScan; selecting all the text lets the next typing or scan
        /// replace the previous search.
        /// </summary>
        public void SetSearchFocus()
        {
            Keyboard.Focus(SearchTextBox);
            SearchTextBox.SelectAll();
        }

        public void SetSearchString(string text)
        {
            if (text == null || text == "")
                logger.Info("Clearing search string");
            else
                logger.Info("Setting search string to '{0}'", text);
            // Only sets the text; no search is raised.
            SearchTextBox.Text = text;
        }

        /// <summary>
        /// With endsWithCarriageReturn, the search waits for the Return key-up and is flagged as a
        /// scan there; otherwise it is raised at once with the scan flag set.
        /// </summary>
        public void InvokeScan(string scanText, bool endsWithCarriageReturn)
        {
            SearchTextBox.Text = scanText;
            SetSearchFocus();

            if (endsWithCarriageReturn)
            {
                _scanInvoked = true;
            }
            else
                SearchInvoked(this, new SearchInvokedEventArgs(true, scanText, this.cmbSearchField.SelectedValue as string));

        }
        

        /// <summary>
        /// Refreshes the project's searchable field list each time the list opens, using the first
        /// subject's project; an empty collection skips the refresh.
        /// </summary>
        private void cmbSearchField_DropDownOpened(object sender, EventArgs e)
        {
            //lazy loading strategy
            if ((((sender as ComboBox).DataContext as SubjectObservableCollection).HasItems))
                (((sender as ComboBox).DataContext as SubjectObservableCollection)[0]).FlowProjectDataContext.FlowProject.UpdateProjectSubjectFieldListForSearch();
        }

        /// <summary>
        /// Runs only after the user confirms the dialog. It copies the current subject's field
        /// values into a new subject, stores it, then feeds each source image through a temporary
        /// file to AddImageInvoked.
        /// </summary>
        private void btnDuplicateSubject_Click(object sender, RoutedEventArgs e)
        {
            FlowMessageDialog yesNo = new FlowMessageDialog("Duplicate Record", "Are you sure you want to duplicate this subject, it will make a copy of the subject and Images?");
            if (yesNo.ShowDialog() == true)
            {
                // The source is the current item of the collection bound to the clicked button.
                Subject s = ((e.Source as Button).DataContext as SubjectObservableCollection).CurrentItem as Subject;
                FlowProject p = s.FlowProjectDataContext.FlowProject;

                // The copy gets a new Guid, new creation and modified times, a fresh ticket code
                // and no SydevexSubjectID, so it is not linked to the source record's external id.
                Subject newSubject = new Subject(s.FlowProjectDataContext);

                newSubject.FlowProjectGuid = s.FlowProjectGuid;
                newSubject.SubjectGuid = Guid.NewGuid();
                newSubject.DateCreated = DateTime.Now;
                newSubject.DateModified = DateTime.Now;

                newSubject.SydevexSubjectID = null;

                foreach (var sd in s.SubjectData)
                {
                    // Each field value of the source goes into the new subject's data entry for
                    // the same field.
                    newSubject.SubjectData[sd.Field].Value = sd.Value;
                }

                newSubject.TicketCode = TicketGenerator.GenerateTicketString();

				newSubject.FlagForMerge = true;

				// Order: insert, Save, SubmitChanges, then SaveSubjectData; images are added only
				// after all of this.
				p.FlowProjectDataContext.Subjects.InsertOnSubmit(newSubject);
				newSubject.Save();
				p.FlowProjectDataContext.SubmitChanges();

                newSubject.SaveSubjectData();

                int imageCount = 0;

                foreach (var si in s.SubjectImages)
                {
                    imageCount++;
                    // The temp name is the ticket code, a running 1-based count and .jpg, so the
                    // second image of ticket T becomes T_2.jpg. File.Copy without overwrite throws
                    // if that name already exists.
                    string filePath = Path.Combine(FlowContext.FlowTempDirPath, newSubject.TicketCode + "_" + imageCount + ".jpg");
                    File.Copy(si.ImagePathFullRes, filePath);
                    // Handlers get the temp path and must be done with the file when they return,
                    // because it is deleted at the end of this iteration.
                    AddImageInvoked(this, new AddImageInvokedEventArgs(newSubject, filePath));
                    // Runs over every image of the new subject on each pass, clearing
                    // SydevexSubjectImageID, setting ReSydevex to false and stamping the modified
                    // time before the submit.
                    foreach (var ni in newSubject.SubjectImages)
                    {
                        ni.SydevexSubjectImageID = null;
                        ni.ReSydevex = false;
                        ni.DateModified = DateTime.Now;
                    }
                    if (p != null)
                        p.FlowProjectDataContext.SubmitChanges();

                    File.Delete(filePath);
                }
            }
        }


        private void btnImageSortOrder_Click(object sender, RoutedEventArgs e)
        {
            // Sends the current subject of the button's collection, or null if the current item is
            // not a Subject.
            Subject s = ((e.Source as Button).DataContext as SubjectObservableCollection).CurrentItem as Subject;
            ImageSortOrderInvoked(this, new ImageSortOrderInvokedEventArgs(s));
        }
 
        #endregion


    }

    /// <summary>
    /// Carries both sides of a transition; OldEditState is Unknown after ResetEditState.
    /// </summary>
    public class EditStateChangedEventArgs : EventArgs
    {
        public readonly EditState OldEditState;
        public readonly EditState NewEditState;

        public EditStateChangedEventArgs(EditState oldEditState, EditState newEditState)
        {
            this.OldEditState = oldEditState;
            this.NewEditState = newEditState;
        }
    }

    /// <summary>
    /// IsDefiniteBarcodeScan is true only for searches that start from InvokeScan.
    /// </summary>
    public class SearchInvokedEventArgs : EventArgs
    {
        public readonly bool IsDefiniteBarcodeScan;
        public readonly string Criterion;
        public readonly string FieldDesc;

        public SearchInvokedEventArgs(bool isDefiniteBarcodeScan, string criterion, string fieldDesc)
        {
            IsDefiniteBarcodeScan = isDefiniteBarcodeScan;
            // Criterion and field are trimmed, so "  A12 " becomes "A12", while null stays null.
            this.Criterion = criterion == null ? null : criterion.Trim();
            this.FieldDesc = fieldDesc == null ? null : fieldDesc.Trim();
        }
    }

    /// <summary>
    /// ImagePath points to a temporary copy that the duplicate handler deletes after the event
    /// returns.
    /// </summary>
    public class AddImageInvokedEventArgs : EventArgs
    {
        public readonly Subject Subject;
        public readonly string ImagePath;

        public AddImageInvokedEventArgs(Subject s, string imagePath)
        {
            Subject = s;
            ImagePath = imagePath;
        }
    }

    public class ImageSortOrderInvokedEventArgs : EventArgs
    {
        public readonly Subject Subject;

        public ImageSortOrderInvokedEventArgs(Subject s)
        {
            Subject = s;
        }
    }


}
