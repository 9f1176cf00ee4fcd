/*
 * Binding converter that turns a number into a row background: even values give white, odd values
 * light blue, and anything not readable as an integer gives light gray. Only the forward direction
 * is supported.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Globalization;

namespace MideTra.Converters
{
    public class AlternatingRowColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return Colors.LightGray;

                // Direkt int ise:
                if (value is int number)
                {
                    // Negative odd numbers give -1 from %, which is not 0, so they also get light
                    // blue.
                    return number % 2 == 0
                        ? Colors.White
                        : Color.FromHex("#E6F0FF");
                }

                // Nullable<int> ise:
                var nullableInt = value as int?;
                if (nullableInt.HasValue)
                {
                    return nullableInt.Value % 2 == 0
                        ? Colors.White
                        : Color.FromHex("#E6F0FF");
                }

                // Bu noktaya düştüyse value int tipinde değildir.
                // string'e çevirip parse etmeyi deneyin:
                if (int.TryParse(value.ToString(), out int parsedVal))
                {
                    // This covers strings and other values whose text is an integer; for example
                    // "7" parses to 7 and gives light blue.
                    return parsedVal % 2 == 0
                        ? Colors.White
                        : Color.FromHex("#E6F0FF");
                }

                return Colors.LightGray;
            }
            catch
            {
                // Herhangi bir hata olursa fallback
                try
                {
                    // Hash üzerinden bir renk seç:
                    string txt = value?.ToString() ?? string.Empty;
                    // The fallback uses the parity of the text's hash. Math.Abs throws on
                    // int.MinValue, and the inner catch turns that into white.
                    return Math.Abs(txt.GetHashCode()) % 2 == 0
                        ? Colors.White
                        : Color.FromHex("#E6F0FF");
                }
                catch
                {
                    return Colors.White;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
