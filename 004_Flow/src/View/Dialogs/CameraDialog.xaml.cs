/*
 * Camera dialog that shows a live preview under a dimmed overlay with a portrait hole (width is
 * 0.8 × height). The user moves the hole by dragging and resizes it with the mouse wheel. The crop
 * fields CropL, CropT, CropW and CropH are shared by the mask, mouse and capture code. Capture
 * renders the preview at 1600×1200, crops it to the hole's rectangle scaled by 5, writes a JPEG
 * under a generated name into the hot folder and closes the dialog with true.
 */
using Flow.Lib.Helpers;
using NLog;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CameraDialog.xaml
    /// </summary>
    public partial class CameraDialog : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private string hotFolder { get; set; }

        public CameraDialog (string PathToHotFolder)
        {
            InitializeComponent();
            hotFolder = PathToHotFolder;
            this.Loaded += MainWindow_Loaded;
            this.Closing += new CancelEventHandler(MainWindow_Closing);
        }

        
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
        }
        
        /// <summary>
        /// The mask is built on Loaded because ShowMask needs the grid's ActualWidth and
        /// ActualHeight from layout. The first capture device is selected when one exists.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _canvasMask = new Canvas();
            _canvasMask.Background = new SolidColorBrush(Colors.Black);
            _canvasMask.Opacity = 0.7;

            if (videoCapDevices.HasItems)
                videoCapDevices.SelectedIndex = 0;
            ShowMask();
        }


        Canvas _canvasMask;
        RectangleGeometry _maskTransparent; // whole grid, no hole
        RectangleGeometry _maskVisible; // smaller rect: hole

        /// <summary>
        /// Example: for a grid of 800×500, CropH is 400, CropW 320, CropL 240 and CropT 50, which
        /// centres the hole. A crop height set earlier is kept.
        /// </summary>
        public void ShowMask()
        {
            if (!GridDisplay.Children.Contains(_canvasMask))
                GridDisplay.Children.Add(_canvasMask);

            // Calculate the geometry of the hole

            // assume portrait:
            if (CropH == 0)
                CropH = GridDisplay.ActualHeight - GridDisplay.ActualHeight / 5;
            CropW = CropH * 0.8;
            CropL = GridDisplay.ActualWidth / 2 - CropW / 2;
            CropT = GridDisplay.ActualHeight / 2 - CropH / 2;

            UpdateMask();
        }

        private double CropW, CropH, CropL, CropT;
        private void UpdateMask ( )
        {
            // Whole grid, from which the visible rect is cut out
            _maskTransparent = new RectangleGeometry(new Rect(0, 0, GridDisplay.ActualWidth, GridDisplay.ActualHeight));
            Rect visRect = new Rect(CropL, CropT, CropW, CropH);
            _maskVisible = new RectangleGeometry(visRect);
            // Excluding the hole from the full-grid rectangle leaves the canvas drawn everywhere
            // except the hole.
            _canvasMask.Clip = new CombinedGeometry(GeometryCombineMode.Exclude, _maskTransparent, _maskVisible);
            // Removing and re-adding the canvas puts it last among the grid's children, so it
            // stays on top of the preview.
            GridDisplay.Children.Remove(_canvasMask);
            GridDisplay.Children.Add(_canvasMask);
        }
        public void HideMask()
        {
            if (GridDisplay.Children.Contains(_canvasMask))
                GridDisplay.Children.Remove(_canvasMask);
        }

        private void buttonCaptureImage_Click(object sender, RoutedEventArgs e)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            
            VisualBrush vb = new VisualBrush(videoCapElement);
            int Width = 1600;
            int Height = 1200;
            drawingContext.DrawRectangle(vb, null, new Rect(0, 0, Width, Height));
            drawingContext.Close();

            // The preview is painted into a fixed 1600×1200 bitmap, whatever size the element is
            // on screen.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(Width, Height, 0, 0, PixelFormats.Default);
            renderTargetBitmap.Render(drawingVisual);

            CroppedBitmap cropped = new CroppedBitmap(renderTargetBitmap,
        new Int32Rect((int)CropL * 5, (int)CropT * 5, (int)CropW * 5, (int)CropH * 5));

            string fileName = TicketGenerator.GenerateTicketString(12) + ".jpg";
            string filePath = System.IO.Path.Combine(hotFolder, fileName);
            // Despite the variable name, the encoder and the file extension are JPEG.
            JpegBitmapEncoder pngImage = new JpegBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(cropped));
            using (Stream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                pngImage.Save(fileStream);
            }

            this.DialogResult = true;                
        }

        private void GridDisplay_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                // Scrolling up shrinks the hole by 5 in height and moves its corner 2.5 inward.
                // Scrolling down does the opposite.
                CropH -= 5;
                CropL += 2.5;
                CropT += 2.5;
            }
            else if (e.Delta < 0)
            {
                CropH += 5;
                CropL -= 2.5;
                CropT -= 2.5;
            }
            // These clamps keep the hole inside the grid. They use the width from before CropW is
            // recalculated below.
            if (CropL < 0) CropL = 0;
            if (CropT < 0) CropT = 0;
            if (CropL + CropW > GridDisplay.ActualWidth)
                CropL = GridDisplay.ActualWidth - CropW;
            if (CropT + CropH > GridDisplay.ActualHeight)
                CropT = GridDisplay.ActualHeight - CropH;

            if (CropH > GridDisplay.ActualHeight) CropH = GridDisplay.ActualHeight;

            // A height of zero or less resets to the default of four fifths of the grid height.
            if (CropH <= 0)
                CropH = GridDisplay.ActualHeight - GridDisplay.ActualHeight / 5;
            CropW = CropH * 0.8;

            UpdateMask();
        }


        private bool leftbuttondown { get; set; }
        private double lastx { get; set; }
        private double lasty { get; set; }
        private void GridDisplay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            leftbuttondown = true;
            // A negative lastx tells the next move event to record the position only, so the hole
            // does not jump when a drag starts.
            lastx = -1;
        }

        private void GridDisplay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            leftbuttondown = false;
            lastx = -1;  
        }

        private void GridDisplay_MouseMove(object sender, MouseEventArgs e)
        {
            leftbuttondown = e.LeftButton == MouseButtonState.Pressed;
            if (leftbuttondown)
            {
                // The position is converted to screen coordinates. Only the difference from the
                // previous event moves the hole, so the coordinate space does not affect the
                // result.
                Point pos = PointToScreen(Mouse.GetPosition(this));
                if (lastx > 0)
                {
                    CropL = CropL + (pos.X - lastx);
                    CropT = CropT + (pos.Y - lasty);
                }
                lastx = pos.X;
                lasty = pos.Y;
                if (CropL < 0) CropL = 0;
                if (CropT < 0) CropT = 0;
                if (CropL + CropW > GridDisplay.ActualWidth)
                    CropL = GridDisplay.ActualWidth - CropW;
                if (CropT + CropH > GridDisplay.ActualHeight)
                    CropT = GridDisplay.ActualHeight - CropH;
                UpdateMask();
            }
            
        }
    }
}
