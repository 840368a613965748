/*
 * Scales a pixel length (96 per inch) into the chosen GraphicsUnits for display and back again;
 * both directions use the same PixelsPerUnit factor.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Flow.Designer.Model.Settings;

namespace Flow.Designer.Lib.Converters
{
    /// <summary>
    /// Shows a length held in 96-per-inch pixels in the chosen graphics units and reads it back.
    /// </summary>
    public class PixelGraphicsUnitConverter : IValueConverter
    {
        public GraphicsUnits GraphicsUnits { get; set; }

        private double PixelsPerUnit
        {
            get
            {
                switch (GraphicsUnits)
                {
                    case GraphicsUnits.Inches:
                        return 96d;
                    case GraphicsUnits.Centimeters:
                        return 96d / 2.54d;
                    // Pixels, and any unit not listed above, use a factor of 1.
                    default:
                        return 1d;
                }
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // Pixels round to whole numbers and other units to 3 decimals; for example, 96 px in
            // Centimeters is 96 / 37.795… = 2.54.
            var units = Math.Round(System.Convert.ToDouble(value, culture) / PixelsPerUnit, GraphicsUnits == GraphicsUnits.Pixels ? 0 : 3);
            if (targetType == typeof(string)) return units.ToString(culture);
            return units;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double units;
            // Null or unparseable text returns Binding.DoNothing, so the bound pixel value is left
            // unchanged; for example, 2.54 cm reads back as 96 px.
            if (value == null || !double.TryParse(value.ToString(), NumberStyles.Float, culture, out units))
                return Binding.DoNothing;
            return units * PixelsPerUnit;
        }
    }
}
