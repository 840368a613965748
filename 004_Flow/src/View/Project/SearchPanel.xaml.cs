/*
 * Hosts a panel with four subject tools: simple search, advanced multi-row AND/OR search,
 * search-and-replace, and case formatting. Every search goes through GetMatchingSubjects, which
 * asks the project's subject list for query results. The results then go to UpdateSearchResults,
 * which fills the result list and syncs the project's current subject. Replace and format edit
 * SubjectData values in place and mark each subject for merge. They then call UpdateAllSubjectData
 * before SubmitChanges to save. The panel takes its FlowController from whichever controller
 * arrives as DataContext.
 */
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using Flow.View.Dialogs;
using Flow.Lib.Helpers;
using Flow.Lib;
using Flow.Controller.Project;
using Flow.Controller.Capture;
using Flow.Controller;
using Flow.Lib.Web;
using System.Data;
using Flow.View.Project.Base;
using Flow.Schema.LinqModel;
using Flow.Lib.Exceptions;
using NetServ.Net.Json;

namespace Flow.View.Project
{
    /// <summary>
    /// Interaction logic for SearchPanel.xaml
    /// </summary>
    public partial class SearchPanel : ProjectPanelBase
    {
        /// <summary>
        /// Shared class logger; here it only records the start and end of clearing the search.
        /// </summary>
        private readonly static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();


        public SearchPanel()
        {
            InitializeComponent();

            // Field-list setup waits for DataContextChanged, because GetFields needs the current
            // project, which is not there at construction.
            DataContextChanged += new DependencyPropertyChangedEventHandler(SearchPanel_DataContextChanged);


        }


        void SearchPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
                return;
            // Exact type comparison, so a subclass of either controller sets no FlowController.
            // The field selector is still rebuilt below for any non-null context.
            if (this.DataContext.GetType() == typeof(ProjectController))
                FlowController = ((ProjectController)(this.DataContext)).FlowController;
            else if (this.DataContext.GetType() == typeof(FlowController))
                FlowController = (FlowController)this.DataContext;

            InitSubjectFieldSelector();
        }

        /// <summary>
        /// Row 2's AND and OR boxes act as a pair where at most one is checked. Row 2's field,
        /// label and value are enabled only while one of them is checked.
        /// </summary>
        private void andor2_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox cbSender = (CheckBox)sender;
            if (cbSender == or2)
            {
                or2.IsChecked = cbSender.IsChecked;
                and2.IsChecked = false;
            }
            if (cbSender == and2)
            {
                or2.IsChecked = false;
                and2.IsChecked = cbSender.IsChecked;
            }

            if (and2.IsChecked == true || or2.IsChecked == true)
            {
                field2.IsEnabled = true;
                lblcontains2.IsEnabled = true;
                value2.IsEnabled = true;
            }
            else
            {
                field2.IsEnabled = false;
                lblcontains2.IsEnabled = false;
                value2.IsEnabled = false;
            }

        }
        /// <summary>
        /// Same exclusive pairing as row 2. Unchecking the sender leaves both clear, which disables
        /// row 3's inputs.
        /// </summary>
        private void andor3_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox cbSender = (CheckBox)sender;
            if (cbSender == or3)
            {
                and3.IsChecked = false;
            }
            if (cbSender == and3)
            {
                or3.IsChecked = false;
            }

            if (and3.IsChecked == true || or3.IsChecked == true)
            {
                field3.IsEnabled = true;
                lblcontains3.IsEnabled = true;
                value3.IsEnabled = true;
            }
            else
            {
                field3.IsEnabled = false;
                lblcontains3.IsEnabled = false;
                value3.IsEnabled = false;
            }
        }
        private void andor4_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox cbSender = (CheckBox)sender;
            if (cbSender == or4)
            {
                and4.IsChecked = false;
            }
            if (cbSender == and4)
            {
                or4.IsChecked = false;
            }


            // Checking AND or OR on row 4 also reveals the row-5 block, and clearing both
            // collapses it again.
            if (and4.IsChecked == true || or4.IsChecked == true)
            {
                field4.IsEnabled = true;
                operator4.IsEnabled = true;
                value4.IsEnabled = true;
                search5.Visibility = Visibility.Visible;
            }
            else
            {
                field4.IsEnabled = false;
                operator4.IsEnabled = false;
                value4.IsEnabled = false;
                search5.Visibility = Visibility.Collapsed;
            }
        }
        private void andor5_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox cbSender = (CheckBox)sender;
            if (cbSender == or5)
            {
                and5.IsChecked = false;
            }
            if (cbSender == and5)
            {
                or5.IsChecked = false;
            }

            if (and5.IsChecked == true || or5.IsChecked == true)
            {
                field5.IsEnabled = true;
                operator5.IsEnabled = true;
                value5.IsEnabled = true;
            }
            else
            {
                field5.IsEnabled = false;
                operator5.IsEnabled = false;
                value5.IsEnabled = false;
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            string Criterion = SearchTextBox.Text;
            // Uses the field chosen in the combo. The Enter-key path in SearchTextBox_PreviewKeyUp
            // always searches "All Fields" instead.
            string FieldDesc = cmbSearchField.SelectedValue.ToString();
            PerformSimpleSearch(Criterion, FieldDesc);
        }

        private void PerformSearchAndReplace()
        {
            string criterion = SearchTextBoxR.Text;
            string fieldToSearch = cmbSearchFieldR.SelectedValue.ToString();

            string replace = ReplaceTextBoxR.Text;
            string fieldToUpdate = cmbReplaceFieldR.SelectedValue.ToString();
            // Keeps the template so that each subject below is expanded from the original tokens,
            // not from the previous subject's substituted text.
            string origReplaceText = replace;

            List<Subject> removeThese = new List<Subject>();

            // Starts from the project query's matches, then narrows them with the three
            // checkboxes. Each filter only removes subjects, so enabling several works as AND.
            List<Subject> results = GetMatchingSubjects(criterion, fieldToSearch);

            foreach (Subject s in results)
            {
                bool keepIt = true;
                if (chkCaseMatch.IsChecked == true)
                {
                    // Case-sensitive ordinal substring test on the search field. It drops subjects
                    // that the query matched only because case was ignored.
                    if (!s.SubjectData[fieldToSearch].Value.ToString().Contains(criterion))
                        keepIt = false;
                }
                if (chkExactMatch.IsChecked == true)
                {
                    // Exact match is whole-value equality with case ignored. Together with case
                    // match, the value must equal the criterion exactly.
                    if (s.SubjectData[fieldToSearch].Value.ToString().ToLower() != criterion.ToLower())
                        keepIt = false;
                }
                if (chkDestMustBeBlank.IsChecked == true)
                {
                    // A destination counts as blank when its value is null or its text is empty.
                    // Any other value excludes the subject.
                    if (s.SubjectData[fieldToUpdate].Value != null &&
                        !String.IsNullOrEmpty(s.SubjectData[fieldToUpdate].Value.ToString()))
                        keepIt = false;
                }
                if (!keepIt)
                    removeThese.Add(s);

            }

            // Removal happens in a second pass because removing from results while the loop above
            // enumerates it would throw.
            foreach (Subject s in removeThese)
            {
                results.Remove(s);
            }


            // Format placeholders are out of order on purpose: {2} is the count, {1} the
            // destination field and {0} the raw replacement template.
            FlowMessageBox msgbox = new FlowMessageBox("Confirm Replace",
                String.Format("We found {2} matching subjects\n\n" +
                "Are you sure you want to replace the \"{1}\" field with \"{0}\"? THIS CANNOT BE UNDONE", replace, fieldToUpdate, results.Count()));
            msgbox.CancelButtonVisible = true;
            msgbox.setButtonText("Yes", "No");
            msgbox.setConfirmationText("I am sure I want to replace this data");


            bool? result = msgbox.ShowDialog();

            // Anything but an explicit Yes, including closing the dialog, aborts before any
            // subject is touched.
            if (result != true)
                return;

            foreach (Subject s in results)
            {
                replace = ReplaceDynamicFields(s, origReplaceText);
                UpdateField(s, fieldToUpdate, criterion, replace);
                // DateModified and FlagForMerge are set for every confirmed subject, even when
                // UpdateField changes nothing because neither replace mode is checked.
                s.DateModified = DateTime.Now;
                s.FlagForMerge = true;
                // ReSydevex is raised only for subjects that already carry a SydevexSubjectID.
                if (!String.IsNullOrEmpty(s.SydevexSubjectID))
                    s.ReSydevex = true;
            }

            UpdateSearchResults(results);
            // Pushes the edited SubjectData into the data context before SubmitChanges, so the
            // edits are saved.
            CurrentFlowProject.FlowProjectDataContext.UpdateAllSubjectData();
            CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

            new FlowMessageBox("Search and Replace", "Updated this field for " +
                results.Count + " subjects.") { CancelButtonVisible = false }.ShowDialog();
        }



        /// <summary>
        /// Expands bracket tokens from the subject's own data. Each datum matches by either its
        /// Field or its FieldDesc. Example: with a FieldDesc of "First Name" holding "Ann", "Hi
        /// [First Name]" becomes "Hi Ann". A null value becomes an empty string through
        /// Convert.ToString. Tokens that match nothing are left as typed.
        /// </summary>
        string ReplaceDynamicFields(Subject s, string newText)
        {

            foreach (SubjectDatum sd in s.SubjectData)
            {
                if (newText.Contains("[" + sd.Field + "]"))
                {
                    newText = newText.Replace("[" + sd.Field + "]",
                        Convert.ToString(sd.Value));
                }
                if (newText.Contains("[" + sd.FieldDesc + "]"))
                {
                    newText = newText.Replace("[" + sd.FieldDesc + "]",
                        Convert.ToString(sd.Value));
                }
            }
            // Both spellings of the ticket-code token map to the subject's TicketCode property,
            // which is not part of SubjectData.
            if (newText.Contains("[TicketCode]"))
            {
                newText = newText.Replace("[TicketCode]", s.TicketCode);
            }
            if (newText.Contains("[Ticket Code]"))
            {
                newText = newText.Replace("[Ticket Code]", s.TicketCode);
            }
            return newText;
        }

        private void UpdateField(Subject s, string destField, string oldText, string newText)
        {
            // In matching-text mode the search criterion is replaced inside the destination field,
            // which may differ from the field that was searched.
            if (rdoReplaceOnlyMatchingText.IsChecked == true)
            {
                // Escape makes the criterion literal, and doubling "$" stops the replacement being
                // read as group references. Example: old "a.b", new "$5" turns "xA.Bx" into "x$5x"
                // because case is ignored.
                s.SubjectData[destField].Value = Regex.Replace(Convert.ToString(s.SubjectData[destField].Value),
                    Regex.Escape(oldText), newText.Replace("$", "$$"), RegexOptions.IgnoreCase);
                s.FlagForMerge = true;
            }
            else if (rdoReplaceEntireFieldValue.IsChecked == true)
            {
                // Whole-value mode overwrites the destination with the expanded text no matter
                // what it held.
                s.SubjectData[destField].Value = (newText);
                s.FlagForMerge = true;
            }
        }


        private void FormatText()
        {
            string destField = cmbFormatField.SelectedValue.ToString();

            // Works on the subjects in the grid's current collection view, not on the search
            // results list. The reported count is read from the same view.
            foreach (Subject s in CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects())
            {
                // "All Fields" is a sentinel combo entry that applies the format to every project
                // subject field in turn.
                if (destField == "All Fields")
                {
                    foreach (ProjectSubjectField psf in CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFieldList)
                    {
                        FormatField(s, psf.ProjectSubjectFieldDesc);
                    }

                }
                else
                {
                    FormatField(s, destField);
                }
               
            }
            CurrentFlowProject.FlowProjectDataContext.UpdateAllSubjectData();
            CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            new FlowMessageBox("Text Formatting", "Updated this field for " +
            CurrentFlowProject.SubjectList.GetDataGridCollectionViewSubjects().Count() + " subjects.") { CancelButtonVisible = false }.ShowDialog();

        }

        /// <summary>
        /// Each checked case radio converts the field's text and stamps the subject as modified and
        /// flagged for merge. ToProperCase comes from the project's string helpers.
        /// </summary>
        private void FormatField(Subject s, string destField)
        {
            if (rdoLowerCase.IsChecked == true)
            {
                s.SubjectData[destField].Value = s.SubjectData[destField].Value.ToString().ToLower();
                s.DateModified = DateTime.Now;
                s.FlagForMerge = true;
            }
            if (rdoUpperCase.IsChecked == true)
            {
                s.SubjectData[destField].Value = s.SubjectData[destField].Value.ToString().ToUpper();
                s.DateModified = DateTime.Now;
                s.FlagForMerge = true;
            }
            if (rdoNameCase.IsChecked == true)
            {
                s.SubjectData[destField].Value = s.SubjectData[destField].Value.ToString().ToProperCase();
                s.DateModified = DateTime.Now;
                s.FlagForMerge = true;
            }
        }

        private List<Subject> GetMatchingSubjects(string Criterion, string FieldDesc)
        {
            // While the static ProjectController.specialBarCodeHandled flag is set, every search
            // returns an empty list. UpdateSearchResults then shows the no-results label.
            if (ProjectController.specialBarCodeHandled)
            {
                return new List<Subject>();
                
            }
            else
            {
                // The false argument and FieldDesc are passed straight to the subject list's
                // data-grid query. The result is copied into a new List so that callers can add
                // and remove freely.
                return CurrentFlowProject.SubjectList.GetQueryResultsForDataGridItems(Criterion, false, FieldDesc).ToList<Subject>();
            }

        }

        private void PerformAdvancedSearch()
        {
            // Only rows 1 to 3 take part here. Each row is queried on its own, and the lists are
            // then combined by set operations on subject references.
            List<Subject> qr = GetMatchingSubjects(value1.Text, field1.SelectedValue.ToString());
            List<Subject> qr2 = GetMatchingSubjects(value2.Text, field2.SelectedValue.ToString());
            List<Subject> qr3 = GetMatchingSubjects(value3.Text, field3.SelectedValue.ToString());

            List<Subject> removeThese = new List<Subject>();
            // includeTheseToo begins as a copy of row 1's matches. AND rows record removals, and
            // those removals are applied only at the end.
            List<Subject> includeTheseToo = new List<Subject>(qr);

            // Example: with qr {A,B}, qr2 {B,C} and OR on row 2, C is added, giving {A,B,C}. With
            // AND on row 2 instead, A is marked for removal, leaving {B}.
            if (and2.IsChecked == true)
            {
                foreach (Subject s in includeTheseToo)
                {
                    if (!qr2.Contains(s))
                        removeThese.Add(s);
                }
            }
            if (or2.IsChecked == true)
            {
                foreach (Subject s in qr2)
                {
                    if (!includeTheseToo.Contains(s))
                        includeTheseToo.Add(s);
                }
            }

            // AND on row 3 is tested against everything gathered so far, including subjects that
            // row 2 added through OR.
            if (and3.IsChecked == true)
            {
                foreach (Subject s in includeTheseToo)
                {
                    if (!qr3.Contains(s))
                        removeThese.Add(s);
                }
            }
            if (or3.IsChecked == true)
            {
                foreach (Subject s in qr3)
                {
                    // Adds only subjects not already in the list, which keeps the list free of
                    // duplicates. Row-3 matches are also kept from removal by earlier AND rows.
                    if (!includeTheseToo.Contains(s))
                        includeTheseToo.Add(s);
                    removeThese.RemoveAll(r => r == s);
                }
            }




            // Deferred removal avoids changing includeTheseToo during the loops above. Duplicate
            // entries in removeThese are harmless because of the Contains check.
            foreach (Subject s in removeThese)
            {
                if (includeTheseToo.Contains(s))
                    includeTheseToo.Remove(s);
            }


            UpdateSearchResults(includeTheseToo);
        }


        /// <summary>
        /// Index 0 stays a prompt entry. The project's field display names follow, which is why the
        /// selection handler ignores index 0.
        /// </summary>
        public void InitSubjectFieldSelector()
        {
            uxDataFieldSelector.Items.Clear();

            uxDataFieldSelector.Items.Add("Insert Data Field");

            foreach (string fieldName in GetFields())
                uxDataFieldSelector.Items.Add(fieldName);
        }


        private void TextPropertiesPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }


        private void uxDataFieldSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a field appends it as a bracket token for ReplaceDynamicFields to expand. It
            // has an effect only when the name matches a datum's Field or FieldDesc.
            if (uxDataFieldSelector.SelectedIndex > 0)
            {
                ReplaceTextBoxR.Text += String.Format("[{0}]", uxDataFieldSelector.SelectedItem.ToString());
                // Resetting to the prompt raises SelectionChanged again, but the SelectedIndex > 0
                // guard makes that second call do nothing.
                uxDataFieldSelector.SelectedIndex = 0;
            }
        }


        private void TextPropertiesPanel_Loaded(object sender, RoutedEventArgs e)
        {

        }


        string[] GetFields()
        {
            // Returns display names in the order the project field list gives them. These fill the
            // token selector.
            return FlowProjectDataContext.GetProjectSubjectFieldList(CurrentFlowProject).Select(s => s.SubjectFieldDisplayName).ToArray();
        }

        private void PerformSimpleSearch(string Criterion, string FieldDesc)
        {
            List<Subject> queryResult = GetMatchingSubjects(Criterion, FieldDesc);
            UpdateSearchResults(queryResult);
        }


        private void UpdateSearchResults(List<Subject> queryResult)
        {
            // ItemsSource is assigned even for a null or empty list, so earlier results are
            // cleared before the no-results label is shown.
            SearchResultsList.ItemsSource = queryResult;
            if (queryResult == null || queryResult.Count() == 0)
            {
                NoSearchResultsLabel.Visibility = Visibility.Visible;
                SearchResultsPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // When the capture dock's auto-clear box is checked, any non-empty search result
                // archives the hot folder first.
                if (FlowController.CaptureController.CaptureDockPanel.chkAutoClearHotfolder.IsChecked == true)
                {
                    FlowController.CaptureController.ArchiveHotFolder();
                }
                SearchResultsList.ItemsSource = queryResult;
                // The project's current subject is reset to the first in its own list. Selecting
                // index 0 here does not sync it, since that sync only happens on mouse-up.
                CurrentFlowProject.SubjectList.MoveCurrentToFirst();
                SearchResultsPanel.Visibility = Visibility.Visible;
                NoSearchResultsLabel.Visibility = Visibility.Collapsed;
                SearchResultsList.SelectedIndex = 0;
            }
        }

        private void SearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void SearchTextBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void SearchTextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                string Criterion = SearchTextBox.Text;
                string FieldDesc = "All Fields";
                PerformSimpleSearch(Criterion, FieldDesc);
            }
        }

        private void cmbSearchField_DropDownOpened(object sender, EventArgs e)
        {

        }

        private void SearchResultsList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void SearchResultsList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // Clicking a result makes it the project's current subject. The guard skips the
            // assignment when it is already current.
            if (CurrentFlowProject.SubjectList.CurrentItem != SearchResultsList.SelectedItem)
                CurrentFlowProject.SubjectList.CurrentItem = (Subject)SearchResultsList.SelectedItem;

        }

        private void AdvancedSearchButton_Click(object sender, RoutedEventArgs e)
        {
            PerformAdvancedSearch();
        }

        /// <summary>
        /// Pressing Enter in any advanced-search box runs the same search as the button.
        /// </summary>
        private void AdvancedSearchTextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                PerformAdvancedSearch();
            }
        }

        private void btnFormat_Click(object sender, RoutedEventArgs e)
        {
            FormatText();
        }

        private void btnReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            PerformSearchAndReplace();
        }

        private void cmbSearchFieldR_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index-based mirroring, so the replace field defaults to the same entry only when
            // both combos list items in the same order.
            cmbReplaceFieldR.SelectedIndex = cmbSearchFieldR.SelectedIndex;
        }

        private void btnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clear Search button clicked");
            // Resets every tool to its default: results hidden, combos on their first entry,
            // whole-value replace and name case selected. The destination-must-be-blank checkbox
            // is not touched.
            SearchResultsList.ItemsSource = null;
            CurrentFlowProject.SubjectList.MoveCurrentToFirst();
            SearchResultsPanel.Visibility = Visibility.Collapsed;
            NoSearchResultsLabel.Visibility = Visibility.Collapsed;
            SearchTextBox.Clear();
            cmbSearchField.SelectedIndex = 0;

            SearchTextBoxR.Clear();
            cmbSearchFieldR.SelectedIndex = 0;
            ReplaceTextBoxR.Clear();
            cmbReplaceFieldR.SelectedIndex = 0;
            rdoReplaceEntireFieldValue.IsChecked = true;
            chkExactMatch.IsChecked = false;
            chkCaseMatch.IsChecked = false;
            cmbFormatField.SelectedIndex = 0;
            rdoNameCase.IsChecked = true;

            logger.Info("Done clearing search results");


        }

    }
}
