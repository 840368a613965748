/*
 * Lets the user choose an external image editor program and the overlays and backgrounds folders
 * for editing preferences. Each picker puts the chosen path into its text box and into the
 * in-memory preference manager, which is reached through
 * FlowController.ProjectController.FlowMasterDataContext. Nothing is stored until Save calls
 * SavePreferences. The two folder pickers start at LastBrowsedFolder and update it. Refresh
 * rebuilds the green screen background list, for example after the backgrounds folder changes.
 */
using Flow.Controller;
using Flow.Controller.Preferences;
using Flow.View.Project.ProjectTemplate.Base;
using NLog;
using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Controls;

namespace Flow.View.Preferences
{
    public partial class EditPreferencesPanel : ProjectTemplatePanelBase
    {
        /// <summary>
        /// Static, so all instances share one logger; the picker handlers only log exceptions, so a
        /// failing dialog or preference access does not escape to the UI.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region Public Properties

        public PreferencesController PreferencesController { get; set; }

        /// <summary>
        /// The host must assign this before any button is clicked, since every handler reaches the
        /// preference manager through it.
        /// </summary>
        public FlowController FlowController { get; set; }

        #endregion

        #region Constructors
        public EditPreferencesPanel()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Passes the current editor path as the dialog's starting location; a cancelled dialog
        /// returns null, leaving both the text box and the preference unchanged.
        /// </summary>
        private void btnSelectFolder_Click(object sender, EventArgs e)
        {
            try
            {
                var path = SelectExeFile(txtExternalEditor.Text);

                //verify selection is valid
                if (path != null)
                {
                    txtExternalEditor.Text = path;
                    // Changes only the in-memory preference; it is written out when Save is
                    // clicked.
                    FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Edit.ExternalEditorPath = path;
                }

            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred.", ex);
            }
        }

        private void btnSelectOverlaysFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog opens at the last folder browsed to from either folder picker.
                string path = DialogUtility.SelectFolder(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Overlays Directory");

                // Null or empty means no folder was chosen; returning here keeps the previous
                // directory and LastBrowsedFolder intact.
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Edit.OverlaysDirectory = path;
                txtOverlaysDir.Text = path;
                 // Recording the choice makes the next overlays or backgrounds picker open at this
                 // folder.
                 FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = path;

            }

            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred.", ex);
            }
        }

        private void btnSelectBackgroundsFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // Same flow as the overlays picker, but the result goes into BackgroundsDirectory.
                string path = DialogUtility.SelectFolder(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Backgrounds Directory");

                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Edit.BackgroundsDirectory = path;
                txtBackgroundsFolder.Text = path;
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = path;

            }

            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred.", ex);
            }
        }

        /// <summary>
        /// Uses the Windows Forms dialog from WPF; its filter offers executables first and all
        /// files second. Returns null unless the user confirms with OK, which callers treat as a
        /// cancel.
        /// </summary>
        private string SelectExeFile(string initialDirectory)
        {
            //display a dialog showing the current path
            var fileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = @"exe files (*.exe)|*.exe|All files (*.*)|*.*",
                InitialDirectory = initialDirectory,
                Title = "Select an Image Editing Application"
            };

            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return null;
            
            return fileDialog.FileName;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {

            // Writes out every preference change the pickers made in memory.
            FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
        }

        /// <summary>
        /// This reloads through the current project's data context when a project is open, unlike
        /// the pickers, which use the master context directly.
        /// </summary>
        private void btnRefreshBgs_Click(object sender, RoutedEventArgs e)
        {
            // just re-init the backgrounds
            if (FlowController.ProjectController.CurrentFlowProject != null)
                FlowController.ProjectController.CurrentFlowProject.FlowMasterDataContext.initGreenScreenBackgroundList();
            else
                FlowController.ProjectController.FlowMasterDataContext.initGreenScreenBackgroundList();
        }

        #endregion
    }
}
