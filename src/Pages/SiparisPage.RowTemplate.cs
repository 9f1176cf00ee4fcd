/*
 * Builds the code-defined row template for the order line list, creating a fresh set of controls
 * each time a row is realized. Fifteen bound labels made by CreateSatirHucresi fill grid columns 0
 * to 14, and a Detay/Sil button pair fills column 15. Column widths come from
 * SatirKolonGenislikleri. The grid sits inside a frame whose border color is bound to SiraNo
 * through a converter that FindConverter finds by key.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MideTra.Pages
{
    public partial class SiparisPage
    {
        /// <summary>
        /// Array index equals grid column index: cells use 0 to 14 and the buttons use 15, as in
        /// the header grid. Total row width is 1850 plus 15 one-unit gaps plus 2 of padding, 1867
        /// in all.
        /// </summary>
        private static readonly double[] SatirKolonGenislikleri =
        {
            100, 200, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 150, 200
        };

        // Sipariş satırı listesi için satır şablonu
        private DataTemplate CreateSiparisSatirTemplate()
        {
            // The factory lambda runs once per realized row, so every row gets its own controls
            // and event subscriptions, with nothing shared between rows.
            return new DataTemplate(() =>
            {
                var satirGrid = new Grid
                {
                    Padding = new Thickness(1),
                    ColumnSpacing = 1
                };
                // One absolute-width column per array entry; adding or removing an entry shifts
                // the column that each index below lands in.
                foreach (var genislik in SatirKolonGenislikleri)
                {
                    satirGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(genislik)));
                }

                // The integer argument is the grid column and has to match the header column of
                // the same field.
                satirGrid.Children.Add(CreateSatirHucresi("StokKodu", 0, TextAlignment.Start, bold: true, textColor: Colors.Blue));
                satirGrid.Children.Add(CreateSatirHucresi("StokAdi", 1, TextAlignment.Start, bold: true, textColor: Colors.Orange));
                satirGrid.Children.Add(CreateSatirHucresi("Miktar", 2, TextAlignment.Center, bold: true, textColor: Colors.Green));
                satirGrid.Children.Add(CreateSatirHucresi("BirimKodu", 3, TextAlignment.Center));
                // "{0:N2}" shows two decimals with group separators in the current culture, for
                // example 1234.5 becomes 1,234.50 under en-US. With ortala set, the label is
                // centered in its column, so End alignment only acts within the label's own width.
                satirGrid.Children.Add(CreateSatirHucresi("Fiyat", 4, TextAlignment.End, bold: true, stringFormat: "{0:N2}", ortala: true));
                satirGrid.Children.Add(CreateSatirHucresi("KdvOrani", 5, TextAlignment.Center));
                satirGrid.Children.Add(CreateSatirHucresi("Iskonto1", 6, TextAlignment.Center, stringFormat: "{0:N2}"));
                satirGrid.Children.Add(CreateSatirHucresi("Iskonto2", 7, TextAlignment.Center, stringFormat: "{0:N2}"));
                satirGrid.Children.Add(CreateSatirHucresi("Iskonto3", 8, TextAlignment.Center, stringFormat: "{0:N2}"));
                satirGrid.Children.Add(CreateSatirHucresi("Iskonto4", 9, TextAlignment.Center, stringFormat: "{0:N2}"));
                satirGrid.Children.Add(CreateSatirHucresi("Aciklama", 10, TextAlignment.Start));
                satirGrid.Children.Add(CreateSatirHucresi("KosulKodu", 11, TextAlignment.Start));
                satirGrid.Children.Add(CreateSatirHucresi("AraToplam", 12, TextAlignment.End, bold: true, textColor: Colors.Blue, stringFormat: "{0:N2}", ortala: true));
                satirGrid.Children.Add(CreateSatirHucresi("KdvToplami", 13, TextAlignment.End, bold: true, textColor: Colors.Orange, stringFormat: "{0:N2}", ortala: true));
                satirGrid.Children.Add(CreateSatirHucresi("GenelToplam", 14, TextAlignment.End, bold: true, textColor: Colors.Green, stringFormat: "{0:N2}", ortala: true));

                var btnDetay = new Button
                {
                    Text = "Detay",
                    WidthRequest = 80,
                    HeightRequest = 40
                };
                btnDetay.Clicked += OnDetayClicked;
                // Binding to "." passes the row's whole data item as CommandParameter, which the
                // Clicked handler can read from the sender.
                btnDetay.SetBinding(Button.CommandParameterProperty, new Binding("."));

                var btnSil = new Button
                {
                    Text = "Sil",
                    WidthRequest = 80,
                    HeightRequest = 40
                };
                btnSil.Clicked += OnSilClicked;
                btnSil.SetBinding(Button.CommandParameterProperty, new Binding("."));

                var butonStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 5,
                    Children = { btnDetay, btnSil }
                };

                // Two 80-wide buttons plus 5 of spacing take 165, which fits inside the 200-wide
                // last column.
                var butonGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children = { butonStack }
                };
                Grid.SetColumn(butonGrid, 15);
                satirGrid.Children.Add(butonGrid);

                var satirFrame = new Frame
                {
                    Padding = new Thickness(2),
                    Margin = new Thickness(0, 3),
                    HasShadow = false,
                    CornerRadius = 6,
                    Content = satirGrid
                };
                // The converter is looked up each time a row is built; if FindConverter returns
                // null, the binding is created with no converter.
                satirFrame.SetBinding(Microsoft.Maui.Controls.Frame.BorderColorProperty, new Binding("SiraNo", converter: FindConverter("AltRowColor")));

                return satirFrame;
            });
        }

        /// <summary>
        /// Optional arguments change the label only when given, so a call with defaults leaves
        /// font, color and horizontal options as they are.
        /// </summary>
        private static Label CreateSatirHucresi(string path, int column, TextAlignment alignment, bool bold = false, Color? textColor = null, string? stringFormat = null, bool ortala = false)
        {
            var label = new Label { HorizontalTextAlignment = alignment };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
            Grid.SetColumn(label, column);
            if (bold) label.FontAttributes = FontAttributes.Bold;
            if (textColor != null) label.TextColor = textColor;
            if (ortala) label.HorizontalOptions = LayoutOptions.Center;
            return label;
        }

        /// <summary>
        /// Page resources are checked before application resources. A page key that holds something
        /// other than an IValueConverter falls through to the application lookup, and null is
        /// returned when neither holds a converter.
        /// </summary>
        private IValueConverter? FindConverter(string key)
        {
            if (Resources.TryGetValue(key, out var value) && value is IValueConverter converter)
                return converter;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is IValueConverter appConverter)
                return appConverter;
            return null;
        }
    }
}
