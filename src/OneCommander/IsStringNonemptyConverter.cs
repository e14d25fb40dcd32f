/*
 * Converts a bound value to true only when it is a string with at least one character; null, empty
 * and non-string values give false. Converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace OneCommander
{
    public class IsStringNonemptyConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as String);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
