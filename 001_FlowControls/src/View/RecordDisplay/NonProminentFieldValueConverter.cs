/*
 * Turns two bound booleans into a Visibility. The first value is read as isProminent and the
 * second as isMemberOfDiffTeam. The result is Collapsed only when the first is true and the second
 * is false. Every other case is Visible, including a null array and inputs that are not booleans.
 */
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Windows;
using System.Windows.Data;

namespace Flow.Controls.View.RecordDisplay
{
    public class NonProminentFieldValueConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return Visibility.Visible;
            }
            if (!(values[0] is bool))
            {
                return Visibility.Visible;
            }
            if (!(values[1] is bool) || values[1] == null)
            {
                return Visibility.Visible;
            }


            Boolean isProminent = (Boolean)values[0];


            Boolean isMemberOfDiffTeam = (Boolean)values[1];

            // Example: {true, false} gives Collapsed, while {true, true}, {false, false} and
            // {false, true} all give Visible.
            if (isProminent == true && isMemberOfDiffTeam == false)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
