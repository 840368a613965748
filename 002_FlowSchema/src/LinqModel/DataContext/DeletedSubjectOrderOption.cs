/*
 * Maps a row of the DeletedSubjectOrderOption table for LINQ to SQL, pairing a subject guid with a
 * resource URL and a delete time under a database-generated key. Every setter follows the same
 * sequence: compare, raise PropertyChanging, store, raise PropertyChanged. Both events are skipped
 * when the new value equals the old one.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public class DeletedSubjectOrderOption : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _DeletedSubjectOrderOptionID;

		private Guid? _SubjectGuid;

		private string _ResourceURL;

		private DateTime? _DeleteDate;

		/// <summary>
		/// Identity key that the database fills in on insert; it is synced back into this field
		/// afterwards.
		/// </summary>
		[Column(Storage = "_DeletedSubjectOrderOptionID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int DeletedSubjectOrderOptionID
		{
			get
			{
				return _DeletedSubjectOrderOptionID;
			}
			set
			{
				if (_DeletedSubjectOrderOptionID != value)
				{
					SendPropertyChanging();
					_DeletedSubjectOrderOptionID = value;
					SendPropertyChanged("DeletedSubjectOrderOptionID");
				}
			}
		}

		[Column(Storage = "_SubjectGuid", DbType = "UniqueIdentifier")]
		public Guid? SubjectGuid
		{
			get
			{
				return _SubjectGuid;
			}
			set
			{
				Guid? subjectGuid = _SubjectGuid;
				Guid? guid = value;
				// Equal only when both are null or both hold matching values, so replacing null
				// with a Guid, or a Guid with null, raises the events.
				if (!(subjectGuid.HasValue == guid.HasValue & (!subjectGuid.HasValue || subjectGuid.GetValueOrDefault() == guid.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_SubjectGuid = value;
					SendPropertyChanged("SubjectGuid");
				}
			}
		}

		/// <summary>
		/// The column type limits this to 256 characters, but the setter does not check the length.
		/// </summary>
		[Column(Storage = "_ResourceURL", DbType = "NVarChar(256)")]
		public string ResourceURL
		{
			get
			{
				return _ResourceURL;
			}
			set
			{
				if (string.CompareOrdinal(_ResourceURL, value) != 0)
				{
					SendPropertyChanging();
					_ResourceURL = value;
					SendPropertyChanged("ResourceURL");
				}
			}
		}

		[Column(Storage = "_DeleteDate", DbType = "DateTime")]
		public DateTime? DeleteDate
		{
			get
			{
				return _DeleteDate;
			}
			set
			{
				DateTime? deleteDate = _DeleteDate;
				DateTime? dateTime = value;
				if (!(deleteDate.HasValue == dateTime.HasValue & (!deleteDate.HasValue || deleteDate.GetValueOrDefault() == dateTime.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_DeleteDate = value;
					SendPropertyChanged("DeleteDate");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Allocates new arguments on each call so that each notification carries the name of the
		/// property that just changed, unlike the shared changing arguments.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
