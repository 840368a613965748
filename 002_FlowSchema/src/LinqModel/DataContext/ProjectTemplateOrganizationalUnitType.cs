/*
 * Maps an organizational unit type of a project template for LINQ to SQL and also presents those
 * types as an in-memory tree. The mapped columns, the ProjectTemplate foreign-key reference and
 * the one-to-many ProjectTemplateSubjectTypes set follow the change-notification pattern, and
 * attach and detach callbacks keep each subject type's back-reference pointing here. Separately,
 * SetChildren hands every node the same flat list. Each node's
 * ProjectTemplateOrganizationalUnitTypes property then filters that list by
 * ProjectTemplateOrganizationalUnitTypeParentID to find its direct children. SetChildren must run
 * on a root before the children property is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using Flow.Lib;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Collections;

namespace Flow.Schema.LinqModel.DataContext
{
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class ProjectTemplateOrganizationalUnitType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ProjectTemplateOrganizationalUnitTypeID;
		
		private int _ProjectTemplateID;
		
		private string _ProjectTemplateOrganizationalUnitTypeDesc;
		
		/// <summary>
		/// Null for a top-level unit; otherwise the ID of the parent unit type, which the child
		/// filter below matches against.
		/// </summary>
		private System.Nullable<int> _ProjectTemplateOrganizationalUnitTypeParentID;
		
		private EntitySet<ProjectTemplateSubjectType> _ProjectTemplateSubjectTypes;
		
		private EntityRef<ProjectTemplate> _ProjectTemplate;
		
		/// <summary>
		/// Flat list of every unit type in the tree, shared by all nodes; not mapped, and null
		/// until SetChildren runs.
		/// </summary>
		private IEnumerable<ProjectTemplateOrganizationalUnitType> _projectTemplateOrganizationalUnitTypes;
		
		public ProjectTemplateOrganizationalUnitType()
		{
			// The callbacks make adding a subject type to this set point its
			// ProjectTemplateOrganizationalUnitType here, and removing one clear it.
			this._ProjectTemplateSubjectTypes = new EntitySet<ProjectTemplateSubjectType>(new Action<ProjectTemplateSubjectType>(this.attach_ProjectTemplateSubjectTypes), new Action<ProjectTemplateSubjectType>(this.detach_ProjectTemplateSubjectTypes));
			this._ProjectTemplate = default(EntityRef<ProjectTemplate>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateOrganizationalUnitTypeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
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
					this.SendPropertyChanging();
					this._ProjectTemplateOrganizationalUnitTypeID = value;
					this.SendPropertyChanged("ProjectTemplateOrganizationalUnitTypeID");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateOrganizationalUnitTypeDesc", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
		public string ProjectTemplateOrganizationalUnitTypeDesc
		{
			get
			{
				return this._ProjectTemplateOrganizationalUnitTypeDesc;
			}
			set
			{
				if ((this._ProjectTemplateOrganizationalUnitTypeDesc != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateOrganizationalUnitTypeDesc = value;
					this.SendPropertyChanged("ProjectTemplateOrganizationalUnitTypeDesc");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectTemplateOrganizationalUnitTypeParentID", DbType="Int")]
		public System.Nullable<int> ProjectTemplateOrganizationalUnitTypeParentID
		{
			get
			{
				return this._ProjectTemplateOrganizationalUnitTypeParentID;
			}
			set
			{
				if ((this._ProjectTemplateOrganizationalUnitTypeParentID != value))
				{
					this.SendPropertyChanging();
					this._ProjectTemplateOrganizationalUnitTypeParentID = value;
					this.SendPropertyChanged("ProjectTemplateOrganizationalUnitTypeParentID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProjectTemplateOrganizationalUnitType_ProjectTemplateSubjectType", Storage="_ProjectTemplateSubjectTypes", ThisKey="ProjectTemplateOrganizationalUnitTypeID", OtherKey="ProjectTemplateOrganizationalUnitTypeID")]
		public EntitySet<ProjectTemplateSubjectType> ProjectTemplateSubjectTypes
		{
			get
			{
				return this._ProjectTemplateSubjectTypes;
			}
			set
			{
				// Assign replaces the contents of the existing set rather than the set object, so
				// the callbacks registered in the constructor stay in place.
				this._ProjectTemplateSubjectTypes.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ProjectTemplate_ProjectTemplateOrganizationalUnitType", Storage="_ProjectTemplate", ThisKey="ProjectTemplateID", OtherKey="ProjectTemplateID", IsForeignKey=true)]
		public ProjectTemplate ProjectTemplate
		{
			get
			{
				return this._ProjectTemplate.Entity;
			}
			set
			{
				// The null-and-unassigned case still proceeds so that a first assignment marks the
				// reference as assigned.
				ProjectTemplate previousValue = this._ProjectTemplate.Entity;
				if (((previousValue != value) 
							|| (this._ProjectTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Clearing the reference before Remove lets any callback that sets this
						// property to null find no change and stop.
						this._ProjectTemplate.Entity = null;
						previousValue.ProjectTemplateOrganizationalUnitTypes.Remove(this);
					}
					this._ProjectTemplate.Entity = value;
					if ((value != null))
					{
						value.ProjectTemplateOrganizationalUnitTypes.Add(this);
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
		
		private void attach_ProjectTemplateSubjectTypes(ProjectTemplateSubjectType entity)
		{
			// Announces a change on this unit type before the subject type's back-reference is
			// pointed at it.
			this.SendPropertyChanging();
			entity.ProjectTemplateOrganizationalUnitType = this;
		}
		
		private void detach_ProjectTemplateSubjectTypes(ProjectTemplateSubjectType entity)
		{
			this.SendPropertyChanging();
			// The detached subject type is left with no unit type.
			entity.ProjectTemplateOrganizationalUnitType = null;
		}


        public IEnumerable<ProjectTemplateOrganizationalUnitType> ProjectTemplateOrganizationalUnitTypes
        {
	        get
		    {
				// Re-evaluated on every read, so it follows current IDs; a unit whose parent ID is
				// 4 appears under the node with ID 4, and a null parent never matches. Reading
				// before SetChildren fails because the list is still null.
				return _projectTemplateOrganizationalUnitTypes.Where(ou => ou.ProjectTemplateOrganizationalUnitTypeParentID == this.ProjectTemplateOrganizationalUnitTypeID);
		    }
			private set
			{
				// The list must be stored first, because the loop reads it back through the
				// getter.
				_projectTemplateOrganizationalUnitTypes = value;
				// Recurses down the tree. For A (ID 1, parent null), B (ID 2, parent 1) and C (ID
				// 3, parent 2), A.SetChildren(list) visits B, which visits C, which finds no
				// children. Parent links must not form a cycle, or the recursion never ends.
				foreach (var child in ProjectTemplateOrganizationalUnitTypes)
				{
					child.SetChildren(_projectTemplateOrganizationalUnitTypes);
				}
			}
		}
	
		/// <summary>
		/// Entry point for building the tree: call it on a root with the full list of unit types
		/// for the template.
		/// </summary>
		internal void SetChildren(IEnumerable<ProjectTemplateOrganizationalUnitType> childrenItems)
		{
			ProjectTemplateOrganizationalUnitTypes = childrenItems;
		}
	}
}
