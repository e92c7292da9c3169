/*
 * Maps a HoverBrush setting to a brush from the main window's resources: Red gives the main color
 * brush and Transparent gives the transparent brush. Brushes.Red is returned for a null value,
 * when there is no main window yet, or for any other member.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using AbDefault;

using Schirmvideo.Model;

namespace Schirmvideo.Converter
{
    [ValueConversion(typeof(HoverBrush), typeof(Brush))]
    public class HoverBrushToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Brushes.Red;
            }

            HoverBrush hoverBrush = (HoverBrush)value;

            Window mainWindow = Application.Current.MainWindow;
            if (mainWindow != null)
            {
                switch (hoverBrush)
                {
                    case HoverBrush.Red:
                        // FindResource searches the window's resources and then the application's,
                        // and throws if the key is absent. The `as Brush` cast turns a non-brush
                        // resource into null.
                        return mainWindow.FindResource("Schirmvideo-MainColorBrush") as Brush;
                    case HoverBrush.Transparent:
                        return mainWindow.FindResource("Schirmvideo-TransparentColorBrush") as Brush;
                }
            }

            return Brushes.Red;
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
