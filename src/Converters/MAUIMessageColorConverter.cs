using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Globalization;

namespace MideTra.Converters
{
    /// <summary>
    /// Chat bubble colour from IsIncoming: incoming messages light grey, the user's own light green.
    /// </summary>
    public class MAUIMessageColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool gelen && gelen
                ? Color.FromArgb("#ECEFF1")
                : Color.FromArgb("#DCF8C6");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
