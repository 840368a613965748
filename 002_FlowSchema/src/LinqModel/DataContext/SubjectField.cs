/*
 * Defines a LINQ to SQL entity for a subject field definition: a data type ID, a size, a
 * description, an optional display name and a set of independent boolean flags. Setters raise
 * PropertyChanging and PropertyChanged only on a real change. Setting the display name also
 * rewrites the description to the display name with its spaces removed, which goes through the
 * description's own setter and events. An explicit conversion produces a
 * ProjectTemplateSubjectField carrying over a subset of these values.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class SubjectField : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _SubjectFieldID;
		
		/// <summary>
		/// A plain integer column with no association declared, so no related entity is loaded and
		/// no foreign-key guard applies.
		/// </summary>
		private int _FieldDataTypeID;
		
		private string _SubjectFieldDesc;
		
		private string _SubjectFieldDisplayName;
		
		private bool _IsSystemField;
		
		private bool _IsKeyField;
		
		private bool _IsScanKeyField;
		
		private bool _IsRequiredField;
		
		private bool _IsProminentField;
		
		private bool _IsSearchableField;
		
		private bool _IsShownInEdit;
		
		private bool _IsReadOnly;
		
		/// <summary>
		/// Stored as NOT NULL, so a new instance holds 0 until set.
		/// </summary>
		private int _FieldDataSize;

		public SubjectField()
		{
		}

		/// <summary>
		/// Identity key generated by the database and copied back after insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectFieldID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int SubjectFieldID
		{
			get
			{
				return this._SubjectFieldID;
			}
			set
			{
				if ((this._SubjectFieldID != value))
				{
					this.SendPropertyChanging();
					this._SubjectFieldID = value;
					this.SendPropertyChanged("SubjectFieldID");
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
		
		/// <summary>
		/// Besides direct assignment, this is also rewritten whenever SubjectFieldDisplayName
		/// changes to a non-null value.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectFieldDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string SubjectFieldDesc
		{
			get
			{
				return this._SubjectFieldDesc;
			}
			set
			{
				if ((this._SubjectFieldDesc != value))
				{
					this.SendPropertyChanging();
					this._SubjectFieldDesc = value;
					this.SendPropertyChanged("SubjectFieldDesc");
				}
			}
		}
		
		/// <summary>
		/// Nullable column, unlike SubjectFieldDesc; setting it to null does not clear the
		/// description.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectFieldDisplayName", DbType="NVarChar(64)")]
		public string SubjectFieldDisplayName
		{
			get
			{
				return this._SubjectFieldDisplayName;
			}
			set
			{
				if ((this._SubjectFieldDisplayName != value))
				{
					this.SendPropertyChanging();
					this._SubjectFieldDisplayName = value;
					this.SendPropertyChanged("SubjectFieldDisplayName");
					// Runs after the display name's PropertyChanged, so listeners see the display
					// name change first and then a second pair of events for SubjectFieldDesc. For
					// example, "Last Name" yields "LastName". Because the column mapping names a
					// Storage field, values loaded from the database bypass this setter and keep
					// their stored description.
					this.OnSubjectFieldDisplayNameChanged();
				}
			}
		}
		
		/// <summary>
		/// Each flag is its own Bit NOT NULL column, defaulting to false on a new instance; the
		/// setters do not relate one flag to another.
		/// </summary>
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

		private void OnSubjectFieldDisplayNameChanged()
		{
			// A display name set to null leaves the description as it was. Only spaces are
			// removed, not tabs: "First Name" becomes "FirstName".
			if (this.SubjectFieldDisplayName != null)
			{
				// Going through the SubjectFieldDesc setter means the derived description raises
				// its own events and is skipped when the stripped text equals the current
				// description.
				this.SubjectFieldDesc = this.SubjectFieldDisplayName.Replace(" ", "");
			}
		}

		/// <summary>
		/// Copies display name, description, data type ID, size and the required flag;
		/// SubjectFieldID and the other flags are not carried over. The new object is not attached
		/// to any ProjectTemplate, and a null item throws NullReferenceException when its first
		/// property is read.
		/// </summary>
		public static explicit operator ProjectTemplateSubjectField(SubjectField item)
		{
			return new ProjectTemplateSubjectField
			{
				ProjectTemplateSubjectFieldDisplayName = item.SubjectFieldDisplayName,
				ProjectTemplateSubjectFieldDesc = item.SubjectFieldDesc,
				FieldDataTypeID = item.FieldDataTypeID,
				FieldDataSize = item.FieldDataSize,
				IsRequiredField = item.IsRequiredField
			};
		}
	}
}
