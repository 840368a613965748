/*
 * Maps the DeletedOrderImageOption table for LINQ to SQL, one row per recorded removal. The key is
 * an identity that the database assigns on insert and LINQ to SQL reads back. The image guid,
 * resource URL and deletion time are all nullable columns. Each setter raises the change events
 * only when its value differs from the stored one.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// Records an image option removed from a subject image, keyed by the image's guid and the
	/// option's resource URL, so a merge can remove it from the other copy too.
	/// </summary>
	[Table]
	public class DeletedOrderImageOption : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _DeletedOrderImageOptionID;

		private Guid? _SubjectImageGuid;

		private string _ResourceURL;

		private DateTime? _DeleteDate;

		[Column(Storage = "_DeletedOrderImageOptionID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int DeletedOrderImageOptionID
		{
			get
			{
				return _DeletedOrderImageOptionID;
			}
			set
			{
				if (_DeletedOrderImageOptionID != value)
				{
					SendPropertyChanging();
					_DeletedOrderImageOptionID = value;
					SendPropertyChanged("DeletedOrderImageOptionID");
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
				// Raises the events when exactly one side is null or both guids differ. Assigning
				// null over null, or the same guid again, does nothing.
				Guid? old = _SubjectImageGuid;
				Guid? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_SubjectImageGuid = value;
					SendPropertyChanged("SubjectImageGuid");
				}
			}
		}

		[Column(Storage = "_ResourceURL", DbType = "NVarChar(256)")]
		public string ResourceURL
		{
			get
			{
				return _ResourceURL;
			}
			set
			{
				// An ordinal match, so URLs that differ only in letter case, or a null and an
				// empty string, count as different.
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
				// Compared the same way as the guid above: both null, or equal times, means no
				// change.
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

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(string propertyName)
		{
			// A new args object per call carries the property name, unlike the shared empty args
			// sent before a change.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
