/*
 * Defines a LINQ to SQL entity that holds a description together with two foreign keys, one to a
 * ProjectTemplate and one to a ProjectTemplateOrganizationalUnitType. Every setter compares the
 * new value with the current one. Only when they differ does it raise PropertyChanging, write the
 * field and raise PropertyChanged with the property name. Each association is kept in an
 * EntityRef, and its setter keeps both ends in step: it leaves the old parent's
 * ProjectTemplateSubjectTypes collection, joins the new parent's collection and copies the
 * parent's key into the matching ID field. Once a reference is loaded or assigned, the matching
 * raw ID setter refuses changes, so the key and the entity cannot drift apart.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq.Expressions;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class ProjectTemplateSubjectType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// A single shared instance with an empty property name, so PropertyChanging handlers learn
		/// only that some property is about to change, not which one.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ProjectTemplateSubjectTypeID;
		
		private int _ProjectTemplateID;
		
		private int _ProjectTemplateOrganizationalUnitTypeID;
		
		private string _ProjectTemplateSubjectTypeDesc;

		/// <summary>
		/// Holds the ProjectTemplate reference; its HasLoadedOrAssignedValue flag is what the
		/// ProjectTemplateID setter checks before allowing a raw key change.
		/// </summary>
		private EntityRef<ProjectTemplate> _ProjectTemplate;

		private EntityRef<ProjectTemplateOrganizationalUnitType> _ProjectTemplateOrganizationalUnitType;
		public ProjectTemplateSubjectType()
		{
			// A default EntityRef has no loaded or assigned value, so ProjectTemplateID and
			// ProjectTemplateOrganizationalUnitTypeID can be set directly until the references are
			// loaded or assigned.
			this._ProjectTemplate = default(EntityRef<ProjectTemplate>);
			this._ProjectTemplateOrganizationalUnitType = default(EntityRef<ProjectTemplateOrganizationalUnitType>);
		}

		/// <summary>
		/// The key comes from an identity column; AutoSync.OnInsert has LINQ to SQL copy the
		/// generated value back into this property after the row is inserted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateSubjectTypeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ProjectTemplateSubjectTypeID
		{
			get
			{
				return this._ProjectTemplateSubjectTypeID;
			}
			set
			{
				if ((this._ProjectTemplateSubjectTypeID != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateSubjectTypeID = value;
					this.SendPropertyChanged("ProjectTemplateSubjectTypeID");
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
					// Once the ProjectTemplate reference is loaded or assigned, a new raw key
					// would no longer match that entity, so the setter throws
					// ForeignKeyReferenceAlreadyHasValueException; change the ProjectTemplate
					// property instead.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateOrganizationalUnitTypeID", DbType="Int NOT NULL")]
		public int ProjectTemplateOrganizationalUnitTypeID
		{
			get
			{
				return this._ProjectTemplateOrganizationalUnitTypeID;
			}
			set
			{
				if ((this._ProjectTemplateOrganizationalUnitTypeID != value))
				{
					// Same guard as ProjectTemplateID: after the organizational unit type
					// reference is loaded or assigned, change it through the
					// ProjectTemplateOrganizationalUnitType property.
					if (this._ProjectTemplateOrganizationalUnitType.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProjectTemplateOrganizationalUnitTypeID = value;
					this.SendPropertyChanged("ProjectTemplateOrganizationalUnitTypeID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateSubjectTypeDesc", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
		public string ProjectTemplateSubjectTypeDesc
		{
			get
			{
				return this._ProjectTemplateSubjectTypeDesc;
			}
			set
			{
				if ((this._ProjectTemplateSubjectTypeDesc != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateSubjectTypeDesc = value;
					this.SendPropertyChanged("ProjectTemplateSubjectTypeDesc");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProjectTemplate_ProjectTemplateSubjectType", Storage="_ProjectTemplate", ThisKey="ProjectTemplateID", OtherKey="ProjectTemplateID", IsForeignKey=true)]
		public ProjectTemplate ProjectTemplate
		{
			get
			{
				return this._ProjectTemplate.Entity;
			}
			set
			{
				ProjectTemplate previousValue = this._ProjectTemplate.Entity;
				// The second condition lets the first assignment through even when it equals the
				// current entity, for example null on a reference never loaded, so the reference
				// becomes marked as assigned and the events still fire.
				if (((previousValue != value) 
							|| (this._ProjectTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The entity is cleared before the old parent's collection is updated, so
						// if that removal sets this property again, the nested call sees null and
						// has nothing left to undo.
						this._ProjectTemplate.Entity = null;
						previousValue.ProjectTemplateSubjectTypes.Remove(this);
					}
					this._ProjectTemplate.Entity = value;
					if ((value != null))
					{
						value.ProjectTemplateSubjectTypes.Add(this);
						// The field is written directly, not through ProjectTemplateID, because
						// the reference now has an assigned value and that setter would throw.
						this._ProjectTemplateID = value.ProjectTemplateID;
					}
					else
					{
						// Clearing the reference resets the key to 0 rather than keeping the old
						// parent's ID.
						this._ProjectTemplateID = default(int);
					}
					this.SendPropertyChanged("ProjectTemplate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProjectTemplateOrganizationalUnitType_ProjectTemplateSubjectType", Storage="_ProjectTemplateOrganizationalUnitType", ThisKey="ProjectTemplateOrganizationalUnitTypeID", OtherKey="ProjectTemplateOrganizationalUnitTypeID", IsForeignKey=true)]
		public ProjectTemplateOrganizationalUnitType ProjectTemplateOrganizationalUnitType
		{
			get
			{
				return this._ProjectTemplateOrganizationalUnitType.Entity;
			}
			set
			{
				ProjectTemplateOrganizationalUnitType previousValue = this._ProjectTemplateOrganizationalUnitType.Entity;
				if (((previousValue != value) 
							|| (this._ProjectTemplateOrganizationalUnitType.HasLoadedOrAssignedValue == false)))
				{
					// Same steps as the ProjectTemplate setter: detach from the old parent, attach
					// to the new one, then copy or zero the key field directly.
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._ProjectTemplateOrganizationalUnitType.Entity = null;
						previousValue.ProjectTemplateSubjectTypes.Remove(this);
					}
					this._ProjectTemplateOrganizationalUnitType.Entity = value;
					if ((value != null))
					{
						value.ProjectTemplateSubjectTypes.Add(this);
						this._ProjectTemplateOrganizationalUnitTypeID = value.ProjectTemplateOrganizationalUnitTypeID;
					}
					else
					{
						this._ProjectTemplateOrganizationalUnitTypeID = default(int);
					}
					this.SendPropertyChanged("ProjectTemplateOrganizationalUnitType");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Does nothing when no handler is attached; the change itself still happens.
		/// </summary>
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
	}
}
