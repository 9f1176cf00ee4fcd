/*
 * Fetches a collection, expense or combined report for a date range and lays it out as a bordered
 * table in RaporGrid. The API address comes from the stored Settings row. The endpoint follows
 * raporTipi, and the rows are filtered again on the device by date and kind and sorted by date.
 * Each row's amount is added into a total shown in a last row. The request carries the page's
 * license and GPS code as headers, and the user, license and company as query values. Failures
 * before the table is built end in an alert and an early return, leaving the grid as it was.
 */
using System.Text.Json;
using MideTra.Models;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace MideTra.Pages
{
    public partial class RaporlarPage
    {
        // Tahsilat / Masraf / Tahsilat ve Masraf raporunu çek ve göster (grafik sayfalarıyla aynı uç noktalar)
        private async Task LoadTahsilatRaporu(DateTime baslangicTarihi, DateTime bitisTarihi, string raporTipi)
        {
            try
            {
                // The API root is read from the database on every call, so a changed setting
                // applies to the next report without reopening the page.
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                // "MASRAF" selects GetMasrafRaporu, "TAHSILATVEMASRAF" selects
                // GetTahsilatMasrafRaporu, and any other value, "TAHSILAT" included, falls to
                // GetTahsilatRaporu.
                string endpoint = raporTipi == "MASRAF" ? "GetMasrafRaporu" : raporTipi == "TAHSILATVEMASRAF" ? "GetTahsilatMasrafRaporu" : "GetTahsilatRaporu";
                var handler = new HttpClientHandler();
                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.BaseAddress = new Uri(settings.ApiUrl);
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // The range is sent as the start day at 00:00:00 and the end day at 23:59:00,
                    // each escaped, together with the user, license and company values; a null
                    // value is sent as empty.
                    var response = await client.GetAsync($"api/Rapor/{endpoint}?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                    if (!response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Hata", "Tahsilat / masraf raporu alınamadı.", "Tamam");
                        return;
                    }

                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Matching is case-insensitive, so lower-case or camel-case property names
                    // from the server still fill the model; a JSON null body becomes an empty list
                    // below and ends in the no-records message.
                    var kayitlar = JsonSerializer.Deserialize<List<TahsilatRaporuModel>>(jsonResponse, options);

                    // Grafik sayfalarındaki gibi: tahsilatta yalnız "A" hareketleri, tutar Borc > 0 ise Borc, değilse Alacak
                    var liste = (kayitlar ?? new List<TahsilatRaporuModel>())
                        .Where(d => d.Tarih >= baslangicTarihi.Date && d.Tarih < bitisTarihi.Date.AddDays(1))
                        .Where(d => (d.EvrakTipi == "TAHSILAT" && d.HareketTuru == "A" && raporTipi != "MASRAF")
                                 || (d.EvrakTipi == "MASRAF" && raporTipi != "TAHSILAT"))
                        .OrderBy(d => d.Tarih)
                        .ToList();

                    // An empty result returns before the grid is cleared, so the previously shown
                    // report stays on screen behind the message.
                    if (liste.Count == 0)
                    {
                        await DisplayAlert("Bilgi", "Belirtilen tarih aralığında kayıt bulunamadı.", "Tamam");
                        return;
                    }

                    RaporGrid.Children.Clear();
                    RaporGrid.RowDefinitions.Clear();
                    RaporGrid.ColumnDefinitions.Clear();

                    string[] headers = { "Tarih", "Müşteri Kodu", "Ünvan", "Evrak Tipi", "Evrak Seri", "Evrak Sıra", "Ödeme Tipi", "Kasa Kodu", "Döviz Tipi", "Tutar" };
                    // Only the title column (index 2) takes the remaining width; the other columns
                    // size to their content.
                    for (int i = 0; i < headers.Length; i++)
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = i == 2 ? GridLength.Star : GridLength.Auto });

                    RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    for (int i = 0; i < headers.Length; i++)
                    {
                        var frame = new Frame { Content = new Label { Text = headers[i], FontAttributes = FontAttributes.Bold }, BorderColor = Colors.Black, Padding = 2, HasShadow = false };
                        Grid.SetRow(frame, 0);
                        Grid.SetColumn(frame, i);
                        RaporGrid.Children.Add(frame);
                    }

                    double toplamTutar = 0;
                    int rowIndex = 1;
                    foreach (var kayit in liste)
                    {
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // Amount rule: Borc 200 with Alacak 50 gives 200, and Borc 0 with Alacak
                        // 150 gives 150; a negative Borc also falls back to Alacak.
                        double tutar = kayit.Borc > 0 ? kayit.Borc : kayit.Alacak;
                        toplamTutar += tutar;

                        // The cells follow the header order, so the "Ödeme Tipi" column shows
                        // Aciklama; missing texts show "Bilinmiyor" or "-".
                        string[] hucreler = { kayit.Tarih.ToString("dd.MM.yyyy"), kayit.MusteriKodu ?? "Bilinmiyor", kayit.Unvan ?? "Bilinmiyor", kayit.EvrakTipi ?? "-",
                                              kayit.EvrakSeri ?? "-", kayit.EvrakSiraNo.ToString(), kayit.Aciklama ?? "-", kayit.KasaKodu ?? "-", kayit.DovizTipi ?? "-", $"{tutar:N2} TL" };
                        for (int i = 0; i < hucreler.Length; i++)
                        {
                            var frame = new Frame { Content = new Label { Text = hucreler[i] }, BorderColor = Colors.Black, Padding = 2, HasShadow = false };
                            Grid.SetRow(frame, rowIndex);
                            Grid.SetColumn(frame, i);
                            RaporGrid.Children.Add(frame);
                        }
                        rowIndex++;
                    }

                    // The total goes one row below the last record under the Tutar column: the
                    // header is row 0, n records fill rows 1..n, and the total sits in row n+1.
                    RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var toplamFrame = new Frame { Content = new Label { Text = $"Toplam Tutar: {toplamTutar:N2} TL", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green }, BorderColor = Colors.Black, Padding = 2, HasShadow = false };
                    Grid.SetRow(toplamFrame, rowIndex);
                    Grid.SetColumn(toplamFrame, headers.Length - 1);
                    RaporGrid.Children.Add(toplamFrame);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }
    }
}
