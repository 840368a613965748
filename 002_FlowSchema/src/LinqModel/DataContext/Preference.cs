/*
 * Preference is a LINQ to SQL entity for one stored setting row. It keeps the setting's value as
 * text in Value and tags it with an integer PreferenceDataType. Each mapped setter raises
 * PropertyChanging before a real change and PropertyChanged after it, so a DataContext can track
 * edits. NativeValue and GetValue<T> parse the text into a typed object according to that code.
 * Writing NativeValue stores the object's text form and raises PreferenceChanged so listeners
 * learn of the new setting.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System;
using Flow.Lib.Helpers;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table()]
	public class Preference : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private int _PreferenceID;
		private string _PreferenceContext;
		private string _PreferenceGroup;
		private string _PreferenceDesc;
		private string _PreferenceDisplayName;
		private int _PreferenceDataType;
		private string _Value;

		/// <summary>
		/// Starts with an empty handler so the NativeValue setter can raise it without a null
		/// check.
		/// </summary>
		public event EventHandler<EventArgs<Preference>> PreferenceChanged = delegate { };
		public Preference()
		{
		}

		/// <summary>
		/// The database assigns this identity key, and AutoSync.OnInsert makes LINQ to SQL read it
		/// back into the entity after an insert.
		/// </summary>
		[Column(Storage="_PreferenceID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int PreferenceID
		{
			get
			{
				return this._PreferenceID;
			}
			set
			{
				// Each setter compares before raising events, so assigning the current value
				// raises neither PropertyChanging nor PropertyChanged.
				if ((_PreferenceID != value))
				{
					this.SendPropertyChanging();
					this._PreferenceID = value;
					this.SendPropertyChanged("PreferenceID");
				}
			}
		}
		
		[Column(Storage="_PreferenceContext", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string PreferenceContext
		{
			get
			{
				return this._PreferenceContext;
			}
			set
			{
				if ((_PreferenceContext != value))
				{
					this.SendPropertyChanging();
					this._PreferenceContext = value;
					this.SendPropertyChanged("PreferenceContext");
				}
			}
		}

		[Column(Storage="_PreferenceGroup", DbType="NVarChar(64)")]
		public string PreferenceGroup
		{
			get
			{
				return this._PreferenceGroup;
			}
			set
			{
				if ((_PreferenceGroup != value))
				{
					this.SendPropertyChanging();
					this._PreferenceGroup = value;
					this.SendPropertyChanged("PreferenceGroup");
				}
			}
		}

		[Column(Storage="_PreferenceDesc", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string PreferenceDesc
		{
			get
			{
				return this._PreferenceDesc;
			}
			set
			{
				if ((_PreferenceDesc != value))
				{
					this.SendPropertyChanging();
					this._PreferenceDesc = value;
					this.SendPropertyChanged("PreferenceDesc");
				}
			}
		}

		[Column(Storage="_PreferenceDisplayName", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string PreferenceDisplayName
		{
			get
			{
				return this._PreferenceDisplayName;
			}
			set
			{
				if ((_PreferenceDisplayName != value))
				{
					this.SendPropertyChanging();
					this._PreferenceDisplayName = value;
					this.SendPropertyChanged("PreferenceDisplayName");
				}
			}
		}

		[Column(Storage="_PreferenceDataType", DbType="Int NOT NULL")]
		public int PreferenceDataType
		{
			get
			{
				return this._PreferenceDataType;
			}
			set
			{
				if ((_PreferenceDataType != value))
				{
					this.SendPropertyChanging();
					this._PreferenceDataType = value;
					this.SendPropertyChanged("PreferenceDataType");
				}
			}
		}

		[Column(Storage="_Value", DbType="NVarChar(256)")]
		public string Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				if ((_Value != value))
				{
					this.SendPropertyChanging();
					this._Value = value;
					this.SendPropertyChanged("Value");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			this.PropertyChanging?.Invoke(this, emptyChangingEventArgs);
		}
		
		protected virtual void SendPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		
		public string PreferenceIdentifier
		{
			// Joins the context, the optional group and the description with dots: context UI,
			// group null and description Theme give UI.Theme, while group Colors gives
			// UI.Colors.Theme.
			get { return PreferenceContext + "." + (PreferenceGroup == null ? "" : PreferenceGroup + ".") + PreferenceDesc; }
		}

		/// <summary>
		/// Unboxes NativeValue, so T must be the exact parsed type: GetValue&lt;int&gt;() works for
		/// data type 2, while GetValue&lt;long&gt;() throws InvalidCastException; a null Value
		/// yields default(T).
		/// </summary>
		public T GetValue<T>()
		{
			if (NativeValue == null)
				return default(T);

			return (T)NativeValue;
		}

		public object NativeValue
		{
			get
			{
				if(Value == null)
					return null;

				// Codes map 1 to string, 2 to Int32, 3 and 5 to Decimal, 4 to DateTime and 6 to
				// Boolean; parsing uses the current culture and throws FormatException on text
				// that does not fit the type.
				switch (PreferenceDataType)
				{
					case 1:
						return Value;

					case 2:
						return Int32.Parse(Value);

					case 3:
                    case 5:
						return Decimal.Parse(Value);

					case 4:
						return DateTime.Parse(Value);
					case 6:
						return Boolean.Parse(Value);
					default:
						throw new Exception("Preference data type {" + PreferenceDataType.ToString() + "} does not exist.");
				}
			}
			set
			{
				// The Value setter raises its own events only on a real change, but the
				// NativeValue change and PreferenceChanged are raised on every assignment, even
				// when the text stays the same.
				Value = (value == null) ? null : value.ToString();

				this.SendPropertyChanged("NativeValue");
				this.PreferenceChanged(this, new EventArgs<Preference>(this));
			}
		}

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);
	}
}
