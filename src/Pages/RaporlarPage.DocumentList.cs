/*
 * Builds the report page's content in code from a list of FaturaMasterModel documents. Only
 * entries whose EvrakTipi is "IRSALIYE" or "FATURA" are shown, each as a framed card with type,
 * date, title and series-sequence. Tapping a card asks for confirmation, loads customer details
 * and opens FaturaPage for that document, passing false as its last argument.
 */
using System.Net.Http.Json;
using MideTra.Models;

namespace MideTra.Pages
{
    public partial class RaporlarPage : ContentPage
    {

        /// <summary>
        /// The type filter compares exact strings, so a type stored in a different letter case is
        /// not shown.
        /// </summary>
        public RaporlarPage(List<FaturaMasterModel> evrakList)
        {
            // Evrak listesini filtrele
            var filteredList = evrakList.Where(e => (e.EvrakTipi == "IRSALIYE" || e.EvrakTipi == "FATURA")).ToList();
            var evrakStack = new VerticalStackLayout();

            foreach (var evrak in filteredList)
            {
                var grid = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                    ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
                };
                grid.Add(new Label { Text = $"Evrak Tipi: {evrak.EvrakTipi}", FontAttributes = FontAttributes.Bold, FontSize = 14 }, 0, 0);
                // The date uses the current culture's abbreviated month names.
                grid.Add(new Label { Text = $"Tarih: {evrak.Tarih:dd MMM yyyy}", TextColor = Colors.Gray }, 0, 1);
                grid.Add(new Label { Text = $"Unvan: {evrak.MusteriAdi}", TextColor = Colors.Gray }, 0, 2);
                // Series and sequence sit right-aligned in the second column of the first row,
                // beside the type label.
                grid.Add(new Label { Text = $"{evrak.EvrakSeri}-{evrak.EvrakSira}", HorizontalOptions = LayoutOptions.End, FontSize = 14 }, 1, 0);

                var frame = new Frame
                {
                    Padding = 10,
                    Margin = new Thickness(5),
                    BorderColor = Colors.Gray,
                    BackgroundColor = Colors.White,
                    CornerRadius = 15, // Yuvarlatılmış kenarlar
                    HasShadow = false, // Gölge efektini kapat
                    Content = grid
                };

                var tapGestureRecognizer = new TapGestureRecognizer();
                // Each handler captures the evrak from its own loop pass, so tapping a card opens
                // that card's document.
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    bool navigateToDetail2 = await DisplayAlert("Detay", "Detayına gitmek ister misiniz?", "Evet", "Hayır");
                    if (navigateToDetail2)
                    {
                        var musteri = evrakList.FirstOrDefault();
                        // AdresNo is read from the first element of evrakList; an empty list or a
                        // missing AdresNo sends "0".
                        var adresNo = musteri?.AdresNo?.ToString() ?? "0"; // AdresNo varsa string'e çevrilsin, yoksa "0" kullanılsın.

                        // Awaited before navigation, so the customer details are loaded by the
                        // time _musteriDetayModel is passed to FaturaPage.
                        await LoadMusteriDetails(evrak.MusteriKodu, adresNo);
                        await Navigation.PushAsync(new FaturaPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, evrak, _musteriDetayModel, false));
                    }
                };
                frame.GestureRecognizers.Add(tapGestureRecognizer);
                evrakStack.Add(frame);
            }
            Content = new ScrollView { Content = evrakStack };
        }
    }
}
