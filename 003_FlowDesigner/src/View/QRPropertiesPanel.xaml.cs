/*
 * Code-behind for the QR properties panel, which edits the LayoutQR held by a PropertiesPanelModel
 * in the DataContext. The constructor fills a field selector with subject field names; picking one
 * appends a bracketed placeholder to the QR text and resets the selector. On load it assembles
 * candidate fonts from WPF system fonts plus installed barcode-style families and logs those that
 * cannot yield a glyph typeface. A colour button edits the QR colour through a picker.
 */
using Microsoft.Samples.CustomControls;
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NLog;
using FontFamily = System.Windows.Media.FontFamily;

namespace Flow.Designer.View
{
    /// <summary>
    /// Interaction logic for QRPropertiesPanel.xaml
    /// </summary>
    public partial class QRPropertiesPanel : UserControl
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The parameterless form passes an empty array, so the selector starts with no field
        /// entries.
        /// </summary>
        public QRPropertiesPanel() : this(new string[] { })
        {

        }

        public QRPropertiesPanel(string[] subjectFields)
        {
            InitializeComponent();

            foreach (var field in subjectFields)
            {
                uxDataFieldSelector.Items.Add(field);
            }

            Loaded += TextPropertiesPanel_Loaded;
            uxDataFieldSelector.SelectionChanged += uxDataFieldSelector_SelectionChanged;
            this.DataContextChanged += TextPropertiesPanel_DataContextChanged;
           
        }

        private void TextPropertiesPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var propertyModel = this.DataContext;
        }

        private void uxDataFieldSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 and no selection (-1) are ignored; this also stops the reset at the end of
            // this handler from appending again.
            if (uxDataFieldSelector.SelectedIndex <= 0)
                return;

            var layoutText = LayoutQR;
            if (layoutText == null) return;

            // The default text is cleared first so a field replaces it: "New Text" plus field City
            // gives "[City]", and picking Zip next gives "[City][Zip]".
            if (layoutText.Text == @"New Text")
            {
                layoutText.Text = "";
            }

            layoutText.Text += string.Format("[{0}]", uxDataFieldSelector.SelectedItem.ToString());

            uxDataFieldSelector.SelectedIndex = 0;
        }

        public LayoutQR LayoutQR
        {
            get
            {
                if (DataContext == null || !(DataContext is PropertiesPanelModel))
                {
                    return null;
                }

                // The as-cast returns null for an item of another type, so callers get null rather
                // than an exception.
                return (DataContext as PropertiesPanelModel).LayoutItem as LayoutQR;
            }
        }

        private void TextPropertiesPanel_Loaded(object sender, RoutedEventArgs e)
        {
            var typefaces = Fonts.SystemFontFamilies.ToList();
           

            var installedFonts = new InstalledFontCollection();

            foreach (var fontFamily in installedFonts.Families)
            {
                // Matches names starting with "bc" or containing "barcode", compared in lower
                // case; other GDI+ families come only from the WPF list.
                if (fontFamily.Name.ToLower().StartsWith("bc") || fontFamily.Name.ToLower().Contains("barcode"))
                {
                    // Regular style is tried first and bold only as a fallback; a family with
                    // neither style is not added.
                    if (fontFamily.IsStyleAvailable(System.Drawing.FontStyle.Regular))
                    {
                        var testFont = new System.Drawing.Font(fontFamily.Name, 10.0F);
                        var ff = new FontFamily(testFont.Name);

                        if (!typefaces.Contains(ff))
                        {
                            typefaces.Add(ff);
                        }
                    }
                    else if (fontFamily.IsStyleAvailable(System.Drawing.FontStyle.Bold))
                    {
                        var testFont = new System.Drawing.Font(fontFamily.Name, 10.0F, System.Drawing.FontStyle.Bold);
                        var ff = new FontFamily(testFont.Name);

                        if (!typefaces.Contains(ff))
                        {
                            typefaces.Add(ff);
                        }
                    }
                }
            }

            var remove = new List<FontFamily>();
            foreach (var fontFamily in typefaces)
            {
                try
                {
                    var typeFace = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                    GlyphTypeface outGlyph;

                    // A family whose normal typeface has no glyph typeface is recorded once in
                    // remove and logged; exceptions from the probe are handled the same way, with
                    // the exception message logged as well.
                    if (!typeFace.TryGetGlyphTypeface(out outGlyph))
                    {
                        if (!remove.Contains(fontFamily))
                        {
                            remove.Add(fontFamily);
                        }

                        logger.Info("skipping font: " + fontFamily.Source);
                    }
                }
                catch (Exception ex)
                {
                    if (!remove.Contains(fontFamily))
                    {
                        remove.Add(fontFamily);
                    }

                    logger.Info("skipping font: " + fontFamily.Source);
                    logger.Error(ex.Message);
                }
            }
        }

        private void uxSelectColor_Click(object sender, RoutedEventArgs e)
        {
            var colorPicker = new ColorPickerDialog();
            colorPicker.StartingColor = LayoutQR.Color;

            var result = colorPicker.ShowDialog();
            if (result != true)
                return;

            LayoutQR.Color = colorPicker.SelectedColor;
        }

    }
}
