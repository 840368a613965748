using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Renderer;
using Flow.GreenScreen.Util;

namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// Lays out the image display: every layer is sized to the working image in pixels, the
    /// background is fitted behind it the way the renderer fits it, and the display is turned,
    /// scaled and moved inside its clip (fit, zoom, pan, quarter turns). Tools take positions
    /// relative to the layers, so they get image pixels whatever the view.
    /// </summary>
    public class ImageDisplayManager : GenericManager
    {
        System.Windows.Controls.Image _imageBackground;
        System.Windows.Controls.Image _imageRendered;
        Canvas _canvasImageDisplay;
        Canvas _canvasImageDisplayClip;
        RotateTransform _rotate = new RotateTransform();
        ScaleTransform _scale = new ScaleTransform();
        TranslateTransform _translate = new TranslateTransform();
        int _rotation;
        double _zoom = 1;
        // where the centre of the image lies in the clip
        Point _centre;

        public ImageDisplayManager(PanelData data, System.Windows.Controls.Image imageBackground, System.Windows.Controls.Image imageRendered,
            Canvas canvasImageDisplay, Canvas canvasImageDisplayClip)
            : base(data)
        {
            _imageBackground = imageBackground;
            _imageRendered = imageRendered;
            _canvasImageDisplay = canvasImageDisplay;
            _canvasImageDisplayClip = canvasImageDisplayClip;

            TransformGroup transform = new TransformGroup();
            transform.Children.Add(_rotate);
            transform.Children.Add(_scale);
            transform.Children.Add(_translate);
            _canvasImageDisplay.RenderTransform = transform;

            _canvasImageDisplayClip.SizeChanged += (s, e) => Fit();
            _data.PropertyChanged += data_PropertyChanged;
        }

        /// <summary>
        /// The untransformed area the display lies in; positions for panning are taken against it.
        /// </summary>
        public IInputElement ClipElement
        {
            get { return _canvasImageDisplayClip; }
        }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WorkingBitmap")
            {
                System.Drawing.Bitmap working = _data.WorkingBitmap;
                if (working != null)
                {
                    _canvasImageDisplay.Width = working.Width;
                    _canvasImageDisplay.Height = working.Height;
                    foreach (UIElement child in _canvasImageDisplay.Children)
                    {
                        System.Windows.Controls.Image image = child as System.Windows.Controls.Image;
                        if (image != null)
                        {
                            image.Width = working.Width;
                            image.Height = working.Height;
                            image.Stretch = Stretch.Fill;
                        }
                    }
                }
                UpdateBackground();
                Fit();
            }
            else if (e.PropertyName == "BackgroundPath")
            {
                UpdateBackground();
            }
        }

        void UpdateBackground()
        {
            System.Drawing.Bitmap working = _data.WorkingBitmap;
            string path = _data.BackgroundPath;
            if (working == null || string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                _imageBackground.Source = null;
                return;
            }
            try
            {
                using (System.Drawing.Bitmap background = new System.Drawing.Bitmap(path))
                using (System.Drawing.Bitmap fitted = IsolatedGreenScreenRenderer.FitBackground(background, working.Width, working.Height))
                {
                    _imageBackground.Source = BitmapInterop.ToBitmapImage(fitted);
                }
            }
            catch (Exception ex)
            {
                _imageBackground.Source = null;
                ErrorManager.Instance.LogError(ex, "Could not load the background " + path);
            }
        }

        /// <summary>
        /// Shows the whole image, as large as the clip allows, in the middle.
        /// </summary>
        public void Fit()
        {
            double width = _canvasImageDisplay.Width, height = _canvasImageDisplay.Height;
            double clipWidth = _canvasImageDisplayClip.ActualWidth, clipHeight = _canvasImageDisplayClip.ActualHeight;
            if (double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0 || clipWidth <= 0 || clipHeight <= 0)
                return;
            if (_rotation % 180 != 0)
            {
                double w = width;
                width = height;
                height = w;
            }
            _zoom = Math.Min(clipWidth / width, clipHeight / height);
            _centre = new Point(clipWidth / 2, clipHeight / 2);
            Apply();
        }

        /// <summary>
        /// Scales the view by factor, keeping the point under at (in clip coordinates) in place.
        /// </summary>
        public void ZoomAt(Point at, double factor)
        {
            _centre = at + (_centre - at) * factor;
            _zoom *= factor;
            Apply();
        }

        public void PanBy(Vector delta)
        {
            _centre += delta;
            Apply();
        }

        /// <summary>
        /// Turns the view by a multiple of 90 degrees and fits it again.
        /// </summary>
        public void Rotate(int degrees)
        {
            _rotation = ((_rotation + degrees) % 360 + 360) % 360;
            Fit();
        }

        void Apply()
        {
            double cx = _canvasImageDisplay.Width / 2, cy = _canvasImageDisplay.Height / 2;
            // no image has been laid out yet
            if (double.IsNaN(cx) || double.IsNaN(cy))
                return;
            _rotate.Angle = _rotation;
            _rotate.CenterX = cx;
            _rotate.CenterY = cy;
            _scale.ScaleX = _zoom;
            _scale.ScaleY = _zoom;
            _translate.X = _centre.X - _zoom * cx;
            _translate.Y = _centre.Y - _zoom * cy;
        }
    }
}
