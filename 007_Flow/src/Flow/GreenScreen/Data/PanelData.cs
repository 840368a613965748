using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using Flow.GreenScreen.Managers.Panels;

namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// What the green-screen panel and its managers share: the images to edit and the selected one,
    /// the keying settings being edited, the background behind the preview, the current tool, and
    /// the host's callbacks that read and save an image's settings. Managers follow it through
    /// PropertyChanged.
    /// </summary>
    public class PanelData : INotifyPropertyChanged
    {
        public PanelData()
        {
            Images = new ObservableCollection<string>();
            _selectedIndex = -1;
            _configuration = new SelectionConfiguration();
            AllowAdvancedTools = true;
        }

        public VariantType Variant { get; set; }
        public bool AllowClose { get; set; }

        /// <summary>
        /// Shows the background-strength slider of the colour picker panel.
        /// </summary>
        public bool AllowAdvancedTools { get; set; }

        /// <summary>
        /// Saves (image path, settings XML, which images); an empty XML removes the settings.
        /// </summary>
        public Action<string, string, SaveGsSettingsTo> SetConfigurationXml { get; set; }

        /// <summary>
        /// The settings XML stored for an image; empty when it has none.
        /// </summary>
        public Func<string, string> GetConfigurationXml { get; set; }

        /// <summary>
        /// The image as it is to be keyed (turned to its orientation); the caller owns the bitmap.
        /// </summary>
        public Func<string, Bitmap> GetAdjustmentBitmap { get; set; }

        /// <summary>
        /// Settings for an image that has none of its own.
        /// </summary>
        public string DefaultConfigurationXml { get; set; }

        public ObservableCollection<string> Images { get; private set; }

        /// <summary>
        /// Replaces the images; nothing is selected afterwards.
        /// </summary>
        public void SetImageFiles(string[] files)
        {
            Images.Clear();
            foreach (string file in files)
                Images.Add(file);
            SelectedIndex = -1;
            SelectedImage = null;
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; OnPropertyChanged("SelectedIndex"); }
        }
        int _selectedIndex;

        /// <summary>
        /// Raises PropertyChanged on every set, so selecting the same file again reloads it.
        /// </summary>
        public string SelectedImage
        {
            get { return _selectedImage; }
            set { _selectedImage = value; OnPropertyChanged("SelectedImage"); }
        }
        string _selectedImage;

        /// <summary>
        /// The settings of the selected image. Setting a new object raises "Configuration"; changes
        /// made inside it are announced with NotifyConfigurationEdited.
        /// </summary>
        public SelectionConfiguration Configuration
        {
            get { return _configuration; }
            set { _configuration = value; OnPropertyChanged("Configuration"); }
        }
        SelectionConfiguration _configuration;

        public void NotifyConfigurationEdited()
        {
            OnPropertyChanged("ConfigurationEdited");
        }

        public string BackgroundPath
        {
            get { return _backgroundPath; }
            set
            {
                if (_backgroundPath != value)
                {
                    _backgroundPath = value;
                    OnPropertyChanged("BackgroundPath");
                }
            }
        }
        string _backgroundPath;

        public ToolType CurrentTool
        {
            get { return _currentTool; }
            set
            {
                if (_currentTool != value)
                {
                    _currentTool = value;
                    OnPropertyChanged("CurrentTool");
                }
            }
        }
        ToolType _currentTool;

        /// <summary>
        /// The selected image at preview size, as the preview keys it; null when none is selected.
        /// </summary>
        public Bitmap WorkingBitmap
        {
            get { return _workingBitmap; }
            set { _workingBitmap = value; OnPropertyChanged("WorkingBitmap"); }
        }
        Bitmap _workingBitmap;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
