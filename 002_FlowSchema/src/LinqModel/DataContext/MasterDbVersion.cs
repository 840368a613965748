/*
 * Maps a row of the MasterDbVersion table for LINQ to SQL: an identity key, a GUID, a version
 * number of up to 16 characters, a version date, an optional install date, optional comments and a
 * change-set text. Every setter follows the same sequence of skip-if-equal, before-hook,
 * PropertyChanging, field write, PropertyChanged and after-hook. The second constructor builds a
 * new row from an existing one by copying its descriptive values while leaving the key and install
 * date unset.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public partial class MasterDbVersion : INotifyPropertyChanging, INotifyPropertyChanged, IDbVersion
	{
		/// <summary>
		/// Shared by all instances; the empty property name tells listeners that some property of
		/// the object is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _DbVersionID;
		private System.Guid _DbVersionGuid;
		private string _DbVersionNumber;
		private System.DateTime _DbVersionDate;
		private System.Nullable<System.DateTime> _DbVersionInstallDate;
		private string _DbVersionComments;
		private string _ChangeSet;

		public MasterDbVersion()
		{
			OnCreated();
		}
		
		/// <summary>
		/// Filled by the database as an identity; AutoSync.OnInsert copies the generated number
		/// back into the object after the insert is submitted.
		/// </summary>
		[Column(Storage = "_DbVersionID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int DbVersionID
		{
			get
			{
				return this._DbVersionID;
			}
			set
			{
				if (this._DbVersionID != value)
				{
					this.OnDbVersionIDChanging(value);
					this.SendPropertyChanging();
					this._DbVersionID = value;
					this.SendPropertyChanged("DbVersionID");
					this.OnDbVersionIDChanged();
				}
			}
		}
		
		[Column(Storage = "_DbVersionGuid", DbType = "UniqueIdentifier NOT NULL")]
		public System.Guid DbVersionGuid
		{
			get
			{
				return this._DbVersionGuid;
			}
			set
			{
				if (this._DbVersionGuid != value)
				{
					this.OnDbVersionGuidChanging(value);
					this.SendPropertyChanging();
					this._DbVersionGuid = value;
					this.SendPropertyChanged("DbVersionGuid");
					this.OnDbVersionGuidChanged();
				}
			}
		}
		
		[Column(Storage = "_DbVersionNumber", DbType = "NVarChar(16) NOT NULL", CanBeNull = false)]
		public string DbVersionNumber
		{
			get
			{
				return this._DbVersionNumber;
			}
			set
			{
				if (this._DbVersionNumber != value)
				{
					this.OnDbVersionNumberChanging(value);
					this.SendPropertyChanging();
					this._DbVersionNumber = value;
					this.SendPropertyChanged("DbVersionNumber");
					this.OnDbVersionNumberChanged();
				}
			}
		}
		
		[Column(Storage = "_DbVersionDate", DbType = "DateTime NOT NULL")]
		public System.DateTime DbVersionDate
		{
			get
			{
				return this._DbVersionDate;
			}
			set
			{
				if (this._DbVersionDate != value)
				{
					this.OnDbVersionDateChanging(value);
					this.SendPropertyChanging();
					this._DbVersionDate = value;
					this.SendPropertyChanged("DbVersionDate");
					this.OnDbVersionDateChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable in both the type and the column; two nulls compare equal, so assigning null to
		/// an already-null value raises no events.
		/// </summary>
		[Column(Storage = "_DbVersionInstallDate", DbType = "DateTime")]
		public System.Nullable<System.DateTime> DbVersionInstallDate
		{
			get
			{
				return this._DbVersionInstallDate;
			}
			set
			{
				if (this._DbVersionInstallDate != value)
				{
					this.OnDbVersionInstallDateChanging(value);
					this.SendPropertyChanging();
					this._DbVersionInstallDate = value;
					this.SendPropertyChanged("DbVersionInstallDate");
					this.OnDbVersionInstallDateChanged();
				}
			}
		}
		
		[Column(Storage = "_DbVersionComments", DbType = "NVarChar(512)")]
		public string DbVersionComments
		{
			get
			{
				return this._DbVersionComments;
			}
			set
			{
				if (this._DbVersionComments != value)
				{
					this.OnDbVersionCommentsChanging(value);
					this.SendPropertyChanging();
					this._DbVersionComments = value;
					this.SendPropertyChanged("DbVersionComments");
					this.OnDbVersionCommentsChanged();
				}
			}
		}
		
		/// <summary>
		/// UpdateCheck.Never leaves this NText column out of the optimistic concurrency comparison
		/// LINQ to SQL makes on update, so conflicts are judged only on the other columns.
		/// </summary>
		[Column(Storage = "_ChangeSet", DbType = "NText", UpdateCheck = UpdateCheck.Never)]
		public string ChangeSet
		{
			get
			{
				return this._ChangeSet;
			}
			set
			{
				if (this._ChangeSet != value)
				{
					this.OnChangeSetChanging(value);
					this.SendPropertyChanging();
					this._ChangeSet = value;
					this.SendPropertyChanged("ChangeSet");
					this.OnChangeSetChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			// Reading the event into a local first keeps the null check and the call on the same
			// delegate even if a handler unsubscribes concurrently.
			PropertyChangingEventHandler h = this.PropertyChanging;
			if ((h != null))
			{
				h(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			PropertyChangedEventHandler h = this.PropertyChanged;
			if ((h != null))
			{
				h(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #region Extensibility Method Declarations

        /// <summary>
        /// Partial hooks: when no other part of the class gives them a body, the calls to them in
        /// the constructor and setters have no effect.
        /// </summary>
        partial void OnCreated();
		partial void OnDbVersionIDChanging(int value);
		partial void OnDbVersionIDChanged();
		partial void OnDbVersionGuidChanging(System.Guid value);
		partial void OnDbVersionGuidChanged();
		partial void OnDbVersionNumberChanging(string value);
		partial void OnDbVersionNumberChanged();
		partial void OnDbVersionDateChanging(System.DateTime value);
		partial void OnDbVersionDateChanged();
		partial void OnDbVersionInstallDateChanging(System.Nullable<System.DateTime> value);
		partial void OnDbVersionInstallDateChanged();
		partial void OnDbVersionCommentsChanging(string value);
		partial void OnDbVersionCommentsChanged();
		partial void OnChangeSetChanging(string value);
		partial void OnChangeSetChanged();
        #endregion
        /// <summary>
        /// Copies the GUID, number, date, comments and change set through the property setters.
        /// DbVersionID stays 0 and DbVersionInstallDate stays null, so when the copy is inserted
        /// the database assigns a new identity and the install date starts empty. A null source
        /// throws NullReferenceException on the first read.
        /// </summary>
        public MasterDbVersion(MasterDbVersion source)
        {
            DbVersionGuid = source.DbVersionGuid;
            DbVersionNumber = source.DbVersionNumber;
            DbVersionDate = source.DbVersionDate;
            DbVersionComments = source.DbVersionComments;
            ChangeSet = source.ChangeSet;
        }
    }
}
