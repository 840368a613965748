/*
 * Keeps the status text under the image, and the recordset panel's text when that panel exists, in
 * step with the selected image, and moves the selection back or forward from the recordset
 * buttons. The constructor wires the buttons, subscribes to PanelData's property changes and
 * writes the status once, so the text is right before the first change arrives.
 */
using System.ComponentModel;
using System.IO;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;

namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// The status line under the image (which image of how many) and, in the Visible variant, the
    /// recordset panel with its previous/next buttons.
    /// </summary>
    public class MainDisplayManager : GenericManager
    {
        GreenScreenPanel _greenScreenPanel;

        public MainDisplayManager(GreenScreenPanel greenScreenPanel, PanelData data)
            : base(data)
        {
            _greenScreenPanel = greenScreenPanel;
            RecordsetInfoPanel info = greenScreenPanel.recordsetInfoPanel;
            if (info != null)
            {
                // SelectedIndex ± 1 is passed without a range check here; at the first image
                // Previous asks for index -1.
                info.buttonPrevious.Click += (s, e) => ManagerTracker.DataManager.UpdateSelectedImage(_data.SelectedIndex - 1);
                info.buttonNext.Click += (s, e) => ManagerTracker.DataManager.UpdateSelectedImage(_data.SelectedIndex + 1);
            }
            _data.PropertyChanged += data_PropertyChanged;
            ShowStatus();
        }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a SelectedImage change redraws, so a change to Images alone does not update the
            // count shown.
            if (e.PropertyName == "SelectedImage")
                ShowStatus();
        }

        void ShowStatus()
        {
            string status;
            // With 5 images, SelectedIndex 0 and a selected image at some folder's a.jpg, the
            // status reads "a.jpg (1 of 5)"; the index is zero-based, hence the + 1.
            if (_data.SelectedImage != null)
                status = Path.GetFileName(_data.SelectedImage) + " (" + (_data.SelectedIndex + 1) + " of " + _data.Images.Count + ")";
            else
                status = _data.Images.Count == 0 ? "No images" : _data.Images.Count + " images";
            _greenScreenPanel.imageStatus.Text = status;
            if (_greenScreenPanel.recordsetInfoPanel != null)
                _greenScreenPanel.recordsetInfoPanel.textBlockInfo.Text = status;
        }
    }
}
