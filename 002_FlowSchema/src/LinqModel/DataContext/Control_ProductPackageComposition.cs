/*
 * Maps the control_ProductPackageComposition table for LINQ to SQL. Each public property sits over
 * a private field that its Column attribute names as Storage, so the DataContext fills the fields
 * directly when it loads a row, while code that sets a property goes through the setter. A setter
 * that gets a different value raises PropertyChanging, stores the value, then raises
 * PropertyChanged. A DataContext listening to these events can record the object as changed. A
 * setter given an equal value raises neither event.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// One product line of a catalog package, copied into the project database. It points at its
	/// package by ProductPackageGuid and at the lab product by its primary key.
	/// </summary>
	[Table(Name = "control_ProductPackageComposition")]
	public class Control_ProductPackageComposition : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by every PropertyChanging event. These args carry an empty property name, so a
		/// listener learns only that something on this object is about to change, not which
		/// property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _ProductPackageCompositionID;

		private Guid _ProductPackageGuid;

		private int _NordaTiaProductPk;

		private int _Quantity;

		private string _Layout;

		private string _SKU;

		private string _PLICID;

		private string _RipDest;

		/// <summary>
		/// A primary key without IsDbGenerated, so whatever value is set here is the one written;
		/// LINQ to SQL also uses it to match loaded rows to objects.
		/// </summary>
		[Column(Storage = "_ProductPackageCompositionID", DbType = "Int NOT NULL", IsPrimaryKey = true)]
		public int ProductPackageCompositionID
		{
			get
			{
				return _ProductPackageCompositionID;
			}
			set
			{
				if (_ProductPackageCompositionID != value)
				{
					SendPropertyChanging();
					_ProductPackageCompositionID = value;
					SendPropertyChanged("ProductPackageCompositionID");
				}
			}
		}

		[Column(Storage = "_ProductPackageGuid", DbType = "UniqueIdentifier NOT NULL")]
		public Guid ProductPackageGuid
		{
			get
			{
				return _ProductPackageGuid;
			}
			set
			{
				if (_ProductPackageGuid != value)
				{
					SendPropertyChanging();
					_ProductPackageGuid = value;
					SendPropertyChanged("ProductPackageGuid");
				}
			}
		}

		[Column(Storage = "_NordaTiaProductPk", DbType = "Int NOT NULL")]
		public int NordaTiaProductPk
		{
			get
			{
				return _NordaTiaProductPk;
			}
			set
			{
				if (_NordaTiaProductPk != value)
				{
					SendPropertyChanging();
					_NordaTiaProductPk = value;
					SendPropertyChanged("NordaTiaProductPk");
				}
			}
		}

		[Column(Storage = "_Quantity", DbType = "Int NOT NULL")]
		public int Quantity
		{
			get
			{
				return _Quantity;
			}
			set
			{
				if (_Quantity != value)
				{
					SendPropertyChanging();
					_Quantity = value;
					SendPropertyChanged("Quantity");
				}
			}
		}

		[Column(Storage = "_Layout", DbType = "NVarChar(256)")]
		public string Layout
		{
			get
			{
				return _Layout;
			}
			set
			{
				// Ordinal and case-sensitive, with two nulls counted as equal. Setting null over
				// null raises nothing, but setting "" over null, or "a4" over "A4", counts as a
				// change and raises both events.
				if (string.CompareOrdinal(_Layout, value) != 0)
				{
					SendPropertyChanging();
					_Layout = value;
					SendPropertyChanged("Layout");
				}
			}
		}

		[Column(Storage = "_SKU", DbType = "NVarChar(128)")]
		public string SKU
		{
			get
			{
				return _SKU;
			}
			set
			{
				if (string.CompareOrdinal(_SKU, value) != 0)
				{
					SendPropertyChanging();
					_SKU = value;
					SendPropertyChanged("SKU");
				}
			}
		}

		[Column(Storage = "_PLICID", DbType = "NVarChar(256)")]
		public string PLICID
		{
			get
			{
				return _PLICID;
			}
			set
			{
				if (string.CompareOrdinal(_PLICID, value) != 0)
				{
					SendPropertyChanging();
					_PLICID = value;
					SendPropertyChanged("PLICID");
				}
			}
		}

		[Column(Storage = "_RipDest", DbType = "NVarChar(128)")]
		public string RipDest
		{
			get
			{
				return _RipDest;
			}
			set
			{
				if (string.CompareOrdinal(_RipDest, value) != 0)
				{
					SendPropertyChanging();
					_RipDest = value;
					SendPropertyChanged("RipDest");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called before the field is written, so a listener that snapshots the object still sees
		/// the old values. The null check skips the call when nobody has subscribed.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Builds new args on each call, naming the property that has just changed.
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
