/*
 * Maps the DeletedSubject table for LINQ to SQL. Its identity key is assigned by the database and
 * read back on insert. Besides the subject's guid and the deletion time, it holds two nullable
 * string columns, SydevexSubjectID and TicketCode. Every setter follows the same order: compare,
 * raise PropertyChanging, store, raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// Records a subject deleted from a project, so a merge can delete the same subject from the
	/// copy it is merged into.
	/// </summary>
	[Table]
	public class DeletedSubject : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _DeletedSubjectID;

		private Guid? _SubjectGuid;

		private DateTime? _DeleteDate;

		private string _SydevexSubjectID;

		private string _TicketCode;

		[Column(Storage = "_DeletedSubjectID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int DeletedSubjectID
		{
			get
			{
				return _DeletedSubjectID;
			}
			set
			{
				if (_DeletedSubjectID != value)
				{
					SendPropertyChanging();
					_DeletedSubjectID = value;
					SendPropertyChanged("DeletedSubjectID");
				}
			}
		}

		/// <summary>
		/// Nullable, so a row can be written with no guid at all. The comparison below treats null
		/// against a value as a change and two nulls as equal.
		/// </summary>
		[Column(Storage = "_SubjectGuid", DbType = "UniqueIdentifier")]
		public Guid? SubjectGuid
		{
			get
			{
				return _SubjectGuid;
			}
			set
			{
				Guid? old = _SubjectGuid;
				Guid? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_SubjectGuid = value;
					SendPropertyChanged("SubjectGuid");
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
				DateTime? old = _DeleteDate;
				DateTime? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_DeleteDate = value;
					SendPropertyChanged("DeleteDate");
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
				// Ordinal comparison: "abc" and "ABC" differ, and so do null and "". Clearing the
				// value with "" instead of null therefore still raises the events.
				if (string.CompareOrdinal(_SydevexSubjectID, value) != 0)
				{
					SendPropertyChanging();
					_SydevexSubjectID = value;
					SendPropertyChanged("SydevexSubjectID");
				}
			}
		}

		[Column(Storage = "_TicketCode", DbType = "NVarChar(64)")]
		public string TicketCode
		{
			get
			{
				return _TicketCode;
			}
			set
			{
				if (string.CompareOrdinal(_TicketCode, value) != 0)
				{
					SendPropertyChanging();
					_TicketCode = value;
					SendPropertyChanged("TicketCode");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised before each field write. With no subscriber, the null check makes it do nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Raised after the write, naming the property whose value was just stored.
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
