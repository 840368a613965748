/*
 * Maps a project type row for LINQ to SQL, with a database-generated integer key and a description
 * of up to 64 characters. Each setter acts only when the value really changes: it raises
 * PropertyChanging before storing and PropertyChanged with the property name after, so change
 * tracking sees the old value first.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// A kind of project, listed in the master database.
	/// </summary>
	[Table]
	public class FlowProjectType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging raise, so
		/// listeners cannot tell which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _FlowProjectTypeID;

		private string _FlowProjectTypeDesc;

		/// <summary>
		/// The database assigns this key on insert, and AutoSync.OnInsert copies it back into the
		/// field after submit.
		/// </summary>
		[Column(Storage = "_FlowProjectTypeID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int FlowProjectTypeID
		{
			get
			{
				return _FlowProjectTypeID;
			}
			set
			{
				if (_FlowProjectTypeID != value)
				{
					SendPropertyChanging();
					_FlowProjectTypeID = value;
					SendPropertyChanged("FlowProjectTypeID");
				}
			}
		}

		[Column(Storage = "_FlowProjectTypeDesc", DbType = "NVarChar(64) NOT NULL", CanBeNull = false)]
		public string FlowProjectTypeDesc
		{
			get
			{
				return _FlowProjectTypeDesc;
			}
			set
			{
				// Ordinal comparison treats null and null as equal, so no events fire then, and a
				// change in letter case alone counts as a change.
				if (string.CompareOrdinal(_FlowProjectTypeDesc, value) != 0)
				{
					SendPropertyChanging();
					_FlowProjectTypeDesc = value;
					SendPropertyChanged("FlowProjectTypeDesc");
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
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
