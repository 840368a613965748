using System;
using System.Collections.Generic;
using System.Linq;
using Flow.Schema.LinqModel.DataContext;
using System.Data;

namespace Flow.Schema
{
	/// <summary>
	/// Column mappings for one imported table, one pair per source column, kept in column order.
	/// Also tracks whether "Last Name" and "First Name" each have a mapped column.
	/// </summary>
	public class ImportColumnPairCollection<T> : FlowObservableCollection<ImportColumnPair<T>> where T: ISubjectField, new()
	{
		List<ImportColumnPair<T>> _keyFields;

		// Indexer
		public ImportColumnPair<T> this[string subjectFieldDisplayName]
		{
			get
			{
				// Returns null when no pair maps to that name. A pair with no destination reports
				// its ColumnOmissionText, so asking for the omission text finds the first omitted
				// column.
				return this.FirstOrDefault(m => m.DestinationFieldDisplayName == subjectFieldDisplayName);
			}
		}

		bool _lastNameFieldUnassigned = true;
		public bool LastNameFieldUnassigned
		{
			get
			{
				return _lastNameFieldUnassigned;
			}
			set
			{
				if (_lastNameFieldUnassigned != value)
				{
					_lastNameFieldUnassigned = value;
					SendPropertyChanged("LastNameFieldUnassigned");
					// NameFieldsAssigned is derived from both flags, so it is raised as well
					// whenever either flag changes.
					SendPropertyChanged("NameFieldsAssigned");
				}
			}
		}

		bool _firstNameFieldUnassigned = true;
		public bool FirstNameFieldUnassigned
		{
			get
			{
				return _firstNameFieldUnassigned;
			}
			set
			{
				if (_firstNameFieldUnassigned != value)
				{
					_firstNameFieldUnassigned = value;
					SendPropertyChanged("FirstNameFieldUnassigned");
					SendPropertyChanged("NameFieldsAssigned");
				}
			}
		}

		public bool NameFieldsAssigned
		{
			get
			{
				return !this.LastNameFieldUnassigned && !this.FirstNameFieldUnassigned;
			}
		}

		public List<ImportColumnPair<T>> KeyFields
		{
			get
			{
				// Created on first read, so callers may add key fields without setting the list up
				// first.
				if (_keyFields == null)
				{
					_keyFields = new List<ImportColumnPair<T>>();
				}
				return _keyFields;
			}
		}

		public bool IgnoreDuplicates
		{
			get
			{
				// Derived on every read, never stored: it is true as soon as KeyFields holds at
				// least one pair.
				return this.KeyFields.Count > 0; // This will be set automatically to true when key field(s) are assigned.
			}
		}
		/// <summary>
		/// This should be set per prompt answer before import of data.
		/// </summary>
		public bool ImportKeyedDuplicates
		{
			get;
			set;
		}

		public bool ImportUnmatched
		{
			get;
			set;
		}

		public ImportColumnPairCollection()
		{
		}

		public ImportColumnPairCollection(DataTable dataTable, IEnumerable<T> subjectFields, ImportColumnStrategies strategy)
		{
			this.Import(dataTable, subjectFields, strategy);
		}

		public ImportColumnPairCollection(DataTable dataTable, IEnumerable<T> subjectFields, ImportColumnStrategies strategy, string columnOmissionText)
		{
			this.Import(dataTable, subjectFields, strategy, columnOmissionText);
		}

		public void Clear()
		{
			// The name flags are reset here because base.Clear does not update them.
			base.Clear();
			this.LastNameFieldUnassigned = true;
			this.FirstNameFieldUnassigned = true;
		}

		/// <summary>
		/// Creates a collection of ImportColumnPairs (aka mappings) for each column in the data.
		/// </summary>
		/// <param name="subjectFields">The SubjectFields in the Flow Project the importing data is destined for.</param>
		/// <param name="strategy">Determines how ImportColumnPair destination field(s) are set.</param>
		public void Import(DataTable dataTable, IEnumerable<T> subjectFields, ImportColumnStrategies strategy)
		{
			this.Import(dataTable, subjectFields, strategy, null);
		}

		public void Import(DataTable dataTable, IEnumerable<T> subjectFields, ImportColumnStrategies strategy, string columnOmissionText)
		{
			T searchField;
			foreach (DataColumn column in dataTable.Columns)
			{
				T sourceField = new T();
				sourceField.SubjectFieldDisplayName = column.ColumnName;
				// This is a direct cast from a System.Type, so it relies on FieldDataType
				// accepting that conversion.
				sourceField.SubjectFieldDataType = (FieldDataType)column.DataType;
				
				searchField = default(T);

				if (strategy != ImportColumnStrategies.ManualAssign)
				{
					// Columns are matched on SubjectFieldDesc, not on the display name. Under
					// ManualAssign every pair starts unassigned.
					searchField = subjectFields.FirstOrDefault(f => f.SubjectFieldDesc == sourceField.SubjectFieldDesc);

					if (searchField == null && strategy == ImportColumnStrategies.AutoAssignOrClone)
					{
						// Clone...
						searchField = (T)sourceField.Clone();
					}
				}

				ImportColumnPair<T> columnPair = new ImportColumnPair<T>(sourceField, searchField, subjectFields);
				if (columnOmissionText != null)
				{
					columnPair.ColumnOmissionText = columnOmissionText;
				}
				this.Add(columnPair);
			}

			// Both flags are recomputed from the whole collection, so this stays correct when
			// Import is called more than once and pairs accumulate.
			this.LastNameFieldUnassigned = !this.Any(m => m.DestinationFieldDisplayName == "Last Name");
			this.FirstNameFieldUnassigned = !this.Any(m => m.DestinationFieldDisplayName == "First Name");
		}

		public void AssignDestinationField(ImportColumnPair<T> mapping, ISubjectField subjectField)
		{
			// A field may be the destination of only one pair. If another pair already holds this
			// exact instance, that pair is cleared first. Passing null makes the pair omitted and
			// clears nothing else.
			ImportColumnPair<T> existingMapping = (subjectField == null) ? null : this.FirstOrDefault(m => m.DestinationFieldDisplayName == subjectField.SubjectFieldDisplayName);
			// The comparison is by reference, so a different instance that merely shares the
			// display name is left in place.
			if (existingMapping != null && mapping != existingMapping && (object)existingMapping.DestinationField == (object)subjectField)
			{
				// Free it.
				existingMapping.DestinationField = default(T);
			}

			mapping.DestinationField = (T)subjectField;

			this.LastNameFieldUnassigned = !this.Any(m => m.DestinationFieldDisplayName == "Last Name");
			this.FirstNameFieldUnassigned = !this.Any(m => m.DestinationFieldDisplayName == "First Name");
		}

		public DataTable RemoveBlankLines(DataTable dataTable)
		{
			int rowNum = 0;
			// The bound is read again on every pass because rows are removed inside the loop. The
			// index only advances past rows that are kept.
			while (rowNum <= dataTable.Rows.Count - 1)
			{
				bool blankLine = true;
				foreach (DataColumn dc in dataTable.Columns)
				{
					// A row counts as blank only if every cell is empty or whitespace. DBNull
					// converts to an empty string, so it counts as blank too.
					if (dataTable.Rows[rowNum][dc.ColumnName].ToString().Trim() != string.Empty)
					{
						blankLine = false;
					}
				}
				if (blankLine)
				{
					//continue loop without incrementing:
					dataTable.Rows.RemoveAt(rowNum);
					continue;
				}
				else
				{
					rowNum++;
				}
			}

			return dataTable;
		}

		/// <summary>
		/// Sorts a view of the DataTable hierachically (by the order of the KeyFields being the order of the sort). If, when iterating 
		/// the sorted view, the previous DataRow is equal to the current DataRow, a duplicate definition is returned.
		/// </summary>
		/// <param name="dataTable">The DataTable to test.</param>
		/// <returns>True, if DataTable contains duplicates.</returns>
		/// <remarks>
		/// Ordering becomes more important in an event where there is one duplicate found and needs to be selected for import from multiple 2-row sets.
		/// 
		/// LastName | FirstName | ID
		/// Smith | John | 1
		/// Jones | April | 2
		/// Smith | John | 3
		/// Smith | John | 4
		/// Jones | April | 5
		/// 
		/// Note that the order of rows 1-4 is irrelevant. Row 3 has the same key field values as Row 0. The navigator does not care
		/// which row is present in the already-imported data, but it will import Row 3.
		/// 
		/// However, if the same imported data is slightly different:
		/// 
		/// LastName | FirstName | ID
		/// Smith | John | 1
		/// Smith | John | 2
		/// Jones | April | 3
		/// Smith | John | 4
		/// Jones | April | 5
		/// 
		/// Row 1 is equal to Row 2. Navigator will import Row 2. The task of matching Row 4 to Row 0 gets complicated in an excel spreadsheet.
		/// </remarks>
		public bool TestForDuplicatesByKey(DataTable dataTable)
		{
			// With fewer than two rows there is nothing to compare.
			if (this.KeyFields.Count == 0 || dataTable.Rows.Count < 2)
				return false;

			// First throws if no pair maps to "Last Name" or "First Name", so both must be
			// assigned before this is called.
			string lastNameColumnName = this.First(p => p.DestinationFieldDisplayName == "Last Name").SourceField.SubjectFieldDisplayName;
			string firstNameColumnName = this.First(p => p.DestinationFieldDisplayName == "First Name").SourceField.SubjectFieldDisplayName;

			DataView dv = dataTable.DefaultView;
			List<string> sortOrder = new List<string>();
			foreach (var keyField in KeyFields)
			{
				// Brackets keep column names with spaces or punctuation valid in the DataView sort
				// expression.
				sortOrder.Add("[" + keyField.SourceField.SubjectFieldDisplayName + "]");
			}
			sortOrder.Add("[" + lastNameColumnName + "]");
			sortOrder.Add("[" + firstNameColumnName + "]");
			// Setting Sort changes the table's DefaultView, so other users of that view also see
			// this order.
			dv.Sort = string.Join(",", sortOrder.ToArray());

			// After sorting, rows with equal keys are next to each other, so comparing each row
			// only with the one before it finds every run of equal keys.
			DataRowView drv1 = dv[0];
			for (int rowIndex = 1; rowIndex < dv.Count; rowIndex++)
			{
				bool dup = true;
				DataRowView drv2 = dv[rowIndex];

				foreach (string keyFieldName in KeyFields.Select(k => k.SourceField.SubjectFieldDisplayName))
				{
					dup = dup && drv1[keyFieldName].Equals(drv2[keyFieldName]);
				}

				if (dup)
				{
					// This compares the boxed cell values by value, so equal names stored in
					// separate objects count as the same here.
					if (!object.Equals(drv1[lastNameColumnName], drv2[lastNameColumnName]) || !object.Equals(drv1[firstNameColumnName], drv2[firstNameColumnName]))
					{
						return true;
					}
				}
				drv1 = drv2;
			}

			return false;
		}
	}
}
