/*
 * Turns a hotkey enumeration value into its translated display text for WPF bindings, looking the
 * text up by the value's language key in the application's current language. It gives null in the
 * designer and an empty string for null, and works one way only.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using AbDefault;

using AlvaTec.Models;

namespace AlvaTec.Converter
{
    [ValueConversion(typeof(AlvaTecEnumeration), typeof(string))]
    public class HotkeyToStringConverter : IValueConverter
    {
        /// <summary>
        /// Created lazily on first access, only so the design-mode check has an element to ask.
        /// </summary>
        private FrameworkElement? _fe;
        private FrameworkElement Fe => _fe ??= new FrameworkElement();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (DesignerProperties.GetIsInDesignMode(Fe))
                return null;

            if (value == null)
                return "";

            // Any non-null value that is not an AlvaTecEnumeration throws here.
            var hotkey = (AlvaTecEnumeration)value;
            return AbstractApplication.Language!.GetTranslation(hotkey.LanguageKey);
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
