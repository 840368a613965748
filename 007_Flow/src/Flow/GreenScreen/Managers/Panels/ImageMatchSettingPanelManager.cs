using System.Windows;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;
using RenteLin.CommonWpfControls.Util;

namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// Puts the image match settings panel on the right of the green-screen panel; Save hands the
    /// settings of the selected image to the host.
    /// </summary>
    public class ImageMatchSettingPanelManager : GenericManager, ISettingsPanelManager
    {
        Window _window;

        public ImageMatchSettingPanelManager(GreenScreenPanel greenScreenPanel, Window mainWindow, PanelData data)
            : base(data)
        {
            _window = mainWindow;
            ImageMatchSettingPanel panel = (ImageMatchSettingPanel)PanelTracker.ISettingPanel;
            greenScreenPanel.gridRightPanel.Children.Clear();
            greenScreenPanel.gridRightPanel.Children.Add(panel);
            panel.buttonSave.Click += (s, e) => Save();
        }

        /// <summary>
        /// A window that may be closed (AllowClose) closes after saving.
        /// </summary>
        void Save()
        {
            if (_data.SelectedImage == null || _data.SetConfigurationXml == null)
                return;
            _data.SetConfigurationXml(_data.SelectedImage, _data.Configuration.ToXmlStr(), SaveGsSettingsTo.XThisImage);
            if (_data.AllowClose && _window != null)
                _window.Close();
        }
    }
}
