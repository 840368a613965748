/*
 * Edits the shared list of subject fields and the fields attached to the current project template.
 * Selecting a field in lstCommonFields loads it into the edit controls. Add starts a new
 * SubjectField with default control values, Save writes the controls back and adds new fields to
 * SubjectFieldList, and Cancel reloads the controls from the selection. Dropping a SubjectField
 * onto lstSubjectFields wraps it in a ProjectTemplateSubjectField for the current template.
 */
using Flow.Schema.LinqModel.DataContext;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Flow.View.Project.ProjectTemplate.Base;
using Flow.Schema.LinqModel;
using System.Windows.Input;


namespace Flow.View.Project.ProjectTemplate
{
	/// <summary>
	/// Interaction logic for SubjectPanel.xaml 
	/// </summary>
	public partial class SubjectPanel : ProjectTemplatePanelBase
	{
		/// <summary>
		/// Null until a field is selected or Add is pressed; Save does nothing while it is null.
		/// </summary>
		private SubjectField _currentSubjectField;

		public SubjectPanel()
		{
			InitializeComponent();
		}


		private void lstCommonFields_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.SynchCurrentSubjectFieldWithList();
		}

		private void btnAddSubjectField_Click(object sender, RoutedEventArgs e)
		{
			// Defaults for a new field: the first type in the combo, not required, not a scan key,
			// prominent and searchable. Save writes back only the name, type and required flag.
			_currentSubjectField = new SubjectField();
			txtFieldName.Text = "";
			cmbFieldType.SelectedIndex = 0;
			chkIsRequired.IsChecked = false;
			chkIsScanKey.IsChecked = false;
			chkIsProminentField.IsChecked = true;
			chkIsSearchable.IsChecked = true;
		}

		private void btnSaveSubjectField_Click(object sender, RoutedEventArgs e)
		{
			if (_currentSubjectField == null)
				return;
			_currentSubjectField.SubjectFieldDisplayName = txtFieldName.Text;
			_currentSubjectField.FieldDataTypeID = (int)cmbFieldType.SelectedValue;
			// Data size follows the type: strings get 256 and integers 4, while any other type
			// keeps the size already on the object.
			if(_currentSubjectField.FieldDataTypeID == FieldDataType.FIELD_DATA_TYPE_STRING){
				_currentSubjectField.FieldDataSize = 256;
			}
			if (_currentSubjectField.FieldDataTypeID == FieldDataType.FIELD_DATA_TYPE_INTEGER)
			{
				_currentSubjectField.FieldDataSize = 4;
			}
			_currentSubjectField.IsRequiredField = chkIsRequired.IsChecked.Value;
			// A field is added only when ContainsDesc finds no match in the list and its ID is
			// still 0, which marks an unstored field.
			if (!FlowMasterDataContext.SubjectFieldList.ContainsDesc(_currentSubjectField) && _currentSubjectField.SubjectFieldID == 0)
			{
				//add only if it's new.  It's already in the list if it is an existing item
				FlowMasterDataContext.SubjectFieldList.Add(_currentSubjectField);
			}
			// Selecting the saved field fires lstCommonFields_SelectionChanged, which reloads the
			// controls from it.
			lstCommonFields.SelectedItem = _currentSubjectField;
			lstSubjectFields.ScrollIntoView(lstSubjectFields.SelectedItem);
		}
		private void btnCancelSubjectFieldEdit_Click(object sender, RoutedEventArgs e)
		{
			SynchCurrentSubjectFieldWithList();
		}
		private void SynchCurrentSubjectFieldWithList()
		{
			if (lstCommonFields.SelectedIndex > -1)
			{
				_currentSubjectField = lstCommonFields.SelectedItem as SubjectField;
				txtFieldName.Text = _currentSubjectField.SubjectFieldDisplayName;
				cmbFieldType.SelectedValue = _currentSubjectField.FieldDataTypeID;
				chkIsRequired.IsChecked = _currentSubjectField.IsRequiredField;
			}
		}

		private void lstSubjectFields_Drop(object sender, DragEventArgs e)
		{
			// Only UnicodeText data is handled; the true argument also accepts data that can be
			// converted to that format.
			if (e.Data.GetDataPresent(DataFormats.UnicodeText, true))
			{
				SubjectField item = e.Data.GetData(DataFormats.UnicodeText, true) as SubjectField;
				if (item != null)
				{
					// ContainsDesc keeps a second matching copy out of the template's field list.
					// The drop effect reports Copy while Ctrl is held and Move otherwise.
					ProjectTemplateSubjectField newItem = new ProjectTemplateSubjectField(CurrentProjectTemplate.ProjectTemplateID, item);
					if (!CurrentProjectTemplate.ProjectTemplateSubjectFieldList.ContainsDesc(newItem))
					{
						CurrentProjectTemplate.ProjectTemplateSubjectFieldList.Add(newItem);
					}
					e.Effects = ((e.KeyStates & DragDropKeyStates.ControlKey) != 0) ? DragDropEffects.Copy : DragDropEffects.Move;

				}
				// The event is marked handled whenever UnicodeText is present, even when the data
				// was not a SubjectField.
				e.Handled = true;
			}
		}

		private void lstCommonFields_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		}

		private void lstSubjectFields_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		}
	}
}
