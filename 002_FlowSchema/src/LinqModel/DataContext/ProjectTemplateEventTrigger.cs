/*
 * Maps one row that links a project template to an event trigger for LINQ to SQL. The row holds
 * the trigger ID, the trigger-type ID, an active flag and a foreign-key reference to the owning
 * ProjectTemplate. Each mapped setter raises PropertyChanging before it writes and PropertyChanged
 * after, and only when the value differs, so a DataContext can track edits. The association setter
 * keeps the ProjectTemplate reference and the ProjectTemplateID column in step, and the column
 * setter refuses to diverge from a reference already present. The EventTrigger and
 * EventTriggerType objects are not mapped; they arrive only through SetParent and feed the two
 * description properties.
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
    public class ProjectTemplateEventTrigger : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Identity key generated by the database; AutoSync.OnInsert copies the generated value
        /// back here after an insert, so a new, unsubmitted row reads 0.
        /// </summary>
        private int _ProjectTemplateEventTriggerID;

        private int _ProjectTemplateID;

        private int _EventTriggerID;

        private int _EventTriggerTypeID;

        private bool _Active;

        /// <summary>
        /// Holder for the parent template; its HasLoadedOrAssignedValue flag decides whether
        /// ProjectTemplateID may still be written directly.
        /// </summary>
        private EntityRef<ProjectTemplate> _ProjectTemplate;

        public ProjectTemplateEventTrigger()
        {
            _ProjectTemplate = default(EntityRef<ProjectTemplate>);
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ProjectTemplateEventTriggerID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ProjectTemplateEventTriggerID
        {
            get
            {
                return this._ProjectTemplateEventTriggerID;
            }
            set
            {
                // The inequality test means assigning the current value raises no events, so a
                // no-op write is not reported as a change.
                if ((this._ProjectTemplateEventTriggerID != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectTemplateEventTriggerID = value;
                    this.SendPropertyChanged("ProjectTemplateEventTriggerID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ProjectTemplateID", DbType = "Int NOT NULL")]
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
                    // Once the reference has been loaded or assigned, the key must change through
                    // the ProjectTemplate property; a direct write here would leave the key and
                    // the object naming different templates, so it is rejected.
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EventTriggerID", DbType = "Int NOT NULL")]
        public int EventTriggerID
        {
            get
            {
                return this._EventTriggerID;
            }
            set
            {
                if ((this._EventTriggerID != value))
                {
                    this.SendPropertyChanging();
                    this._EventTriggerID = value;
                    this.SendPropertyChanged("EventTriggerID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EventTriggerTypeID", DbType = "Int NOT NULL")]
        public int EventTriggerTypeID
        {
            get
            {
                return this._EventTriggerTypeID;
            }
            set
            {
                if ((this._EventTriggerTypeID != value))
                {
                    this.SendPropertyChanging();
                    this._EventTriggerTypeID = value;
                    this.SendPropertyChanged("EventTriggerTypeID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Active", DbType = "Bit NOT NULL")]
        public bool Active
        {
            get
            {
                return this._Active;
            }
            set
            {
                if ((this._Active != value))
                {
                    this.SendPropertyChanging();
                    this._Active = value;
                    this.SendPropertyChanged("Active");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ProjectTemplate_ProjectTemplateEventTrigger", Storage = "_ProjectTemplate", ThisKey = "ProjectTemplateID", OtherKey = "ProjectTemplateID", IsForeignKey = true)]
        public ProjectTemplate ProjectTemplate
        {
            get
            {
                return this._ProjectTemplate.Entity;
            }
            set
            {
                ProjectTemplate previousValue = this._ProjectTemplate.Entity;
                // The second condition lets the first assignment through even when the old and new
                // values are both null, so the reference becomes marked as assigned.
                if (((previousValue != value) 
                            || (this._ProjectTemplate.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before Remove, so a callback from the old
                        // parent's collection that sets this property to null finds no change and
                        // returns instead of recursing.
                        this._ProjectTemplate.Entity = null;
                        previousValue.ProjectTemplateEventTriggers.Remove(this);
                    }
                    this._ProjectTemplate.Entity = value;
                    if ((value != null))
                    {
                        // Joining the new parent's collection keeps both ends of the association
                        // consistent; the key is then copied, e.g. a template with ID 7 gives
                        // ProjectTemplateID 7.
                        value.ProjectTemplateEventTriggers.Add(this);
                        this._ProjectTemplateID = value.ProjectTemplateID;
                    }
                    else
                    {
                        // Detaching from every template resets the key to 0.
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
                // One shared args object with an empty property name is reused for every changing
                // event, signalling that some property is about to change without allocating per
                // write.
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

        /// <summary>
        /// No column attribute, so the DataContext never fills it; it stays null until SetParent
        /// supplies it.
        /// </summary>
        public EventTriggerType EventTriggerType { get; private set; }
        public EventTrigger EventTrigger { get; private set; }

        public string EventTriggerTypeDesc
        {
            get
            {
                // Returns null instead of throwing when no trigger type has been supplied.
                if (EventTriggerType != null)
                {
                    return EventTriggerType.EventTriggerTypeDesc;
                }
                return null;
            }
        }

        public string EventTriggerDesc
        {
            get
            {
                if (EventTrigger != null)
                {
                    return EventTrigger.EventTriggerDesc;
                }
                return null;
            }
        }

        /// <summary>
        /// Attaches looked-up related objects to a loaded row; nothing checks them against
        /// EventTriggerID or EventTriggerTypeID, so the caller must pass the matching ones.
        /// </summary>
        internal void SetParent(EventTriggerType eventTriggerType, EventTrigger eventTrigger)
        {
            EventTriggerType = eventTriggerType;
            EventTrigger = eventTrigger;
        }

        /// <summary>
        /// Static field initialisers run before any instance exists, so placing this after the
        /// methods makes no difference.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
