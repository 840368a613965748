/*
 * Provides the color-picker tool's option panel. The constructor stores the shared PanelData,
 * builds the XAML controls, turns on drop-color mode and loads the picker icon, then sets the
 * background-strength slider to the caller's value. HideBackgroundSlider and ShowBackgroundSlider
 * swap between two control sets: the tolerance label and box, or the soften-edges checkbox plus
 * the strength slider, which also needs AllowAdvancedTools.
 */
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Util;
using System;
using System.Windows.Controls;

namespace Flow.GreenScreen.Panels
{
    /// <summary>
    /// Interaction logic for ColorPickerDataPanel.xaml
    /// </summary>
    public partial class ColorPickerDataPanel : UserControl, IToolDataPanel
    {
        public ColorPickerDataPanel(double backgroundSliderValue, PanelData data)
        {
            // Stored first because ShowBackgroundSlider reads AllowAdvancedTools from it without a
            // null check.
            _data = data;

            InitializeComponent();
            InitializeClass();

            ToolTip cursorTooltip = new ToolTip();
            cursorTooltip.Content = sliderBackgroundStrength.Value.ToString(".00");

            // Applied after InitializeComponent, since the slider only exists once the XAML tree
            // is built.
            sliderBackgroundStrength.Value = backgroundSliderValue;
        }

        protected PanelData _data;
        public System.Windows.Media.Imaging.BitmapSource PippeteIcon;

        private void InitializeClass()
        {
            InDropColorMode = true;
            // Converts the GDI bitmap resource to a WPF BitmapSource covering its full width and
            // height, exposed through PippeteIcon.
            PippeteIcon = BitmapInterop.CreateBitmapSourceFromHBitmap(Properties.Resources.colorPickerToolIcon.GetHbitmap(), IntPtr.Zero, new System.Windows.Int32Rect(0, 0, Properties.Resources.colorPickerToolIcon.Width, Properties.Resources.colorPickerToolIcon.Height), System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        public bool InDropColorMode { get; set; }

        public void HideBackgroundSlider()
        {
            labelTolerance.Visibility = System.Windows.Visibility.Visible;
            textBoxTolerance.Visibility = System.Windows.Visibility.Visible;
            sliderBackgroundStrength.Visibility = System.Windows.Visibility.Hidden;
            labelBackgroundStrength.Visibility = System.Windows.Visibility.Hidden;
            checkBoxSoftenEdges.Visibility = System.Windows.Visibility.Hidden;
        }

        public void ShowBackgroundSlider()
        {
            labelTolerance.Visibility = System.Windows.Visibility.Hidden;
            textBoxTolerance.Visibility = System.Windows.Visibility.Hidden;
            checkBoxSoftenEdges.Visibility = System.Windows.Visibility.Visible;
            // Without advanced tools the slider and its label keep their previous visibility,
            // which stays hidden after HideBackgroundSlider.
            if (_data.AllowAdvancedTools)
            {
                sliderBackgroundStrength.Visibility = System.Windows.Visibility.Visible;
                labelBackgroundStrength.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public string GetName()
        {
            // Fixed identifier reported through IToolDataPanel.
            return "ColorPickerTool";
        }
    }
}
