/*
 * Looks up one field of a subject's data for a multi-binding. The first value is a field name
 * string and the second a SubjectDataCollection, which is indexed by that name. Any other input
 * shape yields null, and ConvertBack returns null.
 */
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Windows.Data;

namespace Flow.Controls.View.RecordDisplay
{
    public class SubjectDataConverter :  System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return null;
            if(!(values[0] is string))
                return null;
            if(!(values[1] is SubjectDataCollection))
                return null;
            if(values[1] == null)
                return null;


            string fieldName = (string)values[0];


           // The result is whatever the collection's string indexer returns for that field name.
           return ((SubjectDataCollection)values[1])[fieldName];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
