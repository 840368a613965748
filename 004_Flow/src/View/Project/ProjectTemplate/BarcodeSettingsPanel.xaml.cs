/*
 * Lets the user derive a barcode scan pattern from one sample scan and store it on the current
 * project template. Keystrokes typed into the scan box pile up in a buffer. Calibrate then looks
 * for the user-entered embedded value inside that buffer and splits the scan into a prefix, a
 * value length and a suffix. Confirm copies the three results onto the template, and Clear resets
 * them to null.
 */
#region

using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Project.ProjectTemplate.Base;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace Flow.View.Project.ProjectTemplate
{
    /// <summary>
    ///     Interaction logic for BarcodeSettingsPanel.xaml
    /// </summary>
    public partial class BarcodeSettingsPanel : ProjectTemplatePanelBase
    {
        /// <summary>
        /// Raw characters of the current sample scan, built up keystroke by keystroke and emptied
        /// after each calibration attempt.
        /// </summary>
        private String _scannedValue = "";
        private string _initiationSequence;
        private int? _barcodeScanValueLength;
        private string _terminationSequence;

        public BarcodeSettingsPanel()
        {
            InitializeComponent();
        }

        private void CalibrateButton_Click(object sender, RoutedEventArgs e)
        {
            // Regex.Escape makes the embedded value match literally, and only its first occurrence
            // is used; an empty embedded value matches at index 0 with length 0.
            var regex = new Regex(Regex.Escape(txtEmbeddedValue.Text));
            var match = regex.Match(_scannedValue);

            if (match.Success)
            {
            	// For example, a scan of "AB12345CD" with embedded value "12345" matches at index
            	// 2, giving prefix "AB", length 5 and suffix "CD".
            	_initiationSequence = _scannedValue.Substring(0, match.Index);
                _barcodeScanValueLength = match.Length;
                _terminationSequence = _scannedValue.Substring(match.Index + match.Length);

                txtInitiationSequence.Text = _initiationSequence.BarcodeEscape();
                txtValuePattern.Text = _barcodeScanValueLength.ToString() + "-character alphanumeric value";
                txtTerminationSequence.Text = _terminationSequence.BarcodeEscape();

                PatternResultPanel.Visibility = Visibility.Visible;
                ValueNotFoundLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                PatternResultPanel.Visibility = Visibility.Hidden;
                ValueNotFoundLabel.Visibility = Visibility.Visible;
            }

            // Emptying the buffer here means the next calibration works only on characters typed
            // after this click.
            _scannedValue = "";
        }

        private void txtScannedValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // PreviewTextInput fires before the text box takes the input, so the buffer receives
            // the raw scanned characters.
            _scannedValue += e.Text;
        }

        private void ConfirmBarcodeSettings_Click(object sender, RoutedEventArgs e)
        {
            // If no calibration has succeeded, or Clear was used last, these fields are null and
            // those nulls are written to the template.
            ProjectController.CurrentProjectTemplate.BarcodeScanInitSequence = _initiationSequence;
            ProjectController.CurrentProjectTemplate.BarcodeScanValueLength = _barcodeScanValueLength;
            ProjectController.CurrentProjectTemplate.BarcodeScanTermSequence = _terminationSequence;
            PatternResultPanel.Visibility = Visibility.Hidden;
        }

        private void ClearBarcodeSettings_Click(object sender, RoutedEventArgs e)
        {
            _initiationSequence = null;
            _barcodeScanValueLength = null;
            _terminationSequence = null;

            txtInitiationSequence.Text = "";
            txtTerminationSequence.Text = "";
            txtInitiationSequence.Focus();

            PatternResultPanel.Visibility = Visibility.Hidden;
        }
    }
}
