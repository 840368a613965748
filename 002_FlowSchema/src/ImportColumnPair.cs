/*
 * Pairs one imported column, held as a source field, with the subject field it loads into, and
 * reports changes for data binding. A null destination means the column is omitted and shows
 * ColumnOmissionText; ImportSchemaOnly edits the destination's key flags directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Flow.Schema.LinqModel.DataContext;
using System.IO.IsolatedStorage;

namespace Flow.Schema
{
    public class ImportColumnPair<T> : INotifyPropertyChanging, INotifyPropertyChanged
		where T: ISubjectField, new()
	{
        public event PropertyChangingEventHandler PropertyChanging =
            delegate { return; };

        public event PropertyChangedEventHandler PropertyChanged =
            delegate { return; };

		protected void OnPropertyChanging(string propertyName)
		{
			// The events start with an empty handler, so Invoke never meets a null delegate when
			// nobody has subscribed.
			PropertyChanging.Invoke(this, new PropertyChangingEventArgs(propertyName));
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public IEnumerable<T> SubjectFields
		{
			get;
			internal set;
		}

		private T _sourceField;

		public T SourceField
		{
			get { return _sourceField; }
			// Setting the source raises no change notification.
			set { _sourceField = value; }
		}

		private T _destinationField;
				
		public T DestinationField
		{
			get { return _destinationField; }
			set 
			{
                _destinationField = value;
                OnPropertyChanged("DestinationField");
				// DestinationFieldDisplayName, OmitColumn and IncludeColumn all derive from
				// _destinationField, so each is announced here or bindings showing them would go
				// stale.
				this.OnPropertyChanged("DestinationFieldDisplayName");
				this.OnPropertyChanged("OmitColumn");
				this.OnPropertyChanged("IncludeColumn");
			}
		}

		/// <summary>
		/// Delegate to underlying DestinationField.SubjectFieldDisplayName property. If setting a value, you must explicitly get DestinationField first. This procedure does not
		/// instantiate all of the properties of T.
		/// </summary>
		public string DestinationFieldDisplayName
		{
			get
			{
				if (_destinationField != null)
				{
					return _destinationField.SubjectFieldDisplayName;
				}
				// With no destination the column shows the omission text, '{Omit}' by default.
				return this.ColumnOmissionText;
			}
			set
			{
				_destinationField.SubjectFieldDisplayName = value;
                OnPropertyChanged("DestinationFieldDisplayName");
			}
		}

		/// <summary>
		/// Determines if the subject field is named "Last Name".
		/// </summary>
		public bool DestinationFieldIsLastName
		{
			get
			{
				if (DestinationField != null)
				{
					// Exact, case-sensitive match on the display name; 'last name' does not count.
					return DestinationField.SubjectFieldDisplayName == "Last Name";
				}
				return false;
			}
		}

		/// <summary>
		/// Determines if the subject field is named "First Name".
		/// </summary>
		public bool DestinationFieldIsFirstName
		{
			get
			{
				if (DestinationField != null)
				{
					return DestinationField.SubjectFieldDisplayName == "First Name";
				}
				return false;
			}
		}

		public bool DestinationFieldIsName
		{
			get
			{
				return this.DestinationFieldIsLastName || this.DestinationFieldIsFirstName;
			}
		}

		public bool IncludeColumn
		{
			get
			{
				return DestinationField != null;
			}
		}

		public bool OmitColumn
		{
			get
			{
				return DestinationField == null;
			}
		}

		string _columnOmissionText = "{Omit}";

		public string ColumnOmissionText
		{
			get
			{
				return _columnOmissionText;
			}
			set
			{
				// Changing this raises no notification, so it needs setting before the pair is
				// bound, as Import in the collection does when creating pairs.
				_columnOmissionText = value;
			}
		}

		bool _importSchemaOnly = false;

		public bool ImportSchemaOnly
		{
			get
			{
				return _importSchemaOnly;
			}
			set
			{
				_importSchemaOnly = value;
				// Only switching on clears the destination's key, required and scan-key flags;
				// switching off does not restore them.
				if (_importSchemaOnly)
				{
					if (this.DestinationField != null)
					{
						this.DestinationField.IsKeyField = false;
						this.DestinationField.IsRequiredField = false;
						this.DestinationField.IsScanKeyField = false;
					}
				}
                OnPropertyChanged("ImportSchemaOnly");
			}
		}

        public ImportColumnPair()
        {
        }

		public ImportColumnPair(T sourceField, IEnumerable<T> subjectFields)
			: this(sourceField, default(T), subjectFields)
		{
		}

		public ImportColumnPair(T sourceField, T destinationField, IEnumerable<T> subjectFields)
		{
			_sourceField = sourceField;
			this.SubjectFields = subjectFields;
			// Assigned through the property, after SubjectFields, so the usual notifications fire;
			// a default destination leaves the column omitted.
			this.DestinationField = destinationField;
		}

		private void InferDestinationField()
		{
			// Matches on SubjectFieldDesc, not display name, and clones the source when no project
			// field matches.
			T subjectField = this.SubjectFields.FirstOrDefault(f => f.SubjectFieldDesc == SourceField.SubjectFieldDesc);

			// clone if null
			if (subjectField == null)
			{
				subjectField = (T)this.SourceField.Clone();
			}			

			this.DestinationField = subjectField;
		}
	}
}
