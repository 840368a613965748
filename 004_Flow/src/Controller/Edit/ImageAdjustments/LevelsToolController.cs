/*
 * Links a colour levels panel (red, green, blue sliders) and an exposure panel (contrast, density,
 * sharpen sliders) to the current SubjectImage and redraws the preview on an ImageDisplayPanel.
 * Each slider value change queues a redraw on the display panel's dispatcher that reloads the
 * image file and applies all six values. Releasing the mouse on a slider, or either panel losing
 * focus, calls RefreshImage on the SubjectImage, and double-clicking a value's icon resets that
 * value to 0. CurrentImage must be set before any of these events fire or Update is called. Update
 * rebinds both panels to CurrentImage and redraws.
 */
using Flow.Interop.ImageRender;
using Flow.Lib.ImageUtils;
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Flow.View.Edit.ImageAdjustments;
using System.IO;

namespace Flow.Controller.Edit.ImageAdjustments
{
    public class LevelsToolController
    {
        /// <summary>
        /// Cached adjustment object, rebuilt through the CurrentAdjustImage getter.
        /// </summary>
        AdjustImage _currentAdjustmentImage;

        /// <summary>
        /// The cache is keyed on ImagePath alone: it is rebuilt when empty or when CurrentImage
        /// points at a different file, and otherwise the values captured when it was built are
        /// kept.
        /// </summary>
        AdjustImage CurrentAdjustImage {
            get {
                if( _currentAdjustmentImage == null || !_currentAdjustmentImage.ImagePath.Equals( CurrentImage.ImagePath ) ) {
                    UpdateAdjustImage();
                }
                return _currentAdjustmentImage;
            }
        }

        public SubjectImage CurrentImage { get; set; }
        LevelsToolPanel _colorToolPanel { get; set; }
        
        public LevelsToolPanel ColorToolPanel
        {
            get 
            {
                return _colorToolPanel; 
            }
            // Each assignment subscribes this controller's handlers to the new panel's sliders,
            // icons and focus events.
            set
            {
                _colorToolPanel = value;
                ColorToolPanel.sliderR.ValueChanged += ValueChanged;
                ColorToolPanel.sliderG.ValueChanged += ValueChanged;
                ColorToolPanel.sliderB.ValueChanged += ValueChanged;

                // Passing true for handledEventsToo delivers mouse-up even after the slider's own
                // parts mark the event handled, which a plain MouseUp subscription would miss.
                ColorToolPanel.sliderR.AddHandler( UIElement.MouseUpEvent, new MouseButtonEventHandler( MouseLeftButtonUp ), true );
                ColorToolPanel.sliderG.AddHandler( UIElement.MouseUpEvent, new MouseButtonEventHandler( MouseLeftButtonUp ), true );
                ColorToolPanel.sliderB.AddHandler( UIElement.MouseUpEvent, new MouseButtonEventHandler( MouseLeftButtonUp ), true );
                ColorToolPanel.LostFocus += ColorToolPanel_LostFocus;

                ColorToolPanel.imgRed.MouseDown += ImgRed_MouseDown;
                ColorToolPanel.imgGreen.MouseDown += ImgGreen_MouseDown;
                ColorToolPanel.imgBlue.MouseDown += ImgBlue_MouseDown;
            } 
        }

        /// <summary>
        /// Only a left double-click resets the blue value to 0, and RefreshImage is then called.
        /// The green, red, contrast, density and sharpen icons follow the same pattern.
        /// </summary>
        private void ImgBlue_MouseDown( object sender, MouseButtonEventArgs e ) {
            if( e.ChangedButton == MouseButton.Left && e.ClickCount == 2 ) {
                CurrentImage.Blue = 0;
                CurrentImage.RefreshImage();
            }
        }

        private void ImgGreen_MouseDown( object sender, MouseButtonEventArgs e ) {
            if( e.ChangedButton == MouseButton.Left && e.ClickCount == 2 ) {
                CurrentImage.Green = 0;
                CurrentImage.RefreshImage();
            }
        }

        private void ImgRed_MouseDown( object sender, MouseButtonEventArgs e ) {
            if( e.ChangedButton == MouseButton.Left && e.ClickCount == 2 ) {
                CurrentImage.Red = 0;
                CurrentImage.RefreshImage();
            }
        }

        /// <summary>
        /// Also handles LostFocus of the exposure panel, so leaving either panel refreshes the
        /// image.
        /// </summary>
        private void ColorToolPanel_LostFocus( object sender, RoutedEventArgs e ) {
            CurrentImage.RefreshImage();
        }

        private void MouseLeftButtonUp( object sender, MouseButtonEventArgs e ) {
            CurrentImage.RefreshImage();
        }

        public ExposureToolPanel ExposureToolPanel
        {
            get 
            {
                return _exposureToolPanel; 
            }
            set
            {
                _exposureToolPanel = value;
                ExposureToolPanel.sliderC.ValueChanged += ValueChanged;
                ExposureToolPanel.sliderD.ValueChanged += ValueChanged;
                ExposureToolPanel.sliderS.ValueChanged += ValueChanged;
                // This DataContext holds only until Update rebinds the panel to CurrentImage.
                ExposureToolPanel.DataContext = this;

                ExposureToolPanel.sliderC.AddHandler( UIElement.MouseUpEvent, new MouseButtonEventHandler( MouseLeftButtonUp ), true );
                ExposureToolPanel.sliderD.AddHandler( UIElement.MouseUpEvent, new MouseButtonEventHandler( MouseLeftButtonUp ), true );
                ExposureToolPanel.sliderS.AddHandler( UIElement.MouseUpEvent, new MouseButtonEventHandler( MouseLeftButtonUp ), true );
                ExposureToolPanel.LostFocus += ColorToolPanel_LostFocus;

                ExposureToolPanel.imgContrast.MouseDown += ImgContrast_MouseDown;
                ExposureToolPanel.imgDensity.MouseDown += ImgDensity_MouseDown;
                ExposureToolPanel.imgSharpen.MouseDown += ImgSharpen_MouseDown;


            }
        }

        private void ImgSharpen_MouseDown( object sender, MouseButtonEventArgs e ) {
            if( e.ChangedButton == MouseButton.Left && e.ClickCount == 2 ) {
                CurrentImage.Sharpen = 0;
                CurrentImage.RefreshImage();
            }
        }

        private void ImgDensity_MouseDown( object sender, MouseButtonEventArgs e ) {
            if( e.ChangedButton == MouseButton.Left && e.ClickCount == 2 ) {
                CurrentImage.Density = 0;
                CurrentImage.RefreshImage();
            }
        }

        private void ImgContrast_MouseDown( object sender, MouseButtonEventArgs e ) {
            if( e.ChangedButton == MouseButton.Left && e.ClickCount == 2 ) {
                CurrentImage.Contrast = 0;
                CurrentImage.RefreshImage();
            }
        }

        /// <summary>
        /// The display panel is received once through the constructor; its Dispatcher and Image are
        /// used for every redraw.
        /// </summary>
        private ImageDisplayPanel _currentImagePanel;
        private ExposureToolPanel _exposureToolPanel;

        public LevelsToolController( ImageDisplayPanel iPanel ) {
            _currentImagePanel = iPanel;
        }

        /// <summary>
        /// Shared by all six sliders. The new value is not read from the event; AdjustImageLevels
        /// reads it back from CurrentImage, which is assumed to be bound to the sliders.
        /// </summary>
        private void ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e ) {
            AdjustImageLevels();
        }

        /// <summary>
        /// Red, green, blue and density are truncated to int, so a red of 12.7 becomes 12, while
        /// contrast is passed unchanged and sharpen is not included.
        /// </summary>
        private void UpdateAdjustImage() {
            _currentAdjustmentImage = new AdjustImage( (int)CurrentImage.Red, (int)CurrentImage.Green, (int)CurrentImage.Blue, (int)CurrentImage.Density, CurrentImage.Contrast, CurrentImage.ImagePath );
        }

        /// <summary>
        /// BeginInvoke returns at once, and the delegate reads CurrentImage only when it runs at
        /// Render priority. As a result, each queued redraw reloads the file from ImagePath and
        /// uses the values current at that moment. The extension passed on is taken from
        /// ImagePathFullRes, not from the path being loaded.
        /// </summary>
        public void AdjustImageLevels() {
            _currentImagePanel.Dispatcher.BeginInvoke( new Action( delegate { _currentImagePanel.Image.Source = ImageLoader.AdjustLevels(
                                                                            ImageLoader.LoadImage( CurrentImage.ImagePath ),
                                                                            CurrentImage.Red, CurrentImage.Green, CurrentImage.Blue, CurrentImage.Density, CurrentImage.Contrast, 
                                                                            CurrentImage.Sharpen, 
                                                                            Path.GetExtension( CurrentImage.ImagePathFullRes ) ); } ), DispatcherPriority.Render );
        }

        internal void Update() {
            // Clearing DataContext first forces the bindings to refresh even when CurrentImage is
            // the same object as before, since assigning an identical DataContext raises no
            // change.
            ColorToolPanel.DataContext = null;
            ColorToolPanel.DataContext = CurrentImage;

            ExposureToolPanel.DataContext = null;
            ExposureToolPanel.DataContext = CurrentImage;

            AdjustImageLevels();
        }

    }
}
