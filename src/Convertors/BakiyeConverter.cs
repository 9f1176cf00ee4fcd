/*
 * Formats a double balance as two-decimal text with TL and a letter: B when positive, A when zero
 * or negative. Any non-double value, decimal or null included, gives the fixed zero text.
 */
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace MideTra.Convertors
{
    public class BakiyeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double bakiye)
            {
                // Format: "Bakiye: (tutar) B veya A"
                string harf = bakiye > 0 ? "B" : "A"; // Bakiye > 0 => Borç, Bakiye < 0 => Alacak
                return $"Bakiye: {bakiye:N2} TL {harf}";
            }

            return "Bakiye: 0.00 TL A"; // Varsayılan olarak Alacak
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
