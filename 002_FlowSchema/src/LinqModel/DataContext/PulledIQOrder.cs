/*
 * Defines a LINQ to SQL entity for one row with an identity key plus a nullable IQ order ID, order
 * date and Flow project GUID. Any of the three data columns may be left null. Setters raise
 * PropertyChanging and PropertyChanged only when the value differs.
 */
namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.ComponentModel;
	using System.Linq.Expressions;
	
	[global::System.Data.Linq.Mapping.TableAttribute()]
	public class PulledIQOrder : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _PulledIQOrderID;
		
		/// <summary>
		/// Nullable, matching the plain Int column without NOT NULL; a row can exist with no
		/// IQOrderID.
		/// </summary>
		private System.Nullable<int> _IQOrderID;
		
		private System.Nullable<System.DateTime> _IQOrderDate;
		
		private System.Nullable<System.Guid> _FlowProjectGuid;

		public PulledIQOrder()
		{
		}
		/// <summary>
		/// The identity key is generated by the database and synced back into this property on
		/// insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PulledIQOrderID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int PulledIQOrderID
		{
			get
			{
				return this._PulledIQOrderID;
			}
			set
			{
				if ((this._PulledIQOrderID != value))
				{
					this.SendPropertyChanging();
					this._PulledIQOrderID = value;
					this.SendPropertyChanged("PulledIQOrderID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IQOrderID", DbType="Int")]
		public System.Nullable<int> IQOrderID
		{
			get
			{
				return this._IQOrderID;
			}
			set
			{
				// Lifted comparison on int?: null to null counts as equal and raises no events,
				// while null to 5 counts as a change.
				if ((this._IQOrderID != value))
				{
					this.SendPropertyChanging();
					this._IQOrderID = value;
					this.SendPropertyChanged("IQOrderID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IQOrderDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> IQOrderDate
		{
			get
			{
				return this._IQOrderDate;
			}
			set
			{
				// DateTime equality compares ticks only and ignores Kind, so assigning the same
				// instant with a different Kind raises no events and keeps the old Kind.
				if ((this._IQOrderDate != value))
				{
					this.SendPropertyChanging();
					this._IQOrderDate = value;
					this.SendPropertyChanged("IQOrderDate");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FlowProjectGuid", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> FlowProjectGuid
		{
			get
			{
				return this._FlowProjectGuid;
			}
			set
			{
				// Guid? comparison: two null values, or two equal GUIDs, are treated as no change.
				if ((this._FlowProjectGuid != value))
				{
					this.SendPropertyChanging();
					this._FlowProjectGuid = value;
					this.SendPropertyChanged("FlowProjectGuid");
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
	}
}
