/*
 * Keeps the preview in step with the shared panel data. Selecting an image loads it at preview
 * size, publishes it as WorkingBitmap and disposes the previous bitmap. A new or edited
 * configuration keys the working bitmap again. Loading goes through the image-file virtualization
 * manager with LoadAdjustedImage as the loader. Load and keying errors are logged instead of
 * thrown, so the preview is left empty or as it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Util;

namespace Flow.GreenScreen.Managers.Data
{
    /// <summary>
    /// Keeps the preview up to date: loads the selected image at preview size (through the host's
    /// GetAdjustmentBitmap when given, and ManagerTracker.ImageFileVirtualizationManager) and keys
    /// it again whenever the settings change.
    /// </summary>
    public class RenderManager : GenericManager
    {
        Canvas _canvasImageDisplay;
        System.Windows.Controls.Image _imageWorking;
        System.Windows.Controls.Image _imageRendered;
        System.Windows.Controls.Image _imageBackground;
        System.Windows.Controls.Image _imageForeground;

        public RenderManager(Canvas canvasImageDisplay, System.Windows.Controls.Image imageWorking, System.Windows.Controls.Image imageRendered,
            System.Windows.Controls.Image imageBackground, System.Windows.Controls.Image imageForeground, PanelData data)
            : base(data)
        {
            _canvasImageDisplay = canvasImageDisplay;
            _imageWorking = imageWorking;
            _imageRendered = imageRendered;
            _imageBackground = imageBackground;
            _imageForeground = imageForeground;
            // The unkeyed image lies under the preview for the zoom loupe; it is not shown.
            _imageForeground.Visibility = Visibility.Hidden;
            _data.PropertyChanged += data_PropertyChanged;
        }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // SelectedImage is raised on every set, even for the same file, so selecting it
                // again reloads it from the loader.
                case "SelectedImage":
                    LoadSelectedImage();
                    break;
                case "Configuration":
                case "ConfigurationEdited":
                    Render();
                    break;
            }
        }

        void LoadSelectedImage()
        {
            // The old bitmap is disposed only after WorkingBitmap points to the new one, so
            // listeners of WorkingBitmap are handed the new bitmap or null, not a disposed one.
            Bitmap previous = _data.WorkingBitmap;
            Bitmap working = null;
            if (_data.SelectedImage != null)
            {
                try
                {
                    working = ManagerTracker.ImageFileVirtualizationManager.LoadImage(_data.SelectedImage, LoadAdjustedImage);
                }
                catch (Exception ex)
                {
                    ErrorManager.Instance.LogError(ex, "Could not load " + _data.SelectedImage);
                }
            }

            _data.WorkingBitmap = working;
            if (previous != null)
                previous.Dispose();
            // No selection or a failed load clears both layers, so no earlier image stays visible.
            if (working == null)
            {
                _imageForeground.Source = null;
                _imageRendered.Source = null;
                return;
            }
            _imageForeground.Source = BitmapInterop.ToBitmapImage(working);
            Render();
        }

        /// <summary>
        /// The host's bitmap is used as returned; ownership passes to WorkingBitmap, which disposes
        /// it on the next load.
        /// </summary>
        Bitmap LoadAdjustedImage(string path)
        {
            if (_data.GetAdjustmentBitmap != null)
                return _data.GetAdjustmentBitmap(path);
            // Copied, so the file is not kept open.
            using (Bitmap file = new Bitmap(path))
            {
                return new Bitmap(file);
            }
        }

        /// <summary>
        /// Keys the working image with the current settings and shows the drop-out over the
        /// background.
        /// </summary>
        public void Render()
        {
            // Configuration changes that arrive before any image has loaded do nothing.
            if (_data.WorkingBitmap == null)
                return;
            try
            {
                using (Bitmap dropout = GreenScreenAlgorithm.CreateDropoutImage(_data.WorkingBitmap, _data.Configuration, null))
                {
                    _imageRendered.Source = BitmapInterop.ToBitmapImage(dropout);
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.LogError(ex, "Green screen preview");
            }
        }
    }
}
