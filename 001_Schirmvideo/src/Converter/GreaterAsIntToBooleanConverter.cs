/*
 * Turns an int into true only when it is strictly greater than the integer in the string
 * parameter. For example, value 3 with "2" gives true and with "3" gives false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Schirmvideo.Converter
{
    [ValueConversion(typeof(int), typeof(bool))]
    public class GreaterAsIntToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is string parameterString))
            {
                return DependencyProperty.UnsetValue;
            }

            // A non-integer parameter or a non-int value yields UnsetValue, so the binding uses
            // its fallback.
            if (!int.TryParse(parameterString, out int compareIntValue))
            {
                return DependencyProperty.UnsetValue;
            }

            if (value is int intValue)
            {
                return intValue > compareIntValue;
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string parameterString)
            {
                return Enum.Parse(targetType, parameterString);
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
