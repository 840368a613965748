/*
 * Joins the colour picker's data panel to the selected image's settings both ways. The constructor
 * builds the panel, hooks the tolerance box, strength slider and soften-edges box, then copies the
 * settings into them; whenever PanelData gets a new Configuration object they are copied in again.
 * A user edit in a control is written straight into the shared Configuration and announced with
 * NotifyConfigurationEdited, so other listeners can key the preview again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;

namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// Owns the colour picker's data panel and joins its controls to the settings: tolerance in
    /// drop-colour mode, background strength and edge softening in background mode.
    /// </summary>
    public class ColorPickerDataPanelManager : GenericManager
    {
        /// <summary>
        /// True only while ShowConfiguration fills the controls, so the change events that filling
        /// raises are not written back as user edits.
        /// </summary>
        bool _showing;

        public ColorPickerDataPanelManager(PanelData data)
            : base(data)
        {
            Panel = new ColorPickerDataPanel(data.Configuration.BackgroundStrength, data);
            Panel.textBoxTolerance.TextChanged += textBoxTolerance_TextChanged;
            Panel.sliderBackgroundStrength.ValueChanged += sliderBackgroundStrength_ValueChanged;
            Panel.checkBoxSoftenEdges.Checked += checkBoxSoftenEdges_Changed;
            Panel.checkBoxSoftenEdges.Unchecked += checkBoxSoftenEdges_Changed;
            _data.PropertyChanged += data_PropertyChanged;
            // Fills the controls at construction; later loads come through data_PropertyChanged.
            ShowConfiguration();
        }

        public ColorPickerDataPanel Panel { get; private set; }

        public void ShowDropColorMode()
        {
            Panel.InDropColorMode = true;
            Panel.HideBackgroundSlider();
        }

        public void ShowBackgroundMode()
        {
            Panel.InDropColorMode = false;
            Panel.ShowBackgroundSlider();
        }

        /// <summary>
        /// Shows a colour in the swatch and its values; the key colour when color is null.
        /// </summary>
        public void ShowColor(Color? color)
        {
            SelectionConfiguration c = _data.Configuration;
            // With the default key colour this shows "R: 0", "G: 177", "B: 64".
            Color shown = color ?? Color.FromRgb((byte)c.KeyRed, (byte)c.KeyGreen, (byte)c.KeyBlue);
            Panel.rectangleCurrentColor.Fill = new SolidColorBrush(shown);
            Panel.labelRedValue.Content = "R: " + shown.R;
            Panel.labelGreenValue.Content = "G: " + shown.G;
            Panel.labelBlueValue.Content = "B: " + shown.B;
        }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a replaced settings object reloads the controls; "ConfigurationEdited" does
            // not, so typing is not overwritten while it happens.
            if (e.PropertyName == "Configuration")
                ShowConfiguration();
        }

        void ShowConfiguration()
        {
            SelectionConfiguration c = _data.Configuration;
            _showing = true;
            Panel.textBoxTolerance.Text = c.Tolerance.ToString();
            Panel.sliderBackgroundStrength.Value = c.BackgroundStrength;
            Panel.checkBoxSoftenEdges.IsChecked = c.SoftenEdges;
            _showing = false;
            // Called after the flag is cleared, since ShowColor touches none of the hooked
            // controls.
            ShowColor(null);
        }

        void textBoxTolerance_TextChanged(object sender, TextChangedEventArgs e)
        {
            int tolerance;
            // Text that is not a whole number or is negative, such as an emptied box or "-5",
            // leaves Tolerance unchanged; "35" sets it to 35.
            if (_showing || !int.TryParse(Panel.textBoxTolerance.Text, out tolerance) || tolerance < 0)
                return;
            _data.Configuration.Tolerance = tolerance;
            _data.NotifyConfigurationEdited();
        }

        void sliderBackgroundStrength_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_showing)
                return;
            _data.Configuration.BackgroundStrength = e.NewValue;
            _data.NotifyConfigurationEdited();
        }

        void checkBoxSoftenEdges_Changed(object sender, RoutedEventArgs e)
        {
            if (_showing)
                return;
            _data.Configuration.SoftenEdges = Panel.checkBoxSoftenEdges.IsChecked == true;
            _data.NotifyConfigurationEdited();
        }
    }
}
