using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace MideTra.Converters
{
    /// <summary>
    /// Chat bubble side from IsIncoming: incoming messages on the left, the user's own on the right.
    /// </summary>
    public class MessageAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool gelen && gelen
                ? LayoutOptions.Start
                : LayoutOptions.End;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
