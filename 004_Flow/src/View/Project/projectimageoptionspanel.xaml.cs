/*
 * Edits a project's image filename format and its image type list, and defines a
 * string-to-visibility converter. UpdateDefaults copies CurrentFlowProject's format type,
 * separator, maximum untyped-image count and up to three format fields into radio buttons, combo
 * boxes, checkboxes and text boxes. UpdateControlStates then enables the controls that apply and
 * rebuilds the sample filename. SetProjectFilenameFormatFields writes the control state back to
 * the project. Field values that start with "~" are tokens matched against combo item tags, and
 * other values are custom text. The image type editor follows ImageTypeEditButtonStrip's edit
 * state, creating, committing, reverting or deleting entries in
 * FlowMasterDataContext.ImageTypeList.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Flow.Schema.LinqModel.DataContext;
using Flow.View.Project.Base;
using Flow.Lib.Helpers;
using Flow.Schema;
using Flow.Controls.Extension;
using System.ComponentModel;
using System.Windows.Markup;

namespace Flow.View.Project
{
  /// <summary>
  /// Usable directly in XAML because ProvideValue returns the converter itself, so no resource
  /// entry is needed; ConvertBack returns null, so it only serves one-way bindings.
  /// </summary>
  public class StringNullOrEmptyToVisibilityConverter : MarkupExtension, IValueConverter
  {
    public object Convert(
      object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Anything that is not a non-empty string collapses: for example an int 5 fails the "as
      // string" cast, gives null, and yields Collapsed.
      return (string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }






  /// <summary>
  /// Interaction logic for ProjectImageOptionsPanel.xaml
  /// </summary>
  public partial class ProjectImageOptionsPanel : ProjectPanelBase
  {
    /// <summary>
    /// Starts false; the edit-state handler sets it true only in the New and Editing states.
    /// </summary>
    protected static DependencyProperty ImageTypeEditingEnabledProperty = DependencyProperty.Register(
      "ImageTypeEditingEnabled", typeof(bool), typeof(ProjectImageOptionsPanel),
      new PropertyMetadata(false)
    );
    public bool ImageTypeEditingEnabled
    {
      get { return (bool)GetValue(ImageTypeEditingEnabledProperty); }
      set { SetValue(ImageTypeEditingEnabledProperty, value); }
    }


    /// <summary>
    /// Starts Collapsed; the edit-state handler shows it only for ConfirmDelete and hides it again
    /// on Viewing.
    /// </summary>
    protected static DependencyProperty ConfirmCancelPanelVisibilityProperty = DependencyProperty.Register(
      "ConfirmCancelPanelVisibility", typeof(Visibility), typeof(ProjectImageOptionsPanel),
      new PropertyMetadata(Visibility.Collapsed)
    );
    public Visibility ConfirmCancelPanelVisibility
    {
      get { return (Visibility)GetValue(ConfirmCancelPanelVisibilityProperty); }
      set { SetValue(ConfirmCancelPanelVisibilityProperty, value); }
    }






    /// <summary>
    /// Lets UpdateControlStates and UpdateFilenamePreviewText return early when handlers fire while
    /// InitializeComponent is still creating the named controls.
    /// </summary>
    private bool _isInitialized = false;

    // This is a workaround because .NET's ComboBox doesn't update the Text property for the
    // currently selected item, even though SelectedItem.Text has been changed.  The binding
    // would have been a lot simpler if this worked properly.
    System.ComponentModel.DependencyPropertyDescriptor dpd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ComboBox.TextProperty, typeof(ComboBox));
    private ImageType _currentImageType = null;

    /// <summary>
    /// Needed because PopulateFilenameFormatComboBoxes appends items without clearing, so a second
    /// UpdateDefaults call would duplicate every entry.
    /// </summary>
    bool comboboxesinitiated = false; // HACK to force the comboboxes to set up once.
    /// <summary>
    /// The flag is set only after InitializeComponent so that handlers raised during XAML loading
    /// do nothing. The combo Text changes are then watched through dpd, so selections made in code
    /// also reach cmbFilenameField_SelectionChanged.
    /// </summary>
    public ProjectImageOptionsPanel() : base()
    {
      this.InitializeComponent();
      _isInitialized = true;

      dpd.AddValueChanged(this.cmbFilenameField1, new EventHandler(cmbFilenameField_SelectionChanged));
      dpd.AddValueChanged(this.cmbFilenameField2, new EventHandler(cmbFilenameField_SelectionChanged));
      dpd.AddValueChanged(this.cmbFilenameField3, new EventHandler(cmbFilenameField_SelectionChanged));
    }



    /// <summary>
    /// Runs UpdateDefaults synchronously on the project's main dispatcher, so the controls are
    /// refilled on that thread whenever a new data context arrives.
    /// </summary>
    void ProjectPanelBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      CurrentFlowProject.MainDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
      {
        this.UpdateDefaults();
      }));
    }


    /// <summary>
    /// Sets the radio buttons before setting the field controls, so that UpdateControlStates at the
    /// end sees the final mode. The combo selections are made only on the first call, inside
    /// PopulateFilenameFormatComboBoxes. RefreshBindings reruns this whole method.
    /// </summary>
    public void UpdateDefaults()
    {
      this.txtNoFlagMax.Text = CurrentFlowProject.MaxImagesWithNoType.ToString();
      int _ImageFormatTypeID = CurrentFlowProject.ImageFormatTypeID;
      string _ImageFormatField1 = CurrentFlowProject.ImageFormatField1;
      string _ImageFormatField2 = CurrentFlowProject.ImageFormatField2;
      string _ImageFormatField3 = CurrentFlowProject.ImageFormatField3;
      // Rewrites these two tokens before they are matched against combo tags, for example
      // "~Subject.First Name" becomes "~Subject.FirstName"; null fields are skipped.
      if (_ImageFormatField1 != null)
        _ImageFormatField1 = _ImageFormatField1.Replace("~Subject.Last Name", "~Subject.LastName").Replace("~Subject.First Name", "~Subject.FirstName");
      if (_ImageFormatField2 != null)
        _ImageFormatField2 = _ImageFormatField2.Replace("~Subject.Last Name", "~Subject.LastName").Replace("~Subject.First Name", "~Subject.FirstName");
      if (_ImageFormatField3 != null)
        _ImageFormatField3 = _ImageFormatField3.Replace("~Subject.Last Name", "~Subject.LastName").Replace("~Subject.First Name", "~Subject.FirstName");

      if (!comboboxesinitiated)
      {
        this.PopulateFilenameFormatComboBoxes(this.cmbFilenameField1, _ImageFormatField1);
        this.PopulateFilenameFormatComboBoxes(this.cmbFilenameField2, _ImageFormatField2);
        this.PopulateFilenameFormatComboBoxes(this.cmbFilenameField3, _ImageFormatField3);
        comboboxesinitiated = true;
      }

      // Stores "- " as the default when no separator is set. The loop below trims the stored value
      // before comparing, so "- " matches an item tagged "-".
      if (CurrentFlowProject.ImageFormatSeparatorChar == null)
      {
        CurrentFlowProject.ImageFormatSeparatorChar = "- ";
      }
      // If no item's Tag equals the trimmed separator, the current selection is left unchanged.
      foreach (ComboBoxItem item in this.cmbFieldSeparator.Items)
      {
        if (item.Tag.ToString() == CurrentFlowProject.ImageFormatSeparatorChar.Trim())
        {
          this.cmbFieldSeparator.SelectedItem = item;
          break;
        }
      }

      // Any ID other than ORIGINAL, ORIGINAL_PURE or APPEND falls through to the Replaced radio
      // button.
      if (_ImageFormatTypeID == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL)
      {
        rdoFilenameOriginal.IsChecked = true;
      }
      else if (_ImageFormatTypeID == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL_PURE)
      {
        rdoFilenameOriginalPure.IsChecked = true;
      }
      else
      {
        if (_ImageFormatTypeID == ImageFileNameFormatter.IMAGE_FORMAT_TYPE_APPEND)
          rdoFilenamePrefixed.IsChecked = true;
        else
          rdoFilenameReplaced.IsChecked = true;

        // Token values ("~...") were already shown by the combo selection, so only literal custom
        // text is copied into the text boxes. A null field 1 leaves its text box as it was,
        // whereas null fields 2 and 3 also clear their checkbox and text.
        if (_ImageFormatField1 != null)
        {
          if (!_ImageFormatField1.StartsWith("~"))
            txtFilenameCustom1.Text = _ImageFormatField1;
        }
        if (_ImageFormatField2 != null)
        {
          chkFilenameField2.IsChecked = true;
          if (!_ImageFormatField2.StartsWith("~"))
            txtFilenameCustom2.Text = _ImageFormatField2;
        }
        else
        {
          chkFilenameField2.IsChecked = false;
          this.txtFilenameCustom2.Text = ""; 
        }
        if (_ImageFormatField3 != null)
        {
          chkFilenameField3.IsChecked = true;
          if (!_ImageFormatField3.StartsWith("~"))
            txtFilenameCustom3.Text = _ImageFormatField3;
        }
        else
        {
          chkFilenameField3.IsChecked = false;
          this.txtFilenameCustom3.Text = ""; 
        }
      }
      // Refreshes the enabled states and the preview before binding the edit strip to the master
      // image type list.
      this.UpdateControlStates();

      ImageTypeEditButtonStrip.SetSourceCollection<ImageType>(FlowMasterDataContext.ImageTypeList);
      this.UpdateLayout();
    }

    /// <summary>
    /// Adds four fixed items, then one item per project subject field tagged "~Subject." plus its
    /// description. It then selects the item whose Tag equals the stored field, for example
    /// "~FlowProjectDate" selects "Project Date". Custom text or null leaves nothing selected.
    /// </summary>
    private void PopulateFilenameFormatComboBoxes(ComboBox comboBox, string imageFormatField)
    {
      ComboBoxItem itemdef = new ComboBoxItem();
      itemdef.Content = "Custom";
      comboBox.Items.Add(itemdef);
      itemdef = new ComboBoxItem();
      itemdef.Content = "Photographer";
      itemdef.Tag = "~PhotographerName";
      comboBox.Items.Add(itemdef);
      itemdef = new ComboBoxItem();
      itemdef.Content = "Project Name";
      itemdef.Tag = "~FlowProjectName"; ;
      comboBox.Items.Add(itemdef);
      itemdef = new ComboBoxItem();
      itemdef.Content = "Project Date";
      itemdef.Tag = "~FlowProjectDate";
      comboBox.Items.Add(itemdef);
      foreach (ProjectSubjectField item in CurrentFlowProject.ProjectSubjectFieldList)
      {
        itemdef = new ComboBoxItem();
        itemdef.Content = item.ProjectSubjectFieldDesc;
        itemdef.Tag = "~Subject." + item.ProjectSubjectFieldDesc;
        comboBox.Items.Add(itemdef);
      }
      // The "Custom" item has no Tag, so the null check skips it and a custom literal value never
      // selects it here.
      if (imageFormatField != null && imageFormatField.StartsWith("~"))
      {
        foreach (ComboBoxItem item in comboBox.Items)
        {
          if (item.Tag != null && item.Tag.ToString() == imageFormatField)
          {
            comboBox.SelectedItem = item;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Checking a radio button only changes which controls are enabled; UpdateControlStates also
    /// refreshes the preview.
    /// </summary>
    private void rdoFilename_Checked(object sender, RoutedEventArgs e)
    {
      this.UpdateControlStates();
    }
    /// <summary>
    /// The separator affects no enable rule, so only the preview is rebuilt.
    /// </summary>
    private void cmbFieldSeparator_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.UpdateFilenamePreviewText();
    }

    private void chkFilenameField_Checked(object sender, RoutedEventArgs e)
    {
      this.UpdateControlStates();
    }

    /// <summary>
    /// Raised through dpd when the Text property changes, not on selection events. Choosing
    /// "Custom" moves focus to the matching text box by control name and selects its contents for
    /// overtyping.
    /// </summary>
    private void cmbFilenameField_SelectionChanged(object sender, EventArgs args)
    {
      this.UpdateControlStates();
      ComboBox comboBox = sender as ComboBox;
      if (comboBox != null)
      {
        if (comboBox.Text == "Custom")
        {
          switch (comboBox.Name)
          {
            case ("cmbFilenameField1"):
              {
                this.txtFilenameCustom1.Focus();
                this.txtFilenameCustom1.SelectAll();
                break;
              }
            case ("cmbFilenameField2"):
              {
                this.txtFilenameCustom2.Focus();
                this.txtFilenameCustom2.SelectAll();
                break;
              }
            case ("cmbFilenameField3"):
              {
                this.txtFilenameCustom3.Focus();
                this.txtFilenameCustom3.SelectAll();
                break;
              }

          }
        }
      }
    }

    private void txtFilenameCustom_TextChanged(object sender, TextChangedEventArgs e)
    {
      this.UpdateControlStates();
    }

    /// <summary>
    /// Every filename control is disabled in the Original and OriginalPure modes. Field 3 depends
    /// on field 2 being checked, and each custom text box is enabled only while its combo shows
    /// "Custom". Display text is compared, not tags.
    /// </summary>
    private void UpdateControlStates()
    {
      if (!_isInitialized) return;
      // Keeps the chain intact: field 3 can never stay checked once field 2 is unchecked.
      if (!chkFilenameField2.IsChecked.Value) chkFilenameField3.IsChecked = false;

      lblFieldSeparator.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value;
      cmbFieldSeparator.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value;
      this.cmbFilenameField1.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value;
      this.txtFilenameCustom1.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value && this.cmbFilenameField1.Text == "Custom";
      this.chkFilenameField2.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value;
      this.cmbFilenameField2.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value && this.chkFilenameField2.IsChecked.Value;
      this.txtFilenameCustom2.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value && this.chkFilenameField2.IsChecked.Value && this.cmbFilenameField2.Text == "Custom";
      this.chkFilenameField3.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value && this.chkFilenameField2.IsChecked.Value;
      this.cmbFilenameField3.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value && this.chkFilenameField3.IsChecked.Value;
      this.txtFilenameCustom3.IsEnabled = !rdoFilenameOriginal.IsChecked.Value && !rdoFilenameOriginalPure.IsChecked.Value && this.chkFilenameField3.IsChecked.Value && this.cmbFilenameField3.Text == "Custom";
      this.UpdateFilenamePreviewText();
    }

    /// <summary>
    /// Builds the sample name from right to left, starting from "0001.jpg". Every mode except
    /// Replaced prefixes "1234567890" and the separator, and every mode except the two Original
    /// modes prepends fields 3, 2 and 1. For example, Prefixed with "_" and only field 1 set to
    /// Photographer gives "Photographer_1234567890_0001.jpg".
    /// </summary>
    private void UpdateFilenamePreviewText()
    {
      if (!_isInitialized) return;
      string lblFilenamePreviewText = "0001.jpg";
      string fieldSeparator = "_";
      // The separator is chosen by item index here (0 "-", 1 "_", 2 none, otherwise "_"), while
      // saving uses the item's tag, so the item order in XAML must match these indexes.
      if (this.cmbFieldSeparator.SelectedIndex == 0)
        fieldSeparator = "-";
      if (this.cmbFieldSeparator.SelectedIndex == 1)
        fieldSeparator = "_";
      if (this.cmbFieldSeparator.SelectedIndex == 2)
        fieldSeparator = "";
      if (!rdoFilenameReplaced.IsChecked.Value) lblFilenamePreviewText = "1234567890" + fieldSeparator + lblFilenamePreviewText;
      if (!rdoFilenameOriginal.IsChecked.Value)
      {
        if (!rdoFilenameOriginalPure.IsChecked.Value)
        {
          string fieldName = "";
          if (chkFilenameField2.IsChecked.Value)
          {
            if (chkFilenameField3.IsChecked.Value)
            {
              fieldName = this.cmbFilenameField3.Text;
              lblFilenamePreviewText = SetFieldText(fieldName, this.txtFilenameCustom3.Text) + fieldSeparator + lblFilenamePreviewText;
            }
            fieldName = this.cmbFilenameField2.Text;
            lblFilenamePreviewText = SetFieldText(fieldName, this.txtFilenameCustom2.Text) + fieldSeparator + lblFilenamePreviewText;
          }
          fieldName = this.cmbFilenameField1.Text;
          lblFilenamePreviewText = SetFieldText(fieldName, this.txtFilenameCustom1.Text) + fieldSeparator + lblFilenamePreviewText;
        }
      }
      lblFilenamePreview.Text = lblFilenamePreviewText;

    }
    /// <summary>
    /// Returns the combo's display text, not its tag, for token fields, and the custom text (or ""
    /// when it is null) for "Custom".
    /// </summary>
    private string SetFieldText(string selection, string custom)
    {
      if (selection == "Custom")
        return custom == null ? "" : custom;
      else
        return selection;
    }

    /// <summary>
    /// The separator is saved for every mode. The format fields and the maximum untyped-image count
    /// are written only in the Prefixed and Replaced modes, so the Original modes keep their
    /// previously stored values.
    /// </summary>
    public void SetProjectFilenameFormatFields()
    {
      CurrentFlowProject.ImageFormatSeparatorChar = this.cmbFieldSeparator.GetTagString();
      if (rdoFilenameOriginal.IsChecked.Value)
      {
        CurrentFlowProject.ImageFormatTypeID = ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL;
      }
      else if (rdoFilenameOriginalPure.IsChecked.Value)
      {
        CurrentFlowProject.ImageFormatTypeID = ImageFileNameFormatter.IMAGE_FORMAT_TYPE_ORIGINAL_PURE;
      }
      else
      {
        if (rdoFilenamePrefixed.IsChecked.Value)
          CurrentFlowProject.ImageFormatTypeID = ImageFileNameFormatter.IMAGE_FORMAT_TYPE_APPEND;
        else
          CurrentFlowProject.ImageFormatTypeID = ImageFileNameFormatter.IMAGE_FORMAT_TYPE_REPLACE;

          // Custom fields store the literal text box value; other fields store the selected item's
          // GetTagString result, which is the "~" token the UpdateDefaults matching expects.
          CurrentFlowProject.ImageFormatField1 = cmbFilenameField1.Text == "Custom" ? txtFilenameCustom1.Text : cmbFilenameField1.GetTagString();

        // Hack for this one setting.
        int maxImagesWithNoType;
        // Text that does not parse, such as "abc" or an empty box, leaves the stored maximum
        // unchanged.
        if (Int32.TryParse(this.txtNoFlagMax.Text, out maxImagesWithNoType))
          CurrentFlowProject.MaxImagesWithNoType = maxImagesWithNoType;

        // Unchecking field 2 nulls only ImageFormatField2. Field 3 is written, or set to null,
        // only while field 2 is checked.
        if (this.chkFilenameField2.IsChecked.Value)
        {
          CurrentFlowProject.ImageFormatField2 = cmbFilenameField2.Text == "Custom" ? txtFilenameCustom2.Text : cmbFilenameField2.GetTagString();

          if (chkFilenameField3.IsChecked.Value)
          {
            CurrentFlowProject.ImageFormatField3 = cmbFilenameField3.Text == "Custom" ? txtFilenameCustom3.Text : cmbFilenameField3.GetTagString();
          }
          else
          {
            CurrentFlowProject.ImageFormatField3 = null;
          }

        }
        else
        {
          CurrentFlowProject.ImageFormatField2 = null;
        }
      }
    }


    /// <summary>
    /// Accepts an ImageType object carried under the UnicodeText format, wraps it for the current
    /// project and adds it to the project's list. The effect is Copy while Ctrl is held and Move
    /// otherwise. The event is marked handled whenever that format is present, even if the payload
    /// is not an ImageType.
    /// </summary>
    private void lstImageTypes_Drop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(DataFormats.UnicodeText, true))
      {
        ImageType it = e.Data.GetData(DataFormats.UnicodeText, true) as ImageType;
        if (it != null)
        {
          ProjectImageType pit = new ProjectImageType(CurrentFlowProject.FlowProjectID, it);
          CurrentFlowProject.ProjectImageTypeList.Add(pit);
          e.Effects = ((e.KeyStates & DragDropKeyStates.ControlKey) != 0) ? DragDropEffects.Copy : DragDropEffects.Move;
        }
        e.Handled = true;
      }
    }






    /// <summary>
    /// Makes the type picked in the common list the master list's current item, which the edit
    /// strip then acts on.
    /// </summary>
    private void lstCommonTypes_ImageTypeSelectionChanged(object sender, EventArgs<ImageType> e)
    {
      this.FlowMasterDataContext.ImageTypeList.CurrentItem = e.Data;
    }

    /// <summary>
    /// Viewing locks editing and hides the delete confirmation, New and Editing unlock it, and
    /// ConfirmDelete locks it and shows the confirmation. Confirm commits only an entry that was
    /// new. Cancel discards a new entry or reverts an edited one. Both Confirm and Cancel finish by
    /// returning the strip to Viewing.
    /// </summary>
    private void ImageTypeEditButtonStrip_EditStateChanged(object sender, Flow.Controls.View.RecordDisplay.EditStateChangedEventArgs e)
    {
      switch (e.NewEditState)
      {
        case Controls.View.RecordDisplay.EditState.Viewing:
          {
            ImageTypeEditingEnabled = false;
            ConfirmCancelPanelVisibility = Visibility.Collapsed;
            break;
          }
        case Controls.View.RecordDisplay.EditState.New:
          {
            ImageTypeEditingEnabled = true;
            FlowMasterDataContext.ImageTypeList.CreateNew();
            break;
          }
        case Controls.View.RecordDisplay.EditState.Editing:
          {
            ImageTypeEditingEnabled = true;
            break;
          }
        case Controls.View.RecordDisplay.EditState.ConfirmDelete:
          {
            ImageTypeEditingEnabled = false;
            ConfirmCancelPanelVisibility = Visibility.Visible;
            break;
          }
        case Controls.View.RecordDisplay.EditState.Confirm:
          {
            if (e.OldEditState == Controls.View.RecordDisplay.EditState.New)
            {
              FlowMasterDataContext.ImageTypeList.CommitNew();
            }
            ImageTypeEditButtonStrip.EditState = Controls.View.RecordDisplay.EditState.Viewing;
            break;
          }
        case Controls.View.RecordDisplay.EditState.Cancel:
          {
            if (e.OldEditState == Controls.View.RecordDisplay.EditState.New)
            {
              FlowMasterDataContext.ImageTypeList.CancelNew();
            }
            else
            {
              FlowMasterDataContext.ImageTypeList.RevertCurrent();
            }
            ImageTypeEditButtonStrip.EditState = Controls.View.RecordDisplay.EditState.Viewing;
            break;
          }
      }
    }

    /// <summary>
    /// Deletes the master list's current item, then returns the strip to Viewing, which hides the
    /// confirmation panel again.
    /// </summary>
    private void ConfirmDeleteButton_Click(object sender, RoutedEventArgs e)
    {
      FlowMasterDataContext.ImageTypeList.DeleteCurrent();
      ImageTypeEditButtonStrip.EditState = Controls.View.RecordDisplay.EditState.Viewing;
    }

    /// <summary>
    /// Leaves the list untouched and only returns to Viewing, which hides the confirmation panel.
    /// </summary>
    private void CancelDeleteButton_Click(object sender, RoutedEventArgs e)
    {
      ImageTypeEditButtonStrip.EditState = Controls.View.RecordDisplay.EditState.Viewing;
    }

    /// <summary>
    /// Removes the project image type from ProjectController's current project, not through this
    /// panel's CurrentFlowProject property.
    /// </summary>
    private void lstImageTypes_ProjectImageTypeRemove(object sender, EventArgs<ProjectImageType> e)
    {
      ProjectController.CurrentFlowProject.ProjectImageTypeList.Remove(e.Data);
    }

    /// <summary>
    /// Rereads every default from the project; the combo items are not rebuilt, because population
    /// runs only once.
    /// </summary>
    internal void RefreshBindings()
    {
      this.UpdateDefaults();
    }
  }
}
