/*
 * Maps one project-level event trigger row for LINQ to SQL: an identity key, the trigger and
 * trigger-type IDs, and an Active flag. The mapped setters raise PropertyChanging and
 * PropertyChanged only when the value differs, so a DataContext can track edits. The related
 * EventTrigger and EventTriggerType objects are unmapped. They stay null until SetParent supplies
 * them, and the description properties read through them.
 */
#pragma warning disable 1591

namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class ProjectEventTrigger : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ProjectEventTriggerID;
		
		private int _EventTriggerID;
		
		private int _EventTriggerTypeID;
		
		private bool _Active;


		/// <summary>
		/// Private setters leave SetParent as the only way to attach these objects.
		/// </summary>
		public EventTriggerType EventTriggerType { get; private set; }
		public EventTrigger EventTrigger { get; private set; }
		/// <summary>
		/// Returns null instead of throwing while SetParent has not run.
		/// </summary>
		public string EventTriggerTypeDesc { get { return EventTriggerType != null? EventTriggerType.EventTriggerTypeDesc: null; } }
		public string EventTriggerDesc { get { return EventTrigger != null? EventTrigger.EventTriggerDesc: null; } }

		/// <summary>
		/// Only stores the two references; EventTriggerID and EventTriggerTypeID keep their own
		/// values and are not compared with them.
		/// </summary>
		internal void SetParent(EventTriggerType eventTriggerType, EventTrigger eventTrigger)
		{
			EventTriggerType = eventTriggerType;
			EventTrigger = eventTrigger;
		}
		public ProjectEventTrigger()
		{
		}
		
		/// <summary>
		/// The database generates this identity value, and AutoSync.OnInsert reads it back after
		/// insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProjectEventTriggerID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ProjectEventTriggerID
		{
			get
			{
				return this._ProjectEventTriggerID;
			}
			set
			{
				if ((this._ProjectEventTriggerID != value))
				{
					this.SendPropertyChanging();
					this._ProjectEventTriggerID = value;
					this.SendPropertyChanged("ProjectEventTriggerID");
				}
			}
		}
		
		/// <summary>
		/// This is a plain key column with no association attribute, so LINQ to SQL does not load
		/// EventTrigger from it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventTriggerID", DbType="Int NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EventTriggerTypeID", DbType="Int NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Active", DbType="Bit NOT NULL")]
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
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Passes the shared empty-name args, so listeners are told a change is coming but not
		/// which property.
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
#pragma warning restore 1591
