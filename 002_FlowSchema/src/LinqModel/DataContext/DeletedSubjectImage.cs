/*
 * Maps a row of the DeletedSubjectImage table for LINQ to SQL, recording a deleted subject image
 * by its guid, delete time, file name, ticket code, two Sydevex identifiers and a flag for whether
 * it was removed from Sydevex. Each mapped property reads and writes the private field named as
 * Storage in its Column attribute. Each setter raises PropertyChanging, stores the value and then
 * raises PropertyChanged, but only when the new value differs from the current one. Setting an
 * equal value raises neither event, so change tracking sees only real changes.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public class DeletedSubjectImage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One instance shared by all objects, so every change notification reuses the same
		/// argument object; its empty property name does not say which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _DeletedSubjectImageID;

		private Guid? _SubjectImageGuid;

		private DateTime? _DeleteDate;

		private string _SydevexSubjectImageID;

		private bool _RemovedFromSydevex;

		private string _SydevexSubjectID;

		private string _SubjectTicketCode;

		private string _FileName;

		/// <summary>
		/// The database assigns this identity value and AutoSync.OnInsert reads it back into the
		/// field after an insert, so new objects need not set it.
		/// </summary>
		[Column(Storage = "_DeletedSubjectImageID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int DeletedSubjectImageID
		{
			get
			{
				return _DeletedSubjectImageID;
			}
			set
			{
				if (_DeletedSubjectImageID != value)
				{
					SendPropertyChanging();
					_DeletedSubjectImageID = value;
					SendPropertyChanged("DeletedSubjectImageID");
				}
			}
		}

		[Column(Storage = "_SubjectImageGuid", DbType = "UniqueIdentifier")]
		public Guid? SubjectImageGuid
		{
			get
			{
				return _SubjectImageGuid;
			}
			set
			{
				Guid? subjectImageGuid = _SubjectImageGuid;
				Guid? guid = value;
				// Two nulls count as equal and a null against a value as different; only when both
				// hold values are the Guids compared. For example, going from null to Guid.Empty
				// counts as a change and raises both events.
				if (!(subjectImageGuid.HasValue == guid.HasValue & (!subjectImageGuid.HasValue || subjectImageGuid.GetValueOrDefault() == guid.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_SubjectImageGuid = value;
					SendPropertyChanged("SubjectImageGuid");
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

		[Column(Storage = "_SydevexSubjectImageID", DbType = "NVarChar(128)")]
		public string SydevexSubjectImageID
		{
			get
			{
				return _SydevexSubjectImageID;
			}
			set
			{
				// Ordinal comparison is case-sensitive and treats null as different from an empty
				// string, so changing "a" to "A" or null to "" both raise the events.
				if (string.CompareOrdinal(_SydevexSubjectImageID, value) != 0)
				{
					SendPropertyChanging();
					_SydevexSubjectImageID = value;
					SendPropertyChanged("SydevexSubjectImageID");
				}
			}
		}

		/// <summary>
		/// Bit NOT NULL maps to a non-nullable bool, which stays false until it is set.
		/// </summary>
		[Column(Storage = "_RemovedFromSydevex", DbType = "Bit NOT NULL")]
		public bool RemovedFromSydevex
		{
			get
			{
				return _RemovedFromSydevex;
			}
			set
			{
				if (_RemovedFromSydevex != value)
				{
					SendPropertyChanging();
					_RemovedFromSydevex = value;
					SendPropertyChanged("RemovedFromSydevex");
				}
			}
		}

		[Column(Storage = "_SydevexSubjectID", DbType = "NVarChar(128)")]
		public string SydevexSubjectID
		{
			get
			{
				return _SydevexSubjectID;
			}
			set
			{
				if (string.CompareOrdinal(_SydevexSubjectID, value) != 0)
				{
					SendPropertyChanging();
					_SydevexSubjectID = value;
					SendPropertyChanged("SydevexSubjectID");
				}
			}
		}

		[Column(Storage = "_SubjectTicketCode", DbType = "NVarChar(64)")]
		public string SubjectTicketCode
		{
			get
			{
				return _SubjectTicketCode;
			}
			set
			{
				if (string.CompareOrdinal(_SubjectTicketCode, value) != 0)
				{
					SendPropertyChanging();
					_SubjectTicketCode = value;
					SendPropertyChanged("SubjectTicketCode");
				}
			}
		}

		[Column(Storage = "_FileName", DbType = "NVarChar(128)")]
		public string FileName
		{
			get
			{
				return _FileName;
			}
			set
			{
				if (string.CompareOrdinal(_FileName, value) != 0)
				{
					SendPropertyChanging();
					_FileName = value;
					SendPropertyChanged("FileName");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Fires before the field is overwritten, so a listener can capture the old state; it
		/// carries no property name.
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
