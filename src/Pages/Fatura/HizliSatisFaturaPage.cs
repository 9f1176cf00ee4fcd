using Microsoft.Maui.Layouts;
using MideTra.Pages.Fatura;

namespace MideTra.Pages.Fatura
{
    public partial class HizliSatisFaturaPage : ContentPage
    {

        private DataTemplate LoadDataTemplate()
        {

            // The factory runs for each row the list creates, so every row gets its own controls
            // and its own handler subscriptions.
            return new DataTemplate(() =>
            {
                // Column widths are fixed so every row lines up regardless of screen width: 1250
                // for columns, plus 9 for spacing and 2 for padding, gives 1261 units.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                     {
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(200) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(150) },
                         new ColumnDefinition { Width = new GridLength(200) }
                     },
                    ColumnSpacing = 1,
                    Padding = 1
                };

                // Stok Kodu
                var stokKoduLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue };
                stokKoduLabel.SetBinding(Label.TextProperty, new Binding("StokKodu"));
                // The column index must match the ColumnDefinitions order above; the row defaults
                // to 0.
                grid.Add(stokKoduLabel, 0);


                // Stok Adı
                var stokAdiLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Orange };
                stokAdiLabel.SetBinding(Label.TextProperty, new Binding("StokAdi"));
                grid.Add(stokAdiLabel, 1);


                // Miktar
                var miktarLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Green, HorizontalTextAlignment = TextAlignment.Center };
                miktarLabel.SetBinding(Label.TextProperty, new Binding("Miktar"));
                grid.Add(miktarLabel, 2);

                // Birim Kodu
                var birimKoduLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                birimKoduLabel.SetBinding(Label.TextProperty, new Binding("BirimKodu"));
                grid.Add(birimKoduLabel, 3);

                // Fiyat
                var fiyatLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End };
                // N2 uses the current culture, for example 1234.5 shows as "1,234.50" in en-US and
                // "1.234,50" in tr-TR.
                fiyatLabel.SetBinding(Label.TextProperty, new Binding("Fiyat", stringFormat: "{0:N2}"));
                grid.Add(fiyatLabel, 4);

                // KDV Oranı
                var kdvOraniLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                // The rate is shown unformatted, unlike the money columns.
                kdvOraniLabel.SetBinding(Label.TextProperty, new Binding("KdvOrani"));
                grid.Add(kdvOraniLabel, 5);

                // Ara Toplam
                var araToplamLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue, HorizontalTextAlignment = TextAlignment.End };
                araToplamLabel.SetBinding(Label.TextProperty, new Binding("AraToplam", stringFormat: "{0:N2}"));
                grid.Add(araToplamLabel, 6);

                // KDV Toplamı
                var kdvToplamiLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = Colors.Orange, HorizontalTextAlignment = TextAlignment.End };
                kdvToplamiLabel.SetBinding(Label.TextProperty, new Binding("KdvToplami", stringFormat: "{0:N2}"));
                grid.Add(kdvToplamiLabel, 7);

                // Genel Toplam
                var genelToplamLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = Colors.Green, HorizontalTextAlignment = TextAlignment.End };
                genelToplamLabel.SetBinding(Label.TextProperty, new Binding("GenelToplam", stringFormat: "{0:N2}"));
                grid.Add(genelToplamLabel, 8);



                // Butonlar
                var detayButton = new Button { Text = "Detay", WidthRequest = 80, HeightRequest = 40 };
                detayButton.Clicked += OnDetayClicked;
                // Binding "." passes the whole row item, not one field, so the click handlers can
                // read the line from the sender's CommandParameter. Clicked is used instead of
                // Command, so the parameter is only carried as data.
                detayButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                var silButton = new Button { Text = "Sil", WidthRequest = 80, HeightRequest = 40 };
                silButton.Clicked += OnSilClicked;
                silButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                // Two 80-wide buttons plus 5 spacing take 165, which fits the 200-wide last
                // column.
                var buttonStack = new HorizontalStackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 5,
                    Children =
                     {
                         detayButton,
                         silButton
                     }
                };

                var buttonGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children = { buttonStack }
                };
                grid.Add(buttonGrid, 9);

                return grid;
            });

        }
    }
}
