/*
 * Maps the definition of a project subject field for LINQ to SQL and adds unmapped state used when
 * editing or searching subjects. Mapped setters raise PropertyChanging and PropertyChanged only on
 * a real change, and several run a hook afterwards. The display name rewrites the description. The
 * key, required and prominent flags push one another, so setting them through the properties keeps
 * a key field required and a required field prominent. The full constructor assigns every value
 * through these setters in a fixed order, and Clone reuses that constructor to copy a field's
 * definition. Helper properties derive the editability, remember-me and pick-list choices from the
 * flags and the description.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using Flow.Lib;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// Project Subject Field
    /// where   subject is an actual person in the project (i.e. student etc.)
    ///         field is their information (Last Name, State, etc..)
    /// </summary>
    [Table]
    public class ProjectSubjectField : INotifyPropertyChanging, INotifyPropertyChanged, ISubjectField
    {
        private int _ProjectSubjectFieldID;
        private int _FieldDataTypeID;
        private string _ProjectSubjectFieldDesc;
        private string _ProjectSubjectFieldDisplayName;
        private bool _IsSystemField;
        private bool _IsKeyField;
        private bool _IsScanKeyField;
        private bool _IsRequiredField;
        private bool _IsProminentField;
        private bool _IsSearchableField;
        private bool _IsShownInEdit;
        private bool _IsReadOnly;
        private int _FieldDataSize;
        /// <summary>
        /// Caches the object form of FieldDataTypeID. SubjectFieldDataType fills it on the first
        /// read and replaces it on set.
        /// </summary>
        public FieldDataType _subjectFieldDataType;
        /// <summary>
        /// This value is not a mapped column and is held only in memory.
        /// </summary>
        private bool _isGroupField;

        /// <summary>
        /// For example, a display name of "Last Name" gives the description "LastName". Only space
        /// characters are removed, and the description is set through its property, so it raises
        /// its own change events.
        /// </summary>
        private void OnProjectSubjectFieldDisplayNameChanged()
        {
            ProjectSubjectFieldDesc = ProjectSubjectFieldDisplayName.Replace(" ", "");
        }

        /// <summary>
        /// Turning the key flag on forces IsRequiredField on, which in turn forces IsProminentField
        /// on.
        /// </summary>
        private void OnIsKeyFieldChanged()
        {
            if (IsKeyField == true)
            {
                IsRequiredField = true;
            }
        }

        /// <summary>
        /// Turning required on forces prominent on, and turning it off also clears the key flag.
        /// The setters act only on a real change, so these hooks stop after at most one pass back
        /// and forth.
        /// </summary>
        private void OnIsRequiredFieldChanged()
        {
            if (IsRequiredField == true)
            {
                IsProminentField = true;
            }
            else
            {
                IsKeyField = false;
            }
        }

        /// <summary>
        /// Turning prominent off clears required, which then clears key, so all three flags end up
        /// false.
        /// </summary>
        private void OnIsProminentFieldChanged()
        {
            if (IsProminentField == false)
            {
                IsRequiredField = false;
            }
        }

        #region Constructors
        /// <summary>
        /// Leaves every value at its default. LINQ to SQL needs a parameterless constructor to
        /// create entities from the rows it reads.
        /// </summary>
        public ProjectSubjectField() 
        {
        }
        #endregion

        /// <summary>
        /// Data type codes of date and whole number fields, to compare with SubjectFieldDataType.
        /// </summary>
        public const int TYPE_Date = FieldDataType.FIELD_DATA_TYPE_DATETIME;
        public const int TYPE_Int = FieldDataType.FIELD_DATA_TYPE_INTEGER;

        /// <summary>
        /// The database generates this ID on insert, and AutoSync.OnInsert copies it back into the
        /// object after the insert.
        /// </summary>
        [Column(Storage = "_ProjectSubjectFieldID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ProjectSubjectFieldID
        {
            get
            {
                return this._ProjectSubjectFieldID;
            }
            set
            {
                if ((this._ProjectSubjectFieldID != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectSubjectFieldID = value;
                    this.SendPropertyChanged("ProjectSubjectFieldID");
                }
            }
        }

        /// <summary>
        /// Holds the numeric data type code that SubjectFieldDataType converts to and from its
        /// object form.
        /// </summary>
        [Column(Storage = "_FieldDataTypeID", DbType = "Int NOT NULL")]
        public int FieldDataTypeID
        {
            get
            {
                return this._FieldDataTypeID;
            }
            set
            {
                if ((this._FieldDataTypeID != value))
                {
                    this.SendPropertyChanging();
                    this._FieldDataTypeID = value;
                    this.SendPropertyChanged("FieldDataTypeID");
                }
            }
        }

        /// <summary>
        /// This is normally derived from the display name with spaces removed. It is also the name
        /// that ShowRememberMe and IsPickListField compare against.
        /// </summary>
        [Column(Storage = "_ProjectSubjectFieldDesc", DbType = "NVarChar(64) NOT NULL", CanBeNull = false)]
        public string ProjectSubjectFieldDesc
        {
            get
            {
                return this._ProjectSubjectFieldDesc;
            }
            set
            {
                if ((this._ProjectSubjectFieldDesc != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectSubjectFieldDesc = value;
                    this.SendPropertyChanged("ProjectSubjectFieldDesc");
                }
            }
        }

        [Column(Storage = "_ProjectSubjectFieldDisplayName", DbType = "NVarChar(64) NOT NULL", CanBeNull = false)]
        public string ProjectSubjectFieldDisplayName
        {
            get
            {
                return this._ProjectSubjectFieldDisplayName;
            }
            set
            {
                if ((this._ProjectSubjectFieldDisplayName != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectSubjectFieldDisplayName = value;
                    this.SendPropertyChanged("ProjectSubjectFieldDisplayName");
                    // The hook runs after the change events, so listeners see the display name
                    // change before the derived description change.
                    this.OnProjectSubjectFieldDisplayNameChanged();
                }
            }
        }

        [Column(Storage = "_IsSystemField", DbType = "Bit NOT NULL")]
        public bool IsSystemField
        {
            get
            {
                return this._IsSystemField;
            }
            set
            {
                if ((this._IsSystemField != value))
                {
                    this.SendPropertyChanging();
                    this._IsSystemField = value;
                    this.SendPropertyChanged("IsSystemField");
                }
            }
        }

        [Column(Storage = "_IsKeyField", DbType = "Bit NOT NULL")]
        public bool IsKeyField
        {
            get
            {
                return this._IsKeyField;
            }
            set
            {
                if ((this._IsKeyField != value))
                {
                    this.SendPropertyChanging();
                    this._IsKeyField = value;
                    this.SendPropertyChanged("IsKeyField");
                    // The hook propagates a newly set key flag to IsRequiredField, and from there
                    // to IsProminentField.
                    this.OnIsKeyFieldChanged();
                }
            }
        }

        [Column(Storage = "_IsScanKeyField", DbType = "Bit NOT NULL")]
        public bool IsScanKeyField
        {
            get
            {
                return this._IsScanKeyField;
            }
            set
            {
                if ((this._IsScanKeyField != value))
                {
                    this.SendPropertyChanging();
                    this._IsScanKeyField = value;
                    this.SendPropertyChanged("IsScanKeyField");
                }
            }
        }

        [Column(Storage = "_IsRequiredField", DbType = "Bit NOT NULL")]
        public bool IsRequiredField
        {
            get
            {
                return this._IsRequiredField;
            }
            set
            {
                if ((this._IsRequiredField != value))
                {
                    this.SendPropertyChanging();
                    this._IsRequiredField = value;
                    this.SendPropertyChanged("IsRequiredField");
                    this.OnIsRequiredFieldChanged();
                }
            }
        }

        [Column(Storage = "_IsProminentField", DbType = "Bit NOT NULL")]
        public bool IsProminentField
        {
            get
            {
                return this._IsProminentField;
            }
            set
            {
                if ((this._IsProminentField != value))
                {
                    this.SendPropertyChanging();
                    this._IsProminentField = value;
                    this.SendPropertyChanged("IsProminentField");
                    this.OnIsProminentFieldChanged();
                }
            }
        }

        [Column(Storage = "_IsSearchableField", DbType = "Bit NOT NULL")]
        public bool IsSearchableField
        {
            get
            {
                return this._IsSearchableField;
            }
            set
            {
                if ((this._IsSearchableField != value))
                {
                    this.SendPropertyChanging();
                    this._IsSearchableField = value;
                    this.SendPropertyChanged("IsSearchableField");
                }
            }
        }

        [Column(Storage = "_IsShownInEdit", DbType = "Bit NOT NULL")]
        public bool IsShownInEdit
        {
            get
            {
                return this._IsShownInEdit;
            }
            set
            {
                if ((this._IsShownInEdit != value))
                {
                    this.SendPropertyChanging();
                    this._IsShownInEdit = value;
                    this.SendPropertyChanged("IsShownInEdit");
                }
            }
        }

        [Column(Storage = "_IsReadOnly", DbType = "Bit NOT NULL")]
        public bool IsReadOnly
        {
            get
            {
                return this._IsReadOnly;
            }
            set
            {
                if ((this._IsReadOnly != value))
                {
                    this.SendPropertyChanging();
                    this._IsReadOnly = value;
                    this.SendPropertyChanged("IsReadOnly");
                }
            }
        }

        [Column(Storage = "_FieldDataSize", DbType = "Int NOT NULL")]
        public int FieldDataSize
        {
            get
            {
                return this._FieldDataSize;
            }
            set
            {
                if ((this._FieldDataSize != value))
                {
                    this.SendPropertyChanging();
                    this._FieldDataSize = value;
                    this.SendPropertyChanged("FieldDataSize");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
            {
                // LINQ to SQL's change tracker uses this event to record the entity before its
                // first change. The shared args with an empty name serve every property.
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
  
        /// <summary>
        /// Is Editable
        /// </summary>
        public bool IsEditable
        {
            get
            {
                // This is the plain inverse of IsReadOnly, so it has no stored value and raises no
                // change event of its own.
                return !IsReadOnly;
            }
        }

        /// <summary>
        /// This value is unmapped and kept in memory only. The full constructor starts it at false.
        /// </summary>
        private bool _rememberMe
        {
            get;
            set;
        }

        public bool RememberMe
        {
            get
            {
                return this._rememberMe;
            }
            set
            {
                // Unlike the mapped properties, this raises no change events.
                this._rememberMe = value;
            }
        }

        /// <summary>
        /// Should we show the remember me checkbox
        /// </summary>
        public bool ShowRememberMe
        {
            get
            {
                // The comparisons are exact and case-sensitive against the description. A field
                // whose display name was "Last Name" matches "LastName" here, because the spaces
                // were removed.
                if (IsReadOnly || 
                    SubjectFieldDesc == "FirstName" ||
                    SubjectFieldDesc == "LastName" ||
                    SubjectFieldDesc == "TicketCode" ||
                    SubjectFieldDesc == "PackageSummary")
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsPickListField
        {
            get
            {
                // Pick lists apply only when FlowContext.ShowNewFeatures is true. Otherwise this
                // returns false for every field.
                if (FlowContext.ShowNewFeatures)
                {
                    // String equality is case-sensitive, which is why both the "Homeroom" and
                    // "HomeRoom" spellings are listed.
                    if (SubjectFieldDesc == "Teacher" || 
                        SubjectFieldDesc == "Grade" || 
                        SubjectFieldDesc == "Class" ||
                        SubjectFieldDesc == "Team" ||
                        SubjectFieldDesc == "Coach" ||
                        SubjectFieldDesc == "Homeroom" ||
                        SubjectFieldDesc == "HomeRoom")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private string _searchTerm
        {
            get;
            set;
        }

        public string SearchTerm
        {
            get
            {
                return _searchTerm;
            }
            set
            {
                // This raises PropertyChanged on every set, even when the value is unchanged. It
                // raises no PropertyChanging, because the value is not a mapped column.
                _searchTerm = value;
                SendPropertyChanged("SearchTerm");
            }
        }

        public FieldDataType SubjectFieldDataType
        {
            get
            {
                if (_subjectFieldDataType == null)
                {
                    // The first read converts the stored code through FieldDataType's explicit
                    // conversion and keeps the result for later reads.
                    _subjectFieldDataType = (FieldDataType)this.FieldDataTypeID;
                }
                return (FieldDataType)_subjectFieldDataType;
            }
            set
            {
                _subjectFieldDataType = (FieldDataType)value;
                // Writing the code back keeps the mapped column in step with the object, so the
                // chosen type is what gets saved.
                FieldDataTypeID = _subjectFieldDataType.FieldDataTypeID;
                SendPropertyChanged("SubjectFieldDataType");
            }
        }

        public string SubjectFieldDisplayName
        {
            get
            {
                return ProjectSubjectFieldDisplayName;
            }
            set
            {
                // Normalize applies Unicode normalization form C before the assignment. The stored
                // name, and the description derived from it, therefore use composed characters.
                ProjectSubjectFieldDisplayName = value.Normalize();
                SendPropertyChanged("SubjectFieldDisplayName");
            }
        }

        public string SubjectFieldDesc
        {
            get
            {
                return ProjectSubjectFieldDesc;
            }
        }

        /// <summary>
        /// Is Group Field
        /// </summary>
        public bool IsGroupField
        {
            get
            {
                return _isGroupField;
            }
            set
            {
                // Like SearchTerm, this raises PropertyChanged on every set and is not saved to
                // the database.
                _isGroupField = value;
                SendPropertyChanged("IsGroupField");
            }
        }


        /// <summary>
        /// Project Subject Field Constructor
        /// </summary>
        public ProjectSubjectField(string projectSubjectFieldDisplayName, FieldDataType fieldDataType, int fieldDataSize, bool isSystemField, bool isKeyField, bool isRequiredField, bool isScanKeyField, bool isProminentField, bool isSearchableField, bool isShownInEdit, bool isReadOnly)
        {
            // The display name is set first so that the description is derived from it.
            ProjectSubjectFieldDisplayName = projectSubjectFieldDisplayName;
            SubjectFieldDataType = fieldDataType;
            FieldDataSize = fieldDataSize;

            IsSystemField = isSystemField;
            // The order of the flags matters because each assignment can flip the others. With key
            // true, required true and prominent false, the key sets required and prominent, and
            // required is already true. Prominent false then clears required and key, leaving all
            // three false.
            IsKeyField = isKeyField;
            IsRequiredField = isRequiredField;
            IsScanKeyField = isScanKeyField;
            IsProminentField = isProminentField;
            IsSearchableField = isSearchableField;
            IsShownInEdit = isShownInEdit;
            IsReadOnly = isReadOnly;
            
            // This is set through the backing property, so no change event is raised.
            _rememberMe = false;
        }

        /// <summary>
        /// Clone a subject field from this one
        /// </summary>
        /// <returns></returns>
        public ISubjectField Clone()
        {
            // Only the definition values are passed, so the copy has ID 0 until it is inserted, no
            // search term, remember-me off and IsGroupField false. The description is rebuilt from
            // the display name. Flags that already follow the key, required and prominent rule
            // come through the ordered setters unchanged.
            return new ProjectSubjectField(
                                    this.ProjectSubjectFieldDisplayName,
                                    this.SubjectFieldDataType,
                                    this.FieldDataSize,
                                    this.IsSystemField,
                                    this.IsKeyField,
                                    this.IsRequiredField,
                                    this.IsScanKeyField,
                                    this.IsProminentField,
                                    this.IsSearchableField,
                                    this.IsShownInEdit,
                                    this.IsReadOnly);
        }

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

    }
}
