/*
 * Maps an organizational unit type row for LINQ to SQL and links it to its subject types and to
 * other unit types. Each mapped setter raises PropertyChanging before and PropertyChanged after a
 * real change, which the data context uses to track changes. The ProjectSubjectTypes set calls
 * back into attach and detach, which set each child's back-reference so that both sides and the
 * child's foreign key stay in step. A separate, unmapped tree of child unit types is built from
 * one flat list through SetChildren.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// Project Org unit Type 
    /// </summary>
    [Table]
    public class ProjectOrganizationalUnitType : INotifyPropertyChanging, INotifyPropertyChanged
    {

        private int _ProjectOrganizationalUnitTypeID;

        private string _ProjectOrganizationalUnitTypeDesc;

        /// <summary>
        /// Null marks a unit type with no parent. The ProjectOrganizationalUnitTypes filter
        /// compares each candidate's parent ID with this type's own ID.
        /// </summary>
        private System.Nullable<int> _ProjectOrganizationalUnitTypeParentID;

        private EntitySet<ProjectSubjectType> _ProjectSubjectTypes;

        public ProjectOrganizationalUnitType()
        {
            // These callbacks run when an item is added to or removed from the set, including
            // during Assign. Each added subject type therefore gets this object as its parent.
            this._ProjectSubjectTypes = new EntitySet<ProjectSubjectType>(new Action<ProjectSubjectType>(this.attach_ProjectSubjectTypes), new Action<ProjectSubjectType>(this.detach_ProjectSubjectTypes));
        }

        [Column(Storage = "_ProjectOrganizationalUnitTypeID", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int ProjectOrganizationalUnitTypeID
        {
            get
            {
                return this._ProjectOrganizationalUnitTypeID;
            }
            set
            {
                if ((this._ProjectOrganizationalUnitTypeID != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectOrganizationalUnitTypeID = value;
                    this.SendPropertyChanged("ProjectOrganizationalUnitTypeID");
                }
            }
        }

        [Column(Storage = "_ProjectOrganizationalUnitTypeDesc", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string ProjectOrganizationalUnitTypeDesc
        {
            get
            {
                return this._ProjectOrganizationalUnitTypeDesc;
            }
            set
            {
                if ((this._ProjectOrganizationalUnitTypeDesc != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectOrganizationalUnitTypeDesc = value;
                    this.SendPropertyChanged("ProjectOrganizationalUnitTypeDesc");
                }
            }
        }

        [Column(Storage = "_ProjectOrganizationalUnitTypeParentID", DbType = "Int")]
        public System.Nullable<int> ProjectOrganizationalUnitTypeParentID
        {
            get
            {
                return this._ProjectOrganizationalUnitTypeParentID;
            }
            set
            {
                if ((this._ProjectOrganizationalUnitTypeParentID != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectOrganizationalUnitTypeParentID = value;
                    this.SendPropertyChanged("ProjectOrganizationalUnitTypeParentID");
                }
            }
        }

        [Association(Name = "ProjectOrganizationalUnitType_ProjectSubjectType", Storage = "_ProjectSubjectTypes", ThisKey = "ProjectOrganizationalUnitTypeID", OtherKey = "ProjectOrganizationalUnitTypeID")]
        public EntitySet<ProjectSubjectType> ProjectSubjectTypes
        {
            get
            {
                return this._ProjectSubjectTypes;
            }
            set
            {
                // Assign replaces the set's contents with the given items but keeps this EntitySet
                // instance, so its attach and detach callbacks stay wired.
                this._ProjectSubjectTypes.Assign(value);
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                // One shared args instance with an empty property name is sent for every change.
                // It tells listeners that the object is about to change without naming the
                // property.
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

        private void attach_ProjectSubjectTypes(ProjectSubjectType entity)
        {
            // Raising PropertyChanging first lets the change tracker record this object before its
            // set of subject types changes.
            this.SendPropertyChanging();
            // This goes through ProjectSubjectType's association setter, which also copies this
            // type's ID into the child's foreign key.
            entity.ProjectOrganizationalUnitType = this;
        }

        private void detach_ProjectSubjectTypes(ProjectSubjectType entity)
        {
            this.SendPropertyChanging();
            // Clearing the back-reference through the child's association setter also resets the
            // child's foreign key to 0 when the child still points here.
            entity.ProjectOrganizationalUnitType = null;
        }

        /// <summary>
        /// The flat list of unit types is shared by every node of the tree and is not a mapped
        /// column.
        /// </summary>
        private IEnumerable<ProjectOrganizationalUnitType> _projectOrganizationalUnitTypes;

        public IEnumerable<ProjectOrganizationalUnitType> ProjectOrganizationalUnitTypes
        {
            get
            {
                // Where is deferred, so children are found anew on each enumeration by matching
                // their parent ID to this ID. A type whose parent ID is null never matches any
                // node.
                return _projectOrganizationalUnitTypes.Where(ou => ou.ProjectOrganizationalUnitTypeParentID == ProjectOrganizationalUnitTypeID);
            }
            private set
            {
                _projectOrganizationalUnitTypes = value;
                // Each child receives the same full list and repeats this step, building the tree
                // depth-first. With IDs 1 (no parent), 2 (parent 1) and 3 (parent 2), SetChildren
                // on 1 reaches 2 and then 3, which finds no children.
                foreach (var item in ProjectOrganizationalUnitTypes)
                {
                    item.SetChildren(_projectOrganizationalUnitTypes);
                }
            }
        }

        internal void SetChildren(IEnumerable<ProjectOrganizationalUnitType> childrenItems)
        {
            // This is the way in for building the tree from a flat list, because the property
            // setter is private.
            ProjectOrganizationalUnitTypes = childrenItems;
        }

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

    }
}
