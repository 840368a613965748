/*
 * WPF one-way converter that yields an indent of 0 for a null bound value and 16 for any other
 * value; converting back always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Flow.Designer.Helpers
{
    public class ConvertParentToIndent : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? 0 : 16;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw (new NotSupportedException("Not supported - ConvertBack should never be called in a OneWay Binding."));
        }
    }
}
