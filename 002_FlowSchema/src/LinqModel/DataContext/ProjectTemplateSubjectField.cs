/*
 * Maps one subject field of a project template for LINQ to SQL and implements ISubjectField over
 * those columns. The field is described by its data type, size, display name and a set of
 * behaviour flags. Some setters run follow-up rules after a real change: the display name
 * regenerates ProjectTemplateSubjectFieldDesc. IsKeyField, IsRequiredField and IsProminentField
 * cascade into one another so that a key field is required and a required field is prominent. The
 * ProjectTemplate association keeps the key column and the parent's collection in step. Two
 * constructors copy a SubjectField, and Clone turns the current values into a ProjectSubjectField.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Flow.Lib;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace Flow.Schema.LinqModel.DataContext
{
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class ProjectTemplateSubjectField : INotifyPropertyChanging, INotifyPropertyChanged, ISubjectField
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ProjectTemplateSubjectFieldID;
		
		private int _ProjectTemplateID;
		
		private int _FieldDataTypeID;
		
		private string _ProjectTemplateSubjectFieldDesc;
		
		private string _ProjectTemplateSubjectFieldDisplayName;
		
		private bool _IsSystemField;
		
		private bool _IsKeyField;
		
		private bool _IsScanKeyField;

		private bool _IsRequiredField;
		
		private bool _IsProminentField;
		
		private bool _IsSearchableField;
		
		private bool _IsShownInEdit;
		
		private bool _IsReadOnly;
		
		private int _FieldDataSize;
		
		private EntityRef<ProjectTemplate> _ProjectTemplate;
	    /// <summary>
	    /// Cache for SubjectFieldDataType; filled from FieldDataTypeID on the first read and
	    /// replaced only by that property's setter, so writing FieldDataTypeID alone leaves it as
	    /// it was.
	    /// </summary>
	    public FieldDataType _subjectFieldDataType;

		private void OnProjectTemplateSubjectFieldDisplayNameChanged()
		{
            // Strips spaces only, e.g. "First Name" becomes "FirstName"; tabs and other whitespace
            // are kept. The display name must be non-null, since the setter calls this after
            // storing it.
            ProjectTemplateSubjectFieldDesc = ProjectTemplateSubjectFieldDisplayName.Replace(" ", "");
		}

        private void OnIsKeyFieldChanged()
        {
	        // Promotes a new key field to required; clearing the key flag changes nothing else.
	        if (this.IsKeyField)
	        {
		        this.IsRequiredField = true;
	        }
		}

	    private void OnIsRequiredFieldChanged()
	    {
		    // Required implies prominent, and losing required also drops key. Each setter recurses
		    // only on a real change, so the chain ends: setting IsKeyField true on a blank field
		    // sets required, which sets prominent, whose handler then does nothing.
		    if (this.IsRequiredField)
		    {
			    this.IsProminentField=true;
		    }
		    else
		    {
			    this.IsKeyField = false;
		    }
		}

		private void OnIsProminentFieldChanged()
		{
		    // Demoting from prominent removes required, which in turn clears key, so setting
		    // IsProminentField false on a key field clears all three flags.
		    if (!this.IsProminentField)
		    {
			    this.IsRequiredField = false;
		    }
		}
		
		public ProjectTemplateSubjectField()
		{
			this._ProjectTemplate = default(EntityRef<ProjectTemplate>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateSubjectFieldID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ProjectTemplateSubjectFieldID
		{
			get
			{
				return this._ProjectTemplateSubjectFieldID;
			}
			set
			{
				if ((this._ProjectTemplateSubjectFieldID != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateSubjectFieldID = value;
					this.SendPropertyChanged("ProjectTemplateSubjectFieldID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateID", DbType="Int NOT NULL")]
		public int ProjectTemplateID
		{
			get
			{
				return this._ProjectTemplateID;
			}
			set
			{
				if ((this._ProjectTemplateID != value))
				{
					// A direct key write is refused once a template reference exists, keeping the
					// key and the reference from disagreeing.
					if (this._ProjectTemplate.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProjectTemplateID = value;
					this.SendPropertyChanged("ProjectTemplateID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldDataTypeID", DbType="Int NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateSubjectFieldDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string ProjectTemplateSubjectFieldDesc
		{
			get
			{
				return this._ProjectTemplateSubjectFieldDesc;
			}
			set
			{
				if ((this._ProjectTemplateSubjectFieldDesc != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateSubjectFieldDesc = value;
					this.SendPropertyChanged("ProjectTemplateSubjectFieldDesc");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateSubjectFieldDisplayName", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string ProjectTemplateSubjectFieldDisplayName
		{
			get
			{
				return this._ProjectTemplateSubjectFieldDisplayName;
			}
			set
			{
				if ((this._ProjectTemplateSubjectFieldDisplayName != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateSubjectFieldDisplayName = value;
					this.SendPropertyChanged("ProjectTemplateSubjectFieldDisplayName");
					// The handler runs after PropertyChanged, so listeners see the display name
					// change before the derived description changes.
					this.OnProjectTemplateSubjectFieldDisplayNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsSystemField", DbType="Bit NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsKeyField", DbType="Bit NOT NULL")]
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
					// The cascade runs only after the key flag itself has been stored and
					// announced.
					this.OnIsKeyFieldChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsScanKeyField", DbType="Bit NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsRequiredField", DbType="Bit NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsProminentField", DbType="Bit NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsSearchableField", DbType="Bit NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsShownInEdit", DbType="Bit NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsReadOnly", DbType="Bit NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldDataSize", DbType="Int NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProjectTemplate_ProjectTemplateSubjectField", Storage="_ProjectTemplate", ThisKey="ProjectTemplateID", OtherKey="ProjectTemplateID", IsForeignKey=true)]
		public ProjectTemplate ProjectTemplate
		{
			get
			{
				return this._ProjectTemplate.Entity;
			}
			set
			{
				ProjectTemplate previousValue = this._ProjectTemplate.Entity;
				// A first assignment passes even when both sides are null, which marks the
				// reference as assigned.
				if (((previousValue != value) 
							|| (this._ProjectTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Clearing the reference before Remove lets a callback that nulls this
						// property find no change and stop.
						this._ProjectTemplate.Entity = null;
						previousValue.ProjectTemplateSubjectFields.Remove(this);
					}
					this._ProjectTemplate.Entity = value;
					if ((value != null))
					{
						// Joins the new template's collection and copies its key; assigning null
						// instead resets the key to 0.
						value.ProjectTemplateSubjectFields.Add(this);
						this._ProjectTemplateID = value.ProjectTemplateID;
					}
					else
					{
						this._ProjectTemplateID = default(int);
					}
					this.SendPropertyChanged("ProjectTemplate");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

	    public FieldDataType SubjectFieldDataType
	    {
	        get
	        {
	            if (_subjectFieldDataType == null)
	            {
	                // Converted from the stored ID with FieldDataType's explicit conversion the
	                // first time it is read.
	                _subjectFieldDataType = (FieldDataType) FieldDataTypeID;
	            }

	            return _subjectFieldDataType;
	        }
	        set
	        {
	            // No equality check here: every assignment raises SubjectFieldDataType, while
	            // FieldDataTypeID raises its own events only when the ID actually changes. The
	            // value must be non-null.
	            _subjectFieldDataType = value;
	            FieldDataTypeID = _subjectFieldDataType.FieldDataTypeID;
	            SendPropertyChanged("SubjectFieldDataType");
	        }
	    }

		public string SubjectFieldDisplayName
		{
		    get { return ProjectTemplateSubjectFieldDisplayName; }
		    set
		    {
		        // Unicode normalization makes composed and decomposed forms of the same name store
		        // identically; the mapped setter then regenerates the description. A null value
		        // throws at Normalize.
		        ProjectTemplateSubjectFieldDisplayName = value.Normalize();
		        // Also raised under the interface's name, because the mapped setter announces only
		        // ProjectTemplateSubjectFieldDisplayName.
		        SendPropertyChanged("SubjectFieldDisplayName");
            }
		}

		/// <summary>
		/// Read-only ISubjectField view of the description derived from the display name.
		/// </summary>
		public string SubjectFieldDesc => ProjectTemplateSubjectFieldDesc;

		/// <summary>
		/// Copies a SubjectField into an unsaved row with no template ID; setting the display name
		/// first also fills the description.
		/// </summary>
		public ProjectTemplateSubjectField(SubjectField subjectField)
		{
			this.ProjectTemplateSubjectFieldDisplayName = subjectField.SubjectFieldDisplayName;
			this.FieldDataTypeID = subjectField.FieldDataTypeID;
			this.FieldDataSize = subjectField.FieldDataSize;
			// String fields always get size 256 whatever the source size; other types keep the
			// size copied above.
			if (this.FieldDataTypeID == FieldDataType.FIELD_DATA_TYPE_STRING)
			{
				this.FieldDataSize = 256;
			}


			this.IsSystemField = subjectField.IsSystemField;
			// Order matters because of the cascade: required true first forces prominent true,
			// then the later prominent assignment wins, so a source that is required but not
			// prominent ends with both flags false.
			this.IsRequiredField = subjectField.IsRequiredField;
			this.IsScanKeyField = subjectField.IsScanKeyField;
			this.IsProminentField = subjectField.IsProminentField;
			this.IsSearchableField = subjectField.IsSearchableField;
		}

		/// <summary>
		/// Same copy for a given template ID, without the 256 size rule for strings; setting
		/// ProjectTemplateID cannot throw because no template reference is assigned yet.
		/// </summary>
		public ProjectTemplateSubjectField(int projectTemplateID, SubjectField subjectField)
		{
			this.ProjectTemplateID = projectTemplateID;
			this.FieldDataSize = subjectField.FieldDataSize;
			this.ProjectTemplateSubjectFieldDisplayName = subjectField.SubjectFieldDisplayName;
			this.FieldDataTypeID = subjectField.FieldDataTypeID;
			this.IsSystemField = subjectField.IsSystemField;
			this.IsRequiredField = subjectField.IsRequiredField;
			this.IsScanKeyField = subjectField.IsScanKeyField;
			this.IsProminentField = subjectField.IsProminentField;
			this.IsSearchableField = subjectField.IsSearchableField;
		}

		/// <summary>
		/// Builds a detached ProjectSubjectField from the current values; reading
		/// SubjectFieldDataType here fills the type cache if it was empty. The IDs and the
		/// description are not passed on.
		/// </summary>
		public ISubjectField Clone()
		{
			return new ProjectSubjectField(ProjectTemplateSubjectFieldDisplayName,
				SubjectFieldDataType,
				FieldDataSize,
				IsSystemField,
				IsKeyField,
				IsRequiredField,
				IsScanKeyField,
				IsProminentField,
				IsSearchableField,
				IsShownInEdit,
				IsReadOnly);
		}
	}
}
