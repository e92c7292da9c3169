/*
 * Turns a HoverBrush setting into display text looked up in the "Schirmvideo" translation section.
 * A null value counts as Red. In design mode it returns null before calling
 * AbstractApplication.Language.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using AbDefault;

using Schirmvideo.Model;

namespace Schirmvideo.Converter
{
    [ValueConversion(typeof(HoverBrush), typeof(string))]
    public class HoverBrushToStringConverter : IValueConverter
    {
        // Cache a private FrameworkElement for use in design mode checks
        // Only lazy-loaded when first needed, so we don't pay the cost unless it's necessary
        private FrameworkElement _fe;

        /// <summary>
        /// A single element serves every design mode check made by this converter instance.
        /// </summary>
        private FrameworkElement Fe => _fe ?? (_fe = new FrameworkElement());

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (DesignerProperties.GetIsInDesignMode(Fe))
            {
                return null;
            }

            if (value == null)
            {
                value = HoverBrush.Red;
            }

            // Casting a value that is neither null nor a HoverBrush throws InvalidCastException.
            HoverBrush hoverBrush = (HoverBrush)value;
            switch (hoverBrush)
            {
                case HoverBrush.Red:
                    return AbstractApplication.Language.GetTranslation("Schirmvideo", "Schirmvideo.Settings.HoverBrush.Red");
                case HoverBrush.Transparent:
                    return AbstractApplication.Language.GetTranslation("Schirmvideo", "Schirmvideo.Settings.HoverBrush.Transparent");
            }

            // Reached only for values outside Red and Transparent, such as an integer 5 cast to
            // HoverBrush, which prints as "5".
            return hoverBrush.ToString();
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
