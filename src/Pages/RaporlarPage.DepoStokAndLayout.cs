/*
 * Fetches a warehouse stock report from the configured web API and draws it as a bordered table in
 * the page's report grid. The same file also builds the page's controls in code.
 * LoadDepoStokRaporu reads the API address from the first Settings row in the local database. It
 * sends a GET with the license and tracking values as headers and the user, license, company and
 * warehouse code in the query, then rebuilds RaporGrid with a header row, one row per record and a
 * total row. RaporGrid is assigned only in InitializeComponent, so that must run before a report
 * is drawn.
 */
using System.Text.Json;
using MideTra.Models;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace MideTra.Pages
{
    public partial class RaporlarPage : ContentPage
    {
        /// <summary>
        /// Failures end in an alert, not a throw. This covers a missing settings row or empty URL
        /// and a non-success status, and the catch block reports any exception, such as a malformed
        /// URL or the 30-second timeout, with its message.
        /// </summary>
        async Task LoadDepoStokRaporu(int _depoKodu)
        {
            try
            {
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                var handler = new HttpClientHandler();

                // The client is disposed when the method returns, so its base address and headers
                // serve only this one request.
                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(30);
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // Text values are escaped and null ones are sent as empty strings; the warehouse
                // code is an int and goes in unescaped.
                var url = $"api/Rapor/GetDepoStokRaporu?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&depoKodu={_depoKodu}";
                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Case-insensitive matching lets camelCase JSON keys bind to the model's
                    // properties.
                    var gelenRapor = JsonSerializer.Deserialize<List<DepoStokRaporuModel>>(jsonResponse, options);

                    // A null or empty list leaves the grid's previous content in place, because
                    // clearing happens only inside this branch.
                    if (gelenRapor != null && gelenRapor.Count > 0)
                    {
                        // Eski içeriği temizle
                        RaporGrid.Children.Clear();
                        RaporGrid.RowDefinitions.Clear();
                        // Columns are cleared too because InitializeComponent starts the grid with
                        // three columns, while this table needs six, one per header.
                        RaporGrid.ColumnDefinitions.Clear();
                        // Accumulates each record's Miktar; the sum is printed with two decimals
                        // in the final row.
                        double toplamTutar = 0;

                        // Kolon sayısı
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                        // Başlık satırı
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        string[] headers = { "Stok Kodu", "Stok Adı", "Miktar", "Birim Kodu", "Depo Kodu", "Depo Adı" };
                        for (int i = 0; i < headers.Length; i++)
                        {
                            var headerLabel = new Label { Text = headers[i], FontAttributes = FontAttributes.Bold };
                            var headerFrame = new Frame
                            {
                                Content = headerLabel,
                                BorderColor = Colors.Black,
                                Padding = 2,
                                HasShadow = false
                            };
                            Grid.SetRow(headerFrame, 0);
                            Grid.SetColumn(headerFrame, i);
                            RaporGrid.Children.Add(headerFrame);
                        }

                        // Veri satırları
                        int rowIndex = 1;
                        foreach (var item in gelenRapor)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            // Null text fields fall back to fixed placeholder strings so every
                            // cell still gets a label.
                            var stokKoduLabel = new Label { Text = item.StokKodu ?? "Bilinmiyor" };
                            var stokAdiLabel = new Label { Text = item.StokAdi ?? "Bilinmiyor" };
                            var miktarLabel = new Label { Text = item.Miktar.ToString() ?? "0" };
                            var birimKoduLabel = new Label { Text = item.BirimKodu ?? "AD" };
                            var depoKoduLabel = new Label { Text = item.DepoKodu.ToString() ?? "-1" };
                            var depoAdiLabel = new Label { Text = item.DepoAdi ?? "Tanımsız" };
                            toplamTutar += item.Miktar;

                            // This order must match the headers array, since the loop index sets
                            // the column that places each value under its header.
                            var labels = new View[] { stokKoduLabel, stokAdiLabel, miktarLabel, birimKoduLabel, depoKoduLabel, depoAdiLabel };
                            for (int i = 0; i < labels.Length; i++)
                            {
                                var valueFrame = new Frame
                                {
                                    Content = labels[i],
                                    BorderColor = Colors.Black,
                                    Padding = 2,
                                    HasShadow = false
                                };
                                Grid.SetRow(valueFrame, rowIndex);
                                Grid.SetColumn(valueFrame, i);
                                RaporGrid.Children.Add(valueFrame);
                            }
                            rowIndex++;
                        }

                        // Toplam Satırı
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        var toplamLabel = new Label { Text = $"Toplam Tutar: {toplamTutar:N2} TL", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
                        var toplamFrame = new Frame
                        {
                            Content = toplamLabel,
                            BorderColor = Colors.Black,
                            Padding = 2,
                            HasShadow = false
                        };
                        Grid.SetRow(toplamFrame, rowIndex);
                        // The total occupies a single cell in column 3, under the Birim Kodu
                        // header.
                        Grid.SetColumn(toplamFrame, 3);
                        RaporGrid.Children.Add(toplamFrame);
                    }
                    else
                    {
                        await DisplayAlert("Bilgi", "Belirtilen Stok Raporu bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Depo Stok raporu alınamadı.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Pushes the sales and collection chart page, passing the license, tracking code, user
        /// name and company this page holds.
        /// </summary>
        private async void OnSatisVeTahsilatRaporlaButtonClicked(object sender, EventArgs e)
        {
            var satisTahsilatPage = new GrafikSatisTahsilatPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
            await Navigation.PushAsync(satisTahsilatPage);
        }

        /// <summary>
        /// RaporGrid is the container that each report load clears and refills.
        /// </summary>
        private DatePicker BaslangicTarihiPicker, BitisTarihiPicker;
        private Picker RaporTipiPicker;
        private Button RaporlaButton;
        private Grid RaporGrid;

        /// <summary>
        /// Builds the page in code. It creates two date pickers limited to 2000 through 2100, a
        /// picker of fourteen report types, the Raporla button wired to OnRaporlaButtonClicked, and
        /// an empty three-column grid. The grid sits in a ScrollView that scrolls both ways so wide
        /// tables stay reachable, and the whole stack is wrapped in an outer ScrollView.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Raporlar";

            var baslangicLabel = new Label
            {
                Text = "Başlangıç Tarihi",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };

            BaslangicTarihiPicker = new DatePicker
            {
                MinimumDate = new DateTime(2000, 1, 1),
                MaximumDate = new DateTime(2100, 1, 1),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var bitisLabel = new Label
            {
                Text = "Bitiş Tarihi",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 10, 0, 0)
            };

            BitisTarihiPicker = new DatePicker
            {
                MinimumDate = new DateTime(2000, 1, 1),
                MaximumDate = new DateTime(2100, 1, 1),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var raporTipiLabel = new Label
            {
                Text = "Rapor Tipi",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 10, 0, 0)
            };

            RaporTipiPicker = new Picker
            {
                Title = "Rapor Tipini Seçiniz",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = new string[]
                {
                    "Tahsilat",
                    "Masraf",
                    "Tahsilat ve Masraf",
                    "Satış",
                    "Satış ve Tahsilat",
                    "İrsaliye",
                    "Sipariş",
                    "Teklif",
                    "Alış İade",
                    "Satış İade",
                    "Araç Yükleme",
                    "Araç Boşaltma",
                    "Depo Stok Raporu",
                    "Ziyaret"
                }
            };

            RaporlaButton = new Button
            {
                Text = "Raporla",
                FontSize = 18,
                BackgroundColor = Colors.DodgerBlue,
                TextColor = Colors.White,
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalOptions = LayoutOptions.Center
            };
            RaporlaButton.Clicked += OnRaporlaButtonClicked;

            RaporGrid = new Grid
            {
                Margin = new Thickness(10)
            };
            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var raporScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Both,
                Margin = new Thickness(0, 20, 0, 0),
                Content = RaporGrid
            };

            var anaStack = new StackLayout
            {
                Padding = new Thickness(20)
            };
            anaStack.Children.Add(baslangicLabel);
            anaStack.Children.Add(BaslangicTarihiPicker);
            anaStack.Children.Add(bitisLabel);
            anaStack.Children.Add(BitisTarihiPicker);
            anaStack.Children.Add(raporTipiLabel);
            anaStack.Children.Add(RaporTipiPicker);
            anaStack.Children.Add(RaporlaButton);
            anaStack.Children.Add(raporScroll);

            Content = new ScrollView
            {
                Content = anaStack
            };
        }
    }
}
