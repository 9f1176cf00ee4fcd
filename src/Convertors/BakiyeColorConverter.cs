/*
 * Colors a balance: positive amounts are crimson, negative amounts forest green, and zero, null or
 * unreadable input black. Doubles, decimals and numeric strings are accepted.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Globalization;

namespace MideTra.Convertors
{
    public class BakiyeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Colors.Black;

            // Decimal, double veya string olarak alınan değeri parse et
            double deger = 0;

            if (value is double d)
                deger = d;
            else if (value is decimal dec)
                deger = (double)dec;
            else if (value is string s && double.TryParse(s, out double parsed))
                deger = parsed;

            // Renk belirleme
            if (deger > 0)
                return Color.FromRgb(220, 20, 60); // Kırmızı (Crimson)
            else if (deger < 0)
                return Color.FromRgb(34, 139, 34); // Yeşil (Forest Green)
            else
                return Colors.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
