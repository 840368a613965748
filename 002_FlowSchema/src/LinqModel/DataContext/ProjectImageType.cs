/*
 * Maps a project image type row to a LINQ to SQL entity with change notification. It links that
 * row to its SubjectImageType rows through an EntitySet whose attach and detach callbacks set or
 * clear each child's back reference. Besides the mapped columns, the class has an unmapped
 * ImageFlag string and read-only properties that test it case-insensitively against fixed color
 * and check names. A second constructor fills the description and exclusivity from an ImageType.
 */
namespace Flow.Schema.LinqModel.DataContext
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq.Expressions;
    using System.ComponentModel;

    [global::System.Data.Linq.Mapping.TableAttribute()]
    public class ProjectImageType : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Read-only alias that returns the mapped ProjectImageTypeDesc. It has no column of its
        /// own and raises no change events.
        /// </summary>
        public string ImageTypeDesc
        {
            get { return ProjectImageTypeDesc; }
        }

        /// <summary>
        /// Has no Column attribute, so it is not persisted and its setter raises no notifications.
        /// </summary>
        public string ImageFlag { get; set; }

        public bool IsBlackFlag
        {
            // Null-safe and case-insensitive: "Black" or "BLACK" gives true, and null gives false.
            // ImageFlag holds one string, so at most one of the Is*Flag properties can be true,
            // and an unlisted value makes all of them false.
            get { return (ImageFlag != null && ImageFlag.ToLower() == "black") ? true : false; }
        }

        public bool IsBlueFlag
        {
            get { return (ImageFlag != null && ImageFlag.ToLower() == "blue") ? true : false; }
        }

        public bool IsGrayFlag
        {
            get { return (ImageFlag != null && ImageFlag.ToLower() == "gray") ? true : false; }
        }

        public bool IsOrangeFlag
        {
            get { return (ImageFlag != null && ImageFlag.ToLower() == "orange") ? true : false; }
        }

        public bool IsPinkFlag
        {
            get { return (ImageFlag != null && ImageFlag.ToLower() == "pink") ? true : false; }
        }

        public bool IsRedFlag
        {
            get { return (ImageFlag != null && ImageFlag.ToLower() == "red") ? true : false; }
        }

        public bool IsWhiteFlag
        {
            get { return (ImageFlag != null && ImageFlag.ToLower() == "white") ? true : false; }
        }

        public bool IsYellowFlag
        {
            get { return (ImageFlag != null && ImageFlag.ToLower() == "yellow") ? true : false; }
        }

        public bool IsCheckFlag
        {
            get { return (ImageFlag != null && ImageFlag.ToLower() == "check") ? true : false; }
        }

        /// <summary>
        /// One shared empty-name instance is used for every PropertyChanging call, so listeners are
        /// not told which property is changing.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs =
            new PropertyChangingEventArgs(String.Empty);

        private int _ProjectImageTypeID;

        private string _ProjectImageTypeDesc;

        private bool _IsExclusive;

        private int _MaxUses;

        /// <summary>
        /// Many side of the association. Created in the parameterless constructor and never
        /// replaced, only refilled through Assign.
        /// </summary>
        private EntitySet<SubjectImageType> _SubjectImageTypes;

        /// <summary>
        /// Wires the set's callbacks so that adding a child sets the child's ProjectImageType to
        /// this object, and removing one sets it to null.
        /// </summary>
        public ProjectImageType()
        {
            this._SubjectImageTypes = new EntitySet<SubjectImageType>(new Action<SubjectImageType>(this.attach_SubjectImageTypes), new Action<SubjectImageType>(this.detach_SubjectImageTypes));
        }
        
        /// <summary>
        /// Identity key generated by the database and read back after insert. It stays 0 on an
        /// unsaved instance.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectImageTypeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int ProjectImageTypeID
        {
            get
            {
                return this._ProjectImageTypeID;
            }
            set
            {
                if ((this._ProjectImageTypeID != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectImageTypeID = value;
                    this.SendPropertyChanged("ProjectImageTypeID");
                }
            }
        }

        /// <summary>
        /// CanBeNull=false tells LINQ to SQL the column is NOT NULL. The setter does not reject
        /// null itself.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectImageTypeDesc", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
        public string ProjectImageTypeDesc
        {
            get
            {
                return this._ProjectImageTypeDesc;
            }
            set
            {
                if ((this._ProjectImageTypeDesc != value))
                {
                    this.SendPropertyChanging();
                    this._ProjectImageTypeDesc = value;
                    this.SendPropertyChanged("ProjectImageTypeDesc");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsExclusive", DbType="Bit NOT NULL")]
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

        /// <summary>
        /// Int NOT NULL, so a new instance holds 0 until it is assigned.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MaxUses", DbType="Int NOT NULL")]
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

        /// <summary>
        /// Joins on ProjectImageTypeID on both sides, matching each child's ProjectImageTypeID to
        /// this row's key.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ProjectImageType_SubjectImageType", Storage = "_SubjectImageTypes", ThisKey = "ProjectImageTypeID", OtherKey = "ProjectImageTypeID")]
        public EntitySet<SubjectImageType> SubjectImageTypes
        {
            get
            {
                return this._SubjectImageTypes;
            }
            set
            {
                // Assign replaces the set's contents instead of the set object, so the attach and
                // detach callbacks stay in effect.
                this._SubjectImageTypes.Assign(value);
            }

        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                // Also called from the attach and detach callbacks, so changing membership of the
                // child set counts as a pending change to this entity.
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Invoked by the EntitySet when a child is added. Setting the child's back reference keeps
        /// both ends of the association consistent.
        /// </summary>
        private void attach_SubjectImageTypes(SubjectImageType entity)
        {
            this.SendPropertyChanging();
            entity.ProjectImageType = this;
        }

        /// <summary>
        /// Invoked when a child is removed. Clearing its ProjectImageType detaches it from this
        /// object.
        /// </summary>
        private void detach_SubjectImageTypes(SubjectImageType entity)
        {
            this.SendPropertyChanging();
            entity.ProjectImageType = null;
        }

        /// <summary>
        /// Chains to this() so the child set and its callbacks exist first. It then copies the
        /// description and exclusivity from the given ImageType through the setters. MaxUses stays
        /// 0 and the key stays 0 until insert.
        /// </summary>
        public ProjectImageType(int flowProjectID, ImageType imageType)
            : this()
        {
            ProjectImageTypeDesc = imageType.ImageTypeDesc;
            IsExclusive = imageType.IsExclusive;

            if (SubjectImageTypes == null)
                SubjectImageTypes = new EntitySet<SubjectImageType>();
        }
	}
}
