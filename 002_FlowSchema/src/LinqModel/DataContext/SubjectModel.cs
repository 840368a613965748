/*
 * Holds a subject's field values for editing. Each field keeps a working Value and a committed
 * snapshot, and the collection commits, reverts or refreshes all fields together.
 * SubjectDataCollection.Add subscribes to each new SubjectDatum's PropertyChanged and relays it as
 * SubjectDatumChanged. The Value setter turns null or empty input into DBNull and, when auto-cap
 * is on, capitalizes trailing initials in name fields. IDataErrorInfo reports required fields that
 * have no value.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Flow.Lib.Helpers;

namespace Flow.Schema.LinqModel.DataContext
{
    public class SubjectDataCollection : ObservableCollection<SubjectDatum>
    {
        #region Events

        /// <summary>
        /// The empty delegate lets the event be raised without a null check.
        /// </summary>
        internal event EventHandler<EventArgs<SubjectDatum>> SubjectDatumChanged = delegate { };

        #endregion

        #region Indexers

        /// <summary>
        /// Looks a field up by display name or description. It returns null when nothing matches
        /// and throws when more than one field matches.
        /// </summary>
        public SubjectDatum this[string field]
        {
            get { return this.SingleOrDefault(d => d.Field == field || d.FieldDesc == field); }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The sender is passed on as the changed SubjectDatum.
        /// </summary>
        void SubjectDatum_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SubjectDatumChanged(this, new EventArgs<SubjectDatum>(sender as SubjectDatum));
        }

        #endregion

        /// <summary>
        /// Only items added through this overload are subscribed, so an item added through the
        /// inherited Add(SubjectDatum) raises no SubjectDatumChanged.
        /// </summary>
        public void Add(ProjectSubjectField projectSubjectField, object value, bool doAutoCap)
        {
            var subjectField = new SubjectDatum(projectSubjectField, value, doAutoCap);

            subjectField.PropertyChanged += SubjectDatum_PropertyChanged;

            base.Add(subjectField);
        }

        /// <summary>
        /// After this, IsDirty is false on every field until its Value changes again.
        /// </summary>
        internal void CommitChanges()
        {
            foreach (var field in this)
                field.CommitChange();
        }

        /// <summary>
        /// Each field is reset through its Value setter, so a restored value can raise
        /// PropertyChanged.
        /// </summary>
        internal void Revert()
        {
            foreach (var field in this)
                field.Revert();
        }

        /// <summary>
        /// This raises a Value change on every field without changing any data, so bindings read
        /// the values again.
        /// </summary>
        public void Refresh()
        {
            foreach (var field in this)
                field.Refresh();
        }
    }

    /// <summary>
    /// One editable subject field. It keeps the working value and a stored snapshot used for dirty
    /// checks and Revert.
    /// </summary>
    public class SubjectDatum : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Holds DBNull rather than null once a value has passed through the setter.
        /// </summary>
        private object _value;

        #endregion

        #region Properties

        public bool CanUserEdit { get { return !IsLocked; } }
        public bool DoAutoCap { get; private set; }
        public bool IsLocked { get; private set; }

        public string Field { get; set; }
        public string FieldDesc { get; set; }
        public Type FieldType { get; private set; }
        public int FieldLengthLimit { get; set; }
        public bool IsRequiredField { get; private set; }
        public object Value
        {
            get { return _value; }
            set
            {
                // DBNull.ToString() is empty, so the name fixes below leave a cleared value
                // unchanged.
                object valueToSet = (value == null || value.ToString() == string.Empty) ? DBNull.Value : value;

                // Only the fields whose display names are exactly "Last Name" or "First Name" are
                // adjusted.
                if (DoAutoCap && (Field == "Last Name" || Field == "First Name"))
                {
                    // Matches letters, digits and spaces followed by a space and one lowercase
                    // letter, so "Smith j" becomes "Smith J". Text with other characters, such as
                    // an apostrophe, does not match.
                    var nameFixRegex = new Regex(@"^([a-zA-Z0-9 ]*)(\s[a-z])$");

                    //"a"
                    if (valueToSet.ToString().Length == 1 && valueToSet.ToString().Any(char.IsLower))
                    {
                        valueToSet = valueToSet.ToString().ToUpper();
                    }
                    //"ab"
                    else if (valueToSet.ToString().Length > 1 && nameFixRegex.Matches(valueToSet.ToString()).Count > 0)
                    {
                        Match nameFixMatch = nameFixRegex.Match(valueToSet.ToString());

                        if (nameFixMatch.Success)
                            valueToSet = nameFixMatch.Groups[1].Value + nameFixMatch.Groups[2].Value.ToUpper();
                    }
                }

                // This compares object references, so an equal but separate string or boxed number
                // still counts as a change and raises PropertyChanged.
                if (_value != valueToSet)
                {
                    _value = valueToSet;
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }
        /// <summary>
        /// Lets callers test for "no value" against null alone, without checking for DBNull as
        /// well.
        /// </summary>
        public object ComparisonValue { get { return _value == DBNull.Value ? null : _value; } }
        /// <summary>
        /// A field that is not required is always valid. A required field needs a value that is
        /// neither null nor DBNull.
        /// </summary>
        public bool IsValid { get { return !IsRequiredField || Value != null && Value != DBNull.Value; } }

        /// <summary>
        /// A null argument equals a field that has no value. Otherwise the call is passed to
        /// Value.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return ComparisonValue == null;
            if (ComparisonValue == null) return false;

            return Value.Equals(obj);
        }

        /// <summary>
        /// Returns false for DBNull, and it casts Value to string, so it expects a text field.
        /// </summary>
        public bool IsMatch(Regex pattern)
        {
            return Value != DBNull.Value && pattern.IsMatch((string)Value);
        }

        /// <summary>
        /// The committed snapshot that IsDirty compares against and Revert restores.
        /// </summary>
        private object StoredValue { get; set; }
        private object StoredComparisonValue { get { return StoredValue == DBNull.Value ? null : StoredValue; } }
        /// <summary>
        /// Reference comparison, with DBNull read as null on both sides.
        /// </summary>
        internal bool IsDirty { get { return ComparisonValue != StoredComparisonValue; } }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion

        
        #region Methods

        /// <summary>
        /// Copies the field's metadata and leaves the value unset.
        /// </summary>
        public SubjectDatum(ProjectSubjectField projectSubjectField, bool doAutoCap)
        {
            this.Field = projectSubjectField.ProjectSubjectFieldDisplayName;
            this.FieldDesc = projectSubjectField.ProjectSubjectFieldDesc;
            this.FieldType = projectSubjectField.SubjectFieldDataType.NativeType;
            this.FieldLengthLimit = projectSubjectField.FieldDataSize;
            this.IsRequiredField = projectSubjectField.IsRequiredField;
            this.IsLocked = projectSubjectField.IsReadOnly;
            this.DoAutoCap = doAutoCap;
        }

        /// <summary>
        /// This assigns the value directly, skipping the setter, so no DBNull conversion, auto-cap
        /// or event takes place, and the field starts out clean.
        /// </summary>
        public SubjectDatum(ProjectSubjectField projectSubjectField, object value, bool doAutoCap)
            : this(projectSubjectField, doAutoCap)
        {
            this._value = value;
            this.StoredValue = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Assigning through the setter applies the same normalization and raises change
        /// notifications.
        /// </summary>
        internal void Revert()
        {
            Value = StoredValue;
        }

        /// <summary>
        /// Captures the current working value as the committed snapshot.
        /// </summary>
        internal void CommitChange()
        {
            StoredValue = Value;
        }

        /// <summary>
        /// Raises the event even when nothing changed, so a bound view reads Value again.
        /// </summary>
        internal void Refresh()
        {
            PropertyChanged(this, new PropertyChangedEventArgs("Value"));
        }

        #endregion
        #region IDataErrorInfo Members

        public string Error { get { return null; } }

        /// <summary>
        /// The requested column name is ignored, because each instance has only one field to check.
        /// </summary>
        public string this[string columnName] { get { return IsValid ? null : Field + " is a required field."; } }

        #endregion
    }
}
