using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Edit.ImageAdjustments;
using NLog;

namespace Flow.Controller.Edit.ImageAdjustments
{
    /// <summary>
    /// Shows the current image's crop over the displayed image and lets the user draw a new crop
    /// or drag the present one. The crop is kept on the image as fractions of the upright image
    /// (CropL, CropT, CropW, CropH, 0 to 1); all zero means no crop. A preset ratio from the crop
    /// panel is applied at once through SubjectImage.AutoCrop and holds the drawn rectangle to
    /// that ratio.
    /// </summary>
    public class CropToolController
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The ratios SubjectImage.AutoCrop knows; "A | B" follows the image's orientation.
        /// </summary>
        static readonly string[] CropPresets = { "None", "8x10 | 10x8", "8x10", "5x7 | 7x5", "5x7" };

        ImageDisplayPanel _iPanel;
        CropToolPanel _cropPanel;

        // The crop in canvas units (the displayed image's size).
        Rect _cropRect = Rect.Empty;
        Point _dragStart;
        Rect _rectAtDragStart;
        bool _dragging;
        bool _moving;

        public ToolController ToolController { get; set; }
        public SubjectImage CurrentImage { get; set; }

        public CropToolController(ImageDisplayPanel iPanel, CropToolPanel cropPanel, ToolController toolController)
        {
            _iPanel = iPanel;
            _cropPanel = cropPanel;
            ToolController = toolController;

            _cropPanel.comboBoxCropPresets.ItemsSource = CropPresets;
            _cropPanel.comboBoxCropPresets.SelectedIndex = 0;
            _cropPanel.comboBoxCropPresets.SelectionChanged += comboBoxCropPresets_SelectionChanged;

            _iPanel.CropCanvas.MouseLeftButtonDown += CropCanvas_MouseLeftButtonDown;
            _iPanel.CropCanvas.MouseMove += CropCanvas_MouseMove;
            _iPanel.CropCanvas.MouseLeftButtonUp += CropCanvas_MouseLeftButtonUp;
        }

        public void InitCrop(SubjectImage image)
        {
            CurrentImage = image;
            _dragging = false;
        }

        public void Update()
        {
            SetVisibleCanvasProperties();
        }

        /// <summary>
        /// Places the crop rectangle, the overlay and the mask for the image's size on screen.
        /// </summary>
        public void SetVisibleCanvasProperties()
        {
            double width = _iPanel.Image.ActualWidth;
            double height = _iPanel.Image.ActualHeight;
            if (CurrentImage == null || width <= 0 || height <= 0)
            {
                _cropRect = Rect.Empty;
            }
            else
            {
                _cropRect = CropArea.CropToCanvas(CurrentImage.CropL, CurrentImage.CropT, CurrentImage.CropW, CurrentImage.CropH, width, height);
            }
            DrawCrop();
        }

        public void ShowMask()
        {
            double width = _iPanel.Image.ActualWidth;
            double height = _iPanel.Image.ActualHeight;
            // Without a crop the whole image is kept and nothing is masked.
            if (_cropRect.IsEmpty || CurrentImage == null || (!CropArea.HasCrop(CurrentImage.CropL, CurrentImage.CropT, CurrentImage.CropW, CurrentImage.CropH) && !_dragging))
            {
                _iPanel.CropMask.Data = null;
                return;
            }
            var mask = new GeometryGroup { FillRule = FillRule.EvenOdd };
            mask.Children.Add(new RectangleGeometry(new Rect(0, 0, width, height)));
            mask.Children.Add(new RectangleGeometry(_cropRect));
            _iPanel.CropMask.Data = mask;
        }

        void DrawCrop()
        {
            if (_cropRect.IsEmpty)
            {
                _iPanel.CropRectangle.Visibility = Visibility.Collapsed;
                _iPanel.OverlayImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                foreach (FrameworkElement element in new FrameworkElement[] { _iPanel.CropRectangle, _iPanel.OverlayImage })
                {
                    Canvas.SetLeft(element, _cropRect.X);
                    Canvas.SetTop(element, _cropRect.Y);
                    element.Width = _cropRect.Width;
                    element.Height = _cropRect.Height;
                    element.Visibility = Visibility.Visible;
                }
            }
            ShowMask();
        }

        void comboBoxCropPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // "None" only frees the ratio; a preset crops the current image at once.
            string preset = _cropPanel.comboBoxCropPresets.SelectedItem as string;
            if (CurrentImage == null || _cropPanel.comboBoxCropPresets.SelectedIndex <= 0 || preset == null)
            {
                return;
            }
            logger.Info("Crop preset selected: {0}", preset);
            CurrentImage.AutoCrop(preset);
            CropChanged();
            Update();
        }

        void CropCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The crop panel is disabled for users who may not crop.
            if (CurrentImage == null || !_cropPanel.CropStackPanel.IsEnabled || _iPanel.Image.ActualWidth <= 0)
            {
                return;
            }
            _dragStart = e.GetPosition(_iPanel.CropCanvas);
            _rectAtDragStart = _cropRect;
            _moving = CropArea.HasCrop(CurrentImage.CropL, CurrentImage.CropT, CurrentImage.CropW, CurrentImage.CropH) && _cropRect.Contains(_dragStart);
            _dragging = true;
            _iPanel.CropCanvas.CaptureMouse();
            e.Handled = true;
        }

        void CropCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging)
            {
                return;
            }
            var bounds = new Size(_iPanel.Image.ActualWidth, _iPanel.Image.ActualHeight);
            Point p = e.GetPosition(_iPanel.CropCanvas);
            if (_moving)
            {
                _cropRect = CropArea.MoveRect(_rectAtDragStart, p.X - _dragStart.X, p.Y - _dragStart.Y, bounds);
            }
            else
            {
                _cropRect = CropArea.DragRect(_dragStart, p, CurrentRatio(bounds), bounds);
            }
            DrawCrop();
        }

        void CropCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_dragging)
            {
                return;
            }
            _dragging = false;
            _iPanel.CropCanvas.ReleaseMouseCapture();

            double width = _iPanel.Image.ActualWidth;
            double height = _iPanel.Image.ActualHeight;
            // A click without a drag leaves the crop as it was.
            if (_cropRect.IsEmpty || _cropRect.Width < 2 || _cropRect.Height < 2 || _cropRect == _rectAtDragStart)
            {
                SetVisibleCanvasProperties();
                return;
            }

            double[] crop = CropArea.CanvasToCrop(_cropRect, width, height);
            CurrentImage.CropL = crop[0];
            CurrentImage.CropT = crop[1];
            CurrentImage.CropW = crop[2];
            CurrentImage.CropH = crop[3];
            logger.Info("Cropped image '{0}': L={1} T={2} W={3} H={4}", CurrentImage.ImageFileName, crop[0], crop[1], crop[2], crop[3]);
            CropChanged();
            Update();
        }

        /// <summary>
        /// A new crop changes the image as sent on, so it is marked like the other adjustments;
        /// a group image passes its crop to the group.
        /// </summary>
        void CropChanged()
        {
            CurrentImage.UpdateGroupImageCrop();
            CurrentImage.Subject.FlagForMerge = true;
            if (!string.IsNullOrEmpty(CurrentImage.SydevexSubjectImageID))
            {
                CurrentImage.ReSydevex = true;
            }
            CurrentImage.DateModified = DateTime.Now;
            CurrentImage.ExistsInOnlineGallery = false;
            CurrentImage.RefreshImage();
        }

        /// <summary>
        /// Width over height of the chosen preset for the current image, or 0 for a free crop.
        /// </summary>
        double CurrentRatio(Size bounds)
        {
            string preset = _cropPanel.comboBoxCropPresets.SelectedItem as string;
            return CropArea.PresetRatio(preset, bounds.Width > bounds.Height);
        }
    }
}
