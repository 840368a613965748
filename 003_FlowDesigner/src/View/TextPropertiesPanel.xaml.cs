/*
 * Edits the LayoutText held by a PropertiesPanelModel data context. Colour buttons open
 * ColorPickerDialog, alignment buttons set TextAlignment, and a field selector appends bracketed
 * data field placeholders to the text. On load it builds the font list from WPF system fonts plus
 * installed fonts that look like barcode fonts. It then drops any family that cannot give a glyph
 * typeface and binds the sorted result to the font combo box. The LayoutText property is read
 * again from the data context on every use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NLog;
using Flow.Designer.Model;
using Flow.Designer.Model.Designer;
using System.Windows.Media;
using Microsoft.Samples.CustomControls;
using Flow.Designer.Lib;
using System.Drawing.Text;

namespace Flow.Designer.View
{
	/// <summary>
	/// Interaction logic for TextPropertiesPanel.xaml
	/// </summary>
	public partial class TextPropertiesPanel : UserControl
	{
		static Logger logger = LogManager.GetCurrentClassLogger();

		public TextPropertiesPanel() : this(new string[0])
		{
		}

		public TextPropertiesPanel(string[] subjectFields)
		{
			InitializeComponent();

			// Fields are appended after any items the XAML declares; the selection handler treats
			// index 0 as a placeholder that inserts nothing.
			foreach (string subjectField in subjectFields)
			{
				uxDataFieldSelector.Items.Add(subjectField);
			}

			this.Loaded += new RoutedEventHandler(TextPropertiesPanel_Loaded);
			this.uxDataFieldSelector.SelectionChanged += new SelectionChangedEventHandler(uxDataFieldSelector_SelectionChanged);
            this.DataContextChanged += TextPropertiesPanel_DataContextChanged;
		}

        private void TextPropertiesPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var propertiesPanelModel = this.DataContext;
        }

        void uxDataFieldSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 and no selection (-1) are ignored, which also stops the reset to 0 at the
            // end of this handler from inserting anything when it raises the event again.
            if (uxDataFieldSelector.SelectedIndex <= 0)
                return;

            LayoutText layoutText = LayoutText;
            if (layoutText == null)
                return;


            // The default text "New Text" is replaced rather than extended, so choosing field Name
            // gives "[Name]", while "Hi " becomes "Hi [Name]".
            if (layoutText.Text == "New Text") layoutText.Text = "";

            layoutText.Text += string.Format("[{0}]", this.uxDataFieldSelector.SelectedItem.ToString());

            // Resetting to the first item lets the same field be chosen again to insert it a
            // second time.
            uxDataFieldSelector.SelectedIndex = 0;
        }

		public LayoutText LayoutText
		{
			get
			{
				// Returns null when the context is not a PropertiesPanelModel or its item is not
				// text, so the handlers below that dereference it need a text item selected.
				if (DataContext == null || !(DataContext is PropertiesPanelModel))
					return null;

				PropertiesPanelModel model = DataContext as PropertiesPanelModel;
				if (model.LayoutItem is LayoutText == false)
					return null;

				LayoutText layoutText = model.LayoutItem as LayoutText;
				return layoutText;
			}
		}

		void TextPropertiesPanel_Loaded(object sender, RoutedEventArgs e)
		{
			// font
			var fonts = Fonts.SystemFontFamilies.ToList();

			// add barcode fonts
			using (InstalledFontCollection installedFontCollection = new InstalledFontCollection())
			{
				// Installed GDI+ families whose lower-cased names start with "bc" or contain
				// "barcode" count as barcode fonts and are added to the list.
				var fontFamilies = installedFontCollection.Families;
				foreach (var fontFamily in fontFamilies)
				{
					if (fontFamily.Name.ToLower().StartsWith("bc") || fontFamily.Name.ToLower().Contains("barcode"))
					{
						// The Regular style is preferred and Bold is the fallback; families with
						// neither are left out. The name read back from a System.Drawing.Font
						// becomes a WPF FontFamily, which is added only if it is not already
						// listed.
						if (fontFamily.IsStyleAvailable(System.Drawing.FontStyle.Regular))
						{
                            System.Drawing.Font barcodeFont = new System.Drawing.Font(fontFamily.Name, 10);
                            FontFamily family = new FontFamily(barcodeFont.Name);
                            if(!fonts.Contains(family))
							    fonts.Add(family);
						}
						else if (fontFamily.IsStyleAvailable(System.Drawing.FontStyle.Bold))
						{
                            System.Drawing.Font barcodeFont = new System.Drawing.Font(fontFamily.Name, 10, System.Drawing.FontStyle.Bold);
                            FontFamily family = new FontFamily(barcodeFont.Name);
                            if(!fonts.Contains(family))
                                fonts.Add(family);
						}
					}
				}
			}
            
            // Broken families are collected and removed after the loop because the list cannot be
            // changed while it is being enumerated.
            List<FontFamily> bad_font_list = new List<FontFamily>();

            //Ok, at this point we have a list of installed fonts (WPF fonts) and installed barcode Fonts
            //However, some of these may be undownloadable or otherwise broken.  They are then added to bad_font_list[] and removed before moving on
            foreach (FontFamily font_family in fonts)
            {
                try
                {
                    //attempt to construct a typeface.  If this fails, we have a bad font and put it into the bad_font_list[] - if it succeeds, no action
                    Typeface test_typeface = new Typeface(font_family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                    GlyphTypeface glyphTypeface;
                    // A family that constructs but yields no glyph typeface for normal style,
                    // weight and stretch is treated as broken too.
                    if (!test_typeface.TryGetGlyphTypeface(out glyphTypeface))
                    {
                        if (!bad_font_list.Contains(font_family))
                            bad_font_list.Add(font_family);

                        logger.Info("skipping font: " + font_family.Source);
                    }
                }
                catch (Exception exc)
                {
                    if (!bad_font_list.Contains(font_family))
                        bad_font_list.Add(font_family);

                    logger.Info("skipping font: " + font_family.Source);
                    logger.Error(exc.Message);
                }
            }

            //Remove all the gicked fonts
            foreach (FontFamily bad_font in bad_font_list)
                fonts.Remove(bad_font);

            //set sorted combo box items
            this.uxFontFamilies.ItemsSource = fonts.OrderBy(f => f.ToString());
		}

		private void uxSelectColor_Click(object sender, RoutedEventArgs e)
		{
			ColorPickerDialog dlg = new ColorPickerDialog();
			// Each colour picker starts from the current value and writes back only when the
			// dialog returns true.
			dlg.StartingColor = LayoutText.Color;

			bool? result = dlg.ShowDialog();

			if (result == true)
			{
				LayoutText.Color = dlg.SelectedColor;
			}
		}

		private void uxSelectDropShadowColor_Click(object sender, RoutedEventArgs e)
		{
			ColorPickerDialog dlg = new ColorPickerDialog();
			dlg.StartingColor = LayoutText.DropShadow.Color;
			bool? result = dlg.ShowDialog();

			if (result == true)
			{
				LayoutText.DropShadow.Color = dlg.SelectedColor;
			}
		}

		private void uxSelectStrokeColor_Click(object sender, RoutedEventArgs e)
		{
			ColorPickerDialog dlg = new ColorPickerDialog();
			dlg.StartingColor = LayoutText.StrokeColor;
			bool? result = dlg.ShowDialog();

			if (result == true)
			{
				LayoutText.StrokeColor = dlg.SelectedColor;
			}
		}

		private void uxLeftAlignment_Click(object sender, RoutedEventArgs e)
		{
			LayoutText.TextAlignment = TextAlignment.Left;
		}

		private void uxCenterAlignment_Click(object sender, RoutedEventArgs e)
		{
			LayoutText.TextAlignment = TextAlignment.Center;
		}

		private void uxRightAlignment_Click(object sender, RoutedEventArgs e)
		{
			LayoutText.TextAlignment = TextAlignment.Right;
		}
	}
}
