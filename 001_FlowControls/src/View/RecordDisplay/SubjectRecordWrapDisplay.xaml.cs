/*
 * Shows a subject's field values and exposes dependency properties for the current subject,
 * read-only and editable state, IsNewAdd, SuppressNonProminentFields and several string pick
 * lists. Validation walks the visual tree under ProjectSubjectFieldsItemsControl. It fails when
 * the SubjectDatum behind any data-bound Text property reports IsValid false. TextBox_KeyUp
 * re-runs it and raises ValidationInvoked with the result. Ticket scans and boolean check changes
 * from child field controls are re-raised as TicketScanTyped and CheckChanged with true.
 * RememberMe fields copy a value from the project's last viewed subject into the current subject
 * when the current value is blank. This happens for every flagged field through CheckRememberme,
 * or for one field when its check box is checked.
 */
using Flow.Lib.Helpers;

using Flow.Schema.LinqModel.DataContext;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// A control for displaying the text information of subject records
    /// </summary>
    public partial class SubjectRecordWrapDisplay : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through SendPropertyChanged, separately from the dependency property
        /// system's own change notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SendPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #region " Dependency Properties "

        /// <summary>
        /// The Current Subject
        /// </summary>
        public static DependencyProperty CurrentSubjectProperty = DependencyProperty.Register(
            "CurrentSubject",
            typeof(Subject),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets the Current Subject
        /// </summary>
        public Subject CurrentSubject
        {
            get { return (Subject)GetValue(CurrentSubjectProperty); }
            set { SetValue(CurrentSubjectProperty, value); }
        }

        /// <summary>
        /// The read only property
        /// </summary>
        public static DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets if IsReadOnly
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                SetValue(IsReadOnlyProperty, value);
                // Setting IsReadOnly through this wrapper also sets IsEditable to the opposite
                // value. A binding or a direct SetValue on IsReadOnlyProperty bypasses the
                // wrapper, so IsEditable is not updated in that case.
                IsEditable = !value;
            }
        }

        /// <summary>
        /// The PickList
        /// </summary>
        public static DependencyProperty PickListProperty = DependencyProperty.Register(
            "PickList",
            typeof(List<string>),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets the PickList
        /// </summary>
        public List<string> PickList
        {
            get { return (List<string>)GetValue(PickListProperty); }
            set { SetValue(PickListProperty, value); }
        }
        /// <summary>
        /// The TeacherList
        /// </summary>
        public static DependencyProperty TeacherListProperty = DependencyProperty.Register(
            "TeacherList",
            typeof(List<string>),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets the TeacherList
        /// </summary>
        public List<string> TeacherList
        {
            get { return (List<string>)GetValue(TeacherListProperty); }
            set { SetValue(TeacherListProperty, value); }
        }
        /// <summary>
        /// The ClassList
        /// </summary>
        public static DependencyProperty ClassListProperty = DependencyProperty.Register(
            "ClassList",
            typeof(List<string>),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets the ClassList
        /// </summary>
        public List<string> ClassList
        {
            get { return (List<string>)GetValue(ClassListProperty); }
            set { SetValue(ClassListProperty, value); }
        }
        /// <summary>
        /// The GradeList
        /// </summary>
        public static DependencyProperty GradeListProperty = DependencyProperty.Register(
            "GradeList",
            typeof(List<string>),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets the GradeList
        /// </summary>
        public List<string> GradeList
        {
            get { return (List<string>)GetValue(GradeListProperty); }
            set { SetValue(GradeListProperty, value); }
        }
        /// <summary>
        /// The HomeroomList
        /// </summary>
        public static DependencyProperty HomeroomListProperty = DependencyProperty.Register(
            "HomeroomList",
            typeof(List<string>),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets the HomeroomList
        /// </summary>
        public List<string> HomeroomList
        {
            get { return (List<string>)GetValue(HomeroomListProperty); }
            set { SetValue(HomeroomListProperty, value); }
        }
        public static DependencyProperty TeamListProperty = DependencyProperty.Register(
            "TeamList",
            typeof(List<string>),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets the TeamList
        /// </summary>
        public List<string> TeamList
        {
            get { return (List<string>)GetValue(TeamListProperty); }
            set { SetValue(TeamListProperty, value); }
        }
        public static DependencyProperty CoachListProperty = DependencyProperty.Register(
            "CoachList",
            typeof(List<string>),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// Gets or sets the CoachList
        /// </summary>
        public List<string> CoachList
        {
            get { return (List<string>)GetValue(CoachListProperty); }
            set { SetValue(CoachListProperty, value); }
        }

        /// <summary>
        /// Raises PropertyChanged for the teacher, class, grade and homeroom lists so bindings
        /// re-read them, for example after a List&lt;string&gt; was changed in place and could not
        /// notify by itself. PickList, TeamList and CoachList are not included.
        /// </summary>
        public void UpdatePickLists()
        {
            SendPropertyChanged("TeacherList");
            SendPropertyChanged("ClassList");
            SendPropertyChanged("GradeList");
            SendPropertyChanged("HomeroomList");
        }
        #endregion

        #region " Constructor "
        /// <summary>
        /// Nothing in this class reads IsNewAdd; it is only stored for bindings and callers.
        /// </summary>
        public static DependencyProperty IsNewAddProperty = DependencyProperty.Register(
            "IsNewAdd",
            typeof(bool),
            typeof(SubjectRecordWrapDisplay));

        public bool IsNewAdd
        {
            get { return (bool)GetValue(IsNewAddProperty); }
            set { SetValue(IsNewAddProperty, value); }
        }

        public static DependencyProperty IsEditableProperty = DependencyProperty.Register(
            "IsEditable",
            typeof(bool),
            typeof(SubjectRecordWrapDisplay));

        /// <summary>
        /// IsEditable gates CheckBox_Checked, so RememberMe copying happens only while it is true.
        /// Like the other bool properties registered without metadata, it defaults to false.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public static DependencyProperty SuppressNonProminentFieldsProperty = DependencyProperty.Register(
            "SuppressNonProminentFields",
            typeof(bool),
            typeof(SubjectRecordWrapDisplay));
        /// <summary>
        /// Gets or sets whether non-prominent fields are suppressed
        /// </summary>
        public bool SuppressNonProminentFields
        {
            get { return (bool)GetValue(SuppressNonProminentFieldsProperty); }
            set { SetValue(SuppressNonProminentFieldsProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubjectRecordWrapDisplay"/> class.
        /// </summary>
        public SubjectRecordWrapDisplay()
        {
            InitializeComponent();
        }
        #endregion



        #region " Events "

        /// <summary>
        /// Occurs when [validation invoked].
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<bool>> ValidationInvoked = (e, g) => { };

        /// <summary>
        /// Occurs when the record should be saved.
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<bool>> TicketScanTyped = (e, g) => { };

        public event EventHandler<Lib.Helpers.EventArgs<bool>> CheckChanged = (e, g) => { };

        #endregion

        #region " Property Changed Event "

        /// <summary>
        /// Handles the KeyUp event of the TextBox control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Runs on every key release, so ValidationInvoked reports the result of the whole tree
            // walk, not only this text box.
            this.ValidationInvoked(this, new Lib.Helpers.EventArgs<bool>(this.Validate()));
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion
        #region " Validation "

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            // The walk starts at the fields items control, so only elements inside it are checked.
            return SubjectRecordWrapDisplay.IsValid(ProjectSubjectFieldsItemsControl);
        }

        /// <summary>
        /// Validates the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public static bool IsValid(DependencyObject parent)
        {
            // A null parent counts as valid.
            if (parent == null) return true;

            bool result = true;

            LocalValueEnumerator lve;

            try
            {
                lve = parent.GetLocalValueEnumerator();

            }
            catch (Exception ex)
            {
                throw ex;
            }

            while (lve.MoveNext())
            {
                LocalValueEntry entry = lve.Current;

                // Once result is false, the remaining local values are still enumerated but no
                // longer examined.
                if (result && BindingOperations.IsDataBound(parent, entry.Property))
                {
                    // Every data-bound Text property under the tree must be bound to a
                    // SubjectDatum. The casts throw if the local value is not a BindingExpression
                    // or its DataItem is another type, and a null DataItem throws
                    // NullReferenceException when IsValid is read.
                    if ((entry.Property.Name == "Text") &&
                        (!((SubjectDatum)((BindingExpression)entry.Value).DataItem).IsValid))
                    {
                        result = false;
                    }
                }


            }

            for (int i = 0; i != System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                // Because && short-circuits, once any node has failed the later children are not
                // recursed into, though the loop still counts through them.
                result = result && IsValid(child);
            }

            return result;
        }

        public void FocusFirstField()
        {
            // Calls Focus on the items control itself rather than on a field inside it.
            ProjectSubjectFieldsItemsControl.Focus();
        }

        /// <summary>
        /// Checks if any fields should be pre-populated from last time with RememberMe checked.
        /// </summary>
        public void CheckRememberme()
        {
            // The items control's DataContext must be a FlowProject; otherwise the as cast gives
            // null and the foreach throws NullReferenceException.
            foreach (ProjectSubjectField projectSubjectField in (ProjectSubjectFieldsItemsControl.DataContext as FlowProject).ProjectSubjectFieldList)
            {
                // FirstName, LastName, TicketCode and PackageSummary are never pre-filled, even
                // when RememberMe is set on them.
                if ((projectSubjectField.SubjectFieldDesc != "FirstName" && projectSubjectField.SubjectFieldDesc != "LastName" && projectSubjectField.SubjectFieldDesc != "TicketCode" && projectSubjectField.SubjectFieldDesc != "PackageSummary")
                    && projectSubjectField != null)
                {
                    if(projectSubjectField.RememberMe)
                    {
                        // DoRememberMe leaves fields that already hold a non-blank value
                        // untouched.
                        DoRememberMe(projectSubjectField);
                    }
                }
            }
        }

        /// <summary>
        /// The child's own flag is dropped, and subscribers always receive true.
        /// </summary>
        private void SubjectDatumControl_TicketScanTyped(object sender, Lib.Helpers.EventArgs<bool> e)
        {
            this.TicketScanTyped(this, new Lib.Helpers.EventArgs<bool>(true));
        }

        /// <summary>
        /// As with ticket scans, the child's flag is replaced by true before re-raising.
        /// </summary>
        private void SubjectDatumBooleanControl_CheckChanged(object sender, Lib.Helpers.EventArgs<bool> e)
        {
            this.CheckChanged(this, new Lib.Helpers.EventArgs<bool>(true));
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box copies a value only while IsEditable is true.
            if (IsEditable)
            {
                // The check box's DataContext must be the ProjectSubjectField for its row; any
                // other item gives null, and DoRememberMe then throws on field access.
                ProjectSubjectField projectSubjectField = (sender as CheckBox).DataContext as ProjectSubjectField;
                DoRememberMe(projectSubjectField);
            }
        }

        private void DoRememberMe(ProjectSubjectField field)
        {
            // Both the current subject, taken from SubjectList.CurrentItem, and LastSubjectViewed
            // come from the FlowProject in this control's DataContext.
            FlowProject project = (FlowProject)this.DataContext;
            if (project.LastSubjectViewed != null)
            {
                // A field counts as empty when its value is null or its string form is empty or
                // whitespace. For example, a value of "  " is replaced while "0" is kept.
                if (project.SubjectList.CurrentItem.SubjectData[field.ProjectSubjectFieldDisplayName].Value == null || string.IsNullOrWhiteSpace(project.SubjectList.CurrentItem.SubjectData[field.ProjectSubjectFieldDisplayName].Value.ToString()))
                {
                    // The value is copied as-is from the field with the same display name on the
                    // last viewed subject, and that value may itself be null.
                    project.SubjectList.CurrentItem.SubjectData[field.ProjectSubjectFieldDisplayName].Value = project.LastSubjectViewed.SubjectData[field.ProjectSubjectFieldDisplayName].Value;
                }
            }
        }



        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

        }
        #endregion

    }
}
