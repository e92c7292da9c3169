/*
 * Turns a WPF Key into its enum name for display, e.g. Key.F5 becomes "F5". It gives null in the
 * designer and an empty string for null, and works one way only.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AlvaTec.Converter
{
    [ValueConversion(typeof(Key), typeof(string))]
    public class KeyToStringConverter : IValueConverter
    {
        private FrameworkElement? _fe;
        private FrameworkElement Fe => _fe ??= new FrameworkElement();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (DesignerProperties.GetIsInDesignMode(Fe))
                return null;

            if (value == null)
                return "";

            // Any non-null value that is not a Key throws on this unbox.
            var key = (Key)value;
            return key.ToString();
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
