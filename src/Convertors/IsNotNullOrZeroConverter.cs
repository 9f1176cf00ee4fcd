using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace MideTra.Convertors
{
    /// <summary>
    /// True only for a non-zero string, double, decimal or int. Null, blank, "0" and any other type
    /// are false.
    /// </summary>
    public class IsNotNullOrZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;

            // Eğer string ise: null, empty veya "0" değilse true döndür
            if (value is string strVal)
            {
                // Only the exact text "0" counts as zero, so "0.0" or "00" gives true.
                return !string.IsNullOrWhiteSpace(strVal) && strVal != "0";
            }

            // Eğer double ise: 0 değilse true döndür
            if (value is double dblVal)
            {
                return dblVal != 0;
            }

            // Eğer decimal ise: 0 değilse true döndür
            if (value is decimal decVal)
            {
                return decVal != 0m;
            }

            // Eğer int ise: 0 değilse true döndür
            if (value is int intVal)
            {
                return intVal != 0;
            }

            // Diğer tipler için false döndür
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
