/*
 * Provides the brush-selection tool's option panel. It keeps a slider and a text box in sync for
 * brush size and for brush opacity, in both directions. It also resizes the cursor ellipse when
 * the size changes, and builds ellipse or image-filled rectangle cursor shapes. Each handler that
 * writes to the paired control detaches that control's handler first and reattaches it after, so
 * an update does not bounce back. Opacity is shown as 0–100 with a percent sign while the slider
 * holds 0–1, and size is kept to whole numbers. InitializeClass runs before SetupEvents, so its
 * starting values raise no handlers.
 */
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Managers.Panels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Interaction logic for SelectionDataPanel.xaml
    /// </summary>
    public partial class SelectionDataPanel : UserControl, IToolDataPanel
    {
        public SelectionDataPanel()
        {
            InitializeComponent();
            InitializeClass();
            SetupEvents();
        }

        public SelectionConfiguration SelectionConfiguration { get; set; }
        public Shape CursorShape { get; set; }
        /// <summary>
        /// Returns null unless CursorShape is a Rectangle; setting it replaces CursorShape.
        /// </summary>
        public System.Windows.Shapes.Rectangle CursorRectangle { get { return CursorShape as System.Windows.Shapes.Rectangle; } set { CursorShape = value; } }
        /// <summary>
        /// Returns null unless CursorShape is an Ellipse; setting it replaces CursorShape.
        /// </summary>
        public System.Windows.Shapes.Ellipse CursorEllipse { get { return CursorShape as System.Windows.Shapes.Ellipse; } set { CursorShape = value; } }
        public Brush FillBrush { get; set; }
        public bool IsBackgroundMode { get; set; }

        private void SetupEvents()
        {
            sliderBrushSize.ValueChanged += sliderBrushSize_ValueChanged;
            textBoxBrushSize.TextChanged += textBoxBrushSize_TextChanged;
            sliderBrushOpacity.ValueChanged += sliderBrushOpacity_ValueChanged;
            textBoxBrushOpacity.TextChanged += textBoxBrushOpacity_TextChanged;
        }

        private void textBoxBrushOpacity_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Strips the percent sign and rounds up, so "45.2%" gives 46 and slider value
                // 0.46. If the text cannot be parsed, the exception is swallowed and the slider is
                // left unchanged.
                int value = (int)Math.Ceiling(Convert.ToDouble((sender as TextBox).Text.Replace("%", "")));
                sliderBrushOpacity.ValueChanged -= sliderBrushOpacity_ValueChanged;
                sliderBrushOpacity.Value = value / 100d;
                sliderBrushOpacity.ValueChanged += sliderBrushOpacity_ValueChanged;
            }
            catch { }

            // Appends a missing percent sign with the handler detached, so the append does not
            // re-enter this method.
            if (!(sender as TextBox).Text.Contains("%"))
            {
                textBoxBrushOpacity.TextChanged -= textBoxBrushOpacity_TextChanged;
                textBoxBrushOpacity.Text += "%";
                textBoxBrushOpacity.TextChanged += textBoxBrushOpacity_TextChanged;
            }
        }

        private void sliderBrushOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            textBoxBrushOpacity.TextChanged -= textBoxBrushOpacity_TextChanged;
            // Truncates rather than rounds, so a slider value of 0.456 shows as "45%".
            textBoxBrushOpacity.Text = ((int)(e.NewValue * 100)) + "%";
            textBoxBrushOpacity.TextChanged += textBoxBrushOpacity_TextChanged;
        }

        private void textBoxBrushSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Rounds up, so "12.3" sets the slider and cursor to 13, while the box keeps
                // "12.3".
                int value = (int)Math.Ceiling(Convert.ToDouble((sender as TextBox).Text));
                sliderBrushSize.ValueChanged -= sliderBrushSize_ValueChanged;
                sliderBrushSize.Value = value;
                sliderBrushSize.ValueChanged += sliderBrushSize_ValueChanged;

                // UpdateCursorBrush reads CursorEllipse, which is null until a cursor ellipse is
                // assigned; the size is then left unapplied to the cursor.
                UpdateCursorBrush(value);
            }
            catch
            {
                double size;
                // If the text parses here, it is replaced by its rounded value; this assignment is
                // made with the handler attached, so it runs this method again.
                if (double.TryParse((e.OriginalSource as System.Windows.Controls.TextBox).Text, out size))
                {
                    textBoxBrushSize.Text = ((int)Math.Ceiling(size)).ToString();
                }
            }
        }

        private void UpdateCursorBrush(int size)
        {
            var ellipse = CursorEllipse;
            if (ellipse == null)
                return;
            ellipse.Width = size;
            ellipse.Height = size;
        }

        private void sliderBrushSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A fractional value such as 12.4 is written back as 13, which raises this handler
            // again with a whole value; that second pass updates the text and the cursor.
            if (e.NewValue != Math.Ceiling(e.NewValue))
            {
                sliderBrushSize.Value = Math.Ceiling(e.NewValue);
                return;
            }
            textBoxBrushSize.TextChanged -= textBoxBrushSize_TextChanged;
            textBoxBrushSize.Text = e.NewValue.ToString();
            textBoxBrushSize.TextChanged += textBoxBrushSize_TextChanged;
            UpdateCursorBrush((int)e.NewValue);
        }

        private void InitializeClass()
        {
            IsBackgroundMode = true;
            SelectionConfiguration = new SelectionConfiguration();
            // No handlers are attached yet, so the text boxes are filled in by hand to match.
            sliderBrushSize.Value = 20;
            textBoxBrushSize.Text = sliderBrushSize.Value.ToString();
            sliderBrushOpacity.Value = 1.00;
            textBoxBrushOpacity.Text = "100%";
        }

        internal void RefreshList()
        {
        }
        
        public Ellipse CreateEllipseBrush(Geometry clip, double scale)
        {
            // The diameter is slider size times scale, so size 20 at scale 1.5 gives 30. Hit
            // testing is off, so the outline does not receive mouse input.
            return new Ellipse() { Width = sliderBrushSize.Value * scale, Height = sliderBrushSize.Value * scale, Stroke = System.Windows.Media.Brushes.Black, Fill = System.Windows.Media.Brushes.Transparent, StrokeThickness = 1, IsHitTestVisible = false, Clip = clip };
        }

        public Ellipse CreateEllipseBrush(Geometry clip)
        {
            return CreateEllipseBrush(clip, 1d);
        }

        public System.Windows.Shapes.Rectangle CreateRectangleBrush(System.Windows.Media.ImageSource image, Geometry clip)
        {
            // Fixed at 20×20 regardless of brush size, and filled with the given image.
            return new System.Windows.Shapes.Rectangle() { IsHitTestVisible = false, Width = 20, Height = 20, Fill = new ImageBrush(image), Clip = clip };
        }

        public string GetName()
        {
            return "PolygonSelectionTool";
        }
    }
}
