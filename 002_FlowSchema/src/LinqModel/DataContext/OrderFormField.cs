/*
 * Maps a row of the OrderFormFields table for LINQ to SQL, describing a form field by name,
 * numeric type code, value, required flag and sort position, plus config-file and project-template
 * columns. Every column except the key allows NULL, so the value-type properties use Nullable and
 * the strings may hold null. Setters skip unchanged values. Otherwise they run the before-hook,
 * PropertyChanging, the field write, PropertyChanged and the after-hook, in that order.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Flow.Schema.LinqModel.DataContext
{
	[Table(Name="OrderFormFields")]
	public partial class OrderFormField : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One empty-named args object is reused for every PropertyChanging event, meaning the
		/// whole entity is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _FieldID;
		private System.Nullable<int> _ConfigFileID;
		private string _FieldName;
		private System.Nullable<int> _FieldType;
		private string _FieldValue;
		private System.Nullable<bool> _IsRequired;
		private System.Nullable<int> _SortOrder;
		private System.Nullable<int> _ProjectTemplateID;
		private string _ProjectTemplateName;

		public OrderFormField()
		{
			OnCreated();
		}
		
		/// <summary>
		/// Unlike the identity keys of the other tables here, FieldID is not generated by the
		/// database. The caller must assign a value before insert, and as the primary key it must
		/// be unique; a new object otherwise submits 0.
		/// </summary>
		[Column(Storage="_FieldID", DbType="Int NOT NULL", IsPrimaryKey=true)]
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
		
		[Column(Storage="_ConfigFileID", DbType="Int")]
		public System.Nullable<int> ConfigFileID
		{
			get
			{
				return this._ConfigFileID;
			}
			set
			{
				// Nullable comparison treats two nulls as equal and null against a number as
				// unequal, so only a real change to or from null fires the events.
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
		
		[Column(Storage="_FieldName", DbType="NVarChar(256)")]
		public string FieldName
		{
			get
			{
				return this._FieldName;
			}
			set
			{
				// String != compares content, not reference, so assigning an equal string built
				// elsewhere raises no events.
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
		
		[Column(Storage="_FieldType", DbType="Int")]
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
		
		/// <summary>
		/// The column holds up to 2048 characters; the setter itself does not check this length.
		/// </summary>
		[Column(Storage="_FieldValue", DbType="NVarChar(2048)")]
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
		
		/// <summary>
		/// Nullable&lt;bool&gt; gives three states, so code reading it has to handle null as well
		/// as true and false.
		/// </summary>
		[Column(Storage="_IsRequired", DbType="Bit")]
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
		
		[Column(Storage="_SortOrder", DbType="Int")]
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
		
		[Column(Storage="_ProjectTemplateID", DbType="Int")]
		public System.Nullable<int> ProjectTemplateID
		{
			get
			{
				return this._ProjectTemplateID;
			}
			set
			{
				if ((this._ProjectTemplateID != value))
				{
					this.OnProjectTemplateIDChanging(value);
					this.SendPropertyChanging();
					this._ProjectTemplateID = value;
					this.SendPropertyChanged("ProjectTemplateID");
					this.OnProjectTemplateIDChanged();
				}
			}
		}
		
		[Column(Storage="_ProjectTemplateName", DbType="NVarChar(128)")]
		public string ProjectTemplateName
		{
			get
			{
				return this._ProjectTemplateName;
			}
			set
			{
				if ((this._ProjectTemplateName != value))
				{
					this.OnProjectTemplateNameChanging(value);
					this.SendPropertyChanging();
					this._ProjectTemplateName = value;
					this.SendPropertyChanged("ProjectTemplateName");
					this.OnProjectTemplateNameChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			// The local copy keeps the null check and the invocation on the same delegate if a
			// handler is removed meanwhile.
			PropertyChangingEventHandler h = this.PropertyChanging;
			if ((h != null))
			{
				h(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			// A new args object is created per call because each carries the name of the property
			// that changed, letting bound views refresh just that property.
			PropertyChangedEventHandler h = this.PropertyChanged;
			if ((h != null))
			{
				h(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #region Extensibility Method Declarations

        /// <summary>
        /// Partial hooks; without an implementing body elsewhere in the class, the calls to them in
        /// the constructor and setters do nothing.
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
		partial void OnProjectTemplateIDChanging(System.Nullable<int> value);
		partial void OnProjectTemplateIDChanged();
		partial void OnProjectTemplateNameChanging(string value);
		partial void OnProjectTemplateNameChanged();
        #endregion
    }
}
