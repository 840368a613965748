/*
 * Three WPF panels for editing a project template. SubjectFieldPanel edits the master list of
 * subject fields, checking names for dashes and reserved words, and attaches those fields to the
 * current template. When a field is attached, its row's assign button is hidden and recorded in a
 * map, so detaching can show that button again. On load the map is rebuilt: attached fields are
 * matched to master fields by description, and each button is found inside the generated list
 * item. EventTriggersPanel and GeneralPanel only load their XAML; EventTriggersPanel's two
 * handlers take no action.
 */
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.Utility;
using Flow.View.Project.ProjectTemplate.Base;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Flow.View.Project.ProjectTemplate
{
    /// <summary>
    /// Interaction logic for SubjectFieldPanel.xaml
    /// </summary>
    public partial class SubjectFieldPanel : ProjectTemplatePanelBase
    {
        #region Properties
        /// <summary>
        /// The master subject field shown in the edit form. It is set to a new instance by the add
        /// button and to the list selection by SynchCurrentSubjectFieldWithList, and save writes
        /// into it. It is a dependency property so the XAML can bind to it.
        /// </summary>
        public SubjectField CurrentSubjectField { get { return (SubjectField)GetValue(CurrentSubjectFieldProperty); } set { SetValue(CurrentSubjectFieldProperty, value); } }
        protected static readonly DependencyProperty CurrentSubjectFieldProperty = DependencyProperty.Register("CurrentSubjectField", typeof(SubjectField), typeof(SubjectFieldPanel));
        Dictionary<ProjectTemplateSubjectField, Button> _assignedFieldSourceButtonMap;
        /// <summary>
        /// Maps each attached template field to the assign button that was hidden when it was
        /// attached. The map is created on first access. Detach and load use it to show those
        /// buttons again.
        /// </summary>
        Dictionary<ProjectTemplateSubjectField, Button> AssignedFieldSourceButtonMap
        {
            get
            {
                if (_assignedFieldSourceButtonMap == null)
                {
                    _assignedFieldSourceButtonMap = new Dictionary<ProjectTemplateSubjectField, Button>();
                }

                return _assignedFieldSourceButtonMap;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the controls declared in the panel's XAML.
        /// </summary>
        public SubjectFieldPanel()
            : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        /// <summary>
        /// Picking a master field loads it into the edit form, replacing whatever
        /// CurrentSubjectField held, including an unsaved new instance.
        /// </summary>
        private void lstCommonFields_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SynchCurrentSubjectFieldWithList();
        }

        /// <summary>
        /// Enables the edit group and disables the add button, so only one new field is in progress
        /// at a time; save or cancel switch them back.
        /// </summary>
        private void btnAddSubjectField_Click(object sender, RoutedEventArgs e)
        {
            AddSubjectFields.IsEnabled = true;
            btnAddSubjectField.IsEnabled = false;

            CurrentSubjectField = new SubjectField();
        }

        /// <summary>
        /// The checks run in order: first dashes, which the user may agree to remove, then the
        /// three reserved names. Any failure returns before the field type is read or anything is
        /// added to the master list.
        /// </summary>
        private void btnSaveSubjectField_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentSubjectField == null)
            {
                return;
            }

            // The check ignores case and spaces. If accepted, dashes are removed from the
            // description but become spaces in the display name, e.g. "Grade-Level" becomes
            // "GradeLevel" and "Grade Level".
            if (CurrentSubjectField.SubjectFieldDesc.ToLower().Replace(" ", "").Contains("-"))
            {
                if (new View.Dialogs.FlowMessageBox("Subject Field Name Check", "A subject field cannot contain a dash, press okay to remove the dash.").ShowDialog() == true)
                {
                    CurrentSubjectField.SubjectFieldDesc = CurrentSubjectField.SubjectFieldDesc.Replace("-", "");
                    CurrentSubjectField.SubjectFieldDisplayName = CurrentSubjectField.SubjectFieldDisplayName.Replace("-", " ");
                }
                else { return; }
            }
            // Reserved names are compared after lowercasing and removing spaces, so "Subject ID"
            // is rejected too. Both name fields are blanked and the save stops.
            if (CurrentSubjectField.SubjectFieldDesc.ToLower().Replace(" ", "").Trim() == "subjectid")
            {
                CurrentSubjectField.SubjectFieldDesc = "";
                CurrentSubjectField.SubjectFieldDisplayName = "";
                new View.Dialogs.FlowMessageBox("Subject Field Name Check", "SubjectID is a reserved column name and cannot be used") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            // Same reserved-name rule; "First Name" reduces to "firstname" and is rejected.
            if (CurrentSubjectField.SubjectFieldDesc.ToLower().Replace(" ", "").Trim() == "firstname")
            {
                CurrentSubjectField.SubjectFieldDesc = "";
                CurrentSubjectField.SubjectFieldDisplayName = "";
                new View.Dialogs.FlowMessageBox("Subject Field Name Check", "FirstName is a reserved column name and cannot be used") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            // Same reserved-name rule for "lastname".
            if (CurrentSubjectField.SubjectFieldDesc.ToLower().Replace(" ", "").Trim() == "lastname")
            {
                CurrentSubjectField.SubjectFieldDesc = "";
                CurrentSubjectField.SubjectFieldDisplayName = "";
                new View.Dialogs.FlowMessageBox("Subject Field Name Check", "LastName is a reserved column name and cannot be used") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            // Nothing is saved if no field type is selected, and the form stays open.
            if ((cmbFieldType.SelectedValue as FieldDataType) == null) { return; }
            CurrentSubjectField.FieldDataTypeID = (cmbFieldType.SelectedValue as FieldDataType).FieldDataTypeID;

            // Only a field with SubjectFieldID zero whose description ContainsDesc does not find
            // in the master list is added. An existing field being edited is the same object
            // already in the list, so it is not added again.
            if (!FlowMasterDataContext.SubjectFieldList.ContainsDesc(CurrentSubjectField) && CurrentSubjectField.SubjectFieldID == 0)
            {
                FlowMasterDataContext.SubjectFieldList.Add(CurrentSubjectField);
            }

            // Selecting the saved field raises SelectionChanged, which sets CurrentSubjectField
            // back to this same item.
            lstCommonFields.SelectedItem = CurrentSubjectField;

            // Resets the form inputs for the next add.
            txtFieldName.Text = "";
            cmbFieldType.SelectedIndex = -1;
            chkIsRequired.IsChecked = false;
            chkIsScanKey.IsChecked = false;
            chkIsProminentField.IsChecked = false;
            chkIsSearchable.IsChecked = false;

            // Back to browse mode: the edit group is locked and adding is allowed again.
            AddSubjectFields.IsEnabled = false;
            btnAddSubjectField.IsEnabled = true;
        }

        /// <summary>
        /// Cancel points CurrentSubjectField back at the list selection, dropping a new unsaved
        /// instance. If nothing is selected, the current field is left as it is.
        /// </summary>
        private void btnCancelSubjectFieldEdit_Click(object sender, RoutedEventArgs e)
        {
            SynchCurrentSubjectFieldWithList();

            txtFieldName.Text = "";
            cmbFieldType.SelectedIndex = -1;
            chkIsRequired.IsChecked = false;
            chkIsScanKey.IsChecked = false;
            chkIsProminentField.IsChecked = false;
            chkIsSearchable.IsChecked = false;

            AddSubjectFields.IsEnabled = false;
            btnAddSubjectField.IsEnabled = true;
        }

        /// <summary>
        /// With no selection (index -1), CurrentSubjectField is left unchanged.
        /// </summary>
        private void SynchCurrentSubjectFieldWithList()
        {
            if (lstCommonFields.SelectedIndex > -1)
            {

                CurrentSubjectField = lstCommonFields.SelectedItem as SubjectField;
            }
        }

        /// <summary>
        /// The button's Tag holds the master field. Each click wraps it in a new
        /// ProjectTemplateSubjectField and appends that to the template. The button is then hidden
        /// so the row cannot attach the field twice, and recorded so detaching can show it again.
        /// </summary>
        private void AssignSubjectField_Click(object sender, RoutedEventArgs e)
        {
            Button source = e.OriginalSource as Button;
            if (source != null)
            {
                ///Find the actual item in the listbox
                SubjectField sourceField = source.Tag as SubjectField;
                if (sourceField != null)
                {
                    ProjectTemplateSubjectField projectTemplateSubjectField = new ProjectTemplateSubjectField(sourceField);
                    CurrentProjectTemplate.ProjectTemplateSubjectFieldList.Add(projectTemplateSubjectField);
                    source.Visibility = Visibility.Hidden;
                    AssignedFieldSourceButtonMap.Add(projectTemplateSubjectField, source);
                }
            }
        }

        /// <summary>
        /// Makes the checked item the only key field. Every attached field is compared with it by
        /// reference; it gets true and all others get false.
        /// </summary>
        private void PrimaryKeyCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ProjectTemplateSubjectField checkedItem = (sender as CheckBox).DataContext as ProjectTemplateSubjectField;
            foreach (ProjectTemplateSubjectField projectTemplateSubjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
            {
                projectTemplateSubjectField.IsKeyField = (projectTemplateSubjectField == checkedItem);
            }
        }

        private void ToggleIsPrimaryKey_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Toggles all fields together. If any field is not required, all become required; if all
        /// already are, all are cleared. E.g. [true, false] becomes [true, true], and [true, true]
        /// becomes [false, false]. An empty list is left unchanged.
        /// </summary>
        private void ToggleIsRequired_Click(object sender, RoutedEventArgs e)
        {
            bool fieldsShouldBeRequired = false;
            foreach (ProjectTemplateSubjectField projectTemplateSubjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
            {
                if (!projectTemplateSubjectField.IsRequiredField) { fieldsShouldBeRequired = true; break; }
            }
            foreach (ProjectTemplateSubjectField projectTemplateSubjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
            {
                projectTemplateSubjectField.IsRequiredField = fieldsShouldBeRequired;
            }
        }

        private void ToggleIsScanKey_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Same all-or-none toggle as ToggleIsRequired_Click, applied to IsProminentField; the
        /// local flag keeps the "required" name.
        /// </summary>
        private void ToggleIsProminentField_Click(object sender, RoutedEventArgs e)
        {
            bool fieldsShouldBeRequired = false;
            foreach (ProjectTemplateSubjectField projectTemplateSubjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
            {
                if (!projectTemplateSubjectField.IsProminentField) { fieldsShouldBeRequired = true; break; }
            }
            foreach (ProjectTemplateSubjectField projectTemplateSubjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
            {
                projectTemplateSubjectField.IsProminentField = fieldsShouldBeRequired;
            }
        }

        /// <summary>
        /// Same all-or-none toggle for IsSearchableField: if any field is not searchable, all
        /// become searchable, otherwise all are cleared.
        /// </summary>
        private void ToggleIsSearchable_Click(object sender, RoutedEventArgs e)
        {
            bool fieldsShouldBeSearchable = false;
            foreach (ProjectTemplateSubjectField projectTemplateSubjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
            {
                if (!projectTemplateSubjectField.IsSearchableField) { fieldsShouldBeSearchable = true; break; }
            }
            foreach (ProjectTemplateSubjectField projectTemplateSubjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
            {
                projectTemplateSubjectField.IsSearchableField = fieldsShouldBeSearchable;
            }
        }

        /// <summary>
        /// Empties the template's field list, shows every recorded assign button again, and clears
        /// the map so no stale entries remain.
        /// </summary>
        private void DetachAll_Click(object sender, RoutedEventArgs e)
        {
            CurrentProjectTemplate.ProjectTemplateSubjectFieldList.Clear();
            foreach (Button source in AssignedFieldSourceButtonMap.Values)
            {
                source.Visibility = Visibility.Visible;
            }
            AssignedFieldSourceButtonMap.Clear();
        }

        /// <summary>
        /// The button's Tag holds the attached template field to remove.
        /// </summary>
        private void DetachItem_Click(object sender, RoutedEventArgs e)
        {

            Button source = e.OriginalSource as Button;
            if (source != null)
            {
                ///Find the actual item in the listbox
                ProjectTemplateSubjectField projectTemplateSubjectField = source.Tag as ProjectTemplateSubjectField;
                if (projectTemplateSubjectField != null)
                {
                    CurrentProjectTemplate.ProjectTemplateSubjectFieldList.Remove(projectTemplateSubjectField);
                    // A field attached before the last load whose source row had no generated
                    // container has no map entry, so there is no button to show again.
                    Button sourceButton;
                    if (AssignedFieldSourceButtonMap.TryGetValue(projectTemplateSubjectField, out sourceButton))
                        sourceButton.Visibility = Visibility.Visible;
                    AssignedFieldSourceButtonMap.Remove(projectTemplateSubjectField);
                }
            }
        }

        /// <summary>
        /// The Tag holds the field whose scan-key box was checked. This handler only clears the
        /// flag on the other fields and does not set it on this one.
        /// </summary>
        private void IsScanKey_Check(object sender, RoutedEventArgs e)
        {
            CheckBox source = e.OriginalSource as CheckBox;
            if (source != null)
            {
                ///Find the actual item in the listbox
                ProjectTemplateSubjectField projectTemplateSubjectField = source.Tag as ProjectTemplateSubjectField;
                if (projectTemplateSubjectField != null)
                {
                    foreach (ProjectTemplateSubjectField subjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
                    {
                        // Scan key is exclusive: every other attached field, compared by
                        // reference, is cleared, including fields not yet saved.
                        if (projectTemplateSubjectField != subjectField)
                        { subjectField.IsScanKeyField = false; }
                    }
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows and forgets the buttons recorded before, because rebinding regenerates the list
        /// items. Each attached field is then matched to a master field by exact, case-sensitive
        /// description. A container exists only for an item whose ListBoxItem has been generated;
        /// items without one get no map entry, so their assign button stays visible.
        /// </summary>
        private void SubjectFieldPanel_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (KeyValuePair<ProjectTemplateSubjectField, Button> kvp in AssignedFieldSourceButtonMap)
            {
                kvp.Value.Visibility = Visibility.Visible;
            }
            AssignedFieldSourceButtonMap.Clear();
            foreach (ProjectTemplateSubjectField projectTemplateSubjectField in CurrentProjectTemplate.ProjectTemplateSubjectFieldList)
            {

                SubjectField subjectField = FlowMasterDataContext.SubjectFieldList.FirstOrDefault(s => s.SubjectFieldDesc == projectTemplateSubjectField.ProjectTemplateSubjectFieldDesc);
                if (subjectField != null)
                {
                    ///Find the actual item in the listbox
                    ListBoxItem target = (ListBoxItem)lstCommonFields.ItemContainerGenerator.ContainerFromItem(subjectField);

                    ///Track the masters and assigned version of the item so when it is removed 
                    ///We can look up the control that was 'triggered since we rebind the template.
                    if (target != null)
                    {
                        // Takes the first ContentPresenter found under the item, then looks up the
                        // button by its template name, which must stay "AssignSubjectFieldButton"
                        // to match the XAML.
                        ContentPresenter cp = FindVisualChild<ContentPresenter>(target);
                        Button btn = (Button)cp.ContentTemplate.FindName("AssignSubjectFieldButton", cp);
                        AssignedFieldSourceButtonMap.Add(projectTemplateSubjectField, btn);
                        btn.Visibility = Visibility.Hidden;
                    }
                }

            }
        }

        /// <summary>
        /// Depth-first search: each child is tested before its own children are searched. It
        /// returns the first match, or null when the subtree has no T.
        /// </summary>
        T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for EventTriggersPanel.xaml
    /// </summary>
    public partial class EventTriggersPanel : ProjectTemplatePanelBase
    {
        #region Constructors
        /// <summary>
        /// Loads the panel's XAML.
        /// </summary>
        public EventTriggersPanel()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        private void EventTriggerTypeGroupBox_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ProjectTemplatePanelBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for GeneralPanel.xaml
    /// </summary>
    public partial class GeneralPanel : ProjectTemplatePanelBase
    {
        #region Constructors
        /// <summary>
        /// Loads the panel's XAML; the class adds no logic of its own.
        /// </summary>
        public GeneralPanel()
            : base()
        {
            InitializeComponent();
        }
        #endregion
    }
}
