using System.Globalization;

namespace MideTra.Converters
{
    /// <summary>
    /// ChatPage's message colour from MessageModel.IsIncoming: incoming light grey, own light blue.
    /// </summary>
    public class MAUIMessageColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Colors.LightGray : Color.FromArgb("#E6F0FF");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }

    /// <summary>
    /// ChatPage's message side from MessageModel.IsIncoming: incoming on the left, own on the right.
    /// </summary>
    public class MessageAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? LayoutOptions.Start : LayoutOptions.End;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
