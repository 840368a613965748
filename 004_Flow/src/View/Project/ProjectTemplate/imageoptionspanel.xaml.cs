/*
 * Edits a project template's image filename format and its image type list in a WPF panel. When
 * the DataContext changes, or when UpdateDefaults is called, the template's values are copied into
 * radio buttons, three field combo boxes, two checkboxes and three custom text boxes. Every later
 * control change goes through UpdateControlStates, which enables or disables the dependent
 * controls and rebuilds the filename preview. SetProjectFilenameFormatFields copies the controls
 * back into the template. Image type editing follows the state changes of the edit button strip
 * and creates, commits, reverts or deletes entries in FlowMasterDataContext.ImageTypeList.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Controls.Extension;
using Flow.GreenScreen;
using Flow.Lib.Helpers;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Project.ProjectTemplate.Base;
using System.ComponentModel;
using Flow.Controls.View.RecordDisplay;

namespace Flow.View.Project.ProjectTemplate
{
    /// <summary>
    /// Interaction logic for ImageOptionsPanel.xaml
    /// </summary>
    public partial class ImageOptionsPanel : ProjectTemplatePanelBase
    {
        /// <summary>
        /// Set to true only after InitializeComponent. Handlers wired in XAML may fire while the
        /// markup is still loading and other named controls are not yet assigned, so
        /// UpdateControlStates and UpdateFilenamePreviewText return early until this is true.
        /// </summary>
        bool _isInitialized = false;
        ImageType _currentImageType= null;
        /// <summary>
        /// Watches ComboBox.Text rather than SelectionChanged. The handler compares cb.Text with
        /// "Custom", and Text already holds the new value when this notification fires.
        /// </summary>
        private readonly DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(ComboBox.TextProperty, typeof(ComboBox));
        /// <summary>
        /// Defaults to false. ImageTypeEditButtonStrip_EditStateChanged turns it on for Add and
        /// Edit and off for NotEditable and ConfirmDelete.
        /// </summary>
        protected static readonly DependencyProperty ImageTypeEditingEnabledProperty = DependencyProperty.Register(
                    "ImageTypeEditingEnabled", typeof(bool), typeof(ImageOptionsPanel), new PropertyMetadata(false));
        /// <summary>
        /// Starts collapsed and becomes Visible only in the ConfirmDelete edit state.
        /// </summary>
        protected static readonly DependencyProperty ConfirmCancelPanelVisibilityProperty = DependencyProperty.Register(
            "ConfirmCancelPanelVisibility", typeof(Visibility), typeof(ImageOptionsPanel), new PropertyMetadata(Visibility.Collapsed));

        public bool ImageTypeEditingEnabled
        {
            get { return (bool)GetValue(ImageTypeEditingEnabledProperty); }
            set { SetValue(ImageTypeEditingEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility of the confirm/cancel delete panel
        /// </summary>
        public Visibility ConfirmCancelPanelVisibility
        {
            get { return (Visibility)GetValue(ConfirmCancelPanelVisibilityProperty); }
            set { SetValue(ConfirmCancelPanelVisibilityProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageOptionsPanel"/> class.
        /// </summary>
        public ImageOptionsPanel()
        {
            InitializeComponent();
            _isInitialized = true;
            // The handler also fires when PopulateFilenameFormatComboBoxes selects an item, so
            // loading a template refreshes the control states and the preview.
            dpd.AddValueChanged(cmbFilenameField1, cmbFilenameField_SelectionChanged);
            dpd.AddValueChanged(cmbFilenameField2, cmbFilenameField_SelectionChanged);
            dpd.AddValueChanged(cmbFilenameField3, cmbFilenameField_SelectionChanged);
        }

        /// <summary>
        /// Loads the template into the controls. Unlike UpdateDefaults, it does not select the
        /// separator, and it leaves the field 2 and 3 checkboxes and text untouched when those
        /// template fields are null.
        /// </summary>
        private void ProjectTemplatePanelBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            txtNoFlagMax.Text = CurrentProjectTemplate.MaxImagesWithNoType.ToString();
            int filenameFormatType = CurrentProjectTemplate.ImageFormatTypeID;
            string filenameFormat1 = CurrentProjectTemplate.ImageFormatField1;
            string filenameFormat2 = CurrentProjectTemplate.ImageFormatField2;
            string filenameFormat3 = CurrentProjectTemplate.ImageFormatField3;

            // PopulateFilenameFormatComboBoxes appends items on every call, so a second call would
            // duplicate the lists. The combo selection from the template is therefore applied only
            // on this first population, and later loads set only the radio buttons and text boxes.
            if (!comboboxesinitiated)
            {
                PopulateFilenameFormatComboBoxes(cmbFilenameField1, filenameFormat1);
                PopulateFilenameFormatComboBoxes(cmbFilenameField2, filenameFormat2);
                PopulateFilenameFormatComboBoxes(cmbFilenameField3, filenameFormat3);
                comboboxesinitiated = true;
            }

            // Mode mapping: ORIGINAL and ORIGINAL_PURE check their own radio buttons, APPEND
            // checks Prefixed, and any other ID falls through to Replaced.
            if (filenameFormatType == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL)
            {
                rdoFilenameOriginal.IsChecked = true;
            }
            else if (filenameFormatType == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL_PURE)
            {
                rdoFilenameOriginalPure.IsChecked = true;
            }
            else
            {
                if (filenameFormatType == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_APPEND)
                {
                    rdoFilenamePrefixed.IsChecked = true;
                }
                else
                {
                    rdoFilenameReplaced.IsChecked = true;
                }

                // A value starting with "~" is a token already selected in the combo box; any
                // other non-null value is custom text. For example, "~FlowProjectName" selects
                // Project Name, while "ABC" goes into custom text box 1.
                if (filenameFormat1 != null &&  !filenameFormat1.StartsWith("~"))
                {
                    txtFilenameCustom1.Text = filenameFormat1;
                }
                // A non-null field 2 means it was checked when saved, because saving clears all
                // fields first and leaves unchecked ones null.
                if (filenameFormat2 != null)
                {
                    chkFilenameField2.IsChecked = true;
                    if (!filenameFormat2.StartsWith("~"))
                    {
                        txtFilenameCustom2.Text = filenameFormat2;
                    }
                }
                if (filenameFormat3 != null)
                {
                    chkFilenameField3.IsChecked = true;
                    if (!filenameFormat3.StartsWith("~"))
                    {
                        txtFilenameCustom3.Text = filenameFormat3;
                    }
                }
            }
            // Runs after every control is set, so the enabled states and the preview reflect the
            // loaded values.
            UpdateControlStates();
            ImageTypeEditButtonStrip.SetSourceCollection(FlowMasterDataContext.ImageTypeList);
        }
        /// <summary>
        /// Guards the one-time filling of the three field combo boxes, and is shared by both load
        /// paths.
        /// </summary>
        private bool comboboxesinitiated = false;

        /// <summary>
        /// Updates project template defaults.
        /// </summary>
        public void UpdateDefaults()
        {
            // Public reload of the same template values. It also selects the separator and, when
            // field 2 or 3 is null, unchecks its checkbox and empties its text box, which resets
            // values left over from a previous template.
            txtNoFlagMax.Text = CurrentProjectTemplate.MaxImagesWithNoType.ToString();
            int filenameFormatType = CurrentProjectTemplate.ImageFormatTypeID;
            string filenameFormat1 = CurrentProjectTemplate.ImageFormatField1;
            string filenameFormat2 = CurrentProjectTemplate.ImageFormatField2;
            string filenameFormat3 = CurrentProjectTemplate.ImageFormatField3;

            if (!comboboxesinitiated)
            {
                PopulateFilenameFormatComboBoxes(cmbFilenameField1, filenameFormat1);
                PopulateFilenameFormatComboBoxes(cmbFilenameField2, filenameFormat2);
                PopulateFilenameFormatComboBoxes(cmbFilenameField3, filenameFormat3);
                comboboxesinitiated = true;
            }


            foreach (ComboBoxItem cbi in cmbFieldSeparator.Items)
            {
                // Selects the first item whose Tag equals the trimmed stored separator; when the
                // value is null or nothing matches, the current selection stays. Every separator
                // item needs a Tag, because cbi.Tag.ToString() is called on each item checked.
                if (CurrentProjectTemplate.ImageFormatSeparatorChar != null && cbi.Tag.ToString() == CurrentProjectTemplate.ImageFormatSeparatorChar.Trim())
                {
                    cmbFieldSeparator.SelectedItem = cbi;
                    break;
                }
            }

            if (filenameFormatType == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL)
            {
                rdoFilenameOriginal.IsChecked = true;
            }
            else if (filenameFormatType == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL_PURE)
            {
                rdoFilenameOriginalPure.IsChecked = true;
            }
            else
            {
                if (filenameFormatType == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_APPEND)
                {
                    rdoFilenamePrefixed.IsChecked = true;
                }
                else
                {
                    rdoFilenameReplaced.IsChecked = true;
                }

                if (filenameFormat1 != null && !filenameFormat1.StartsWith("~"))
                {
                    txtFilenameCustom1.Text = filenameFormat1;
                }
                if (filenameFormat2 != null)
                {
                    chkFilenameField2.IsChecked = true;
                    if (!filenameFormat2.StartsWith("~"))
                    {
                        txtFilenameCustom2.Text = filenameFormat2;
                    }
                }
                else
                {
                    chkFilenameField2.IsChecked = false;
                    txtFilenameCustom2.Text = "";
                }
                if (filenameFormat3 != null)
                {
                    chkFilenameField3.IsChecked = true;
                    if (!filenameFormat3.StartsWith("~"))
                    {
                        txtFilenameCustom3.Text = filenameFormat3;
                    }
                }
                else
                {
                    chkFilenameField3.IsChecked = false;
                    txtFilenameCustom3.Text = "";
                }
            }
            UpdateControlStates();
            ImageTypeEditButtonStrip.SetSourceCollection(FlowMasterDataContext.ImageTypeList);
            // Forces a layout pass so the reloaded values are measured and shown right away.
            UpdateLayout();
                
        }

        /// <summary>
        /// Fills one field combo box in order: "Custom" with no Tag, six fixed tokens, then one
        /// entry per subject field of the current template. It then selects the item whose Tag
        /// matches a "~" template value.
        /// </summary>
        private void PopulateFilenameFormatComboBoxes(ComboBox comboBox, string imageFormatField)
        {
            ComboBoxItem item = new ComboBoxItem();
            item.Content = "Custom";
            comboBox.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "Photographer";
            item.Tag = "~PhotographerName";
            comboBox.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "Project Name";
            item.Tag = "~FlowProjectName";
            comboBox.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "Project Date";
            item.Tag = "~FlowProjectDate";
            comboBox.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "Subject Last Name";
            item.Tag = "~Subject.Last Name";
            comboBox.Items.Add(item);

            item = new ComboBoxItem();
            item.Content = "Subject First Name";
            item.Tag = "~Subject.First Name";
            comboBox.Items.Add(item);
            item = new ComboBoxItem();
            item.Content = "TicketCode";
            item.Tag = "~Subject.TicketCode";
            comboBox.Items.Add(item);

            foreach (ProjectTemplateSubjectField field in CurrentProjectTemplate.ProjectTemplateSubjectFields)
            {
                item = new ComboBoxItem();
                item.Content = field.ProjectTemplateSubjectFieldDesc;
                // For example, a subject field described as "Grade" gets the Tag "~Subject.Grade".
                // If a subject field is described as "Last Name", its Tag equals the fixed item's
                // Tag, and the loop below selects the fixed item because it comes first.
                item.Tag = "~Subject." + field.ProjectTemplateSubjectFieldDesc;
                comboBox.Items.Add(item);
            }

            // "Custom" has no Tag, so a template value without "~" leaves the selection unchanged
            // here; its text is placed in the custom text box by the caller instead.
            if (imageFormatField != null && imageFormatField.StartsWith("~"))
            {
                foreach (ComboBoxItem item2 in comboBox.Items)
                {
                    object tag = item2.Tag;
                    if (tag != null && tag.ToString() == imageFormatField)
                    {
                        comboBox.SelectedItem = item2;
                        break;
                    }
                }
            }
        }

        private void rdoFilename_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }

        private void cmbFieldSeparator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFilenamePreviewText();
        }
        private void chkFilenameField_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControlStates();
        }
        /// <summary>
        /// Takes plain EventArgs because it is attached through the Text property descriptor, not
        /// as a SelectionChanged handler.
        /// </summary>
        private void cmbFilenameField_SelectionChanged(object sender, EventArgs args)
        {
            // Runs first so the matching custom text box is already enabled before Focus is called
            // below; a disabled control cannot take focus.
            UpdateControlStates();

            ComboBox cb = sender as ComboBox;
            if (cb != null && cb.Text == "Custom")
            {
                // Matches the x:Name of the sending combo box, so the focus goes to the custom
                // text box paired with that field.
                switch (cb.Name)
                {
                    case "cmbFilenameField1":
                        txtFilenameCustom1.Focus();
                        txtFilenameCustom1.SelectAll();
                        break;
                    case "cmbFilenameField2":
                        txtFilenameCustom2.Focus();
                        txtFilenameCustom2.SelectAll();
                        break;
                    case "cmbFilenameField3":
                        txtFilenameCustom3.Focus();
                        txtFilenameCustom3.SelectAll();
                        break;
                }

            }


        }
        private void txtFilenameCustom_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateControlStates();
        }

        /// <summary>
        /// Updates the control states.
        /// </summary>
        private void UpdateControlStates()
        {
            // UpdateControlStates: reads IsChecked.Value on each checkbox and radio button, so
            // none of them may be in the indeterminate (null) state.
            if (!_isInitialized) return;

            // Field 3 depends on field 2, so unchecking field 2 also unchecks field 3.
            if (!chkFilenameField2.IsChecked.Value)
            {
                chkFilenameField3.IsChecked = false;
            }

            // In either Original mode no fields are used, so the separator and all field controls
            // are disabled.
            lblFieldSeparator.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value;
            cmbFieldSeparator.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value;

            cmbFilenameField1.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value;
            // Each custom text box is enabled only if its field is in use and its combo box shows
            // "Custom". For example, in Replaced mode with field 2 checked and cmbFilenameField2
            // on "Photographer", cmbFilenameField2 is enabled and txtFilenameCustom2 is not.
            txtFilenameCustom1.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value &&
                cmbFilenameField1.Text == "Custom";
            chkFilenameField2.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value;
            cmbFilenameField2.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value &&
                chkFilenameField2.IsChecked.Value;
            txtFilenameCustom2.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value && chkFilenameField2.IsChecked.Value &&
                cmbFilenameField2.Text == "Custom";
            chkFilenameField3.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value &&
                chkFilenameField2.IsChecked.Value;
            cmbFilenameField3.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value &&
                chkFilenameField3.IsChecked.Value;
            txtFilenameCustom3.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value && chkFilenameField3.IsChecked.Value &&
                cmbFilenameField3.Text == "Custom";

            UpdateFilenamePreviewText();
        }

        /// <summary>
        /// Updates the filename preview text.
        /// </summary>
        private void UpdateFilenamePreviewText()
        {
            if (!_isInitialized) return;

            // Builds the preview right to left from "0001.jpg", prepending the parts in reverse
            // order. The result reads field 1, field 2, field 3, subject number, then "0001.jpg",
            // joined by the separator.
            string text = "0001.jpg";
            string fieldSeparator = "_";
            // The separator is chosen by position: index 0 gives "-", index 1 gives "_", index 2
            // gives nothing, and any other index keeps the default "_". The saved value comes from
            // the item's Tag instead.
            if (cmbFieldSeparator.SelectedIndex == 0)
            {
                fieldSeparator = "-";
            }
            if (cmbFieldSeparator.SelectedIndex == 1)
            {
                fieldSeparator = "_";
            }
            if (cmbFieldSeparator.SelectedIndex == 2)
            {
                fieldSeparator = "";
            }

            // Prepend subject number, unless replaced
            if (!rdoFilenameReplaced.IsChecked.Value)
            {
                // Both Original modes also reach this line, so their previews are the same, for
                // example "1234567890_0001.jpg".
                text = "1234567890" + fieldSeparator + text;
            }

            // Prepend filename fields, unless original
            if (!rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value)
            {
                string selectionText = "";

                if (chkFilenameField2.IsChecked.Value)
                {
                    // Field 3 is considered only when field 2 is checked. For example, in Prefixed
                    // mode with "_", field 1 on Project Name and field 2 on Custom "ABC", the
                    // preview is "Project Name_ABC_1234567890_0001.jpg". In Replaced mode the same
                    // settings give "Project Name_ABC_0001.jpg".
                    if (chkFilenameField3.IsChecked.Value)
                    {
                        selectionText = cmbFilenameField3.Text;
                        text = SetFieldText(selectionText, txtFilenameCustom3.Text) + fieldSeparator + text;
                    }
                    selectionText = cmbFilenameField2.Text;
                    text = SetFieldText(selectionText, txtFilenameCustom2.Text) + fieldSeparator + text;
                }
                selectionText = cmbFilenameField1.Text;
                text = SetFieldText(selectionText, txtFilenameCustom1.Text) + fieldSeparator + text;
            }

            lblFilenamePreview.Text = text;
        }

        /// <summary>
        /// Sets the filename field text.
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <param name="custom">The custom.</param>
        /// <returns></returns>
        private string SetFieldText(string selection, string custom)
        {
            // Returns the custom text for "Custom" (empty if null), so an empty custom field shows
            // only its separator in the preview. Otherwise it returns the combo box's display
            // text, not its "~" Tag.
            if (selection == "Custom")
            {
                return custom ?? "";
            }
            else
            {
                return selection;
            }
        }

        /// <summary>
        /// Sets the project filename format fields.
        /// </summary>
        public void SetProjectFilenameFormatFields()
        {
            // Fields are cleared first, so a field left unchecked is stored as null. Loading the
            // template later reads null as unchecked.
            // This is read in every mode, before anything is changed. Int32.Parse throws a
            // FormatException on empty or non-numeric text.
            int maxImagesWithNoType = Int32.Parse(txtNoFlagMax.Text);
            CurrentProjectTemplate.ClearFilenameFormatFields();
            CurrentProjectTemplate.MaxImagesWithNoType = maxImagesWithNoType;
            // Stores the selected separator item's Tag; the preview, by contrast, picks its
            // separator by index.
            CurrentProjectTemplate.ImageFormatSeparatorChar = cmbFieldSeparator.GetTagString();
            if (rdoFilenameOriginal.IsChecked.Value)
            {
                CurrentProjectTemplate.ImageFormatTypeID = ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL;
            }
            else if (rdoFilenameOriginalPure.IsChecked.Value)
            {
                CurrentProjectTemplate.ImageFormatTypeID = ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL_PURE;
            }
            else
            {
                // Outside the Original modes, Prefixed maps to APPEND and anything else maps to
                // REPLACE, which mirrors the mapping used on load.
                CurrentProjectTemplate.ImageFormatTypeID = rdoFilenamePrefixed.IsChecked.Value ? ImageFileNameFormatter.IMAGE_FORMAT_TYPE_APPEND : ImageFileNameFormatter.IMAGE_FORMAT_TYPE_REPLACE;
                // Custom text is stored as typed, and a token is stored as its "~" Tag. Loading
                // tells the two apart by the "~" prefix, so custom text that starts with "~" is
                // read back as a token.
                CurrentProjectTemplate.ImageFormatField1 = cmbFilenameField1.Text == "Custom" ? txtFilenameCustom1.Text :
                    cmbFilenameField1.GetTagString();
                if (chkFilenameField2.IsChecked.Value)
                {
                    CurrentProjectTemplate.ImageFormatField2 = cmbFilenameField2.Text == "Custom" ? txtFilenameCustom2.Text :
                        cmbFilenameField2.GetTagString();
                    if (chkFilenameField3.IsChecked.Value)
                    {
                        CurrentProjectTemplate.ImageFormatField3 = cmbFilenameField3.Text == "Custom" ? txtFilenameCustom3.Text :
                            cmbFilenameField3.GetTagString();
                    }
                }
            }
        }

        private void lstImageTypes_Drop(object sender, DragEventArgs e)
        {
            // Accepts only data under the UnicodeText format whose object is an ImageType. Other
            // data is ignored but still marked handled. No check is made for an image type already
            // in the list.
            if (e.Data.GetDataPresent(DataFormats.UnicodeText, true) == true)
            {
                ImageType imageType;

                imageType = e.Data.GetData(DataFormats.UnicodeText, true) as ImageType;
                if (imageType != null)
                {
                    ProjectTemplateImageType projectTemplateImageType = new ProjectTemplateImageType(CurrentProjectTemplate.ProjectTemplateID, imageType);
                    CurrentProjectTemplate.ProjectTemplateImageTypeList.Add(projectTemplateImageType);
                    // Holding Ctrl reports a Copy effect to the drag source; otherwise the effect
                    // is Move.
                    e.Effects = ((e.KeyStates & DragDropKeyStates.ControlKey) != 0)
                        ? DragDropEffects.Copy
                        : DragDropEffects.Move;
                }
                e.Handled = true;
            }
        }

        private void lstCommonTypes_ImageTypeSelectionChanged(object sender, EventArgs<ImageType> e)
        {
            // Makes the chosen type the list's current item, which the edit, revert and delete
            // calls below act on.
            FlowMasterDataContext.ImageTypeList.CurrentItem = e.Data;
        }

        /// <summary>
        /// Drives the image type list from the strip's state. Save and Cancel finish their work and
        /// then set the strip back to NotEditable.
        /// </summary>
        private void ImageTypeEditButtonStrip_EditStateChanged(object sender, EditStateChangedEventArgs e)
        {
            switch (e.NewEditState)
            {
                case EditState.NotEditable:
                    this.ImageTypeEditingEnabled = false;
                    this.ConfirmCancelPanelVisibility = Visibility.Collapsed;
                    break;
                case EditState.Add:
                    this.ImageTypeEditingEnabled = true;
                    // Creates a new entry before editing starts. Save commits it, and Cancel
                    // discards it.
                    FlowMasterDataContext.ImageTypeList.CreateNew();
                    break;
                case EditState.Edit:
                    this.ImageTypeEditingEnabled = true;
                    break;
                case EditState.ConfirmDelete:
                    this.ImageTypeEditingEnabled = false;
                    this.ConfirmCancelPanelVisibility = Visibility.Visible;
                    break;
                case EditState.Save:
                    // A save after Edit needs no call here, because the current item was edited in
                    // place.
                    if (e.OldEditState == EditState.Add)
                    {
                        FlowMasterDataContext.ImageTypeList.CommitNew();
                    }
                    ImageTypeEditButtonStrip.EditState = EditState.NotEditable;
                    break;
                case EditState.Cancel:
                    if (e.OldEditState == EditState.Add)
                    {
                        FlowMasterDataContext.ImageTypeList.CancelNew();
                    }
                    else
                    {
                        // Cancelling an edit restores the current item's previous values.
                        FlowMasterDataContext.ImageTypeList.RevertCurrent();
                    }
                    ImageTypeEditButtonStrip.EditState = EditState.NotEditable;
                    break;
                default:
                    break;
            }
        }

        private void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the current item, then leaves delete mode by returning the strip to
            // NotEditable.
            FlowMasterDataContext.ImageTypeList.DeleteCurrent();
            ImageTypeEditButtonStrip.EditState = EditState.NotEditable;
        }

        private void CancelDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            ImageTypeEditButtonStrip.EditState = EditState.NotEditable;
        }

        /// <summary>
        /// Removes the entry from the template's entity collection and from the bound list, marks
        /// it for deletion in the data context, and then saves the template so the removal is
        /// persisted.
        /// </summary>
        private void lstImageTypes_ProjectTemplateImageTypeRemove(object sender, EventArgs<ProjectTemplateImageType> e)
        {
            ProjectController.CurrentProjectTemplate.ProjectTemplateImageTypes.Remove(e.Data);
            ProjectController.CurrentProjectTemplate.ProjectTemplateImageTypeList.Remove(e.Data);
            ProjectController.FlowMasterDataContext.ProjectTemplateImageTypes.DeleteOnSubmit(e.Data);
            ProjectController.SaveProjectTemplate();
        }
    }
}
