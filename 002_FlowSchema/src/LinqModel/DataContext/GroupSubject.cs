/*
 * Maps one row of the GroupSubject table to a LINQ to SQL entity that pairs a group Guid with a
 * subject Guid under a database-assigned integer key, plus an optional last-modified time. Every
 * property setter follows the same order: it does nothing when the value is unchanged, then runs
 * the Changing hook, raises PropertyChanging, stores the field, raises PropertyChanged with the
 * property name and runs the Changed hook. Raising PropertyChanging before the store lets a change
 * tracker record the old state before it is lost.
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
	public partial class GroupSubject : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event, so
		/// no allocation happens per change, but listeners learn only that some property is about
		/// to change, not which one.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _GroupSubjectID;
		
		private System.Guid _GroupGuid;
		
		private System.Guid _SubjectGuid;
		
		private System.Nullable<System.DateTime> _LastModifyDate;

		public GroupSubject()
		{
			OnCreated();
		}

		/// <summary>
		/// Identity key set by the database; AutoSync.OnInsert copies the new value back into the
		/// field after an insert, so an unsaved object reads 0 here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupSubjectID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int GroupSubjectID
		{
			get
			{
				return this._GroupSubjectID;
			}
			set
			{
				if ((this._GroupSubjectID != value))
				{
					this.OnGroupSubjectIDChanging(value);
					this.SendPropertyChanging();
					this._GroupSubjectID = value;
					this.SendPropertyChanged("GroupSubjectID");
					this.OnGroupSubjectIDChanged();
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupGuid", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid GroupGuid
		{
			get
			{
				return this._GroupGuid;
			}
			set
			{
				if ((this._GroupGuid != value))
				{
					this.OnGroupGuidChanging(value);
					this.SendPropertyChanging();
					this._GroupGuid = value;
					this.SendPropertyChanged("GroupGuid");
					this.OnGroupGuidChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubjectGuid", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid SubjectGuid
		{
			get
			{
				return this._SubjectGuid;
			}
			set
			{
				if ((this._SubjectGuid != value))
				{
					this.OnSubjectGuidChanging(value);
					this.SendPropertyChanging();
					this._SubjectGuid = value;
					this.SendPropertyChanged("SubjectGuid");
					this.OnSubjectGuidChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastModifyDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> LastModifyDate
		{
			get
			{
				return this._LastModifyDate;
			}
			set
			{
				// Lifted nullable comparison: null against null counts as equal and raises
				// nothing, while null to a date, or a date to null, counts as a change.
				if ((this._LastModifyDate != value))
				{
					this.OnLastModifyDateChanging(value);
					this.SendPropertyChanging();
					this._LastModifyDate = value;
					this.SendPropertyChanged("LastModifyDate");
					this.OnLastModifyDateChanged();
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
		#region Extensibility Method Definitions
		/// <summary>
		/// These hooks have no body here; unless another part of this partial class supplies one,
		/// calls to them do nothing.
		/// </summary>
		partial void OnCreated();
		partial void OnGroupSubjectIDChanging(int value);
		partial void OnGroupSubjectIDChanged();
		partial void OnGroupGuidChanging(System.Guid value);
		partial void OnGroupGuidChanged();
		partial void OnSubjectGuidChanging(System.Guid value);
		partial void OnSubjectGuidChanged();
		partial void OnLastModifyDateChanging(System.Nullable<System.DateTime> value);
		partial void OnLastModifyDateChanged();
		#endregion
	}
}
#pragma warning restore 1591
