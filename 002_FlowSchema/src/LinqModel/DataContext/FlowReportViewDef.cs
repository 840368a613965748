/*
 * Maps a FlowReportViewDef row for LINQ to SQL, storing one binary blob under a database-generated
 * identity key, with the same change notifications as the other entities.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
namespace Flow.Schema.LinqModel.DataContext
{
	[Table]
	public class FlowReportViewDef : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _FlowReportViewDefID;

		private Binary _Data;

		[Column(Storage = "_FlowReportViewDefID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int FlowReportViewDefID
		{
			get
			{
				return _FlowReportViewDefID;
			}
			set
			{
				if (_FlowReportViewDefID != value)
				{
					SendPropertyChanging();
					_FlowReportViewDefID = value;
					SendPropertyChanged("FlowReportViewDefID");
				}
			}
		}

		/// <summary>
		/// The blob maps to a non-null Image column and is left out of update conflict checks, so
		/// concurrent edits to it are not reported as conflicts on save.
		/// </summary>
		[Column(Storage = "_Data", DbType = "Image NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public Binary Data
		{
			get
			{
				return _Data;
			}
			set
			{
				// Compares using Binary's inequality operator; a value it judges equal to the
				// current one raises no events.
				if (_Data != value)
				{
					SendPropertyChanging();
					_Data = value;
					SendPropertyChanged("Data");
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
