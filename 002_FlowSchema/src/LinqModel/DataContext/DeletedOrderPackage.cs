/*
 * Maps the DeletedOrderPackage table for LINQ to SQL. The database generates DeletedOrderPackageID
 * on insert and LINQ to SQL copies it back. OrderPackageID is a plain required int, and both dates
 * are nullable. Setters raise PropertyChanging and then PropertyChanged only on a real change,
 * which lets a watching DataContext mark the row for update.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// Records an order package removed from a subject order. OrderPackageID and AddDate together
	/// identify the package in another copy of the project.
	/// </summary>
	[Table]
	public class DeletedOrderPackage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _DeletedOrderPackageID;

		private int _OrderPackageID;

		private DateTime? _AddDate;

		private DateTime? _DeleteDate;

		[Column(Storage = "_DeletedOrderPackageID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int DeletedOrderPackageID
		{
			get
			{
				return _DeletedOrderPackageID;
			}
			set
			{
				if (_DeletedOrderPackageID != value)
				{
					SendPropertyChanging();
					_DeletedOrderPackageID = value;
					SendPropertyChanged("DeletedOrderPackageID");
				}
			}
		}

		/// <summary>
		/// Stored as a plain number: the class maps no association to an order package object, so
		/// nothing here loads the package it names.
		/// </summary>
		[Column(Storage = "_OrderPackageID", DbType = "Int NOT NULL")]
		public int OrderPackageID
		{
			get
			{
				return _OrderPackageID;
			}
			set
			{
				if (_OrderPackageID != value)
				{
					SendPropertyChanging();
					_OrderPackageID = value;
					SendPropertyChanged("OrderPackageID");
				}
			}
		}

		/// <summary>
		/// Nullable, unlike OrderPackageID. Going from null to a time, from a time to null, or
		/// between two different times raises the events; null over null does not.
		/// </summary>
		[Column(Storage = "_AddDate", DbType = "DateTime")]
		public DateTime? AddDate
		{
			get
			{
				return _AddDate;
			}
			set
			{
				DateTime? old = _AddDate;
				DateTime? neu = value;
				if (!(old.HasValue == neu.HasValue & (!old.HasValue || old.GetValueOrDefault() == neu.GetValueOrDefault())))
				{
					SendPropertyChanging();
					_AddDate = value;
					SendPropertyChanged("AddDate");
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

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sends the shared empty-name args, so a listener cannot tell from them which of the four
		/// properties is changing.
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
