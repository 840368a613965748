using System.Collections.Generic;
using System.IO;
using System.Windows;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;
using RenteLin.CommonWpfControls.Util;

namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// Puts the DRAROTIX settings panel on the right of the green-screen panel: the background list
    /// (the chosen one is shown behind the preview and saved with the settings), and saving the
    /// settings, the default settings or no settings to the images the user picks.
    /// </summary>
    public class DRAROTIXSettingsPanelManager : GenericManager, ISettingsPanelManager
    {
        DRAROTIXSettingsPanel _panel;
        Window _window;

        public DRAROTIXSettingsPanelManager(GreenScreenPanel greenScreenPanel, Window mainWindow, PanelData data, string defaultXmlSettings)
            : base(data)
        {
            _window = mainWindow;
            _data.DefaultConfigurationXml = defaultXmlSettings;
            _panel = (DRAROTIXSettingsPanel)PanelTracker.ISettingPanel;
            greenScreenPanel.gridRightPanel.Children.Clear();
            greenScreenPanel.gridRightPanel.Children.Add(_panel);

            _panel.listBoxBackgrounds.SelectionChanged += (s, e) =>
            {
                FileInfo background = _panel.listBoxBackgrounds.SelectedItem as FileInfo;
                _data.BackgroundPath = background == null ? null : background.FullName;
            };
            DRAROTIXPanelData drarotixData = data as DRAROTIXPanelData;
            if (drarotixData != null)
            {
                drarotixData.LoadBackgrounds();
                _panel.listBoxBackgrounds.ItemsSource = drarotixData.Backgrounds;
                if (drarotixData.Backgrounds.Count > 0)
                    _panel.listBoxBackgrounds.SelectedIndex = 0;
            }

            _panel.comboBoxSaveTo.DisplayMemberPath = "Value";
            _panel.comboBoxSaveTo.SelectedValuePath = "Key";
            _panel.comboBoxSaveTo.ItemsSource = new List<KeyValuePair<SaveGsSettingsTo, string>>
            {
                new KeyValuePair<SaveGsSettingsTo, string>(SaveGsSettingsTo.XThisImage, "This image"),
                new KeyValuePair<SaveGsSettingsTo, string>(SaveGsSettingsTo.XAllImagesInThisSubject, "All images of this subject"),
                new KeyValuePair<SaveGsSettingsTo, string>(SaveGsSettingsTo.XAllImagesAndAllSubjects, "All images of all subjects"),
                new KeyValuePair<SaveGsSettingsTo, string>(SaveGsSettingsTo.XCurrentView, "All images in the current view")
            };
            _panel.comboBoxSaveTo.SelectedIndex = 0;

            _panel.buttonSave.Click += (s, e) => Save(_data.Configuration.ToXmlStr());
            _panel.buttonReset.Click += (s, e) => _data.Configuration = SelectionConfiguration.FromXmlStr(_data.DefaultConfigurationXml);
            // Saving empty settings takes the green screen off the images.
            _panel.buttonClear.Click += (s, e) => Save("");
        }

        /// <summary>
        /// The background chosen in the list; null when there is none.
        /// </summary>
        public string BackgroundPath
        {
            get { return _data.BackgroundPath; }
        }

        void Save(string xml)
        {
            if (_data.SelectedImage == null || _data.SetConfigurationXml == null)
                return;
            _data.SetConfigurationXml(_data.SelectedImage, xml, (SaveGsSettingsTo)_panel.comboBoxSaveTo.SelectedValue);
            if (_data.AllowClose && _window != null)
                _window.Close();
        }
    }
}
