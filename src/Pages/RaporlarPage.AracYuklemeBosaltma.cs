/*
 * Fetches two date-range reports, vehicle loading and vehicle unloading, from a web API and draws
 * the returned documents as a bordered table in RaporGrid. Each method reads the API base address
 * from the first Settings row in the local database. It sends a GET with license and GPS tracking
 * headers plus user, company and warehouse query values, then deserializes the JSON body into
 * DepoTransferMasterModel items. A non-empty result from either method clears and rebuilds the
 * shared RaporGrid, replacing whatever it held, and each row is tappable and hands its document
 * and the full list to OnDepoTransferTitleClick. Errors and empty results are shown as alerts, not
 * thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MideTra.Models;

namespace MideTra.Pages
{
    public partial class RaporlarPage : ContentPage
    {
        /// <summary>
        /// Builds the loading report for the inclusive day range baslangicTarihi to bitisTarihi; it
        /// returns nothing and reports every outcome through the grid or an alert.
        /// </summary>
        private async Task LoadAracYuklemeRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
        {
            // Any exception below, including a timeout, an invalid base address or malformed JSON,
            // ends in the single catch alert at the bottom.
            try
            {
                // FirstOrDefaultAsync yields null when the Settings table is empty, and only the
                // first row's ApiUrl is ever used.
                var settings = await App.Database.Table<MideTra.Models.Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                var handler = new HttpClientHandler();

                // A new client is created per call and disposed when the method exits; this
                // constructor also disposes the handler.
                using var client = new HttpClient(handler);
                // A request slower than 30 seconds throws, and the catch block reports it.
                client.Timeout = TimeSpan.FromSeconds(30);
                // The relative request path below is resolved against this Uri, so a base path
                // without a trailing slash loses its last segment.
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);



                // Returns "0" when the PlasiyerCikisDepo preference has never been stored.
                var DepoKodu = Preferences.Default.Get("PlasiyerCikisDepo", "0"); // "0" default, null olursa
                // The start date is sent at 00:00:00 and the end date at 23:59:00, so both
                // boundary days are queried. Null user, license or company fields are sent as
                // empty strings.
                var response = await client.GetAsync(
   $"api/Rapor/GetAracYuklemeRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(this._lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&depoKodu={DepoKodu ?? "0"}");


                // Any non-2xx status skips parsing and shows the failure alert, leaving the grid
                // untouched.
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets camelCase JSON fill the PascalCase model
                    // properties, and a JSON null body yields a null list.
                    var evrakList = JsonSerializer.Deserialize<List<DepoTransferMasterModel>>(json, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    // A null or empty list shows the info alert and keeps the previous grid
                    // contents, because clearing only happens inside this branch.
                    if (evrakList != null && evrakList.Count > 0)
                    {
                        // Children, rows and columns are all cleared so that no cell or definition
                        // from an earlier report survives the rebuild.
                        RaporGrid.Children.Clear();
                        RaporGrid.RowDefinitions.Clear();
                        RaporGrid.ColumnDefinitions.Clear();

                        // Toplam Tutar hesaplama
                        double toplamTutar = 0;
                        // There are eight columns, one per header. Only the second column, Ünvan,
                        // is Star and takes the remaining width; the others size to their content.
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        // Başlıklar
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // Header order must stay aligned with the labels array built per row,
                        // because the array index becomes the column number in both loops.
                        var baslıklar = new[] { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };
                        for (int i = 0; i < baslıklar.Length; i++)
                        {
                            var label = new Label { Text = baslıklar[i], FontAttributes = FontAttributes.Bold };
                            // Each cell is wrapped in a Frame so it gets a black border and 2
                            // units of padding.
                            var frame = new Frame { Content = label, BorderColor = Colors.Black, Padding = 2, HasShadow = false };
                            Grid.SetRow(frame, 0);
                            Grid.SetColumn(frame, i);
                            RaporGrid.Children.Add(frame);
                        }

                        // Veriler
                        int rowIndex = 1;
                        // Data rows start at row 1, directly under the header row 0, and each
                        // document adds exactly one Auto-height row.
                        foreach (var evrak in evrakList)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            // Null fields fall back to placeholder text so that no cell is empty.
                            var MusteriKodu = new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" };
                            var Unvan = new Label { Text = evrak.Unvan ?? "Bilinmiyor" };
                            // Tarih is nullable and is shown as day.month.year; a missing date
                            // shows "Tarih Yok".
                            var Tarih = new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" };
                            var EvrakSeri = new Label { Text = evrak.EvrakSeri ?? "-" };
                            var EvrakSira = new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" };
                            // The variable EvrakTipi holds evrak.Tipi and goes to column 5 under
                            // "Tipi", while Tipi holds evrak.EvrakTipi and goes to column 6 under
                            // "Evrak Tipi".
                            var EvrakTipi = new Label { Text = evrak.Tipi ?? "-" };
                            var Tipi = new Label { Text = evrak.EvrakTipi ?? "-" };
                            // N2 gives two decimals with the current culture's separators. A null
                            // GenelToplam is shown as 0 and also adds 0 to the total.
                            var Tutar = new Label { Text = $"{(evrak.GenelToplam ?? 0):N2} TL" };
                            toplamTutar += evrak.GenelToplam ?? 0;

                            // The array position sets the column, so reordering this array moves
                            // cells under different headers.
                            var labels = new[] { MusteriKodu, Unvan, Tarih, EvrakSeri, EvrakSira, EvrakTipi, Tipi, Tutar };
                            for (int j = 0; j < labels.Length; j++)
                            {
                                var frame = new Frame { Content = labels[j], BorderColor = Colors.Black, Padding = 2, HasShadow = false };
                                Grid.SetRow(frame, rowIndex);
                                Grid.SetColumn(frame, j);
                                RaporGrid.Children.Add(frame);
                            }
                            // One recognizer is shared by all eight labels of the row. The lambda
                            // captures this iteration's evrak, so every tap reports the document
                            // of its own row.
                            var evrakGestureRecognizer = new TapGestureRecognizer();
                            evrakGestureRecognizer.Tapped += async (s, e) =>
                            {
                                // The tapped document is passed together with the whole list it
                                // came from.
                                OnDepoTransferTitleClick(evrak, evrakList);
                            };
                            // Taps are attached to the labels, not to the frames around them.
                            foreach (var label in labels)
                            {
                                label.GestureRecognizers.Add(evrakGestureRecognizer);
                            }

                            rowIndex++;
                        }

                        // The total goes in one extra row after the data. For example, with 3
                        // documents the data fills rows 1–3 and the total lands at row 4, column
                        // 7, under "Tutar".
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        var toplamTutarLabel = new Label
                        {
                            Text = $"Toplam Tutar: {toplamTutar:N2} TL",
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Colors.Green
                        };
                        var toplamTutarFrame = new Frame { Content = toplamTutarLabel, BorderColor = Colors.Black, Padding = 2, HasShadow = false };
                        Grid.SetRow(toplamTutarFrame, rowIndex);
                        Grid.SetColumn(toplamTutarFrame, 7);
                        RaporGrid.Children.Add(toplamTutarFrame);
                    }
                    else
                    {
                        // Reached when the request succeeded but returned no documents.
                        await DisplayAlert("Bilgi", "Belirtilen tarih aralığında teklif bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Teklif raporu alınamadı.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the grid keeps whatever it had before the
                // failure.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }
        /// <summary>
        /// Builds the unloading report with the same settings lookup, request shape, table layout
        /// and tap handling as the loading report; it differs only in calling
        /// GetAracBosaltmaRaporu.
        /// </summary>
        private async Task LoadAracBosaltmaRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
        {
            try
            {
                // API URL'yi al
                var settings = await App.Database.Table<MideTra.Models.Settings>().FirstOrDefaultAsync();
                // A missing Settings row or an empty ApiUrl stops here before any request is sent.
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }
                var handler = new HttpClientHandler();

                // This client is created and disposed per call, with the same 30-second timeout
                // and license and GPS headers as the loading report.
                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(30);
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);



                // Falls back to "0" when no warehouse preference is stored, matching the loading
                // report.
                var DepoKodu = Preferences.Default.Get("PlasiyerCikisDepo", "0"); // "0" default, null olursa
                // The query parameters mirror the loading request, with the day range widened to
                // 00:00:00 on the start date and 23:59:00 on the end date.
                var response = await client.GetAsync(
   $"api/Rapor/GetAracBosaltmaRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(this._lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(this._sirketAdi ?? string.Empty)}&depoKodu={DepoKodu ?? "0"}");
                // Any non-success status leaves the grid as it was and shows the failure alert.
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // Uses the same model and case-insensitive options as the loading report, so
                    // both endpoints must return the same JSON shape.
                    var evrakList = JsonSerializer.Deserialize<List<DepoTransferMasterModel>>(json, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    // Only a non-empty list clears and redraws the grid; otherwise the previous
                    // report stays visible.
                    if (evrakList != null && evrakList.Count > 0)
                    {
                        // Var olan satırları temizle
                        RaporGrid.Children.Clear();
                        RaporGrid.RowDefinitions.Clear();
                        RaporGrid.ColumnDefinitions.Clear();

                        // Toplam Tutar hesaplama
                        double toplamTutar = 0;



                        // **Sütunları ekleyelim**
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        // Column 1 (Ünvan) is the only Star column, so long titles take whatever
                        // width the Auto columns leave.
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                        // Başlık ekleyelim
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // These headers must match, in order, the labels array built for each data
                        // row.
                        var baslıklar = new[] { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };

                        for (int i = 0; i < baslıklar.Length; i++)
                        {
                            var label = new Label
                            {
                                Text = baslıklar[i],
                                FontAttributes = FontAttributes.Bold
                            };

                            var frame = new Frame
                            {
                                Content = label,
                                BorderColor = Colors.Black,
                                Padding = 2,
                                HasShadow = false
                            };

                            // The header row is always row 0, and the header index i doubles as
                            // its column.
                            Grid.SetRow(frame, 0);
                            Grid.SetColumn(frame, i);
                            RaporGrid.Children.Add(frame);
                        }

                        // **Verileri Ekleyelim**
                        int rowIndex = 1;
                        // Each document adds one Auto-height row, starting at row 1.
                        foreach (var evrak in evrakList)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            // Null text fields are replaced by placeholders so every cell shows
                            // something.
                            var MusteriKodu = new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" };
                            var Unvan = new Label { Text = evrak.Unvan ?? "Bilinmiyor" };
                            var Tarih = new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" };
                            var EvrakSeri = new Label { Text = evrak.EvrakSeri ?? "-" };
                            var EvrakSira = new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" };
                            // The variable names are crossed as in the loading report: evrak.Tipi
                            // lands in column 5 under "Tipi", and evrak.EvrakTipi in column 6.
                            var EvrakTipi = new Label { Text = evrak.Tipi ?? "-" };
                            var Tipi = new Label { Text = evrak.EvrakTipi ?? "-" };
                            // A null GenelToplam counts as 0 both in the cell and in the running
                            // total.
                            var Tutar = new Label { Text = $"{(evrak.GenelToplam ?? 0):N2} TL" };
                            toplamTutar += evrak.GenelToplam ?? 0;

                            var labels = new[] { MusteriKodu, Unvan, Tarih, EvrakSeri, EvrakSira, EvrakTipi, Tipi, Tutar };
                            for (int j = 0; j < labels.Length; j++)
                            {
                                var frame = new Frame
                                {
                                    Content = labels[j],
                                    BorderColor = Colors.Black,
                                    Padding = 2,
                                    HasShadow = false
                                };

                                Grid.SetRow(frame, rowIndex);
                                Grid.SetColumn(frame, j);
                                RaporGrid.Children.Add(frame);
                            }


                            // One recognizer per row is shared by its eight labels, and each
                            // captures its own evrak.
                            TapGestureRecognizer evrakGestureRecognizer = new TapGestureRecognizer();
                            evrakGestureRecognizer.Tapped += async (s, e) =>
                            {
                                // Passes the tapped row's document along with the full result
                                // list.
                                OnDepoTransferTitleClick(evrak, evrakList);
                            };

                            foreach (var label in labels)
                            {
                                label.GestureRecognizers.Add(evrakGestureRecognizer);
                            }

                            // After the loop, rowIndex equals the document count plus one, which
                            // is the row the total uses.
                            rowIndex++;
                        }

                        // **Toplam tutar en altta gösterilecek**
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // The bold green total is the sum of every GenelToplam, with nulls counted
                        // as 0.
                        var toplamTutarLabel = new Label
                        {
                            Text = $"Toplam Tutar: {toplamTutar:N2} TL",
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Colors.Green
                        };
                        var toplamTutarFrame = new Frame
                        {
                            Content = toplamTutarLabel,
                            BorderColor = Colors.Black,
                            Padding = 2,
                            HasShadow = false
                        };

                        Grid.SetRow(toplamTutarFrame, rowIndex);
                        // Column 7 puts the total under the "Tutar" header.
                        Grid.SetColumn(toplamTutarFrame, 7);
                        RaporGrid.Children.Add(toplamTutarFrame);
                    }
                    else
                    {
                        // Shown when the request succeeded but returned no documents in the range.
                        await DisplayAlert("Bilgi", "Belirtilen tarih aralığında teklif bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Teklif raporu alınamadı.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                // Any thrown error, such as a timeout or a parse failure, ends here with its
                // message shown.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }
    }
}
