/*
 * Fetches a dispatch-note report and an order report from a remote API for a date range and draws
 * each as a bordered table in RaporGrid. Both methods follow the same path: read the API address
 * from the first Settings row, send a GET with license headers and query parameters, deserialize
 * the JSON body into a list of master records, then rebuild the grid with a header row, one row
 * per record and a closing total row. The two methods share RaporGrid, so whichever runs last
 * replaces what the other drew. They differ only in the endpoint, the model type, the alert texts
 * and what a tapped row opens.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Graphics;
using MideTra.Models;

namespace MideTra.Pages;

public partial class RaporlarPage : ContentPage
{
    /// <summary>
    /// Loads IrsaliyeMasterModel records between the two dates and renders them. It returns without
    /// touching the grid when settings are missing or the result is empty, so an earlier table
    /// stays visible in those cases.
    /// </summary>
    private async Task LoadIrsaliyeRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
    {
        try
        {
            // Only the first Settings row is read, so with several rows the others are ignored.
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            // An empty or missing ApiUrl stops here, before new Uri could throw on it.
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            var handler = new HttpClientHandler();

            // The client is disposed when the using block ends, so every call to this method
            // builds and tears down its own client. With a 30 second timeout, a slow server ends
            // in the catch block below rather than hanging.
            using (var httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(30),
                BaseAddress = new Uri(settings.ApiUrl)
            })
            {
                // These headers go on every request from this client. The license number is also
                // repeated in the query string below.
                httpClient.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                httpClient.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // Only the date part of each DateTime is used, and the time text is fixed. If the
                // same day is passed as both start and end, the request covers that day from
                // 00:00:00 up to 23:59:00. Null user, license or company values are sent as empty
                // parameters instead of being left out.
                var response = await httpClient.GetAsync(
                    $"api/Rapor/GetIrsaliyeRaporu?" +
                    $"baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&" +
                    $"bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&" +
                    $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&" +
                    $"lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&" +
                    $"sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                // Any non-success status, such as 404 or 500, falls to the generic error alert and
                // the body is never read.
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets a JSON key such as musteriKodu fill the
                    // MusteriKodu property.
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // A body of the literal null yields a null list, which the next check treats
                    // the same as an empty result. Malformed JSON throws and reaches the catch
                    // block instead.
                    var evrakList = JsonSerializer.Deserialize<List<IrsaliyeMasterModel>>(content, options);

                    // The grid is only reset when there is at least one record to draw.
                    if (evrakList != null && evrakList.Count > 0)
                    {
                        // Grid yapısını sıfırlama
                        RaporGrid.Children.Clear();
                        // Rows and columns are cleared along with children because each call adds
                        // its own definitions. Without this, a second run would stack new rows
                        // below the old ones and add eight more columns.
                        RaporGrid.RowDefinitions.Clear();
                        RaporGrid.ColumnDefinitions.Clear();
                        // Running sum of GenelToplam over all rows, shown in the last row.
                        double toplamTutar = 0;
                        // Sütun tanımları
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Müşteri Kodu
                        // Star sizing lets the title column take all width left after the seven
                        // Auto columns fit their content.
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star }); // Ünvan
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tarih
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Seri
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Sıra
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });//tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tutar

                        // Başlık satırı ekle
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // The header order must match the order of the labels array built for each
                        // record, because both are placed by the same column index 0 to 7.
                        string[] headers = { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };
                        for (int i = 0; i < headers.Length; i++)
                        {
                            var headerFrame = new Frame
                            {
                                Content = new Label { Text = headers[i], FontAttributes = FontAttributes.Bold },
                                BorderColor = Colors.Black,
                                Padding = 2,
                                HasShadow = false
                            };
                            // Row 0 is the header, so data rows start at 1.
                            Grid.SetRow(headerFrame, 0);
                            Grid.SetColumn(headerFrame, i);
                            RaporGrid.Children.Add(headerFrame);
                        }

                        // Çizgileri ekleme
                        int rowIndex = 1;
                        // The rows appear in the order the API returned them, with no sorting on
                        // this side.
                        foreach (var evrak in evrakList)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            // Each null field gets a placeholder so that no cell is blank and
                            // every row keeps all eight columns.
                            var musteriKoduLabel = new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" };
                            var unvanLabel = new Label { Text = evrak.Unvan ?? "Bilinmiyor" };
                            // A null date shows Tarih Yok; otherwise it is formatted as
                            // day.month.year.
                            var tarihLabel = new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" };
                            var evrakSeriLabel = new Label { Text = evrak.EvrakSeri ?? "-" };
                            var evrakSiraLabel = new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" };
                            var evrakTipiLabel = new Label { Text = evrak.Tipi ?? "-" };
                            var evrakTipiLabel2 = new Label { Text = evrak.EvrakTipi ?? "-" };
                            // A null GenelToplam is shown and summed as 0. The N2 format follows
                            // the current culture, so 1234.5 shows as 1,234.50 or as 1.234,50
                            // depending on the device.
                            var tutarLabel = new Label { Text = $"{evrak.GenelToplam.GetValueOrDefault():N2} TL"};
                            toplamTutar += evrak.GenelToplam.GetValueOrDefault();

                            // View is the element type so that the same array can feed both the
                            // frame loop and the gesture loop below.
                            var labels = new View[] { musteriKoduLabel, unvanLabel, tarihLabel, evrakSeriLabel, evrakSiraLabel, evrakTipiLabel, evrakTipiLabel2, tutarLabel };

                            // Each label is wrapped in its own Frame, which gives every cell a
                            // black border.
                            for (int colIndex = 0; colIndex < labels.Length; colIndex++)
                            {
                                var frame = new Frame
                                {
                                    Content = labels[colIndex],
                                    BorderColor = Colors.Black,
                                    Padding = 2,
                                    HasShadow = false
                                };
                                Grid.SetRow(frame, rowIndex);
                                Grid.SetColumn(frame, colIndex);
                                RaporGrid.Children.Add(frame);
                            }


                            // Tıklanabilir bir alan ekleyin
                            var tapGesture = new TapGestureRecognizer();
                            // foreach gives each pass its own evrak variable, so every row's
                            // handler acts on that row's record and not on the last one.
                            tapGesture.Tapped += async (sender, args) =>
                            {
                                // Nothing happens unless the user confirms the dialog.
                                if (await DisplayAlert("Detay", "Detayına gitmek ister misiniz?", "Evet", "Hayır"))
                                {
                                    // This call is awaited before the page is created.
                                    // IrsaliyePage is therefore built only after it finishes and
                                    // receives whatever _musteriDetayModel holds at that moment. A
                                    // null AdresNo is passed as "0".
                                    await LoadMusteriDetails(evrak.MusteriKodu, evrak.AdresNo?.ToString() ?? "0");
                                    // The tapped record and the current user, license and company
                                    // values are handed to the new page along with a false flag.
                                    await Navigation.PushAsync(new IrsaliyePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, evrak, _musteriDetayModel, false));
                                }
                            };

                            // Satırdaki her hücreye tıklanabilirlik ekle
                            foreach (var label in labels)
                            {
                                // The recognizer is attached to the labels, not to the frames, so
                                // taps land on the text area of each cell. The same instance is
                                // shared by all eight cells of a row.
                                label.GestureRecognizers.Add(tapGesture);
                            }





                            // After the loop, rowIndex equals the record count plus one, which is
                            // the next free row.
                            rowIndex++;
                        }
                        // Toplam tutar satırı ekliyoruz
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // The sum uses the same N2 format as the row amounts, so it reads like
                        // them.
                        var toplamTutarLabel = new Label { Text = $"Toplam Tutar: {toplamTutar:N2} TL", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
                        var toplamTutarFrame = new Frame
                        {
                            Content = toplamTutarLabel,
                            BorderColor = Colors.Black,
                            Padding = 2,
                            HasShadow = false
                        };
                        // With 3 records, the data sits in rows 1 to 3 and the total goes in row
                        // 4.
                        Grid.SetRow(toplamTutarFrame, rowIndex);
                        // Column 7 is the Tutar column, so the total lines up under the row
                        // amounts.
                        Grid.SetColumn(toplamTutarFrame, 7); // Son sütuna yerleştir
                        RaporGrid.Children.Add(toplamTutarFrame);

                    }
                    else
                    {
                        // Shown for both a null list and an empty one.
                        await DisplayAlert("Bilgi", "Belirtilen tarih aralığında teklif bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    // Only the status code decides this branch; the response body is not shown to
                    // the user.
                    await DisplayAlert("Hata", "Teklif raporu alınamadı.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            // Covers the URI, network, timeout and JSON failures above, and shows only the
            // exception message.
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Same flow as LoadIrsaliyeRaporu, but reads SiparisMasterModel records from the order
    /// endpoint, and a tapped row calls OnSiparisTitleClick instead of asking for confirmation.
    /// </summary>
    private async Task LoadSiparisRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
    {
        try
        {
            // The same settings check as above; a missing ApiUrl stops before any request is made.
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            var handler = new HttpClientHandler();

            using (var httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(30),
                BaseAddress = new Uri(settings.ApiUrl)
            })
            {
                httpClient.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                httpClient.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // The query parameters and date handling are the same as the dispatch-note
                // request, so both reports cover the same range for the same inputs.
                var response = await httpClient.GetAsync(
                    $"api/Rapor/GetSiparisRaporu?" +
                    $"baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&" +
                    $"bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&" +
                    $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&" +
                    $"lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&" +
                    $"sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Only the target type differs from the other method, and null or malformed
                    // content is handled the same way.
                    var evrakList = JsonSerializer.Deserialize<List<SiparisMasterModel>>(content, options);

                    // An empty result leaves the previous table on screen and only shows an alert.
                    if (evrakList != null && evrakList.Count > 0)
                    {
                        // Grid yapısını sıfırlama
                        RaporGrid.Children.Clear();
                        RaporGrid.RowDefinitions.Clear();
                        RaporGrid.ColumnDefinitions.Clear();
                        double toplamTutar = 0;
                        // Sütun tanımları
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Müşteri Kodu
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star }); // Ünvan
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tarih
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Seri
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Sıra
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });//tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tutar

                        // Başlık satırı ekle
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        string[] headers = { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };
                        for (int i = 0; i < headers.Length; i++)
                        {
                            var headerFrame = new Frame
                            {
                                Content = new Label { Text = headers[i], FontAttributes = FontAttributes.Bold },
                                BorderColor = Colors.Black,
                                Padding = 2,
                                HasShadow = false
                            };
                            Grid.SetRow(headerFrame, 0);
                            Grid.SetColumn(headerFrame, i);
                            RaporGrid.Children.Add(headerFrame);
                        }

                        // Çizgileri ekleme
                        int rowIndex = 1;
                        // The row layout, placeholders and totals below are the same as in the
                        // dispatch-note table, so both reports look alike.
                        foreach (var evrak in evrakList)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            var musteriKoduLabel = new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" };
                            var unvanLabel = new Label { Text = evrak.Unvan ?? "Bilinmiyor" };
                            var tarihLabel = new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" };
                            var evrakSeriLabel = new Label { Text = evrak.EvrakSeri ?? "-" };
                            var evrakSiraLabel = new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" };
                            var evrakTipiLabel = new Label { Text = evrak.Tipi ?? "-" };
                            var evrakTipiLabel2 = new Label { Text = evrak.EvrakTipi ?? "-" };
                            // A null GenelToplam shows as 0 and adds nothing to the total.
                            var tutarLabel = new Label { Text = $"{evrak.GenelToplam.GetValueOrDefault():N2} TL" };
                            toplamTutar += evrak.GenelToplam.GetValueOrDefault();

                            var labels = new View[] { musteriKoduLabel, unvanLabel, tarihLabel, evrakSeriLabel, evrakSiraLabel, evrakTipiLabel, evrakTipiLabel2, tutarLabel };

                            for (int colIndex = 0; colIndex < labels.Length; colIndex++)
                            {
                                var frame = new Frame
                                {
                                    Content = labels[colIndex],
                                    BorderColor = Colors.Black,
                                    Padding = 2,
                                    HasShadow = false
                                };
                                Grid.SetRow(frame, rowIndex);
                                Grid.SetColumn(frame, colIndex);
                                RaporGrid.Children.Add(frame);
                            }


                            // Tıklanabilir bir alan ekleyin
                            var tapGesture = new TapGestureRecognizer();
                            // Each handler captures its own evrak, and also the full evrakList
                            // from this call.
                            tapGesture.Tapped += async (sender, args) =>
                            {
                                // The tapped record is passed together with the whole list. The
                                // call is not awaited, so the handler ends at once whatever
                                // OnSiparisTitleClick starts.
                                OnSiparisTitleClick(evrak, evrakList);
                            };

                            // Satırdaki her hücreye tıklanabilirlik ekle
                            foreach (var label in labels)
                            {
                                // All eight cells of a row share this one recognizer, so tapping
                                // any of them gives the same result.
                                label.GestureRecognizers.Add(tapGesture);
                            }





                            rowIndex++;
                        }
                        // Toplam tutar satırı ekliyoruz
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        var toplamTutarLabel = new Label { Text = $"Toplam Tutar: {toplamTutar:N2} TL", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
                        var toplamTutarFrame = new Frame
                        {
                            Content = toplamTutarLabel,
                            BorderColor = Colors.Black,
                            Padding = 2,
                            HasShadow = false
                        };
                        // The total row again sits just below the last record, in the next free
                        // row.
                        Grid.SetRow(toplamTutarFrame, rowIndex);
                        Grid.SetColumn(toplamTutarFrame, 7); // Son sütuna yerleştir
                        RaporGrid.Children.Add(toplamTutarFrame);

                    }
                    else
                    {
                        // Shown for a null or empty list; the grid is left as it was.
                        await DisplayAlert("Bilgi", "Belirtilen tarih aralığında Sipariş bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    // Any non-success status ends here without reading the body.
                    await DisplayAlert("Hata", "Sipariş raporu alınamadı.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions from settings lookup, request, timeout or deserialization all end in this
            // one alert.
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

}
