/*
 * Maps the DbVersion table for LINQ to SQL and implements IDbVersion. The database assigns
 * DbVersionID on insert. The caller sets the other columns, either one at a time or through the
 * copy constructor, which turns a row read through one context into a detached object another
 * context can insert. Setters raise PropertyChanging and PropertyChanged only when the new value
 * differs from the stored one.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// One applied change set of a project database (its DbVersion table); the project twin of
	/// MasterDbVersion. SynchFlowProject compares these rows with the template's by DbVersionGuid.
	/// </summary>
	[Table]
	public class DbVersion : INotifyPropertyChanging, INotifyPropertyChanged, IDbVersion
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _DbVersionID;

		private Guid _DbVersionGuid;

		private string _DbVersionNumber;

		private DateTime _DbVersionDate;

		private DateTime? _DbVersionInstallDate;

		private string _DbVersionComments;

		private string _ChangeSet;

		/// <summary>
		/// IsDbGenerated leaves the value to the identity column, and AutoSync.OnInsert reads the
		/// generated number back into the object after the insert. So DbVersionID is 0 before
		/// SubmitChanges and holds the new identity afterwards.
		/// </summary>
		[Column(Storage = "_DbVersionID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int DbVersionID
		{
			get
			{
				return _DbVersionID;
			}
			set
			{
				if (_DbVersionID != value)
				{
					SendPropertyChanging();
					_DbVersionID = value;
					SendPropertyChanged("DbVersionID");
				}
			}
		}

		[Column(Storage = "_DbVersionGuid", DbType = "UniqueIdentifier NOT NULL")]
		public Guid DbVersionGuid
		{
			get
			{
				return _DbVersionGuid;
			}
			set
			{
				if (_DbVersionGuid != value)
				{
					SendPropertyChanging();
					_DbVersionGuid = value;
					SendPropertyChanged("DbVersionGuid");
				}
			}
		}

		[Column(Storage = "_DbVersionNumber", DbType = "NVarChar(16) NOT NULL", CanBeNull = false)]
		public string DbVersionNumber
		{
			get
			{
				return _DbVersionNumber;
			}
			set
			{
				if (string.CompareOrdinal(_DbVersionNumber, value) != 0)
				{
					SendPropertyChanging();
					_DbVersionNumber = value;
					SendPropertyChanged("DbVersionNumber");
				}
			}
		}

		[Column(Storage = "_DbVersionDate", DbType = "DateTime NOT NULL")]
		public DateTime DbVersionDate
		{
			get
			{
				return _DbVersionDate;
			}
			set
			{
				if (_DbVersionDate != value)
				{
					SendPropertyChanging();
					_DbVersionDate = value;
					SendPropertyChanged("DbVersionDate");
				}
			}
		}

		[Column(Storage = "_DbVersionInstallDate", DbType = "DateTime")]
		public DateTime? DbVersionInstallDate
		{
			get
			{
				return _DbVersionInstallDate;
			}
			set
			{
				// Counts as no change only when both values are null or both hold the same date.
				// Null to null raises nothing; null to a date, a date to null, or one date to
				// another raises both events.
				DateTime? old = _DbVersionInstallDate;
				DateTime? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_DbVersionInstallDate = value;
					SendPropertyChanged("DbVersionInstallDate");
				}
			}
		}

		[Column(Storage = "_DbVersionComments", DbType = "NVarChar(512)")]
		public string DbVersionComments
		{
			get
			{
				return _DbVersionComments;
			}
			set
			{
				if (string.CompareOrdinal(_DbVersionComments, value) != 0)
				{
					SendPropertyChanging();
					_DbVersionComments = value;
					SendPropertyChanged("DbVersionComments");
				}
			}
		}

		/// <summary>
		/// UpdateCheck.Never keeps the NText change set out of the concurrency check LINQ to SQL
		/// puts in an update's WHERE clause. The other mapped columns are still compared with the
		/// values first read.
		/// </summary>
		[Column(Storage = "_ChangeSet", DbType = "NText", UpdateCheck = UpdateCheck.Never)]
		public string ChangeSet
		{
			get
			{
				return _ChangeSet;
			}
			set
			{
				if (string.CompareOrdinal(_ChangeSet, value) != 0)
				{
					SendPropertyChanging();
					_ChangeSet = value;
					SendPropertyChanged("ChangeSet");
				}
			}
		}

		/// <summary>
		/// LINQ to SQL uses this parameterless constructor when it builds objects from query
		/// results.
		/// </summary>
		public DbVersion()
		{
		}

		/// <summary>
		/// Copies the descriptive columns of a version read from the template, so it can be inserted
		/// into a project as a new row; DbVersionID and DbVersionInstallDate keep their defaults.
		/// </summary>
		public DbVersion(DbVersion source)
		{
			// These assignments go through the setters, but a new object has no subscribers yet,
			// so no events fire. A null source throws NullReferenceException here, before anything
			// is copied.
			DbVersionGuid = source.DbVersionGuid;
			DbVersionNumber = source.DbVersionNumber;
			DbVersionDate = source.DbVersionDate;
			DbVersionComments = source.DbVersionComments;
			ChangeSet = source.ChangeSet;
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised ahead of each field write with the shared empty-name args.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
