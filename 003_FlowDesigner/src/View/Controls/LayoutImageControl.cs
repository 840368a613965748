/*
 * Displays a layout image model as a WPF Image, reloading and re-processing the picture whenever
 * the bound model changes. A DataContext change detaches the old LayoutImage, subscribes to the
 * new one, loads its picture and then replays the effect and brightness notifications. Property
 * change events then route to UpdateImageSource, to UpdateBitmapEffect on the four effect panels,
 * or to UpdateBrightness. UpdateImageSource picks a file or a composed canvas, computes a decode
 * size from the model height, DPI, crop and two cached app settings, then rotates and crops the
 * result. GDI+ helpers convert between WPF and System.Drawing bitmaps for the brightness pass.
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
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace Flow.Designer.View.Controls
{
    public class LayoutImageControl : System.Windows.Controls.Image
    {
        /// <summary>
        /// Injected loader used only when a file path is rendered; it receives the path and the
        /// computed decode size.
        /// </summary>
        private ILoadImageService LoadImageService { get; set; }

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Target panels for the four effects; each must be assigned before a LayoutImage becomes
        /// the DataContext, because the replayed notifications write to their Effect property
        /// directly.
        /// </summary>
        public DockPanel BlurDockPanel { get; set; }
        public DockPanel DropShadowDockPanel { get; set; }
        public DockPanel BwDockPanel { get; set; }
        public DockPanel SepiaDockPanel { get; set; }
        public Border ImageBorder { get; set; }
        /// <summary>
        /// Fast makes UpdateImageSource pass the uncapped decode height instead of the value capped
        /// at 600.
        /// </summary>
        public LayoutRenderQuality Quality { get; set; }

        public LayoutImageControl() : this(new LoadImageService()) { }

        /// <summary>
        /// Scaling and edge options are applied once, per instance, only when the app setting
        /// parses as true.
        /// </summary>
        public LayoutImageControl(ILoadImageService l)
            : base()
        {
            LoadImageService = l;
            DataContextChanged += this.FlowImage_DataContextChanged;
            if (ImgScalingHighQualityAlias)
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
                RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
                
            }
        }
        private bool liEventTriggerRegistered;
        protected m.LayoutImage _lastImageSource;
        
        /// <summary>
        /// Runs on every DataContext change; it unsubscribes the previous LayoutImage first so a
        /// reused control does not react to a model it no longer shows.
        /// </summary>
        private void FlowImage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldLi = e.OldValue as m.LayoutImage;
            if (oldLi != null) oldLi.PropertyChanged -= li_PropertyChanged;

            // A non-LayoutImage context leaves Source and effects as they were.
            if (!(DataContext is m.LayoutImage)) return;

            var li = (m.LayoutImage)DataContext;



            li.PropertyChanged += li_PropertyChanged;
            liEventTriggerRegistered = true;
            UpdateImageSource();
            logger.Info("ImageSource Updated, about to notify property change events");


            //sometimes these Effects get missed, re-notifying the layout effects
            li_PropertyChanged(this, new PropertyChangedEventArgs("DropShadowEnabled"));
            li_PropertyChanged(this, new PropertyChangedEventArgs("BlurEnabled"));
            li_PropertyChanged(this, new PropertyChangedEventArgs("IsSepia"));
            li_PropertyChanged(this, new PropertyChangedEventArgs("IsBW"));

            // Brightness is replayed only for subject images; other models keep the freshly
            // loaded, unadjusted picture.
            if (li.SubjectImage != null)
            {
                li_PropertyChanged(this, new PropertyChangedEventArgs("Brightness"));
            }
        }


        private int _controlHeightAtLoad;

        /// <summary>
        /// Ignores the sender and reads the current DataContext, so the replayed calls from the
        /// DataContext handler behave like real model events.
        /// </summary>
        private void li_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var layout = (m.LayoutImage)DataContext;
            
            // Reloading replaces Source and unalteredImageSource; a brightness value already set
            // is not re-applied here.
            if (e.PropertyName == "RenderImageFilename") UpdateImageSource();

            if (e.PropertyName == "BlurEnabled") UpdateBitmapEffect(layout.BlurEnabled, layout.Blur, BlurDockPanel);
            if (e.PropertyName == "DropShadowEnabled") UpdateBitmapEffect(layout.DropShadowEnabled, layout.DropShadow, DropShadowDockPanel);
            if (e.PropertyName == "IsSepia") UpdateBitmapEffect(layout.IsSepia, layout.Sepia, SepiaDockPanel);
            if (e.PropertyName == "IsBW") UpdateBitmapEffect(layout.IsBW, layout.GrayScale, BwDockPanel);

            
            if (e.PropertyName == "Brightness") UpdateBrightness();

        }

        /// <summary>
        /// Set only when the displayed source is a BitmapImage; a cropped, rotated or
        /// canvas-rendered source leaves it null, which turns brightness changes into no-ops.
        /// </summary>
        BitmapImage unalteredImageSource { get; set; }

        /// <summary>
        /// Always starts from the unaltered image, so repeated changes do not stack: each value is
        /// applied once to the original pixels.
        /// </summary>
        private void UpdateBrightness()
        {
            if (unalteredImageSource != null)
            {
                var layout = (m.LayoutImage)DataContext;

                // Zero returns without touching Source, so whatever image is currently shown
                // stays.
                if (layout.Brightness == 0)
                {
                    return;
                }

               // WPF image to GDI+ bitmap, additive brightness shift, then back to a WPF
               // BitmapSource.
               var imagedraw= AdjustBrightness(ToBitmap(unalteredImageSource), layout.Brightness);

                Source = ToBitmapImageFast(imagedraw);
            }
        }

        /// <summary>
        /// Clones the GDI+ bitmap, locks it and builds a BitmapSource straight from its pixel
        /// buffer and stride, then unlocks the clone.
        /// </summary>
        public static BitmapSource ToBitmapImageFast(Bitmap bitmap)
        {
            var bitmapCloned = (Bitmap)bitmap.Clone();
            var m = bitmapCloned.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            var pixelformat = System.Windows.Media.PixelFormats.Bgr24;
            // Only 32bpp ARGB maps to Bgra32; every other GDI+ format is read as 24-bit BGR.
            if (bitmap.PixelFormat.ToString()=="Format32bppArgb")
            {
                pixelformat = System.Windows.Media.PixelFormats.Bgra32;
            }
            BitmapSource bs = BitmapSource.Create(m.Width,
                                                  m.Height,
                                                  bitmap.HorizontalResolution,
                                                  bitmap.VerticalResolution,
                                                  pixelformat,
                                                  null,
                                                  m.Scan0,
                                                  m.Stride * m.Height,
                                                  m.Stride);
           
            
            bitmapCloned.UnlockBits(m);
            
            return bs;
        }

       

        /// <summary>
        /// Edits the bitmap in place through its locked raw bytes and returns the same instance;
        /// every byte in the buffer, stride padding included, is treated alike as one channel
        /// value.
        /// </summary>
        public static Bitmap ChangeColorBrightness(Bitmap bmp, float correctionFactor)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

            IntPtr ptr = bitmapData.Scan0;

            // Stride can be negative for bottom-up bitmaps, hence Abs; the byte count covers whole
            // padded rows.
            int numBytes = Math.Abs(bitmapData.Stride) * bmp.Height;
            byte[] rgbValues = new byte[numBytes];
            Marshal.Copy(ptr, rgbValues, 0, numBytes);

            float correctionFactor2 = correctionFactor;
            // A negative factor darkens by scaling: -0.25 gives a multiplier of 0.75, so a byte of
            // 200 becomes 150.
            if (correctionFactor < 0)
            {
                correctionFactor2 = 1 + correctionFactor;
            }
            for (int counter = 1; counter < rgbValues.Length; counter++)
            {

                float color = rgbValues[counter];
                if (correctionFactor < 0)
                {
                    color *= correctionFactor2;
                }
                else
                {
                    // A positive factor moves toward white: factor 0.5 on a byte of 100 gives
                    // 155*0.5+100 = 177.5, truncated to 177 by the byte cast.
                    color = (255 - color) * (correctionFactor) + (color);
                }

                rgbValues[counter] = (byte)color;
            }
            Marshal.Copy(rgbValues, 0, ptr, numBytes);
            bmp.UnlockBits(bitmapData);
            return bmp;
        }



        /// <summary>
        /// Round-trips through an in-memory BMP encoding to get a System.Drawing bitmap.
        /// </summary>
        public static Bitmap ToBitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);
             
                bitmapImage = null;
                // The copy gives the result its own pixel data; a GDI+ Bitmap built from a stream
                // needs that stream kept open, and this one is disposed when the using block ends.
                return new Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Locks the bitmap and reads its pixels as 24-bit BGR whatever its actual format, then
        /// unlocks it.
        /// </summary>
        public BitmapSource Convert(Bitmap bitmap)
        {
            
            var m = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            BitmapSource bs = BitmapSource.Create(m.Width,
                                                  m.Height,
                                                  bitmap.HorizontalResolution,
                                                  bitmap.VerticalResolution,
                                                  System.Windows.Media.PixelFormats.Bgr24,
                                                  null,
                                                  m.Scan0,
                                                  m.Stride * m.Height,
                                                  m.Stride);
            bitmap.UnlockBits(m);
            
            return bs;
        }
        /// <summary>
        /// Draws the input into a new bitmap through a ColorMatrix whose last row adds Value/255 to
        /// red, green and blue; GDI+ clamps each channel to its range. Value 51 adds 0.2, so a
        /// channel of 100 becomes 151, and a negative Value darkens.
        /// </summary>
        public static Bitmap AdjustBrightness(Bitmap Image, int Value)
        {
            Bitmap TempBitmap = Image;
            float FinalValue = (float)Value / 255.0f;
            Bitmap NewBitmap = new Bitmap(TempBitmap.Width, TempBitmap.Height);
            Graphics NewGraphics = Graphics.FromImage(NewBitmap);
            // The 1 in the fourth column of the translation row adds 1 to alpha, which after
            // clamping makes every output pixel opaque.
            float[][] FloatColorMatrix ={
                                          new float[] {1, 0, 0, 0, 0},
                                          new float[] {0, 1, 0, 0, 0},
                                          new float[] {0, 0, 1, 0, 0},
                                          new float[] {0, 0, 0, 1, 0},
                                          new float[] {FinalValue, FinalValue, FinalValue, 1, 1}};
            ColorMatrix NewColorMatrix = new ColorMatrix(FloatColorMatrix);
            ImageAttributes Attributes = new ImageAttributes();
            Attributes.SetColorMatrix(NewColorMatrix);
            NewGraphics.DrawImage(TempBitmap, new Rectangle(0, 0, TempBitmap.Width, TempBitmap.Height), 0, 0,
            TempBitmap.Width, TempBitmap.Height, GraphicsUnit.Pixel, Attributes);
            Attributes.Dispose();
            NewGraphics.Dispose();
            return NewBitmap;
        }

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
        /// Lazily parsed from app settings and cached only after a successful parse; a missing or
        /// unparsable value is read again on each access and reports false.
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
        /// Same lazy caching as the scaling flag; when the setting is missing or unparsable the
        /// result is 0.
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
        /// Needs a LayoutImage DataContext; the direct cast throws for any other type.
        /// </summary>
        private void UpdateImageSource()
        {
            var li = (m.LayoutImage)DataContext;
            // UniformToFill centres the image and may clip it; Uniform fits it whole.
            if (li.UniformFill)
            {
                this.Stretch = Stretch.UniformToFill;
                this.StretchDirection = StretchDirection.Both;
                this.HorizontalAlignment = HorizontalAlignment.Center;
                this.VerticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                this.Stretch = Stretch.Uniform;
            }

            // For an ordered image, the first node of the first product of the first package
            // becomes the ordered subject image, but only when no node in any package already
            // points at this subject image's GUID.
            if (li.UseOrderedImage &&
                li.SubjectImage != null)
            {
                var si = li.SubjectImage;
                if (si.Subject.SubjectOrder.OrderPackages.Count > 0 &&
                    si.Subject.SubjectOrder.OrderPackages[0].OrderProducts.Any() &&
                    si.Subject.SubjectOrder.OrderPackages[0].OrderProducts[0].OrderProductNodes.Any() &&
                    !si.Subject.SubjectOrder.OrderPackageList.Any(op => op.OrderProducts.Any(prod => prod.OrderProductNodes.Any(
                        opi => opi.SubjectImage.SubjectImageGuid == si.SubjectImageGuid))))
                {
                    var ordSI = si.Subject.SubjectOrder.OrderPackages[0]
                        .OrderProducts[0].OrderProductNodes[0].SubjectImage;
                    li.OrderedSubjectImage = ordSI;
                }
            }

            var rimage = "";

            // For all-subject-image layouts the model supplies a composed canvas; otherwise rimage
            // holds a file path and the placeholder canvas stays empty.
            var c = new Canvas();//only used to check children.count
            if (li.IsAllSubjectImages && li.Subject != null)
            {
                c = li.RenderImageFilenameNew;
            }
            else
            {
                rimage = li.RenderImageFilename;
            }


            logger.Info("LayoutImageControl.UpdateImageSource, rimage: {0}", rimage);

            // The file check is skipped when the canvas has content, so an empty canvas with a
            // missing or empty path clears Source and stops.
            if (c.Children.Count < 1)
            {
                if (string.IsNullOrEmpty(rimage) || !File.Exists(rimage))
                {
                    logger.Warn("LayoutImageControl.UpdateImageSource file does not exist");
                    Source = null;
                    return;
                }
            }

            var maxHighQualityResize = LayoutImageControl.MaxHighQualityImageResize;
            // Converts layout height from 96-DPI units to render pixels: height 200 at 300 DPI
            // gives 625.
            var desired300DpiOrAnyRenderDpiHeight = li.Height * li.Dpi / 96d;
            var desiredResizeHeight = desired300DpiOrAnyRenderDpiHeight;
            if (li.Crop.CropW != 0 && li.Crop.CropH != 0)
            {
                desiredResizeHeight /= li.Crop.CropW;
            }

            //if its a special cropped image, do not resize
            if (li.SubjectImage != null)
            {
                // Subject images always get 9999, which exceeds any usual setting and so falls to
                // 0 in the next test.
                desiredResizeHeight = 9999;
            }

            // With the setting missing the limit is 0, so every positive height becomes 0. With a
            // limit of 1000, the 625 above is kept.
            if (desiredResizeHeight > maxHighQualityResize)
            {
                //don't resize.
                desiredResizeHeight = 0;
            }

            // Normal quality caps the decode size at 600: 625 becomes 600, whereas Fast quality
            // passes 625.
            var maxDpi = desiredResizeHeight > 600d ? 600d : desiredResizeHeight;

            var preventHQImageRendering = Quality == LayoutRenderQuality.Fast;
            var longSideWithMax = (int)Math.Ceiling(preventHQImageRendering ? desiredResizeHeight : maxDpi);

            BitmapSource source;
            // An empty rimage means the canvas path was taken.
            if (rimage != "")
            {
                source = //index file directly
                    LoadImageService.LoadImage(rimage, longSideWithMax);
            }
            else
            {
                // The canvas is rendered to a bitmap and then emptied, so its children are not
                // kept by this control.
                var rTargetBitmap = //create clone
                c.ToRenderTargetBitmap(96, 300);
                source = rTargetBitmap;
                c.Children.Clear();
            }

            // Square layouts and square sources both count as portrait, because the tests use
            // strict greater-than.
            if (li.RotateBestFit)
            {
                //portrait if width is smaller
                var renderorientationportrait = true;
                if (li.Width > li.Height)
                {
                    renderorientationportrait = false;
                }

                //if our source image is landscape, its aspect ratio is > 1
                var sourceorientationportrait = true;
                if(source.Width  > source.Height)
                {
                    sourceorientationportrait = false;
                }

                // A 270-degree turn is applied only when the layout and source orientations
                // differ; a landscape source in a portrait frame, for example, is rotated.
                if ((!sourceorientationportrait && renderorientationportrait) ||
                    (sourceorientationportrait && renderorientationportrait == false))
                {
                    //have to rotate source, it would cause the same effect
                    var tb = new TransformedBitmap();
                    tb.BeginInit();
                    tb.Source = source;
                    tb.Transform = (System.Windows.Media.Transform)new RotateTransform(270);
                    tb.EndInit();
                    source = tb.Clone();
                }
            }

            // The crop rectangle is computed against the source after any rotation.
            var cr = li.Crop.ToInt32Rect(source);
            logger.Info("LayoutImageControl.UpdateImageSource load image done, source is null: {0}, is cropped: {1}",
                source == null, cr.Width > 0 || cr.Height > 0);
            logger.Info("Crop W:" + cr.Width.ToString() + " AND Crop H: " + cr.Height.ToString());
            // A zero-width or zero-height crop, or a model already marked as cropped, shows the
            // source unchanged.
            if (cr.Width == 0 || cr.Height == 0 || li.alreadyCropped)
            {
                logger.Info("No Crop Needed, set the Source");
                this.Source = source;
                logger.Info("Source has been set");
                unalteredImageSource = this.Source as System.Windows.Media.Imaging.BitmapImage;
            }
            else
            {
                logger.Info("Crop is needed, apply crop to source");
                Source = new CroppedBitmap(source, cr);
                logger.Info("Source has been set with crop");
                unalteredImageSource = this.Source as System.Windows.Media.Imaging.BitmapImage;
            }

            logger.Info("about to run GC");
            // Forces a full collection and waits for finalizers on every image update, so each
            // reload blocks the UI thread for that time.
            GC.Collect();
            logger.Info("about to Wait for GC Finalizers");
            GC.WaitForPendingFinalizers();
            logger.Info("GC complete");
            source = null;
        }
    }
}
