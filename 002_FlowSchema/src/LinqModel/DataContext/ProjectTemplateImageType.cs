/*
 * Maps one image type that belongs to a project template for LINQ to SQL: a description, an
 * exclusivity flag, a use limit and the owning template. Mapped setters notify PropertyChanging
 * before a real change and PropertyChanged after it, so a DataContext can track edits. The
 * ProjectTemplate association setter moves the row between templates' ProjectTemplateImageTypes
 * collections and copies the template key. The ProjectTemplateID setter throws once a template
 * reference exists. A second constructor seeds a new row from an ImageType for a given template
 * ID.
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
    public class ProjectTemplateImageType : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private int _ProjectTemplateImageTypeID;

        private int _ProjectTemplateID;

        private string _ProjectTemplateImageTypeDesc;

        private bool _IsExclusive;

        /// <summary>
        /// Int NOT NULL column; the ImageType constructor copies no value into it, so rows built
        /// that way hold 0.
        /// </summary>
        private int _MaxUses;

        private EntityRef<ProjectTemplate> _ProjectTemplate;

        public ProjectTemplateImageType()
        {
            _ProjectTemplate = default(EntityRef<ProjectTemplate>);
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ProjectTemplateImageTypeID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ProjectTemplateImageTypeID
        {
            get
            {
                return this._ProjectTemplateImageTypeID;
            }
            set
            {
                if ((this._ProjectTemplateImageTypeID != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectTemplateImageTypeID = value;
                    this.SendPropertyChanged("ProjectTemplateImageTypeID");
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
                    // Throwing keeps the key and a loaded or assigned ProjectTemplate from naming
                    // different templates; change the reference instead when one is present.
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

        /// <summary>
        /// CanBeNull=false only tells the mapping that the column is non-nullable; the setter
        /// itself accepts null without checking.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ProjectTemplateImageTypeDesc", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string ProjectTemplateImageTypeDesc
        {
            get
            {
                return this._ProjectTemplateImageTypeDesc;
            }
            set
            {
                if ((this._ProjectTemplateImageTypeDesc != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectTemplateImageTypeDesc = value;
                    this.SendPropertyChanged("ProjectTemplateImageTypeDesc");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_IsExclusive", DbType = "Bit NOT NULL")]
        public bool IsExclusive
        {
            get
            {
                return this._IsExclusive;
            }
            set
            {
                if ((this._IsExclusive != value))
                {
                    this.SendPropertyChanging();
                    this._IsExclusive = value;
                    this.SendPropertyChanged("IsExclusive");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_MaxUses", DbType = "Int NOT NULL")]
        public int MaxUses
        {
            get
            {
                return this._MaxUses;
            }
            set
            {
                if ((this._MaxUses != value))
                {
                    this.SendPropertyChanging();
                    this._MaxUses = value;
                    this.SendPropertyChanged("MaxUses");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ProjectTemplate_ProjectTemplateImageType", Storage = "_ProjectTemplate", ThisKey = "ProjectTemplateID", OtherKey = "ProjectTemplateID", IsForeignKey = true)]
        public ProjectTemplate ProjectTemplate
        {
            get
            {
                return this._ProjectTemplate.Entity;
            }
            set
            {
                ProjectTemplate previousValue = this._ProjectTemplate.Entity;
                // A first assignment passes even when the reference and the value are both null,
                // which sets HasLoadedOrAssignedValue and blocks later direct key writes.
                if (((previousValue != value) 
                            || (this._ProjectTemplate.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Nulling the reference before Remove means a detach callback that sets
                        // this property to null sees no change and stops.
                        this._ProjectTemplate.Entity = null;
                        previousValue.ProjectTemplateImageTypes.Remove(this);
                    }
                    this._ProjectTemplate.Entity = value;
                    if ((value != null))
                    {
                        // The row joins the new template's collection and takes its key, e.g.
                        // template ID 12 sets ProjectTemplateID to 12.
                        value.ProjectTemplateImageTypes.Add(this);
                        this._ProjectTemplateID = value.ProjectTemplateID;
                    }
                    else
                    {
                        // With no template the key falls back to 0.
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
                // The changing event names no property and reuses one static args instance.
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
        /// Builds an unsaved row for a template given only by ID. Setting ProjectTemplateID here
        /// cannot throw because a fresh EntityRef has no loaded or assigned value, and no handler
        /// can be subscribed yet, so these writes notify nobody.
        /// </summary>
        public ProjectTemplateImageType(int projectTemplateID, ImageType imageType)
        {
            this.ProjectTemplateID = projectTemplateID;
            // imageType must be non-null; its description and exclusivity are read once, so later
            // edits to that ImageType do not reach this row.
            this.ProjectTemplateImageTypeDesc = imageType.ImageTypeDesc;
            this.IsExclusive = imageType.IsExclusive;
        }

        /// <summary>
        /// Raises no change event under its own name; listeners see changes only as
        /// ProjectTemplateImageTypeDesc.
        /// </summary>
        public string ImageTypeDesc => ProjectTemplateImageTypeDesc;

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
