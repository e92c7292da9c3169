/*
 * Shows an enum value as true when it equals the member named by the string parameter, so several
 * buttons can share one enum property. A parameter that is not a string, or a value that is not a
 * defined member, yields UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Schirmvideo.Converter
{
    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is string parameterString))
            {
                return DependencyProperty.UnsetValue;
            }

            if (!Enum.IsDefined(value.GetType(), value))
            {
                return DependencyProperty.UnsetValue;
            }

            // Enum.Parse throws when the parameter names no member of the value's type.
            object parameterValue = Enum.Parse(value.GetType(), parameterString);
            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string parameterString)
            {
                // Only a checked button writes its member; unchecking leaves the value to the
                // button that is checked instead.
                return value is true ? Enum.Parse(targetType, parameterString) : Binding.DoNothing;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
