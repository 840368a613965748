/*
 * Models an image element on a layout and works out which picture file it shows and how that
 * picture is cropped, toned and framed. A static image draws ImageFilename. A dynamic image picks
 * one SubjectImage of the current Subject, by ordered image, by CurrentSubjectImageType or by
 * image type, and RenderImageFilename renders it with the chosen crop and background into a temp
 * folder and returns the file path. Property setters raise change notices for dependent properties
 * such as RenderImageFilename and Crop, so bound views read them again. CreateFrameworkElements
 * builds the nested WPF panels that display the element, RenderImageFilenameNew lays out all of a
 * subject's images on a Canvas, and ExportToPng and ExportToJpg write a canvas to disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Flow.Designer.Lib.ImageAdjustments.Model;
using Flow.Designer.Lib.ProjectInterop;
using Flow.Designer.Lib.Service;
using Flow.Designer.View.Controls;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using ShaderEffectLibrary;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Flow.Designer.Model
{
    /// <summary>
    /// The base layout image class
    /// </summary>
    public class LayoutImage : AbstractLayoutElement
    {
        /// <summary>
        /// Chains to the main constructor with an empty filename, so an instance built without
        /// arguments gets the same defaults, effects and event wiring.
        /// </summary>
        public LayoutImage() : this("")
        {
        }

        


        

        /// <summary>
        /// Set to false at the start of every RenderImageFilename read and to true once that read
        /// has resolved a subject image to render.
        /// </summary>
        public bool alreadyCropped { get; set; }
        public LayoutImage(string filename)
        {
            // WPF parses pack URIs only after the "pack" scheme has been registered, which happens
            // when an Application is created. This creates one when the element is built outside a
            // running WPF application, and skips it when the scheme is already known, so a second
            // Application is never made here.
            if (!System.UriParser.IsKnownScheme("pack"))
                new System.Windows.Application();

            ImageFilename = filename; // just to set the default

            // Default Settings
            Location = new Rect(50, 50, 50, 50);

            // Blur and DropShadow stay unfrozen so their properties can still be edited and bound
            // later; the two colour-tone effects below are frozen because they never change.
            Blur = new BlurEffect();
            Blur.KernelType = KernelType.Gaussian;

            DropShadow = new DropShadowEffect();
            DropShadow.Color = Colors.Black;
            DropShadow.Direction = 320;
            DropShadow.ShadowDepth = 8.0;
            DropShadow.BlurRadius = 5.0;
            DropShadow.Opacity = .4;

            Sepia = new ColorToneEffect
            {
                Toned = 0.245,
                Desaturation = 0.95
            };
            // Freezing makes the effect read-only, which lets the same instance be shared by every
            // control that uses it.
            Sepia.Freeze();

            GrayScale = new ColorToneEffect
            {
                Toned = 0.000,
                Desaturation = 1.0
            };
            GrayScale.Freeze();

            // Subject is not raised by any setter here, so this handler is what makes the image
            // path and crop refresh when the subject changes.
            this.PropertyChanged += this.LayoutImage_PropertyChanged;

            // With the field defaults (UseCrop, ImageCrop and CustomCrop all true), the first test
            // is skipped, the second one clears CustomCrop, and the third is skipped. A new
            // element therefore ends with UseCrop true, ImageCrop true and CustomCrop false, so it
            // follows the subject image's own crop.
            if (this.CustomCrop == false)
            {
                this.ImageCrop = true;
            }
            if (this.CustomCrop == true && this.ImageCrop == true)
            {
                this.ImageCrop = true;
                this.CustomCrop = false;
            }
            if (this.UseCrop == true && this.CustomCrop == false && this.ImageCrop == false)
            {
                this.ImageCrop = true;
                this.CustomCrop = false;
            }


        }

        /// <summary>
        /// All three crop flags start true; the constructor's normalization relies on these values.
        /// </summary>
        protected string _imageFilename = "";
        protected ImageSourceType _imageSource = ImageSourceType.Static;
        protected bool _useCrop = true;
        protected bool _imageCrop = true;
        protected bool _customCrop = true;

        /// <summary>
        /// Turns a Subject change into notices for the two properties whose values are derived from
        /// the subject.
        /// </summary>
        private void LayoutImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Subject")
            {
                OnPropertyChanged("RenderImageFilename");
                OnPropertyChanged("Crop");
            }
        }

        protected ImageColorMode _imageColorMode;
        /// <summary>
        /// The three bool properties below are views of this value, so each assignment also raises
        /// their notices and every radio button re-reads its state.
        /// </summary>
        public ImageColorMode ImageColorMode
        {
            get { return this._imageColorMode; }
            set
            {
                this._imageColorMode = value;
                this.OnPropertyChanged("ImageColorMode");
                this.OnPropertyChanged("IsColor");
                this.OnPropertyChanged("IsBW");
                this.OnPropertyChanged("IsSepia");
            }
        }


        // NOTE: THESE ARE HACKS TO GET AROUND A BUG IN THE WPF ITEMS CONTROL RADIO BUTTONS TEMPLATE
        [XmlIgnore]
        public bool IsColor
        {
            // Setting false is ignored: only the option being checked changes the mode, so a radio
            // button being unchecked never overwrites the mode another button just chose.
            get { return ImageColorMode == ImageColorMode.Color; }
            set { if (value) ImageColorMode = ImageColorMode.Color; }
        }

        [XmlIgnore]
        public bool IsBW
        {
            get { return ImageColorMode == ImageColorMode.BW; }
            set { if (value) ImageColorMode = ImageColorMode.BW; }
        }

        [XmlIgnore]
        public bool IsSepia
        {
            get { return ImageColorMode == ImageColorMode.Sepia; }
            set { if (value) ImageColorMode = ImageColorMode.Sepia; }
        }

        /// <summary>
        /// A new filename changes the rendered path as well, so both notices are raised.
        /// </summary>
        public string ImageFilename
        {
            get { return _imageFilename; }
            set
            {
                _imageFilename = value;
                OnPropertyChanged("ImageFilename");
                OnPropertyChanged("RenderImageFilename");
            }
        }


        /// <summary>
        /// The source type decides whether RenderImageFilename, SubjectImage and Crop use the
        /// subject's images at all, so those dependents are notified too.
        /// </summary>
        public ImageSourceType ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
                OnPropertyChanged("IsDynamicImage");
                OnPropertyChanged("IsStaticImage");
                OnPropertyChanged("RenderImageFilename");
                OnPropertyChanged("Crop");
            }
        }

        /// <summary>
        /// As with the colour-mode flags, only a true value changes ImageSource.
        /// </summary>
        public bool IsStaticImage
        {
            get { return _imageSource == ImageSourceType.Static; }
            set { if (value) ImageSource = ImageSourceType.Static; }
        }

        public bool IsDynamicImage
        {
            get { return _imageSource == ImageSourceType.Dynamic; }
            set { if (value) ImageSource = ImageSourceType.Dynamic; }
        }

        /// <summary>
        /// Selects the mode in which RenderImageFilenameNew lays out every subject image on one
        /// canvas.
        /// </summary>
        public bool IsAllSubjectImages
        {
            get { return _imageSource == ImageSourceType.DynamicAll; }
            set { if (value) ImageSource = ImageSourceType.DynamicAll; }
        }

        /// <summary>
        /// This and the following text properties are read with int.TryParse in
        /// RenderImageFilenameNew; null or non-numeric text parses to 0, which that method treats
        /// as no limit or automatic size.
        /// </summary>
        private string _proofFontSize { get; set; }
        public string ProofFontSize
        {
            get { return _proofFontSize; }
            set { _proofFontSize = value; }
        }

        private string _imageNameFontSize { get; set; }
        public string ImageNameFontSize
        {
            get { return _imageNameFontSize; }
            set { _imageNameFontSize = value; }
        }

        private string _maxImagesLongSide { get; set; }

        public string MaxImagesLongSide
        {
            get { return _maxImagesLongSide; }
            set { _maxImagesLongSide = value; }
        }

        private string _maxImagesToShow { get; set; }
        public string MaxImagesToShow
        {
            get { return _maxImagesToShow; }
            set { _maxImagesToShow = value; }
        }

        private string _allSubjetImagesColumns { get; set; }
        public string AllSubjectImagesColumns
        {
            get { return _allSubjetImagesColumns; }
            set { _allSubjetImagesColumns = value; }
        }

        /// <summary>
        /// Setting the current value returns early, so no change notices are raised for it.
        /// </summary>
        protected bool _uniformFill = false;
        public bool UniformFill
        {
            get
            {
                return _uniformFill;
            }
            set
            {
                if (_uniformFill == value) return;
                _uniformFill = value;
                OnPropertyChanged("UniformFill");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        protected bool _rotateBestFit = false;
        public bool RotateBestFit
        {
            get
            {
                return _rotateBestFit;
            }
            set
            {
                if (_rotateBestFit == value) return;
                _rotateBestFit = value;
                OnPropertyChanged("RotateBestFit");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        /// <summary>
        /// Master crop switch: when false, Crop returns an empty Crop whatever ImageCrop or
        /// CustomCrop say. RenderImageFilename also passes it on to RenderTempImage.
        /// </summary>
        public bool UseCrop
        {
            get
            {
                return _useCrop;
            }
            set
            {
                if (_useCrop == value) return;
                _useCrop = value;
                OnPropertyChanged("UseCrop");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        /// <summary>
        /// When true, Crop uses the subject image's own crop. Its notices are raised under the
        /// "UseCrop" name, so bindings to UseCrop refresh when it changes.
        /// </summary>
        public bool ImageCrop
        {
            get
            {
                return _imageCrop;
            }
            set
            {
                if (_imageCrop == value) return;
                _imageCrop = value;
                OnPropertyChanged("UseCrop");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        /// <summary>
        /// When true, RenderImageFilename nests the four CustomCrop fractions inside the base crop,
        /// and Crop returns those fractions when ImageCrop is false.
        /// </summary>
        public bool CustomCrop
        {
            get
            {
                return _customCrop;
            }
            set
            {
                if (_customCrop == value) return;
                _customCrop = value;
                OnPropertyChanged("UseCrop");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        protected double _customCropL = 0D;
        /// <summary>
        /// Left edge as a fraction of the base crop width, from 0 to 1.
        /// </summary>
        public double CustomCropL
        {
            get { return _customCropL; }
            set
            {                
                // Setting the current value returns before validation. Otherwise an out-of-range
                // value becomes 0 in CropValidation, and the result is pulled back so left plus
                // width stays within 1. Example: with CustomCropW at 0.8, setting 0.5 stores 0.2.
                if (_customCropL == value) return;
                value = CropValidation(value);
             
                if (value + _customCropW > 1)
                {
                    value = 1 - _customCropW;
                }
                
                _customCropL = value;
                OnPropertyChanged("CustomCropL");
                OnPropertyChanged("UseCrop");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        protected double _customCropT = 0D;
        /// <summary>
        /// Top edge as a fraction of the base crop height; it follows the same rules as
        /// CustomCropL, paired with CustomCropH. Example: with CustomCropH at 0.6, setting 0.7
        /// stores 0.4.
        /// </summary>
        public double CustomCropT
        {
            get { return _customCropT; }
            set
            {

                if (_customCropT == value) return;
                value = CropValidation(value);

                if (value + _customCropH > 1)
                {
                    value = 1 - _customCropH;
                }
                _customCropT = value;
                OnPropertyChanged("CustomCropT");
                OnPropertyChanged("UseCrop");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        protected double _customCropH = 1D;
        public double CustomCropH
        {
            // A stored 100 is read as 1, the full height, and written back as 1.
            get {
                if (_customCropH == 100) _customCropH = 1;
                return _customCropH; }
            set
            {
                // An incoming 100 also becomes 1 before the equality test. The value is then
                // validated and clamped so top plus height stays within 1. Example: with
                // CustomCropT at 0.3, setting 0.9 stores 0.7.
                if (value == 100) value = 1;
                if (_customCropH == 100) _customCropH = 1;
                if (_customCropH == value) return;
                value = CropValidation(value);

                if (value + _customCropT > 1)
                {
                    value = 1 - _customCropT;
                }
                _customCropH = value;
                OnPropertyChanged("CustomCropH");
                OnPropertyChanged("UseCrop");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        protected double _customCropW = 1D;
        /// <summary>
        /// Width fraction; it mirrors CustomCropH, with 100 read as 1 and the value clamped against
        /// CustomCropL. Example: with L at 0.25, setting 1 stores 0.75.
        /// </summary>
        public double CustomCropW
        {
            get {
                if (_customCropW == 100) _customCropW = 1;
                return _customCropW; }
            set
            {

                if (value == 100) value = 1;
                if (_customCropW == 100) _customCropW = 1;
                if (_customCropW == value) return;

                value = CropValidation(value);

                if (value + _customCropL > 1)
                {
                    value = 1 - _customCropL;
                }
                _customCropW = value;
                OnPropertyChanged("CustomCropW");
                OnPropertyChanged("UseCrop");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        /// <summary>
        /// Values from 0 to 1 inclusive pass unchanged. Any other value shows a modal message box
        /// on the calling thread and is replaced by 0.
        /// </summary>
        private double CropValidation(double value)
        {
            if (value > 1 || value < 0)
            {
                MessageBox.Show("Problem with Image Crop Value in Layout\n\nValue must be between 0 and 1");
                value = 0;
            }
            return value;
        }

        /// <summary>
        /// When true, the image ordered for the layout (Layout.OrderedSubjectImage, or the first
        /// image found in the subject's order) is used in place of the type-selected image.
        /// </summary>
        protected bool _useOrderedImage;
        public bool UseOrderedImage
        {
            get { return _useOrderedImage; }
            set
            {
                if (_useOrderedImage != value)
                {
                    _useOrderedImage = value;
                    OnPropertyChanged("UseOrderedImage");
                }
            }
        }

        /// <summary>
        /// Requests a transparent background when rendering. RenderImageFilename then looks for a
        /// .png name, and RenderImageFilenameNew asks for the rendered PNG file.
        /// </summary>
        protected bool _transBG;
        public bool TransBG
        {
            get
            {
                return _transBG;
            }
            set
            {
                if (_transBG == value) return;
                _transBG = value;
                OnPropertyChanged("TransBG");
                OnPropertyChanged("RenderImageFilename");
            }
        }

        protected int _subjectImageNdx = 0;
        /// <summary>
        /// Stores the index and converts it to a one-based label. Example: 0 becomes "Proof 1",
        /// which GetSubjectImageFromType maps back to the first non-group image. No notice is
        /// raised for the index itself.
        /// </summary>
        public int SubjectImageNdx
        {
            get
            {
                return _subjectImageNdx;
            }
            set
            {
                _subjectImageNdx = value;
                CurrentSubjectImageType = "Proof " + (value + 1).ToString();
            }
        }

        protected string _currentSubjectImageType = "Proof 1";
        /// <summary>
        /// Label that chooses the subject image: "Group Photo", "Primary Image", "Proof n", or an
        /// image type name looked up in ImageTypes.
        /// </summary>
        public string CurrentSubjectImageType
        {
            get { return _currentSubjectImageType; }
            set
            {
                _currentSubjectImageType = value;
                OnPropertyChanged("CurrentSubjectImageType");
                OnPropertyChanged("RenderImageFilename");
                OnPropertyChanged("Crop");
            }
        }

        protected double _opacity = 1;
        /// <summary>
        /// Bound to the control's Opacity in CreateFrameworkElements.
        /// </summary>
        public double Opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                _opacity = value;
                OnPropertyChanged("Opacity");
            }
        }

        protected int _brightness = 0;
        public int Brightness
        {
            get
            {
                return _brightness;
            }
            set
            {
                _brightness = value;
                OnPropertyChanged("Brightness");
            }
        }

        /// <summary>
        /// Null unless the source is Dynamic (DynamicAll does not count here) and both Subject and
        /// ImageTypes are set; only then is GetSubjectImageFromType consulted.
        /// </summary>
        public SubjectImage SubjectImage
        {
            get
            {
                if (!IsDynamicImage)
                    return null;

                if (Subject == null)
                    return null;

                if (ImageTypes == null)
                {
                    return null;
                }
                return GetSubjectImageFromType();
            }
        }

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Converts fractional crop values to a pixel rectangle, truncating each product, then
        /// trims the width and height so the rectangle stays inside the image. Example: for a 1000
        /// px wide image with CropL 0.1 and CropW 0.95, left is 100 and width is 950, which is
        /// trimmed to 900.
        /// </summary>
        private Rectangle getCropArea(System.Drawing.Image iSrc, double CropL, double CropT, double CropH, double CropW)
        {
            //crop values are in 0-1, we need value sin pizels at the moment
            double imWidth = iSrc.Width;
            double imHeight = iSrc.Height;
            int left = (int)(CropL * imWidth);
            int top = (int)(CropT * imHeight);
            int width = (int)(CropW * imWidth);
            int height = (int)(CropH * imHeight);

            // check the image dimensions after the crops are taken into account
            if (left + width > imWidth)
            {
                width = (int)imWidth - left;
            }
            if (top + height > imHeight)
            {
                height = (int)imHeight - top;
            }

            return new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// Bitmap.Clone needs the rectangle to lie inside the bitmap, which getCropArea keeps for
        /// the right and bottom edges. The full-size copy is disposed here, but the image passed in
        /// is not.
        /// </summary>
        private static System.Drawing.Image cropImage(System.Drawing.Image img, Rectangle cropArea)
        {
            Bitmap bmpImage = new Bitmap(img);
            Bitmap bmpCrop = bmpImage.Clone(cropArea, bmpImage.PixelFormat);
            bmpImage.Dispose();
            return bmpCrop;
        }

        /// <summary>
        /// Loads the full-resolution file, turns it by the image's Orientation (90, 180 or 270; any
        /// other value leaves it as is), crops it when a crop width or height is set, and writes it
        /// to the temp folder under the original file name. It returns that temp path.
        /// </summary>
        private string CreateTempCrop(SubjectImage si)
        {
            // create a cropped file in the temp folder, base off the image
            var orgFile = si.ImagePathFullRes;
            logger.Info("About to apply a crop");
            // Image.FromFile keeps the source file locked until the image is disposed.
            System.Drawing.Image im = System.Drawing.Image.FromFile(orgFile);
            if (si.Orientation == 90)
            {
                im.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }
            if (si.Orientation == 180)
            {
                im.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            if (si.Orientation == 270)
            {
                im.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
            // Crop fractions of zero mean no crop, so the image is cropped only when at least one
            // of width or height is positive.
            if (si.CropW > 0 || si.CropH > 0)
            {
                im = cropImage(im, getCropArea(im, si.CropL, si.CropT, si.CropH, si.CropW));
            }

            //save off the new jpg
            var tempdir = "";
            // Path.Combine with a single element returns that element unchanged.
            tempdir = Path.Combine(new string[] { FlowContext.FlowTempDirPath });

            if (!Directory.Exists(tempdir))
            {
                Directory.CreateDirectory(tempdir);
            }
            var strTempImgPath = Path.Combine(tempdir, new FileInfo(orgFile).Name);
            // A file already at that name is kept and returned as is, so a later call for the same
            // source file does not write a new crop.
            if (!File.Exists(strTempImgPath))
            {
                // Only a lowercase ".png" ending is saved as PNG; every other name, including
                // ".PNG", is written as JPEG.
                if (strTempImgPath.EndsWith(".png"))
                {
                    im.Save(strTempImgPath, ImageFormat.Png);
                }
                else
                {
                    im.Save(strTempImgPath, ImageFormat.Jpeg);
                }
            }


            im.Dispose();
            logger.Info("Done apply a crop");
            return strTempImgPath;
        }

        public string RenderImageFilename
        {
            // Resolves the file to draw. It prefers the ordered image, renders a subject image
            // into LayoutTemp with the merged crop and background, and falls back to ImageFilename
            // for a static image. Every read can delete and re-render temp files.
            get
            {
                alreadyCropped = false;
                string strImgPath;
                var subjectImage = SubjectImage;
                // The layout's ordered image wins when ordered images are used and one has been
                // set.
                if (subjectImage != null && UseOrderedImage && this.Layout.OrderedSubjectImage != null)
                {
                    subjectImage = this.Layout.OrderedSubjectImage;
                }
                else if (subjectImage != null && UseOrderedImage && this.Layout.OrderedSubjectImage == null && SubjectImage.Subject.SubjectOrder != null && SubjectImage.Subject.SubjectOrder.OrderPackages != null && SubjectImage.Subject.SubjectOrder.OrderPackages.Count > 0)
                {
                    // use the first ordered image found in the subject's order
                    bool found = false;
                    // Walks packages, then products, then nodes in order, and takes the first node
                    // that carries an image; the found flag breaks out of all three loops.
                    foreach (var orderPackage in SubjectImage.Subject.SubjectOrder.OrderPackages)
                    {
                        foreach (var orderProduct in orderPackage.OrderProducts)
                        {
                            foreach (var node in orderProduct.OrderProductNodes)
                            {
                                if (node.SubjectImage != null)
                                {
                                    subjectImage = node.SubjectImage;
                                    found = true;
                                    break;
                                }
                            }
                            if (found)
                                break;
                        }
                        if (found)
                            break;
                    }
                }

                if (subjectImage != null)
                { // Try to use temporary file unless crop or transbg is on
                    alreadyCropped = true;
                    // The project's default green screen background is used unless an ordered
                    // background applies.
                    var overrideBG = subjectImage.Subject.FlowProjectDataContext.FlowProject.DefaultGreenScreenBackground;
                    bool hasOrderedGS = false;
                    // The image's ordered background is taken first, but a background set on the
                    // layout replaces it and also marks hasOrderedGS for the render call. An empty
                    // result keeps the project default.
                    if (UseOrderedImage)
                    {
                        // consider new order Greenscreen
                        string OrderGS = subjectImage.GetOrderedBackground(false);
                        if (this.Layout.GreenScreenBackground != null)
                        {
                            OrderGS = this.Layout.GreenScreenBackground;
                            hasOrderedGS = true;
                        }

                        if (!string.IsNullOrEmpty(OrderGS))
                        {
                            overrideBG = OrderGS;
                        }
                    }
                    // Every read deletes the whole LayoutTemp folder and everything rendered in it
                    // by earlier reads before rendering again.
                    var outPath = Path.Combine(FlowContext.FlowTempDirPath, "LayoutTemp");

                    // check to see if directory exists - about twice per layout package....
                    if (Directory.Exists(outPath))
                        Directory.Delete(outPath, true);

                    // Set the overall default
                    long JpegCompression = 95;
                    // The preference replaces the default of 95 only when the chain down to it is
                    // present and its value is above 50.
                    if (subjectImage != null && subjectImage.Subject != null && subjectImage.Subject.FlowProjectDataContext != null &&
               subjectImage.Subject.FlowProjectDataContext.FlowMasterDataContext != null && subjectImage.Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression > 50)
                        JpegCompression = subjectImage.Subject.FlowProjectDataContext.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression;



                    // Starts from the subject image's crop. Each side is replaced by the layout's
                    // value when that value is zero or more, so a negative layout value means "not
                    // set".
                    var l = subjectImage.CropL;
                    var t = subjectImage.CropT;
                    var w = subjectImage.CropW;
                    var h = subjectImage.CropH;
                    if (this.Layout.CropL >= 0) { l = this.Layout.CropL; }
                    if (this.Layout.CropT >= 0) { t = this.Layout.CropT; }
                    if (this.Layout.CropW >= 0) { w = this.Layout.CropW; }
                    if (this.Layout.CropH >= 0) { h = this.Layout.CropH; }

                    // check if we need a custom crop for the layout
                    // base off the ordered item crop, then add the offsets in order for the custom crop
                    if (this.CustomCrop == true)
                    {
                        // The custom crop is taken relative to the base crop. Example: base l 0.1
                        // and w 0.8 with CustomCropL 0.25 and CustomCropW 0.5 gives newL 0.1 + 0.2
                        // = 0.3 and newW 0.4. The render goes to a new ticket-named path under
                        // LayoutTemp.
                        var newL = l + (this.CustomCropL * w);
                        var newT = t + (this.CustomCropT * h);
                        var newW = this.CustomCropW * w;
                        var newH = this.CustomCropH * h;
                        strImgPath = subjectImage.RenderTempImage(Path.Combine(outPath, TicketGenerator.GenerateTicketString()),
                           UseCrop,
                           true,
                           overrideBG,
                           TransBG,
                           JpegCompression,
                           300f,
                           hasOrderedGS,
                           newL,
                           newT,
                           newW,
                           newH,
                           ""
                           );
                    }
                    else
                    {
                        // Without a custom crop, an already rendered file named after the image in
                        // LayoutTemp is reused; otherwise the image is rendered there.
                        var imageCall = Path.Combine(outPath, subjectImage.ImageFileName);
                        if (TransBG)
                        {
                            // Only ".JPG" and ".jpg" are swapped for ".png"; a name with other
                            // casing keeps its extension.
                            imageCall = Path.Combine(outPath, subjectImage.ImageFileName.Replace(".JPG", ".png").Replace(".jpg", ".png"));
                        }
                        if (File.Exists(imageCall))
                        {
                            strImgPath = imageCall;
                        }
                        else
                        {
                            strImgPath = subjectImage.RenderTempImage(outPath,
                           UseCrop,
                           true,
                           overrideBG,
                           TransBG,
                           JpegCompression,
                           300f,
                           hasOrderedGS,
                           l,
                           t,
                           w,
                           h,
                           "");
                        } 
                    }

                    // for debugging check the temp layout settings filename
                    bool renderTempLayout = false;
                    // When this marker file exists in the app data folder, the rendered file is
                    // copied to the temp folder under a 5-character ticket prefix and that copy is
                    // returned, so it outlives the next clearing of LayoutTemp. If the copy fails,
                    // the original path is kept.
                    string rtlFile = Path.Combine(FlowContext.FlowAppDataDirPath, "renderlayoutswithtempfiles.txt");
                    if (File.Exists(rtlFile))
                        renderTempLayout = true;
                    if (renderTempLayout)
                    {
                        var tempName = Flow.Lib.Helpers.TicketGenerator.GenerateTicketString(5);
                        string tempfullName = Path.Combine(FlowContext.FlowTempDirPath, tempName +"_" + new FileInfo(strImgPath).Name);
                        try
                        {
                            if (!File.Exists(tempfullName))
                                File.Copy(strImgPath, tempfullName);
                            strImgPath = tempfullName;
                        }
                        catch (Exception)
                        {
                            // can't copy it
                        }
                    }
                }
                else
                {
                    // No subject image was resolved, so the element's own filename is used.
                    strImgPath = ImageFilename;
                }

                // Paths containing "[" go through text substitution. If the result does not exist,
                // the path becomes the graphics folder combined with the unsubstituted name.
                // Path.Combine returns a rooted second argument unchanged, so absolute names are
                // not moved into the graphics folder.
                var originalImgFilename = strImgPath;
                if (strImgPath.Contains('['))
                    strImgPath = TextSubstitution.Render(strImgPath);
                if (!File.Exists(strImgPath))
                    strImgPath = Path.Combine(FlowContext.FlowGraphicsDirPath, originalImgFilename);
                logger.Info("LayoutImage.RenderImageFilename_get: {0}, subject image null: {1}", strImgPath, subjectImage == null);
                return strImgPath;
            }
        }

        public Canvas RenderImageFilenameNew
        {
            // Returns a Canvas only for DynamicAll with a Subject; every other case returns null.
            // For a Dynamic image the path is still resolved and logged before the null is
            // returned.
            get
            {
                // Blocks the calling thread for one second on every read.
                System.Threading.Thread.Sleep(1000);
                var strImgPath = "";
                if (IsDynamicImage)
                {
                    SubjectImage subjectImage;
                    if (UseOrderedImage && this.Layout != null && this.Layout.OrderedSubjectImage != null)
                    {
                        subjectImage = this.Layout.OrderedSubjectImage;
                    }
                    else
                    {
                        subjectImage = SubjectImage;
                    }
                    if (subjectImage != null)
                    {
                        if (TransBG)
                        {
                            strImgPath = subjectImage.GetRenderedPngImageFilename(null) ?? this.ImageFilename;
                        }
                        else
                        {
                            strImgPath = subjectImage.GetRenderedImageFilename() ?? ImageFilename;
                        }

                        // for debugging check the temp layout settings filename
                        bool renderTempLayout = false;
                        string rtlFile = Path.Combine(FlowContext.FlowAppDataDirPath, "renderlayoutswithtempfiles.txt");
                        if (File.Exists(rtlFile))
                            renderTempLayout = true;
                        if (renderTempLayout)
                        {
                            var tempName = Flow.Lib.Helpers.TicketGenerator.GenerateTicketString(5);
                            string tempfullName = Path.Combine(FlowContext.FlowTempDirPath, tempName + "_" + new FileInfo(strImgPath).Name);
                            try
                            {
                                if (!File.Exists(tempfullName))
                                    File.Copy(strImgPath, tempfullName);
                                strImgPath = tempfullName;
                            }
                            catch (Exception)
                            {
                                // can't copy it
                            }
                        }
                    }
                    else
                    {
                        strImgPath = ImageFilename;
                    }

                    if (strImgPath.Contains('['))
                        strImgPath = TextSubstitution.Render(strImgPath);
                    logger.Info("LayoutImage.RenderImageFilename_get: {0}, subject image null: {1}", strImgPath, subjectImage == null);
                }
                else if (IsAllSubjectImages)
                {
                    if (Subject != null)
                    {
                        Canvas imgCanvas = new Canvas();
                        int spacer = 8;
                        int maxImagesToShow = 0; // 0 = all
                        int LongSide = 0; // 0 = uncontrolled
                        int maxColumns = 0; // 0 = uncontrolled
                        int localrows = 0;
                        double imgWidth = 0;
                        double imgHeight = 0;
                        int proofFontSize = 0;
                        int imgNameFontSize = 0;

                        // A failed parse leaves 0, which below means no column limit, no image
                        // limit, no long-side limit or automatic font size.
                        int.TryParse(AllSubjectImagesColumns, out maxColumns);
                        int.TryParse(MaxImagesToShow, out maxImagesToShow);
                        int.TryParse(MaxImagesLongSide, out LongSide);

                        int.TryParse(ProofFontSize, out proofFontSize);
                        int.TryParse(ImageNameFontSize, out imgNameFontSize);

                        // Counts the images to show, capped by MaxImagesToShow when that is
                        // positive; this count drives the widths and the font-size tiers below.
                        int localimages = Subject.SubjectImages.Count;
                        if (maxImagesToShow > 0 && localimages > maxImagesToShow)
                            localimages = maxImagesToShow;
                        imgWidth = this.Width / localimages;
                        imgHeight = this.Height;
                        if (maxColumns > 0)
                        {
                            imgWidth = this.Width / maxColumns;
                        }
                        // Rows are the image count divided by the column count, rounded up.
                        // Example: 7 images in 3 columns gives 2 rows plus 1 for the remainder, so
                        // 3 rows, each a third of the height.
                        if (maxColumns > 0 && localimages > maxColumns)
                        {
                            imgWidth = this.Width / maxColumns;
                            localrows = localimages / maxColumns;
                            if (localimages % maxColumns > 0)
                                localrows = localrows + 1;
                            imgHeight = this.Height / localrows;
                        }
                        // translate our objects into temp images to paint
                        List<List<SubjectImage>> rowsOfLocalImages = new List<List<SubjectImage>>();
                        List<SubjectImage> localRowOfLocalImages = new List<SubjectImage>();
                        List<SubjectImage> localPoses = Subject.SubjectImages.ToList();

                        // Keeps the first maxImagesToShow images in the subject's order.
                        if (maxImagesToShow > 0 && localPoses.Count > maxImagesToShow)
                        {
                            localPoses = localPoses.GetRange(0, maxImagesToShow);
                        }

                        var tempFileName = Path.Combine(FlowContext.FlowTempDirPath, TicketGenerator.GenerateTicketString(5) + "_" + Subject.Fields["Ticket ID"] + ".png");
                        
                        foreach (var si in localPoses)
                        {
                           
                            
                            // Splits the images into rows of maxColumns each, with the last row
                            // holding the remainder. Example: 7 images and 3 columns give rows of
                            // 3, 3 and 1. With maxColumns at 0 every image goes into one row.
                            if (localRowOfLocalImages.Count < maxColumns || maxColumns == 0)
                            {
                                localRowOfLocalImages.Add(si);
                            }
                            if (localRowOfLocalImages.Count == maxColumns && maxColumns > 0)
                            {
                                rowsOfLocalImages.Add(localRowOfLocalImages);
                                localRowOfLocalImages = new List<SubjectImage>();
                            }
                        }
                        if (localRowOfLocalImages.Count > 0)
                        {
                            rowsOfLocalImages.Add(localRowOfLocalImages);
                        }

                        // Builds Canvas > Grid > vertical StackPanel of rows > horizontal
                        // StackPanel per row > vertical StackPanel per pose holding number label,
                        // picture and filename label.
                        imgCanvas = new Canvas();
                        imgCanvas.Width = this.Width;
                        imgCanvas.Height = this.Height;
                        imgCanvas.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

                        Grid gridOuter = new Grid();
                        gridOuter.Width = this.Width;
                        gridOuter.Height = this.Height;
                        gridOuter.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        imgCanvas.Children.Add(gridOuter);

                        StackPanel verticalStackPoseRows = new StackPanel();
                        verticalStackPoseRows.Orientation = Orientation.Vertical;
                        verticalStackPoseRows.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        verticalStackPoseRows.Height = this.Height;
                        gridOuter.Children.Add(verticalStackPoseRows);

                        var poseNumber = 0;
                        foreach (var setOfPoses in rowsOfLocalImages)
                        {
                            StackPanel horizontalStackPoses = new StackPanel();
                            horizontalStackPoses.Orientation = Orientation.Horizontal;
                            horizontalStackPoses.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                            horizontalStackPoses.Height = imgHeight;

                            verticalStackPoseRows.Children.Add(horizontalStackPoses);

                            var imgLeftEdge = 0.00;
                            var imgtopEdge = 0.00;
                            double widthSum = 0;
                            foreach (var si in setOfPoses)
                            {
                                if(si.Thumbnail != null){
                                    widthSum = widthSum + si.Thumbnail.Width;
                                }
                            }
                            foreach (var si in setOfPoses)
                            {
                                // Each pose gets an equal share of the width: per column when
                                // columns are set, otherwise per image.
                                if (maxColumns > 0)
                                {
                                    imgWidth = this.Width / maxColumns;
                                }else
                                {
                                    imgWidth = this.Width / localimages;
                                }

                                poseNumber++;
                                StackPanel imageStackPose = new StackPanel();
                                imageStackPose.Orientation = Orientation.Vertical;
                                imageStackPose.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                imageStackPose.Margin = new Thickness(4, 8, 4, 8);
                                if (maxColumns > 0)
                                {
                                    imageStackPose.Width = this.Width / maxColumns;
                                }


                                // Automatic size of the pose label: under 5 images gives 18, 5 to
                                // 7 gives 14, 8 to 11 gives 10, and more gives 7. A positive
                                // ProofFontSize replaces it, a negative one forces 1, and 0 keeps
                                // the automatic size.
                                var proofNumberFontSize = 18;
                                if (localimages < 5)
                                {
                                    proofNumberFontSize = 18;
                                }
                                else if (localimages < 8)
                                {
                                    proofNumberFontSize = 14;
                                }
                                else if (localimages < 12)
                                {
                                    proofNumberFontSize = 10;
                                }
                                else
                                {
                                    proofNumberFontSize = 7;
                                }
                                if(proofFontSize > 0){
                                    proofNumberFontSize = proofFontSize;
                                }
                                if(proofFontSize < 0){
                                    proofNumberFontSize = 1;
                                }
                                // The "Pose n" text is drawn into a DrawingVisual and shown
                                // through a DrawingImage sized to the font size. poseNumber keeps
                                // counting across rows, so numbering runs through the whole grid.
                                Image imgPoseNumber = new Image();
                                imgPoseNumber.Margin = new Thickness(0, 0, 0, 0);
                                imgPoseNumber.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                                imgPoseNumber.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                imgPoseNumber.Height = proofNumberFontSize;
                                var drawingImageNumber = new DrawingVisual();
                                using (var dc = drawingImageNumber.RenderOpen())
                                {
                                    dc.DrawText(
                                    new FormattedText("Pose " + poseNumber.ToString(),
                                    System.Globalization.CultureInfo.InvariantCulture,
                                        FlowDirection.LeftToRight,
                                        new Typeface("Arial"), 
                                        proofNumberFontSize, 
                                        Brushes.Blue), new System.Windows.Point(0, 0));
                                }
                                DrawingImage dr = new DrawingImage(drawingImageNumber.Drawing);
                                imgPoseNumber.Source = dr;
                                imageStackPose.Children.Add(imgPoseNumber);


                                if (si != null)
                                {
                                    if (TransBG)
                                    {
                                        strImgPath = si.GetRenderedPngImageFilename(null) ?? this.ImageFilename;
                                    }
                                    else
                                    {
                                        strImgPath = si.GetRenderedImageFilename() ?? ImageFilename;
                                    }
                                }
                                else
                                {
                                    strImgPath = ImageFilename;
                                }

                                if (strImgPath.Contains('['))
                                    strImgPath = TextSubstitution.Render(strImgPath);
                                var imageMargin = 4.00;

                                // The picture box starts at the pose width minus the spacer and
                                // the row height minus 68. Both sides are then set to the smallest
                                // of those two and LongSide when positive, and Uniform stretch
                                // keeps the aspect ratio inside that square. Example: 200 by 150
                                // with LongSide 120 gives 120 by 120.
                                Image imgPose = new Image();
                                imgPose.Stretch = System.Windows.Media.Stretch.Uniform;
                                imgPose.Width = imgWidth - spacer;
                                imgPose.Height = imgHeight - 68;
                                List<double> imgSizeList = new List<double>();
                                imgSizeList.Add(imgPose.Width);
                                imgSizeList.Add(imgPose.Height);
                                if (LongSide > 0)
                                {
                                    imgSizeList.Add(LongSide);
                                }
                                imgPose.Width = imgSizeList.Min();
                                imgPose.Height = imgSizeList.Min();
                                imgPose.Margin = new Thickness(spacer / 2, imageMargin, spacer / 2, 0);
                                imgPose.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                imgPose.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                imgPose.Source = si.IntermediateImage;
                                imageStackPose.Children.Add(imgPose);

                                // Automatic filename label size: under 5 images gives 10, 5 to 7
                                // gives 8, and more gives 6, with the same override rules as the
                                // pose number.
                                var imageNameFontSize = 10;
                                if (localimages < 5)
                                {
                                    imageNameFontSize = 10;
                                }
                                else if (localimages < 8)
                                {
                                    imageNameFontSize = 8;
                                }
                                else
                                {
                                    imageNameFontSize = 6;
                                }
                                if(imgNameFontSize > 0) imageNameFontSize = imgNameFontSize;
                                if (imgNameFontSize < 0) imageNameFontSize = 1;
                                Image imgPoseName = new Image();
                                imgPoseName.Margin = new Thickness(0, 4, 0, 0);
                                imgPoseName.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                                imgPoseName.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                var drawingImageName = new DrawingVisual();
                                imgPoseName.Height = imageNameFontSize;
                                using (var dc = drawingImageName.RenderOpen())
                                {
                                    dc.DrawText(
                                    new FormattedText(si.ImageFileName,
                                    System.Globalization.CultureInfo.InvariantCulture,
                                        FlowDirection.LeftToRight,
                                        new Typeface("Arial"), imageNameFontSize, Brushes.Black), new System.Windows.Point(0, 0));
                                }
                                DrawingImage drName = new DrawingImage(drawingImageName.Drawing);
                                imgPoseName.Source = drName;
                                imageStackPose.Children.Add(imgPoseName);

                                horizontalStackPoses.Children.Add(imageStackPose);
                                imgLeftEdge = imgLeftEdge + imgWidth;
                            }
                            imgtopEdge = imgtopEdge + imgHeight;
                        }
                        return imgCanvas;
                     }
                }

                return null;
            }
        }

        /// <summary>
        /// Clears the LayoutTransform so scaling or rotation does not affect the output, lays the
        /// canvas out at its own Width and Height, renders it at 96 DPI (one pixel per
        /// device-independent unit) and writes a PNG, replacing any existing file. The transform is
        /// restored afterwards. A null path does nothing.
        /// </summary>
        public void ExportToPng(Uri path, Canvas surface)
        {

            if (path == null) return;

            // Save current canvas transform
            Transform transform = surface.LayoutTransform;
            // reset current transform (in case it is scaled or rotated)
            surface.LayoutTransform = null;

            // Get the size of canvas
            Size size = new Size(surface.Width, surface.Height);
            // Measure and arrange the surface
            // VERY IMPORTANT
            surface.Measure(size);
            surface.Arrange(new Rect(size));

            // Create a render bitmap and push the surface to it
            RenderTargetBitmap renderBitmap =
              new RenderTargetBitmap(
                (int)size.Width,
                (int)size.Height,
                96d,
                96d,
                PixelFormats.Pbgra32);
            renderBitmap.Render(surface);

            // Create a file stream for saving image
            using (FileStream outStream = new FileStream(path.LocalPath, FileMode.Create))
            {
                // Use png encoder for our data
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                // push the rendered bitmap to it
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                // save the data to the stream
                encoder.Save(outStream);
            }

            // Restore previously saved layout
            surface.LayoutTransform = transform;
        }

        /// <summary>
        /// Same steps as ExportToPng but with the JPEG encoder at its default settings; JPEG has no
        /// alpha channel, so transparent areas are not kept.
        /// </summary>
        public void ExportToJpg(Uri path, Canvas surface)
        {

            if (path == null) return;

            // Save current canvas transform
            Transform transform = surface.LayoutTransform;
            // reset current transform (in case it is scaled or rotated)
            surface.LayoutTransform = null;

            // Get the size of canvas
            Size size = new Size(surface.Width, surface.Height);
            // Measure and arrange the surface
            // VERY IMPORTANT
            surface.Measure(size);
            surface.Arrange(new Rect(size));

            // Create a render bitmap and push the surface to it
            RenderTargetBitmap renderBitmap =
              new RenderTargetBitmap(
                (int)size.Width,
                (int)size.Height,
                96d,
                96d,
                PixelFormats.Pbgra32);
            renderBitmap.Render(surface);

            // Create a file stream for saving image
            using (FileStream outStream = new FileStream(path.LocalPath, FileMode.Create))
            {
                // Use jpeg encoder for our data
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                // push the rendered bitmap to it
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                // save the data to the stream
                encoder.Save(outStream);
            }

            // Restore previously saved layout
            surface.LayoutTransform = transform;
        }
        /// <summary>
        /// Checks in order: the layout's ordered image, then "Group Photo" (first group image),
        /// then "Primary Image" (first primary image), then "Proof n", then an image type lookup.
        /// The first match wins and null means nothing fits.
        /// </summary>
        private SubjectImage GetSubjectImageFromType()
        {
            if (UseOrderedImage && this.Layout != null && this.Layout.OrderedSubjectImage != null)
            {
                return this.Layout.OrderedSubjectImage;
            }

            if (CurrentSubjectImageType == "Group Photo")
            {
                return Subject.SubjectImages.Where(si => si.IsGroupImage).FirstOrDefault();
            }

            if (CurrentSubjectImageType == "Primary Image")
            {
                return Subject.SubjectImages.Where(si => si.IsPrimary).FirstOrDefault();
            }

            // Check for subject image by index of the label to support multiple images with the same image type
            int idx;
            // "Proof n" selects the n-th non-group image, counting from 1. ElementAtOrDefault
            // returns null for an index out of range, including "Proof 0", which gives -1. The
            // length test makes sure something follows "Proof ".
            if (CurrentSubjectImageType.Length > 6 && CurrentSubjectImageType.StartsWith("Proof ") && Int32.TryParse(CurrentSubjectImageType.Substring(6), out idx))
                return Subject.SubjectImages.Where(si => !si.IsGroupImage).ElementAtOrDefault(idx - 1);

            // Any other label is looked up in ImageTypes, and a negative result means no match.
            var pfi = ImageTypes.GetFieldValue(CurrentSubjectImageType);
            if (pfi < 0)
                return null;

            // Values strictly between 5555550 and 5555599 are reduced by 5555550, so 5555553
            // becomes 3. The first subject image whose type list contains that number is returned.
            // Any other non-negative value returns null.
            if (pfi > 5555550 && pfi < 5555599) // Check for vsii type
            {
                var vsiitype = pfi - 5555550;

                var idsi = 0;
                // because vsii id - pose is more complicated (based on number of poses in group), we'll parse through them here
                if (this.Subject != null && this.Subject.SubjectImages != null)
                    foreach (var si in this.Subject.SubjectImages)
                    {
                        var vsiitypelist = si.GetImageImageTypeList();
                        if (vsiitypelist.Contains(vsiitype))
                            return this.Subject.SubjectImages[idsi];
                        idsi++;
                    }
            }
            return null;
        }

        public Crop Crop
        {
            // Checks in order: UseCrop off gives an empty Crop, then the ordered image's crop,
            // then the subject image's crop when ImageCrop is set, then the CustomCrop fractions.
            // Everything else, including a missing subject image, gives an empty Crop.
            get { 
                if (!UseCrop)
                    return new Crop();

                    if (UseOrderedImage && OrderedSubjectImage != null)
                    {
                        return OrderedSubjectImage.GetCrop();
                    }

                    var si = SubjectImage;
                    if (si != null)
                    {
                        if (ImageCrop)
                            return si.GetCrop();
                        else if (CustomCrop)
                        {
                            return new Crop
                            {
                                CropH = CustomCropH,
                                CropL = CustomCropL,
                                CropT = CustomCropT,
                                CropW = CustomCropW
                            };
                        }
                    }

                    return new Crop();
                
            }
        }

        #region Effects
        /// <summary>
        /// The colour-tone effects are built in the constructor and left out of XML, so a copy or
        /// reload gets fresh ones from its own constructor.
        /// </summary>
        [XmlIgnore]
        public Effect Sepia { get; set; }

        [XmlIgnore]
        public Effect GrayScale { get; set; }

        protected bool _blurEnabled = false;
        public bool BlurEnabled
        {
            get { return _blurEnabled; }
            set
            {
                _blurEnabled = value;
                OnPropertyChanged("BlurEnabled");
            }
        }

        protected bool _dropshadowEnabled = false;
        public bool DropShadowEnabled
        {
            get { return _dropshadowEnabled; }
            set
            {
                _dropshadowEnabled = value;
                OnPropertyChanged("DropShadowEnabled");
            }
        }

        /// <summary>
        /// Defaults are set in the constructor: black, 320 degrees, depth 8, blur radius 5, opacity
        /// 0.4.
        /// </summary>
        protected DropShadowEffect _dropshadow;
        public DropShadowEffect DropShadow
        {
            get { return _dropshadow; }
            set
            {
                _dropshadow = value;
                OnPropertyChanged("DropShadow");
            }
        }

        protected BlurEffect _blur;
        public BlurEffect Blur
        {
            get { return _blur; }
            set
            {
                _blur = value;
                OnPropertyChanged("Blur");
            }
        }
        #endregion Effects

        #region Stroke properties
        /// <summary>
        /// Defaults to white. StrokeColorBrush exposes the colour as a frozen brush for bindings
        /// and is left out of XML, because StrokeColor is the value that gets stored.
        /// </summary>
        protected System.Windows.Media.Color _strokeColor = Colors.White;
        [XmlIgnore]
        public System.Windows.Media.Brush StrokeColorBrush
        {
            // hack
            get { return ColorToBrush(StrokeColor); }
            // Goes through BrushToColor, so any brush other than a SolidColorBrush throws.
            set { this.StrokeColor = BrushToColor(value); }
        }

        public System.Windows.Media.Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
                _strokeColor = value;
                OnPropertyChanged("StrokeColor");
                OnPropertyChanged("StrokeColorBrush");
            }
        }

        protected ushort _strokeThickness;
        /// <summary>
        /// Bound to the border thickness in CreateFrameworkElements, where it replaces the initial
        /// thickness of 3.
        /// </summary>
        public ushort StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                _strokeThickness = value;
                OnPropertyChanged("StrokeThickness");
            }
        }
        #endregion Stroke properties

        /// <summary>
        /// Shows just the file name when ImageFilename is set, otherwise the base text.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(ImageFilename))
                return "Image: " + new FileInfo(ImageFilename).Name;

            return base.ToString();
        }

        /// <summary>
        /// Wraps the image control in a border and then in four dock panels (BW, Sepia, DropShadow,
        /// Blur), one layer per effect, and returns only the outermost panel. The bindings resolve
        /// against this element once it is set as DataContext below.
        /// </summary>
        public override FrameworkElement[] CreateFrameworkElements(LayoutRenderQuality quality)
        {
            logger.Info("Creating layout image control");
            var img = new LayoutImageControl{Quality = quality};
            img.SetBinding(UIElement.OpacityProperty, new Binding("Opacity"));

            // The border's initial thickness of 3 is replaced by the StrokeThickness binding set
            // right after it.
            img.ImageBorder = new Border { Child = img, BorderBrush = Brushes.Black, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

            img.ImageBorder.BorderThickness = new Thickness(3);
            img.ImageBorder.SetBinding(Border.BorderThicknessProperty, new Binding("StrokeThickness"));
            img.ImageBorder.SetBinding(Border.BorderBrushProperty, new Binding("StrokeColorBrush"));

            img.BwDockPanel = new DockPanel { LastChildFill = true };
            img.BwDockPanel.Children.Add(img.ImageBorder);

            img.SepiaDockPanel = new DockPanel { LastChildFill = true };
            img.SepiaDockPanel.Children.Add(img.BwDockPanel);

            img.DropShadowDockPanel = new DockPanel { LastChildFill = true };
            img.DropShadowDockPanel.Children.Add(img.SepiaDockPanel);

            img.BlurDockPanel = new DockPanel { LastChildFill = true };
            img.BlurDockPanel.Children.Add(img.DropShadowDockPanel);


            try
            {
                logger.Info("Image setting DataContext for ImageBorder and LayoutImage");
                // The DataContext is assigned only where none is set yet. On any exception the
                // same steps are tried once more, and a second failure is logged rather than
                // thrown.
                if (img != null && img.ImageBorder != null && img.ImageBorder.DataContext == null)
                {
                    img.ImageBorder.DataContext = this;
                }
                logger.Info("Image Border DataContext was set");

                if (img != null && img.DataContext == null)
                    img.DataContext = this;
                logger.Info("LayoutImage DataContext was set");
            }
            catch (Exception)
            {
                try
                {
                    logger.Info("Image RETRY - setting DataContext for ImageBorder and LayoutImage");
                    if (img != null && img.ImageBorder != null && img.ImageBorder.DataContext == null)
                    {
                        img.ImageBorder.DataContext = this;
                    }
                    logger.Info("Image Border DataContext was set");

                    if (img != null && img.DataContext == null)
                        img.DataContext = this;

                    logger.Info("LayoutImage DataContext was set");
                }
                catch (Exception e)
                {
                    logger.Error("Image There was an Error setting LayoutImage DataContext in LayoutImage " + e.Message);
                }
            }

            logger.Info("about to set Rotation for layoutImage");
            // Rotates the whole panel chain about its centre by RotateAngle.
            RotateTransform rotation = new RotateTransform(RotateAngle);
            img.BlurDockPanel.RenderTransform = rotation;
            img.BlurDockPanel.RenderTransformOrigin = new Point(0.50, 0.50);

           
            logger.Info("Adding PropertyChanged Event Handler for RotateAngle");

            // keep the rotation in step with the RotateAngle property
            this.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "RotateAngle")
                {
                    rotation.Angle = RotateAngle;

                }
            };
            return new FrameworkElement[] { img.BlurDockPanel };
        }

        public override ILayoutItem Copy()
        {
            // Makes a copy through an XML round trip, so only serialized properties carry over and
            // ignored ones are rebuilt by the constructor. The copy is then linked to the same
            // Parent and Subject as this element.
            var item = ObjectSerializer.FromXmlString<LayoutImage>(ObjectSerializer.ToXmlString(this));
            item.Parent = Parent;
            item.Subject = Subject;
            return item;
        }

        #region Color Conversion Helper Methods
        /// <summary>
        /// Frozen so the brush is read-only and can be shared freely.
        /// </summary>
        protected Brush ColorToBrush(Color c)
        {
            var brush = new SolidColorBrush(c);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Any brush other than a SolidColorBrush throws; a null brush fails on b.GetType() with a
        /// NullReferenceException.
        /// </summary>
        protected Color BrushToColor(Brush b)
        {
            if (!(b is SolidColorBrush)) throw new Exception("Unknown brush: " + b.GetType().Name);
            return ((SolidColorBrush)b).Color;
        }
        #endregion

        /// <summary>
        /// Static draws ImageFilename, Dynamic draws one chosen subject image, and DynamicAll lays
        /// out all subject images through RenderImageFilenameNew.
        /// </summary>
        public enum ImageSourceType
        {
            Dynamic, Static, DynamicAll
        }
    }
}
