/*
 * Wraps a check box for one SubjectDatum held in DataContext. Clicking the box raises
 * CheckChanged, and ExceedsFieldLengthLimit compares the datum's value, as text, with its
 * FieldLengthLimit. A static dependency-property callback forwards to an instance method that
 * re-raises the change through PropertyChanged, only while DataContext is set and a subscriber
 * exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib.Helpers;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for SubjectDatumBooleanControl.xaml
    /// </summary>
    public partial class SubjectDatumBooleanControl : UserControl
    {
        public event EventHandler<EventArgs<Boolean>> CheckChanged = (e, g) => { return; };

        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as SubjectDatumBooleanControl).OnPropertyChanged(e);
        }
        public event DependencyPropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Changes arriving before a record is bound, or with no listener, are dropped.
            if (DataContext == null) return;
            if (this.PropertyChanged == null) return;
            this.PropertyChanged(this, e);
        }

        public SubjectDatumBooleanControl()
        {
            InitializeComponent();
        }
        public void SetFocus()
        {
            SubjectDatumCheckBox.Focus();
        }
        public Boolean ExceedsFieldLengthLimit
        {
            get
            {
                // For example, a Value whose text is "12345" with FieldLengthLimit 4 gives 5 > 4,
                // so true. A limit of zero or below means no limit and gives false, as do a
                // missing or non-SubjectDatum context and a null Value.
                if (DataContext == null) return false;
                var subjectData = this.DataContext as Flow.Schema.LinqModel.DataContext.SubjectDatum;
                if (subjectData == null) return false;
                if (subjectData.Value == null) return false;
                var valueLength = (subjectData.Value).ToString().Length;
                var fieldLengthLimit = subjectData.FieldLengthLimit;
                if (fieldLengthLimit <= 0) return false;
                if (valueLength > fieldLengthLimit ) return true;
                return false;
            }
        }
        void CheckFieldLength()
        {
        }
        void _this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void SubjectDatumCheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void SubjectDatumCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The payload is always true, so it reports that a click happened, not whether the box
            // is now checked.
            CheckChanged(this, new EventArgs<Boolean>(true));
        }
    }
}
