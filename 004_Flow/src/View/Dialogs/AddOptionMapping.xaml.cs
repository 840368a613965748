/*
 * Shows a dialog that adds one option mapping, built from the name, subject-field and package-map
 * text boxes, to the application preferences. On OK the list is created if needed, the entry is
 * appended, preferences are saved and the list is refreshed. Cancel only logs and closes.
 */
using System.Windows;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using Flow.Lib.Preferences;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for AddOptionMapping.xaml
    /// </summary>
    public partial class AddOptionMapping
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        FlowMasterDataContext FlowMasterDataContext { get; set; }

        public AddOptionMapping(FlowMasterDataContext fmdc)
        {
            this.FlowMasterDataContext = fmdc;
            this.InitializeComponent();
            this.txtOptionName.Focus();
        }

        private void buttonOkay_Click(object sender, RoutedEventArgs e)
        {
            // An empty name ignores the click and leaves the dialog open; a duplicate name is not
            // checked and is appended again.
            if(txtOptionName.Text.Length < 1) { return; }
            if(FlowMasterDataContext.PreferenceManager.Application.OptionMappingList == null)
            {
                FlowMasterDataContext.PreferenceManager.Application.OptionMappingList = new System.Collections.Generic.List<OptionMapping>();
            }
            FlowMasterDataContext.PreferenceManager.Application.OptionMappingList.Add(new OptionMapping(txtOptionName.Text, txtSubjectField.Text, txtPackageMap.Text));
            // Saving comes before the refresh, so the refresh runs against preferences that
            // already hold the new entry.
            FlowMasterDataContext.SavePreferences();
            FlowMasterDataContext.PreferenceManager.Application.RefreshOptionMappingList();
            logger.Info("Clicked Save button on OptionMapping box");
            // Setting DialogResult to true closes the modal dialog and tells the caller that a
            // mapping was added.
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on OptionMapping box");
            this.DialogResult = false;
        }

    }
}
