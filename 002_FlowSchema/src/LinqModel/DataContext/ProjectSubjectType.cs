/*
 * Maps a project subject type row for LINQ to SQL; each row belongs to one organizational unit
 * type through a foreign key. The key column and the association reference are kept in step.
 * Assigning the reference updates the key and the parent's ProjectSubjectTypes set. Changing the
 * key directly is refused once a reference is loaded or assigned. Mapped setters raise
 * PropertyChanging before and PropertyChanged after a real change for the data context's change
 * tracking.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
    [Table]
    public class ProjectSubjectType : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private int _ProjectSubjectTypeID;
        private int _ProjectOrganizationalUnitTypeID;
        private string _ProjectSubjectTypeDesc;
        /// <summary>
        /// Holds the parent entity. It starts with no loaded or assigned value, which is what
        /// allows the raw foreign key to be set.
        /// </summary>
        private EntityRef<ProjectOrganizationalUnitType> _ProjectOrganizationalUnitType;

        public ProjectSubjectType()
        {
            // A default EntityRef has no value, so the first assignment of the reference always
            // runs the full setter, even when the value assigned is null.
            this._ProjectOrganizationalUnitType = default(EntityRef<ProjectOrganizationalUnitType>);
        }

        [Column(Storage = "_ProjectSubjectTypeID", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int ProjectSubjectTypeID
        {
            get
            {
                return this._ProjectSubjectTypeID;
            }
            set
            {
                if ((this._ProjectSubjectTypeID != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectSubjectTypeID = value;
                    this.SendPropertyChanged("ProjectSubjectTypeID");
                }
            }
        }

        [Column(Storage = "_ProjectOrganizationalUnitTypeID", DbType = "Int NOT NULL")]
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
                    // Once the reference is loaded or assigned, the key must change through
                    // ProjectOrganizationalUnitType. This keeps the key, the reference and the
                    // parent's set in agreement.
                    if (this._ProjectOrganizationalUnitType.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ProjectOrganizationalUnitTypeID = value;
                    this.SendPropertyChanged("ProjectOrganizationalUnitTypeID");
                }
            }
        }

        [Column(Storage = "_ProjectSubjectTypeDesc", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string ProjectSubjectTypeDesc
        {
            get
            {
                return this._ProjectSubjectTypeDesc;
            }
            set
            {
                if ((this._ProjectSubjectTypeDesc != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectSubjectTypeDesc = value;
                    this.SendPropertyChanged("ProjectSubjectTypeDesc");
                }
            }
        }

        [Association(Name = "ProjectOrganizationalUnitType_ProjectSubjectType", Storage = "_ProjectOrganizationalUnitType", ThisKey = "ProjectOrganizationalUnitTypeID", OtherKey = "ProjectOrganizationalUnitTypeID", IsForeignKey = true)]
        public ProjectOrganizationalUnitType ProjectOrganizationalUnitType
        {
            get
            {
                return this._ProjectOrganizationalUnitType.Entity;
            }
            set
            {
                ProjectOrganizationalUnitType previousValue = this._ProjectOrganizationalUnitType.Entity;
                // The setter also runs when nothing has been loaded or assigned yet. A first null
                // assignment therefore still marks the reference as assigned and resets the key.
                if (((previousValue != value)
                            || (this._ProjectOrganizationalUnitType.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before Remove because Remove calls the old
                        // parent's detach callback, which sets this property to null again. That
                        // call finds the reference already null and assigned, so it does nothing.
                        this._ProjectOrganizationalUnitType.Entity = null;
                        previousValue.ProjectSubjectTypes.Remove(this);
                    }
                    // Assigning before Add works the same way. Add calls the new parent's attach
                    // callback, which sets this property to the same parent, so that call returns
                    // at once.
                    this._ProjectOrganizationalUnitType.Entity = value;
                    if ((value != null))
                    {
                        value.ProjectSubjectTypes.Add(this);
                        // Copies the parent's ID into the foreign key directly. This bypasses the
                        // guarded ID setter, which would throw now that a reference is assigned.
                        this._ProjectOrganizationalUnitTypeID = value.ProjectOrganizationalUnitTypeID;
                    }
                    else
                    {
                        // With no parent, the foreign key falls back to 0.
                        this._ProjectOrganizationalUnitTypeID = default(int);
                    }
                    this.SendPropertyChanged("ProjectOrganizationalUnitType");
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

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
