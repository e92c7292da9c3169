/*
 * Shows an EncodingResolution as the text of its Description attribute, so P1080 reads
 * "1920x1080". Any exception during the cast or lookup yields "Error".
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

using Schirmvideo.Model;

namespace Schirmvideo.Converter
{
    [ValueConversion(typeof(EncodingResolution), typeof(string))]
    public class ResolutionToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                EncodingResolution resolution = (EncodingResolution)value;
                return GetEnumDescription(resolution);
            }
            catch (Exception)
            {
                return "Error";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }

        private string GetEnumDescription(Enum enumObj)
        {
            // For an undefined value such as 99, GetField returns null. The exception that follows
            // makes Convert return "Error".
            object[] attributes = enumObj.GetType()
                    .GetField(enumObj.ToString())
                    .GetCustomAttributes(false);

            // Only the first attribute is read. A member with no attributes falls back to its
            // name.
            return attributes.Length == 0
                ? enumObj.ToString()
                : (attributes[0] as DescriptionAttribute).Description;
        }
    }
}
