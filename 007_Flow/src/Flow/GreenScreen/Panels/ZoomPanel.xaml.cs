using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Shapes;
using System.Windows.Controls;
using Flow.GreenScreen.Data;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Interaction logic for ZoomPanel.xaml
    /// </summary>
    public partial class ZoomPanel : UserControl 
    {
        public delegate void CursorInvalidatedDelegate();
        public CursorInvalidatedDelegate OnCursorInvalidated;
        /// <summary>
        /// Holds twice the value passed to ZoomDimension, which is the side length in pixels of the
        /// square cropped from SourceImage.
        /// </summary>
        protected int _zoomDimension;
        protected ImageSource _sourceImage;
        protected bool _isZoomActive;
        protected Brush _brush;
        protected System.Windows.Point _cursorPoint;
        protected ImageSource _zoomedBitmap;
        protected System.Windows.Media.Color _currentCursorColor;

        //------------------------------------------------------------------------------------
        public ZoomPanel()
        {
            // Must run first: Surface and sliderZoomLevel are the XAML elements, which are null
            // until the markup is loaded.
            InitializeComponent();
            // This must stay an ImageBrush, because OnSpotChange casts it with "as" and assigns
            // its ImageSource.
            this._brush = new ImageBrush();
            this._isZoomActive = true;
            Surface.Fill = this._brush;
            this._isZoomActive = true;
            // The slider handler is not attached yet, so this sets the initial crop size without
            // calling OnCursorInvalidated.
            ZoomDimension = (int)sliderZoomLevel.Value;
            SetupEvents();
            // MagnifyBrush returns the same _brush object, so this leaves the fill unchanged.
            Surface.Fill = MagnifyBrush;
        }

        //====================================================================================
        #region Getter and Setter Mehods

        //------------------------------------------------------------------------------------
        /// <summary>Returns the ratio between the current magnify rect and the bitmap source</summary>
        public double ZoomFactor
        {
            // Re-crops on every read, so SourceImage must already be a BitmapSource that contains
            // the crop rectangle.
            get
            {
                SetSpotInfo();
                // Whole-number ratio of panel width to crop width, for example 200 / 30 = 6.67,
                // floored to 6. If Width was never set, it is NaN and so is the result.
                return Math.Floor(Width / ((BitmapSource)CurrentSpotBmpSrc).Width);
            }
        }
        //------------------------------------------------------------------------------------
         /// <summary>A bitmap contains the source image  </summary>
        public ImageSource SourceImage
        {
            get { return this._sourceImage; }
            set
            {
                this._sourceImage = value;
                
                // Only the first source image builds a crop here. Later images keep the old crop
                // until ZoomOrigin changes or Refresh is called.
                if (CurrentSpotBmpSrc == null)
                {
                    SetSpotInfo();
                }
            }
        }
        //------------------------------------------------------------------------------------
        /// <summary>
        /// the offset indicates how much space above the cross hair cutoff begins in pixels
        /// </summary>
        public int CursorOffset { get; set; }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the cursor shape.
        /// </summary>
        /// <value>The shape of the cursor.</value>
        public Shape CursorShape { get; set; }

        #endregion

        //------------------------------------------------------------------------------------
        ///<summary>setup the events for event listener </summary>
        private void SetupEvents()
        {
            sliderZoomLevel.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sliderZoomLevel_ValueChanged);
            // The panel listens to its own event, so each new crop assigned to CurrentSpotBmpSrc
            // reaches the brush.
            this.PropertyChanged += new PropertyChangedEventHandler(OnSpotChange);
        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// the zoom level slider event handling whenever it changes
        /// </summary>
        /// <param name="sender"> zoom level slider</param>
        /// <param name="e"> event arg</param>
        private void sliderZoomLevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Truncates the slider value. A value of 15.7 gives 15, which makes a 30 x 30 crop.
            ZoomDimension = (int)sliderZoomLevel.Value;
            // Tells the owner to redraw its cursor, because the crop size and CursorOffset have
            // just changed.
            if (OnCursorInvalidated != null)
            {
                OnCursorInvalidated();
            }

        }

        //=================================================
        #region Utility methods
        //-----------------------------------------------------------------------------

        /// <summary>
        /// Gets or sets the magnify brush.
        /// </summary>
        /// <value>The magnify brush.</value>
        public Brush MagnifyBrush
        {
            get { return this._brush; }
            set { this._brush = value; }
        }
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Copies the image to the display surface of the zoom panel. I.E. this 
        /// method updates the magnify image
        /// </summary>
        public void Refresh()
        {
            // Use this after replacing SourceImage, because its setter only crops when no crop
            // exists yet.
            SetSpotInfo();
        }
        //------------------------------------------------------------------------------------
        /// <summary>
        /// Point which represents the top left point of the source image which will be magnified 
        /// and copied to the zoom panel
        /// </summary>
        public System.Windows.Point ZoomOrigin
        {
            get { return this._cursorPoint; }
            set
            {
                // Moving to the same point does not re-crop.
                if (this._cursorPoint != value)
                {
                    this._cursorPoint = value;
                    SetSpotInfo();
                }
            }
        }
        //------------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the surface.
        /// </summary>
        /// <value>The surface.</value>
        public Rectangle Surface
        {
            get { return MagnifyRect; }
            set { this.MagnifyRect = value; }
        }
        //------------------------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the dimension of the ZoomPanel
        /// </summary>
        /// <value>The size of the panel.</value>
        public int ZoomDimension
        {
            get { return this._zoomDimension; }
            set
            {
                if (this._zoomDimension != value * 2)
                {
                    // The crop is twice the given value and the offset equals it, so the cursor
                    // sits in the middle. For example, 15 gives a 30 x 30 crop with offset 15.
                    this._zoomDimension = value * 2;
                    CursorOffset = value;
                }
            }
        }

        //==================================================================
        #region Observer pattern methods/events
        //------------------------------------------------------------------------------------
        /// <summary>
        /// The source image on which the zoom panel operates
        /// </summary>
        public ImageSource CurrentSpotBmpSrc
        {
            get { return this._zoomedBitmap; }
            set
            {
                this._zoomedBitmap = value;
                OnPropertyChanged("CurrentSpotBmpSrc");
            }
        }
 
        //------------------------------------------------------------------------------------
        /// <summary>
        /// The current color of the color pixel  
        /// </summary>
        public System.Windows.Media.Color CurrentCursorColor
        {
            get { return this._currentCursorColor; }
            set
            {
                this._currentCursorColor = value;
                OnPropertyChanged("CurrentCursorColor");
            }
        }
        //------------------------------------------------------------------------------------
        /// <summary>
        /// reset the Zoomed area
        /// </summary>
        private void OnSpotChange(object sender, PropertyChangedEventArgs args)
        {
            // When zoom is active, MagnifyBrush must be an ImageBrush here; any other brush leaves
            // "as" returning null, and the assignment then throws.
            if (this._isZoomActive)
            {
                (this._brush as ImageBrush).ImageSource = this.CurrentSpotBmpSrc;
            }
        }

        #endregion
        //////////////////////////////////////////////////////////////////////////////////////

        //------------------------------------------------------------------------------------
        /// <summary>
        /// the event handler of the "width" slide bar and size has been changed
        /// </summary>
        private void WidthSliderDrag(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            this.ZoomDimension = (int) args.NewValue;
        }
        //------------------------------------------------------------------------------------
        /// <summary>
        /// This method sets the spot information
        /// </summary>
        //=====================================================================================
        //This method is require for the Bitmaps to work
        //=====================================================================================
        public void SetSpotInfo()
        {
            // The origin is truncated to whole pixels. The source must be a BitmapSource and the
            // square must lie inside it, or building the crop fails.
            var cropped = new CroppedBitmap((BitmapSource)SourceImage, new System.Windows.Int32Rect((int)_cursorPoint.X, (int)this._cursorPoint.Y,
                _zoomDimension, _zoomDimension));
            // Frozen bitmaps are immutable, so WPF can render them without change tracking and
            // they can be used from other threads.
            cropped.Freeze();
            // Assign only after freezing: the setter raises PropertyChanged, and OnSpotChange then
            // puts the crop into the brush.
            CurrentSpotBmpSrc = cropped;

        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// convert a System.Drawing.Color to a System.Windows.Media.Color
        /// </summary>
        /// <param name="col">System.Drawing.Color</param>
        /// <returns>System.Windows.Media.Color</returns>
        public Color ConvertColor(System.Drawing.Color col)
        {
            // Copies each channel directly, alpha included.
            return new Color() { A = col.A, R = col.R, G = col.G, B = col.B };
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Native GDI and user32 bindings. DCs from GetDC or GetWindowDC are returned with
        /// ReleaseDC; those from CreateCompatibleDC are freed with DeleteDC, and bitmaps with
        /// DeleteObject.
        /// </summary>
        private class ImportedMethods
        {
            [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
            public static extern IntPtr DeleteDC(IntPtr hDc);

            [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
            public static extern IntPtr DeleteObject(IntPtr hDc);

            [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "BitBlt")]
            public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest,
                int hDest, IntPtr hdcSource, int xSrc, int ySrc, int RasterOp);

            [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
            public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

            [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
            public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

            [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "SelectObject")]
            public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
            public static extern IntPtr GetDesktopWindow();

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetDC")]
            public static extern IntPtr GetDC(IntPtr ptr);

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
            public static extern int GetSystemMetrics(int abc);

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowDC")]
            public static extern IntPtr GetWindowDC(IntPtr ptr);

            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ReleaseDC")]
            public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);
        }
        #endregion

        /// <summary>
        /// Raised by the CurrentSpotBmpSrc and CurrentCursorColor setters; the constructor
        /// subscribes the panel itself through SetupEvents.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        // Create the OnPropertyChanged method to raise the event
        //------------------------------------------------------------------------------------
        private void OnPropertyChanged(string propName)
        {
            // Skips raising when there are no subscribers, which avoids a NullReferenceException.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

            //------------------------------------------------------------------------------------
        }
}
