/*
 * Edits one subject data field in a text box. It fills a pick list according to the field's name
 * and watches the typed text for ticket-scan markers. Every dependency property shares one change
 * callback. When the DataContext is set and is not a ProjectSubjectField, that callback may focus
 * the box, runs the length and scan checks, copies the matching list into PickList and re-raises
 * the change through PropertyChanged. CheckFieldLength also runs on key-up and on DataContext
 * change. PreviewKeyDown keeps the text from before each period key, so a detected scan can be
 * rolled back and TicketScanTyped raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.RecordDisplay {
    /// <summary>
    /// Interaction logic for SubjectDatumComboBoxControl.xaml
    /// </summary>
    public partial class SubjectDatumComboBoxControl : UserControl {
        /// <summary>
        /// None of these registrations gives a default, so IsReadOnly starts false and every list
        /// starts null. All of them route changes through the same OnPropertyChanged.
        /// </summary>
        public static DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly",
                                                                                          typeof(bool),
                                                                                          typeof(SubjectDatumComboBoxControl),
                                                                                          new PropertyMetadata(OnPropertyChanged)
                                                                                         );

        public static DependencyProperty FlowProjectProperty = DependencyProperty.Register("FlowProject",
                                                                                          typeof(FlowProject),
                                                                                          typeof(SubjectDatumComboBoxControl),
                                                                                          new PropertyMetadata(OnPropertyChanged)
                                                                                         );

        public static DependencyProperty PickListProperty = DependencyProperty.Register(   "PickList",
                                                                                            typeof(List<string>),
                                                                                            typeof(SubjectDatumComboBoxControl),
                                                                                            new PropertyMetadata(OnPropertyChanged)
                                                                                          );


        public static DependencyProperty TeacherListProperty = DependencyProperty.Register( "TeacherList", 
                                                                                            typeof(List<string>), 
                                                                                            typeof(SubjectDatumComboBoxControl),
                                                                                            new PropertyMetadata(OnPropertyChanged)
                                                                                            );
        public static DependencyProperty HomeroomListProperty = DependencyProperty.Register("HomeroomList",
                                                                                            typeof(List<string>),
                                                                                            typeof(SubjectDatumComboBoxControl),
                                                                                            new PropertyMetadata(OnPropertyChanged)
                                                                                          );
        public static DependencyProperty ClassListProperty = DependencyProperty.Register("ClassList",
                                                                                            typeof(List<string>),
                                                                                            typeof(SubjectDatumComboBoxControl),
                                                                                            new PropertyMetadata(OnPropertyChanged)
                                                                                          );
        public static DependencyProperty GradeListProperty = DependencyProperty.Register("GradeList",
                                                                                            typeof(List<string>),
                                                                                            typeof(SubjectDatumComboBoxControl),
                                                                                            new PropertyMetadata(OnPropertyChanged)
                                                                                          );
        public static DependencyProperty TeamListProperty = DependencyProperty.Register("TeamList",
                                                                                            typeof(List<string>),
                                                                                            typeof(SubjectDatumComboBoxControl),
                                                                                            new PropertyMetadata(OnPropertyChanged)
                                                                                          );
        public static DependencyProperty CoachListProperty = DependencyProperty.Register("CoachList",
                                                                                            typeof(List<string>),
                                                                                            typeof(SubjectDatumComboBoxControl),
                                                                                            new PropertyMetadata(OnPropertyChanged)
                                                                                          );

        public FlowProject FlowProject {
            get {
                return (FlowProject)GetValue(FlowProjectProperty);
            }
            set {
                SetValue(FlowProjectProperty, value);
            }
        }

        public List<string> TeacherList {
            get {
                return (List<string>)GetValue(TeacherListProperty);
            }
            set {
                SetValue(TeacherListProperty, value);
            }
        }
        public List<string> HomeroomList {
            get {
                return (List<string>)GetValue(HomeroomListProperty);
            }
            set {
                SetValue(HomeroomListProperty, value);
            }
        }
        public List<string> ClassList {
            get {
                return (List<string>)GetValue(ClassListProperty);
            }
            set {
                SetValue(ClassListProperty, value);
            }
        }
        public List<string> GradeList {
            get {
                return (List<string>)GetValue(GradeListProperty);
            }
            set {
                SetValue(GradeListProperty, value);
            }
        }
        public List<string> TeamList {
            get {
                return (List<string>)GetValue(TeamListProperty);
            }
            set {
                SetValue(TeamListProperty, value);
            }
        }

        public List<string> CoachList {
            get {
                return (List<string>)GetValue(CoachListProperty);
            }
            set {
                SetValue(CoachListProperty, value);
            }
        }


        public List<string> PickList {
            get {
                return (List<string>)GetValue(PickListProperty);
            }
            set {
                SetValue(PickListProperty, value);
            }
        }


        /// <summary>
        /// The properties are registered on this class, so obj is this control. The call forwards
        /// to the instance overload.
        /// </summary>
        static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            (obj as SubjectDatumComboBoxControl).OnPropertyChanged(e);
        }

        void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only a null context or one of exactly ProjectSubjectField type is skipped. Any other
            // type reaches the direct casts to SubjectDatum below and must be one.
            if (this.DataContext == null) { return; }
            else if (this.DataContext.GetType() == typeof(ProjectSubjectField)) { return; }

            // Any change to any of these properties refocuses an editable Last Name field, not
            // just the first change.
            if (IsReadOnly == false && ((SubjectDatum)this.DataContext).Field == "Last Name")
            {
                SetFocus();
            }

            CheckFieldLength();

            // DependencyProperty.ToString returns the registered name. Each branch copies a list
            // only when that same list changed and the field name matches exactly, case included.
            // Example: setting TeacherList on an editable Teacher field assigns PickList. That
            // re-enters this method for PickList, which matches no branch and raises
            // PropertyChanged for PickList before the TeacherList change is raised.
            if (e.Property.ToString() == "TeacherList" &&
                this.IsReadOnly == false &&
                IsReadOnly == false &&
                ((SubjectDatum)this.DataContext).Field == "Teacher") {
                // A list assigned while read-only, or before the DataContext is set, is not copied
                // later when those change. Only a later change of that list itself copies it.
                PickList = this.TeacherList;
            }
            if (e.Property.ToString() == "GradeList" &&
                this.IsReadOnly == false &&
                IsReadOnly == false &&
                ((SubjectDatum)this.DataContext).Field == "Grade") {
                PickList = this.GradeList;
            }
            if (e.Property.ToString() == "ClassList" &&
                this.IsReadOnly == false &&
                IsReadOnly == false &&
                ((SubjectDatum)this.DataContext).Field == "Class") {
                PickList = this.ClassList;
            }
            if (e.Property.ToString() == "TeamList" &&
                this.IsReadOnly == false &&
                IsReadOnly == false &&
                ((SubjectDatum)this.DataContext).Field == "Team") {
                PickList = this.TeamList;
            }
            if (e.Property.ToString() == "CoachList" &&
                this.IsReadOnly == false &&
                IsReadOnly == false &&
                ((SubjectDatum)this.DataContext).Field == "Coach") {
                PickList = this.CoachList;
            }
            if (e.Property.ToString() == "HomeroomList" &&
                this.IsReadOnly == false &&
                IsReadOnly == false &&
                ((SubjectDatum)this.DataContext).Field == "Homeroom") {
                PickList = this.HomeroomList;
            }
            // Both the Homeroom and the Home Room spellings take the homeroom list.
            if (e.Property.ToString() == "HomeroomList" &&
                this.IsReadOnly == false &&
                IsReadOnly == false &&
                ((SubjectDatum)this.DataContext).Field == "Home Room") {
                PickList = this.HomeroomList;
            }
            // PropertyChanged has no default handler, so it needs this null check. Subscribers
            // receive the original dependency-property arguments.
            if (PropertyChanged == null) { return; }

            PropertyChanged(this, e);
        }

        public event DependencyPropertyChangedEventHandler PropertyChanged;

        public bool IsReadOnly {
            get {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// The scan checks always raise this event with true.
        /// </summary>
        public event EventHandler<Flow.Lib.Helpers.EventArgs<bool>> TicketScanTyped = (e, g) => { };
        /// <summary>
        /// Holds the box text from before the most recent period key. It starts empty.
        /// </summary>
        private string previousValue="";

        public SubjectDatumComboBoxControl() {
            this.InitializeComponent();
        }

        public void SetFocus() {

            this.SubjectDatumTextBox.Focus();
        }

        /// <summary>
        /// The check measures the bound SubjectDatum.Value, not the text box. A limit below 1 means
        /// no limit. Example: a 7-character value with limit 5 gives true; with limit 0 it gives
        /// false.
        /// </summary>
        public bool ExceedsFieldLengthLimit { 
            get {
                if (this.DataContext == null) { return false; }

                SubjectDatum currentDataContext = (this.DataContext as SubjectDatum);

                if (currentDataContext == null) { return false; }
                if (currentDataContext.Value == null) { return false; }

                int actualLength = currentDataContext.Value.ToString().Length;
                int limit = currentDataContext.FieldLengthLimit;

                if (limit < 1) { return false; }

                return actualLength > limit;
            }
        }

        /// <summary>
        /// Example with an empty box and the user typing .nst.: the first period stores an empty
        /// previousValue. The later period sees .nst already present and keeps it. The final key-up
        /// finds .nst. and restores the empty text. A leading .s. instead reverts to the text
        /// before its second period, which is .s.
        /// </summary>
        private void CheckFieldLength() {
            if (this.SubjectDatumTextBox.Text != null)
            {
                if (this.SubjectDatumTextBox.Text.Contains(".nst."))
                {
                    this.SubjectDatumTextBox.Text = this.previousValue;
                    TicketScanTyped(this, new Flow.Lib.Helpers.EventArgs<bool>(true));
                }
            }
            // Text is tested again after any revert, so the two checks can both raise
            // TicketScanTyped in one call.
            if (this.SubjectDatumTextBox.Text != null)
            {
                if (this.SubjectDatumTextBox.Text.StartsWith(".s."))
                {
                    this.SubjectDatumTextBox.Text = this.previousValue;
                    TicketScanTyped(this, new Flow.Lib.Helpers.EventArgs<bool>(true));
                }
            }

            // The tooltip is only set while the limit is exceeded. When the value shrinks, the
            // warning collapses but keeps its last tooltip.
            this.fieldLengthWarning.Visibility = ExceedsFieldLengthLimit ? Visibility.Visible : Visibility.Collapsed;
            if (ExceedsFieldLengthLimit == true) { 
                fieldLengthWarning.ToolTip = String.Format( "Field length may be truncated when sending to the lab ({0} character limit)", 
                                                            (this.DataContext as SubjectDatum).FieldLengthLimit );
            }
        }

        private void SubjectDatumTextBox_KeyUp(object sender, KeyEventArgs e) {
            CheckFieldLength();
        }

        private void SubjectDatumTextBox_LostFocus(object sender, RoutedEventArgs e) {
		}

        /// <summary>
        /// A newly bound datum is checked at once, so its warning shows without any typing.
        /// </summary>
        private void _this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            CheckFieldLength();
        }

        private void SubjectDatumTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            // OemPeriod is the main-keyboard period key, not the numeric keypad decimal. Once .nst
            // is in the box, later periods leave the snapshot from before the marker in place.
            if ((e.Key == Key.OemPeriod) && (!this.SubjectDatumTextBox.Text.Contains(".nst")))
            {
                this.previousValue = this.SubjectDatumTextBox.Text;
            }
        }

        private void SubjectDatumTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }
    }
}
