/*
 * Splits a ModifierKeys flag set into a list of short labels so a view can show each modifier of a
 * hotkey as its own item. It gives null in the designer, and an empty list for null or
 * ModifierKeys.None, because no HasFlag check below matches zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AlvaTec.Converter
{
    [ValueConversion(typeof(ModifierKeys), typeof(List<string>))]
    public class ModifierKeysToStringsConverter : IValueConverter
    {
        private FrameworkElement? _fe;
        private FrameworkElement Fe => _fe ??= new FrameworkElement();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (DesignerProperties.GetIsInDesignMode(Fe))
                return null;

            // A new list is built on every call, so separate bindings never share one instance.
            var modifiers = new List<string>();

            if (value == null)
                return modifiers;

            var modifierKeys = (ModifierKeys)value;

            // The checks run in this fixed order, so Shift|Control becomes ["Ctrl", "Shift"]
            // however the flags were combined.
            if (modifierKeys.HasFlag(ModifierKeys.Control))
                modifiers.Add("Ctrl");

            if (modifierKeys.HasFlag(ModifierKeys.Alt))
                modifiers.Add("Alt");

            if (modifierKeys.HasFlag(ModifierKeys.Shift))
                modifiers.Add("Shift");

            if (modifierKeys.HasFlag(ModifierKeys.Windows))
                modifiers.Add("Win");

            return modifiers;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
