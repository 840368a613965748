/*
 * Maps one row of the OrderFormFieldLocal table to a LINQ to SQL entity describing one order-form
 * field: its owning config id, name, numeric type, value, required flag, sort position and
 * selected value. Each setter skips equal values; otherwise it runs the Changing hook, raises
 * PropertyChanging, stores, raises PropertyChanged and runs the Changed hook. IsOptional adds a
 * computed view of the required flag that is not mapped to a column.
 */
#pragma warning disable 1591

namespace Flow.Schema.LinqModel.DataContext
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute()]
	public partial class OrderFormFieldLocal : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Every PropertyChanging event reuses this one empty-name instance, so handlers cannot
		/// tell which field is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _FieldID;
		
		private System.Nullable<int> _ConfigFileID;
		
		private string _FieldName;
		
		private System.Nullable<int> _FieldType;
		
		private string _FieldValue;
		
		private System.Nullable<bool> _IsRequired;
		
		private System.Nullable<int> _SortOrder;
		
		private string _SelectedValue;
		
		public OrderFormFieldLocal()
		{
			OnCreated();
		}
		
		/// <summary>
		/// The primary key is not an identity column, so the caller must assign a unique FieldID
		/// before insert; the database rejects a duplicate key, and a new object starts at 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldID", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int FieldID
		{
			get
			{
				return this._FieldID;
			}
			set
			{
				if ((this._FieldID != value))
				{
					this.OnFieldIDChanging(value);
					this.SendPropertyChanging();
					this._FieldID = value;
					this.SendPropertyChanged("FieldID");
					this.OnFieldIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConfigFileID", DbType="Int")]
		public System.Nullable<int> ConfigFileID
		{
			get
			{
				return this._ConfigFileID;
			}
			set
			{
				if ((this._ConfigFileID != value))
				{
					this.OnConfigFileIDChanging(value);
					this.SendPropertyChanging();
					this._ConfigFileID = value;
					this.SendPropertyChanged("ConfigFileID");
					this.OnConfigFileIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldName", DbType="NVarChar(128)")]
		public string FieldName
		{
			get
			{
				return this._FieldName;
			}
			set
			{
				if ((this._FieldName != value))
				{
					this.OnFieldNameChanging(value);
					this.SendPropertyChanging();
					this._FieldName = value;
					this.SendPropertyChanged("FieldName");
					this.OnFieldNameChanged();
				}
			}
		}
		
		/// <summary>
		/// The field type is kept as a raw nullable integer; no mapping from number to kind is done
		/// in this class.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldType", DbType="Int")]
		public System.Nullable<int> FieldType
		{
			get
			{
				return this._FieldType;
			}
			set
			{
				if ((this._FieldType != value))
				{
					this.OnFieldTypeChanging(value);
					this.SendPropertyChanging();
					this._FieldType = value;
					this.SendPropertyChanged("FieldType");
					this.OnFieldTypeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldValue", DbType="NVarChar(2048)")]
		public string FieldValue
		{
			get
			{
				return this._FieldValue;
			}
			set
			{
				if ((this._FieldValue != value))
				{
					this.OnFieldValueChanging(value);
					this.SendPropertyChanging();
					this._FieldValue = value;
					this.SendPropertyChanged("FieldValue");
					this.OnFieldValueChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsRequired", DbType="Bit")]
		public System.Nullable<bool> IsRequired
		{
			get
			{
				return this._IsRequired;
			}
			set
			{
				if ((this._IsRequired != value))
				{
					this.OnIsRequiredChanging(value);
					this.SendPropertyChanging();
					this._IsRequired = value;
					this.SendPropertyChanged("IsRequired");
					this.OnIsRequiredChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable sort position: null is a distinct value, and this class applies no ordering of
		/// its own.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SortOrder", DbType="Int")]
		public System.Nullable<int> SortOrder
		{
			get
			{
				return this._SortOrder;
			}
			set
			{
				if ((this._SortOrder != value))
				{
					this.OnSortOrderChanging(value);
					this.SendPropertyChanging();
					this._SortOrder = value;
					this.SendPropertyChanged("SortOrder");
					this.OnSortOrderChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SelectedValue", DbType="NVarChar(1024)")]
		public string SelectedValue
		{
			get
			{
				return this._SelectedValue;
			}
			set
			{
				if ((this._SelectedValue != value))
				{
					this.OnSelectedValueChanging(value);
					this.SendPropertyChanging();
					this._SelectedValue = value;
					this.SendPropertyChanged("SelectedValue");
					this.OnSelectedValueChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the shared empty-name event only when a handler is attached.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region Extensibility Method Definitions
		/// <summary>
		/// Hooks without a body here; calls to them do nothing unless another part of this partial
		/// class supplies one.
		/// </summary>
		partial void OnCreated();
		partial void OnFieldIDChanging(int value);
		partial void OnFieldIDChanged();
		partial void OnConfigFileIDChanging(System.Nullable<int> value);
		partial void OnConfigFileIDChanged();
		partial void OnFieldNameChanging(string value);
		partial void OnFieldNameChanged();
		partial void OnFieldTypeChanging(System.Nullable<int> value);
		partial void OnFieldTypeChanged();
		partial void OnFieldValueChanging(string value);
		partial void OnFieldValueChanged();
		partial void OnIsRequiredChanging(System.Nullable<bool> value);
		partial void OnIsRequiredChanged();
		partial void OnSortOrderChanging(System.Nullable<int> value);
		partial void OnSortOrderChanged();
		partial void OnSelectedValueChanging(string value);
		partial void OnSelectedValueChanged();
		#endregion

		/// <summary>
		/// Read-only and computed from IsRequired alone; there is no Column attribute, so it is not
		/// stored and raises no change events. Because IsRequired can be null, an unset field
		/// counts as optional.
		/// </summary>
		public bool IsOptional
		{
			get
			{
				// The lifted comparison is true only when IsRequired holds true. For true the
				// result is false; for false the result is true; for null, null == true is false,
				// so the getter also returns true.
				if (IsRequired == true)
				{
					return false;
				}

				return true;
			}
		}
	}
}
#pragma warning restore 1591
