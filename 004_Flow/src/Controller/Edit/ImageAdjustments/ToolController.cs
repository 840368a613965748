/*
 * Coordinates the editing tools for one image display. The constructor creates the levels
 * controller and subscribes to size changes, and each panel property setter connects a tool panel
 * to its controller. SelectImage stores the image, loads it into the levels and crop controllers,
 * then updates them in order, and panel or image resizes keep the crop overlay aligned.
 */
using Flow.View.Edit.ImageAdjustments;
using Flow.Schema.LinqModel.DataContext;
using System.Windows.Media.Effects;
using System.Windows;

namespace Flow.Controller.Edit.ImageAdjustments
{
    public class ToolController
    {
        #region Properties
        public ImageAdjustmentsController ImageAdjustmentsController { get; set; }
        SubjectImage _image;
        ImageDisplayPanel _iPanel;
        LevelsToolController _levelsToolC;
        LevelsToolPanel _levelsToolPanel;
        /// <summary>
        /// Forwards the panel to the levels controller created in the constructor, which also
        /// receives ExposureToolPanel.
        /// </summary>
        public Flow.View.Edit.ImageAdjustments.LevelsToolPanel LevelsToolPanel { 
            get { return _levelsToolPanel; } 
            set { 
                _levelsToolPanel = value;
                _levelsToolC.ColorToolPanel = value; 
            }
        }

        ExposureToolPanel _exposureTP;
        public Flow.View.Edit.ImageAdjustments.ExposureToolPanel ExposureToolPanel
        {
            get { return _exposureTP; }
            set { 
                _exposureTP = value;
                _levelsToolC.ExposureToolPanel = value; 
            }
        }

        GreenScreenToolController _gsToolController;
        GreenScreenToolPanel _gsToolPanel;
        /// <summary>
        /// Each assignment replaces the green-screen controller with a new one built for the panel.
        /// </summary>
        public Flow.View.Edit.ImageAdjustments.GreenScreenToolPanel GreenScreenSettingsPanel { get => _gsToolPanel;
            set { 
                _gsToolPanel = value;
                _gsToolController = new GreenScreenToolController(value);
            }
        }

        CropToolController _cropToolC;
        CropToolPanel _cropToolP;
        /// <summary>
        /// The crop controller is created only here, from the display panel saved by the
        /// constructor. SelectImage, ShowMask and image resizes use it, so this property must be
        /// assigned first; reassigning it replaces the controller.
        /// </summary>
        public Flow.View.Edit.ImageAdjustments.CropToolPanel CropToolPanel { 
            get { return _cropToolP; } 
            set { 
                _cropToolP = value;
                _cropToolC = new CropToolController(_iPanel, _cropToolP, this);
                _cropToolC.ToolController = this;
            }
        }

        #endregion

        #region Initialization

        public ToolController(ImageDisplayPanel iPanel)
        {
            _iPanel = iPanel;
            _iPanel.SizeChanged += CurrentImagePanel_SizeChanged;
            _levelsToolC = new LevelsToolController(_iPanel);
            _iPanel.Image.SizeChanged += Image_SizeChanged;
        }
        #endregion

        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _cropToolC.Update();
        }

        public void SelectImage(SubjectImage image)
        {
            _image = image;

            // Runs before the updates so both controllers draw from the new image.
            LoadImageProperties();

            _levelsToolC.Update();
            _cropToolC.InitCrop(image);
            _cropToolC.Update();
        }

        void LoadImageProperties()
        {
            _levelsToolC.CurrentImage = _image;

            // A negative or NaN crop height is written back as 0 on the image itself before the
            // crop controller sees it.
            if (_image.CropH < 0 || double.IsNaN(_image.CropH))
            {
                _image.CropH = 0;
            }
            _cropToolC.CurrentImage = _image;
        }

        void CurrentImagePanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Ignored until an image has been selected.
            if (_image != null)
            {
                _cropToolC.SetVisibleCanvasProperties();
            }
        }

        public void ShowMask()
        {
            _cropToolC.ShowMask();
        }
    }
}
