using System;
using System.Windows.Controls;
using Flow.GreenScreen.Data;

namespace Flow.GreenScreen.Managers.Data
{
    /// <summary>
    /// Selects the image to edit and loads its settings.
    /// </summary>
    public class DataManager : GenericManager
    {
        RenteLin.ImageThumbnailer.PlImageList _imageList;
        Image _imageRendered;

        public DataManager(RenteLin.ImageThumbnailer.PlImageList imageList, Image imageRendered, PanelData data)
            : base(data)
        {
            _imageList = imageList;
            _imageRendered = imageRendered;
        }

        /// <summary>
        /// The image's stored settings, or the default settings when it has none, become the
        /// settings being edited; then the image is selected, which loads and renders it. An index
        /// outside the images selects nothing.
        /// </summary>
        public void UpdateSelectedImage(int index)
        {
            if (index < 0 || index >= _data.Images.Count)
            {
                _data.SelectedIndex = -1;
                _data.SelectedImage = null;
                return;
            }

            string image = _data.Images[index];
            string xml = _data.GetConfigurationXml != null ? _data.GetConfigurationXml(image) : null;
            if (string.IsNullOrEmpty(xml))
                xml = _data.DefaultConfigurationXml;
            SelectionConfiguration configuration;
            try
            {
                configuration = SelectionConfiguration.FromXmlStr(xml);
            }
            catch (InvalidOperationException ex)
            {
                ErrorManager.Instance.LogError(ex, "The green screen settings of " + image + " could not be read; the default settings are shown");
                configuration = new SelectionConfiguration();
            }

            _data.SelectedIndex = index;
            _data.Configuration = configuration;
            _data.SelectedImage = image;
            if (_imageList != null)
                _imageList.SelectedIndex = index;
        }
    }
}
