/*
 * LINQ to SQL entity for a row that links a group Guid to a group image Guid, with a
 * database-generated key and an optional last-modified time. Each property setter compares first,
 * then raises PropertyChanging, assigns, and raises PropertyChanged, so a change tracker sees only
 * real changes. The owning FlowProjectDataContext is kept in an unmapped field set through
 * Initialize or the property. Clone copies the column values into a fresh instance.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Schema.LinqModel.DataContext
{
    /// <summary>
    /// Represents a record in the GroupGroupImage table .
    /// </summary>
	[Table()]
    public class GroupGroupImage : INotifyPropertyChanging, INotifyPropertyChanged
	{
	   
       #region Fields

        /// <summary>
        /// Identity primary key; AutoSync.OnInsert reloads it from the database after an insert, so
        /// a new object reads 0 until changes are submitted.
        /// </summary>
        private int _GroupGroupImageID;
        private Guid _GroupGuid;
        private Guid _GroupImageGuid;
        private DateTime? _LastModifyDate;
        /// <summary>
        /// Has no Column attribute, so it is never read from or written to the table.
        /// </summary>
        private FlowProjectDataContext _flowProjectDataContext;
      
		#endregion Fields

    
		#region Contructors
        private void OnLoaded() {}
		

		public GroupGroupImage() {}
		#endregion Constructors
		
		#region Properties
		    
        [Column(Storage = "_GroupGroupImageID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int GroupGroupImageID
		{
			get{return _GroupGroupImageID;}
            set
            {
                // When the new value equals the current one, no events fire, so assigning an
                // unchanged key does not mark the entity as modified.
                if (_GroupGroupImageID != value)
                {
                    this.SendPropertyChanging();
                    this._GroupGroupImageID = value;
                    this.SendPropertyChanged("GroupGroupImageID");
                }
            }
        }

        [Column(Storage = "_GroupGuid", DbType = "UniqueIdentifier NOT NULL")]
        public Guid GroupGuid
        {
            get { return _GroupGuid; }
            set
            {
                if (_GroupGuid != value)
                {
                    this.SendPropertyChanging();
                    this._GroupGuid = value;
                    this.SendPropertyChanged("GroupGuid");
                }
            }
        }

        [Column(Storage = "_GroupImageGuid", DbType = "UniqueIdentifier NOT NULL")]
        public Guid GroupImageGuid
        {
            get { return _GroupImageGuid; }
            set
            {
                if (_GroupImageGuid != value)
                {
                    this.SendPropertyChanging();
                    this._GroupImageGuid = value;
                    this.SendPropertyChanged("GroupImageGuid");
                }
            }
        }

        [Column(Storage = "_LastModifyDate", DbType = "DateTime")]
        public DateTime? LastModifyDate
        {
            get { return _LastModifyDate; }
            set
            {
                // Nullable comparison: null against null counts as equal, while null against a
                // date counts as a change and raises both events.
                if (_LastModifyDate != value)
                {
                    this.SendPropertyChanging();
                    this._LastModifyDate = value;
                    this.SendPropertyChanged("LastModifyDate");
                }
            }
        }
		#endregion Properties
		
		#region PropertyChanging/PropertyChanged
		/// <summary>
		/// One shared instance with an empty property name is reused for every changing event, so
		/// listeners learn only that some property is about to change, not which one.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Called before the field is written, so a listener can still capture the old values.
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
		#endregion PropertyChanged/PropertyChanging

        /// <summary>
        /// A reference to the parent object <see cref="FlowProjectDataContext"/>.
        /// </summary>
        /// <value>The FlowProjectDataContext object</value>
        /// <returns>The FlowProjectDataContext object</returns>
		public FlowProjectDataContext FlowProjectDataContext
        {
            get { return this._flowProjectDataContext; }
            set { _flowProjectDataContext = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupGroupImage"/> object.
        /// </summary>
		public GroupGroupImage(FlowProjectDataContext flowProjectDataContext)
		{
		}
        /// <summary>
        /// Initializes this object with its owning data context
        /// </summary>
        public void Initialize(FlowProjectDataContext flowProjectDataContext)
        {
            // Overwrites any earlier context reference; passing null clears it.
            _flowProjectDataContext = flowProjectDataContext;
        }

		/// <summary>
		/// The initializer goes through the setters, but the new object has no subscribers yet, so
		/// no events fire. Its context reference stays null until Initialize or the property sets
		/// it.
		/// </summary>
		internal GroupGroupImage Clone()
		{
			return new GroupGroupImage()
			{
				GroupGroupImageID = this.GroupGroupImageID ,				GroupImageGuid = this.GroupImageGuid ,				LastModifyDate = this.LastModifyDate ,				GroupGuid = this.GroupGuid
			};
		}
	}
	
}
