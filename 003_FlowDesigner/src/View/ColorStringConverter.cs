/*
 * Bridges WPF Color values and strings in bindings: Convert yields the colour's string form, and
 * ConvertBack parses a string through the System.Drawing color converter into a WPF Color. Null
 * input gives null one way and white the other, and any other type throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Flow.Designer.View
{
	public class ColorStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return null;

			if (value is Color)
				return value.ToString();

			throw new NotImplementedException("ColorStringConverter can't convert type: " + value.GetType().Name);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return Colors.White;

			if (value is string && targetType == typeof(Color))
			{
				System.Drawing.ColorConverter converter = new System.Drawing.ColorConverter();
				// Text the converter cannot parse gives white rather than an exception.
				if (!converter.IsValid(value))
					return Colors.White;

				System.Drawing.Color drawingColor = (System.Drawing.Color)converter.ConvertFromString(value.ToString());
				return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
			}

			throw new NotImplementedException("ColorStringConverter can't convert type: " + value.GetType().Name + " to " + targetType.FullName);
		}
	}
}
