/*
 * Displays a QR layout element as a WPF Image loaded from the model's rendered image file. When a
 * LayoutQR becomes the DataContext, zero width and height default to 100 and empty text gets
 * placeholder text. The handler then subscribes and loads the image, and later Text changes
 * trigger a reload. Loading reuses the decode-size rule of the image control, driven by the same
 * two app settings. A missing or empty file path clears Source.
 */
using Flow.Designer.Lib;
using Flow.Designer.Lib.Service;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using m = Flow.Designer.Model;
using NLog;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace Flow.Designer.View.Controls
{
    /// <summary>
    /// Unlike the image control, it reacts to only one model property and applies no crop,
    /// rotation, brightness or effects.
    /// </summary>
    public class LayoutQRControl : System.Windows.Controls.Image
    {
        private ILoadImageService LoadImageService { get; set; }
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public DockPanel BlurDockPanel { get; set; }
        public DockPanel DropShadowDockPanel { get; set; }
        public DockPanel BwDockPanel { get; set; }
        public DockPanel SepiaDockPanel { get; set; }
        public Border ImageBorder { get; set; }
        public LayoutRenderQuality Quality { get; set; }

        /// <summary>
        /// Default construction uses a new LoadImageService; the other constructor lets callers
        /// supply their own loader.
        /// </summary>
        public LayoutQRControl() : this(new LoadImageService()) { }

        public LayoutQRControl(ILoadImageService l)
            : base()
        {
            LoadImageService = l;
            DataContextChanged += this.FlowImage_DataContextChanged;
            // Applied once per instance, only when the shared app setting parses as true.
            if (ImgScalingHighQualityAlias)
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
                RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            }
        }
        private bool liEventTriggerRegistered;
        protected m.LayoutImage _lastImageSource;

        /// <summary>
        /// Defaults are written back into the model itself, which raises its own property
        /// notifications before this control subscribes.
        /// </summary>
        private void FlowImage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is m.LayoutQR)) return;

            var li = (m.LayoutQR)DataContext;

            // Zero size would make the decode height 0, hence the 100 x 100 default.
            if (li.Width == 0) { li.Width = 100; }
            if (li.Height == 0)
            {
                li.Height = 100;
            }

            if (string.IsNullOrEmpty(li.Text))
            {
                li.Text = "QR Code Value";
            }
            

            // Subscription happens after the defaults are set, so those writes do not trigger an
            // extra reload.
            li.PropertyChanged += li_PropertyChanged;
            liEventTriggerRegistered = true;
            UpdateImageSource();
            logger.Info("ImageSource Updated, about to notify property change events");

        }


        private int _controlHeightAtLoad;

        private void li_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var layout = (m.LayoutQR)DataContext;

            // Only Text reloads; size or DPI changes do not recompute the decode size until the
            // next DataContext change.
            if (e.PropertyName == "Text") UpdateImageSource();
        }

        /// <summary>
        /// Assigns the effect to the panel when enabled and clears it otherwise; the panel must not
        /// be null.
        /// </summary>
        private void UpdateBitmapEffect(bool enabled, Effect effect, DockPanel dp)
        {
            if (enabled)
            {
                dp.Effect = effect;
            }
            else
            {
                dp.Effect = null;
            }
        }

        private static bool? _imgScalingHighQualityAlias = null;
        /// <summary>
        /// Same lazy, parse-once caching as in the image control; false when the setting is absent
        /// or invalid.
        /// </summary>
        public static bool ImgScalingHighQualityAlias
        {
            get
            {
                if (_imgScalingHighQualityAlias == null)
                {
                    bool outBool;
                    if (bool.TryParse(ConfigurationManager.AppSettings["IMAGE_SCALING_HIGH_QUALITY_ALIAS"],
                        out outBool))
                    {
                        _imgScalingHighQualityAlias = outBool;
                    }
                }
                return _imgScalingHighQualityAlias != null && _imgScalingHighQualityAlias.Value;
            }
        }
        private static int? _maxHighQualityImageResize = null;
        /// <summary>
        /// Returns 0 when the setting is absent or invalid, which makes any positive height fall
        /// back to decode size 0 below.
        /// </summary>
        public static int MaxHighQualityImageResize
        {
            get
            {
                if (_maxHighQualityImageResize == null)
                {
                    int outVal;
                    if (int.TryParse(ConfigurationManager.AppSettings["MAX_HIGH_QUALITY_IMAGE_AUTO_RESIZE"],
                        out outVal))
                    {
                        _maxHighQualityImageResize = outVal;
                    }
                }
                return _maxHighQualityImageResize == null ? 0 : _maxHighQualityImageResize.Value;
            }
        }

        /// <summary>
        /// Requires a LayoutQR DataContext; the cast throws otherwise.
        /// </summary>
        private void UpdateImageSource()
        {
            var li = (m.LayoutQR)DataContext;
            
            var rimage = li.RenderImageFilename;
            

            logger.Info("LayoutImageControl.UpdateImageSource, rimage: {0}", rimage);
            var c = new Canvas();
            // The canvas is new and empty, so a missing or empty file path always clears Source
            // and returns.
            if (c.Children.Count < 1)
            {
                if (string.IsNullOrEmpty(rimage) || !File.Exists(rimage))
                {
                    logger.Warn("LayoutImageControl.UpdateImageSource file does not exist");
                    Source = null;
                    return;
                }
            }

            var maxHighQualityResize = LayoutQRControl.MaxHighQualityImageResize;
            // Example: height 100 at 300 DPI gives 312.5 pixels, kept only when the configured
            // limit is at least that.
            var desired300DpiOrAnyRenderDpiHeight = li.Height * li.Dpi / 96d;
            var desiredResizeHeight = desired300DpiOrAnyRenderDpiHeight;
            if (desiredResizeHeight > maxHighQualityResize)
            {
                //don't resize.
                desiredResizeHeight = 0;
            }

            var maxDpi = desiredResizeHeight > 600d ? 600d : desiredResizeHeight;
            var preventHQImageRendering = Quality == LayoutRenderQuality.Fast;
            // Normal quality caps at 600 and Fast does not; 312.5 rounds up to 313 either way.
            var pixeldecodeWithMax = (int)Math.Ceiling(preventHQImageRendering ? desiredResizeHeight : maxDpi);

            BitmapSource source;
            if (rimage != "")
            {
                source = LoadImageService.LoadImage(rimage, pixeldecodeWithMax);
            }
            else
            {
                var rTargetBitmap = c.ToRenderTargetBitmap(96, 300);
                source = rTargetBitmap;
                c.Children.Clear();
            }

          

            // No crop or rotation; the loaded bitmap is shown as is, followed by the same forced
            // collection as the image control.
            Source = source;
            logger.Info("about to run GC");
            GC.Collect();
            logger.Info("about to Wait for GC Finalizers");
            GC.WaitForPendingFinalizers();
            logger.Info("GC complete");
        }
    }
}
