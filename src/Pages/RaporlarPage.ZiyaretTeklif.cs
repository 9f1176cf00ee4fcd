/*
 * Loads two kinds of report from a web API and shows each one as a bordered table in RaporGrid.
 * Each loader reads the API base URL from the first Settings row in the local database. It then
 * sends one GET with the date range and the user, license and company fields as query parameters,
 * plus license and GPS tracking headers, and deserializes the JSON list. It then rebuilds the grid
 * as a header row, one row per record, and a final total row under the amount column. The grid is
 * cleared only when records arrive, so an empty result or a failure leaves the previous table on
 * screen. Offer rows also send taps to OnTeklifTitleClick.
 */
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MideTra.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MideTra.Pages
{
    public partial class RaporlarPage
    {
        // Ziyaret Raporlarını Çek ve Göster
        private async Task LoadZiyaretRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
        {
            // The settings lookup, the Uri construction, the request and the JSON parsing all run
            // inside this try, so any exception ends as one alert instead of leaving the async
            // method.
            try
            {
                // API URL'sini veritabanından al
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                // Only the first Settings row is read; if there is no row or ApiUrl is empty, the
                // method stops before any request and leaves the grid untouched.
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                // A new handler and client are built on each call, and the using block disposes
                // the client when the method leaves it.
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    // If the response takes longer than 30 seconds, the awaited GetAsync throws
                    // and the catch block shows the message.
                    client.Timeout = TimeSpan.FromSeconds(30);
                    // The relative path in GetAsync is resolved against this base by Uri rules, so
                    // a base path without a trailing slash loses its last segment.
                    client.BaseAddress = new Uri(settings.ApiUrl);

                    // Lisans numarası ve GPS takip kodunu header olarak gönder
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    // The license number goes out twice: here as a header, and again below as a
                    // query parameter.
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // The start is fixed to 00:00:00 and the end to 23:59:00 of their days,
                    // whatever time the DateTime values carry, so a start at 14:30 still sends
                    // midnight. Null user, license or company values become empty parameters.
                    // Every value is escaped, so the spaces and colons in the dates are
                    // percent-encoded.
                    var response = await client.GetAsync($"api/Rapor/GetZiyaretRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                    // A non-success status shows a generic alert and does not read the response
                    // body.
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        // Case-insensitive matching lets camelCase JSON keys such as musteriKodu
                        // bind to the model's MusteriKodu property.
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        // A JSON body of null gives a null list; malformed JSON throws and goes to
                        // the catch block.
                        var ziyaretList = JsonSerializer.Deserialize<List<ZiyaretModel>>(jsonResponse, options);

                        if (ziyaretList != null && ziyaretList.Count > 0)
                        {
                            // Children, rows and columns are all cleared because the offer loader
                            // builds 8 columns and this one builds 12; leftover definitions from
                            // the other report would change the layout.
                            RaporGrid.Children.Clear();
                            RaporGrid.RowDefinitions.Clear();
                            RaporGrid.ColumnDefinitions.Clear();

                            // This sums only the rows whose Tutar has a value.
                            double toplamTutar = 0;

                            // Column Definitions
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            // Ünvan and, further on, Yetkili İsmi are the two Star columns and
                            // split the leftover width; the other columns size to their content.
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Seri
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Sıra
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tipi
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Tipi
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tutar

                            // Başlık Satırı
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            // The header order must match the labels array built for each record,
                            // because both loops use the array index as the column number.
                            string[] headers = { 
                                "Müşteri Kodu", 
                                "Ünvan", 
                                "Başlangıç Saati", 
                                "Bitiş Saati", 
                                "Yetkili İsmi", 
                                "Açıklama", 
                                "KM", 
                                "Evrak Seri", 
                                "Evrak Sıra", 
                                "Tipi", 
                                "Evrak Tipi", 
                                "Tutar" 
                            };

                            // Each header cell is a frame wrapping a bold label in row 0, so every
                            // cell gets the same border.
                            for (int i = 0; i < headers.Length; i++)
                            {
                                var label = new Label { Text = headers[i], FontAttributes = FontAttributes.Bold };
                                var frame = new Frame { Content = label, BorderColor = Colors.Black, Padding = 2, HasShadow = false };

                                Grid.SetRow(frame, 0);
                                Grid.SetColumn(frame, i);
                                RaporGrid.Children.Add(frame);
                            }

                            // Veri Satırları
                            int rowIndex = 1; // İlk satır başlık olduğu için 1'den başlıyoruz

                            // Each record adds one Auto-height row; rowIndex holds that row's
                            // index, starting at 1 below the headers.
                            foreach (var ziyaret in ziyaretList)
                            {
                                RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                                var musteriKodu = new Label { Text = ziyaret.MusteriKodu ?? "Bilinmiyor" };
                                var unvan = new Label { Text = ziyaret.Unvan ?? "Bilinmiyor" };
                                // Times are shown as 24-hour HH:mm; a null start or end shows
                                // "Zaman Yok".
                                var baslangic = new Label { Text = ziyaret.BaslangicSaati?.ToString("HH:mm") ?? "Zaman Yok" };
                                var bitis = new Label { Text = ziyaret.BitisSaati?.ToString("HH:mm") ?? "Zaman Yok" };
                                var yetkili = new Label { Text = ziyaret.YetkiliIsmi ?? "Bilinmiyor" };
                                var aciklama = new Label { Text = ziyaret.Aciklama ?? "-" };
                                // KM gets two decimals, so 12.5 shows as "12.50 KM"; a missing
                                // value shows as "0 KM".
                                var km = new Label { Text = ziyaret.KM.HasValue ? $"{ziyaret.KM:F2} KM" : "0 KM" };
                                var evrakSeri = new Label { Text = ziyaret.EvrakSeri ?? "-" };
                                // EvrakSira shows "Yok" for an empty string as well as for null,
                                // while the other text fields are replaced only when null.
                                var evrakSira = new Label { Text = string.IsNullOrEmpty(ziyaret.EvrakSira) ? "Yok" : ziyaret.EvrakSira };
                                var tipi = new Label { Text = ziyaret.Tipi ?? "-" };
                                var evrakTipi = new Label { Text = ziyaret.EvrakTipi ?? "-" };
                                // Row amounts use F2 with no group separators, while the total
                                // below uses N2, so 1234.5 shows as "1234.50 TL" in the row but
                                // with a group separator in the total where the culture has one.
                                var tutar = new Label { Text = ziyaret.Tutar.HasValue ? $"{ziyaret.Tutar:F2} TL" : "0.00 TL" };

                                // A missing amount adds nothing, which matches the "0.00 TL" shown
                                // for that row.
                                if (ziyaret.Tutar.HasValue)
                                    toplamTutar += ziyaret.Tutar.Value;

                                // These 12 views line up one-to-one with the 12 columns and
                                // headers.
                                View[] labels = { musteriKodu, unvan, baslangic, bitis, yetkili, aciklama, km, evrakSeri, evrakSira, tipi, evrakTipi, tutar };

                                for (int i = 0; i < labels.Length; i++)
                                {
                                    var frame = new Frame { Content = labels[i], BorderColor = Colors.Black, Padding = 2, HasShadow = false };
                                    Grid.SetRow(frame, rowIndex);
                                    Grid.SetColumn(frame, i);
                                    RaporGrid.Children.Add(frame);
                                }

                                // After the loop rowIndex equals the record count plus one; with 3
                                // records it is 4, the row the total uses next.
                                rowIndex++;
                            }

                            // Toplam Tutarı Göster
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            var toplamTutarLabel = new Label { Text = $"Toplam Tutar: {toplamTutar:N2} TL", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
                            var toplamTutarFrame = new Frame { Content = toplamTutarLabel, BorderColor = Colors.Black, Padding = 2, HasShadow = false };

                            Grid.SetRow(toplamTutarFrame, rowIndex);
                            // Index 11 is the last column, Tutar, so it has to change if columns
                            // are added or removed.
                            Grid.SetColumn(toplamTutarFrame, 11); // Tutar sütununa hizalamak için
                            RaporGrid.Children.Add(toplamTutarFrame);
                        }
                        else
                        {
                            // Shown both for a null list and for an empty list.
                            await DisplayAlert("Bilgi", "Belirtilen tarih aralığında ziyaret bulunamadı.", "Tamam");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Ziyaret raporu alınamadı.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the grid keeps whatever it showed before.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }


        // Teklif Raporlarını Çek ve Göster
        private async Task LoadTeklifRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
        {
            // Follows the same settings, client, request and grid-rebuild steps as the visit
            // loader, but uses the offer endpoint, the offer model and 8 columns.
            try
            {
                // API URL'sini veritabanından al
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.BaseAddress = new Uri(settings.ApiUrl);

                    // Lisans numarası ve GPS takip kodunu header olarak gönder
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // Same query layout as the visit request: midnight start, 23:59:00 end, and
                    // escaped user, license and company values that fall back to empty.
                    var response = await client.GetAsync($"api/Rapor/GetTeklifRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        // The whole list is kept because each row's tap handler passes it along
                        // with that row's record.
                        var evrakList = JsonSerializer.Deserialize<List<TeklifMasterModel>>(jsonResponse, options);

                        if (evrakList != null && evrakList.Count > 0)
                        {
                            // Clears all three collections so no column or row from an earlier
                            // 12-column visit table is left over.
                            RaporGrid.Children.Clear();
                            RaporGrid.RowDefinitions.Clear();
                            RaporGrid.ColumnDefinitions.Clear();

                            double toplamTutar = 0;

                            // Column Definitions
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            // Ünvan is the only Star column here, so it takes all the leftover
                            // width.
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                            // Başlık Satırı
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            // The 8 headers must stay in the same order as the labels array for
                            // each record, because both use the index as the column.
                            string[] headers = { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };

                            for (int i = 0; i < headers.Length; i++)
                            {
                                var label = new Label { Text = headers[i], FontAttributes = FontAttributes.Bold };
                                var frame = new Frame { Content = label, BorderColor = Colors.Black, Padding = 2, HasShadow = false };

                                Grid.SetRow(frame, 0);
                                Grid.SetColumn(frame, i);
                                RaporGrid.Children.Add(frame);
                            }

                            // Veri Satırları
                            int rowIndex = 1; // İlk satır başlık olduğu için 1'den başlıyoruz

                            foreach (var evrak in evrakList)
                            {
                                RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                                var musteriKodu = new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" };
                                var unvan = new Label { Text = evrak.Unvan ?? "Bilinmiyor" };
                                // Dates are shown as day.month.year; a null Tarih shows "Tarih
                                // Yok".
                                var tarih = new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" };
                                var evrakSeri = new Label { Text = evrak.EvrakSeri ?? "-" };
                                // Null shows "Yok"; unlike the visit report, an empty string is
                                // not replaced.
                                var evrakSira = new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" }; // Güvenli dönüşüm
                                var tipi = new Label { Text = evrak.Tipi ?? "-" };
                                var evrakTipi = new Label { Text = evrak.EvrakTipi ?? "-" };
                                // A null GenelToplam is shown as 0 with N2 formatting, so it
                                // appears as a zero amount and not as a blank cell.
                                var tutar = new Label { Text = $"{(evrak.GenelToplam ?? 0):N2} TL" };

                                // Null totals add 0, so the footer sum always matches the amounts
                                // shown in the rows.
                                toplamTutar += evrak.GenelToplam ?? 0;

                                View[] labels = { musteriKodu, unvan, tarih, evrakSeri, evrakSira, tipi, evrakTipi, tutar };

                                for (int i = 0; i < labels.Length; i++)
                                {
                                    var frame = new Frame { Content = labels[i], BorderColor = Colors.Black, Padding = 2, HasShadow = false };
                                    Grid.SetRow(frame, rowIndex);
                                    Grid.SetColumn(frame, i);
                                    RaporGrid.Children.Add(frame);
                                }

                                // GestureRecognizer ekleyerek satıra tıklanabilir özelliği ekliyoruz
                                var tapGesture = new TapGestureRecognizer();
                                // Each iteration of the foreach has its own evrak variable, so the
                                // lambda captures that row's record; tapping any cell in the row
                                // passes that record and the full list to OnTeklifTitleClick.
                                tapGesture.Tapped += (sender, e) =>
                                {
                                    OnTeklifTitleClick(evrak, evrakList);
                                };


                                // One recognizer is shared by all eight labels of the row; it is
                                // attached to the labels, not to the frames around them.
                                foreach (var label in labels)
                                {
                                    label.GestureRecognizers.Add(tapGesture);
                                }

                                // After the last record, rowIndex is the index of the total row
                                // added next.
                                rowIndex++;
                            }

                            // Toplam Tutarı Göster
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            var toplamTutarLabel = new Label { Text = $"Toplam Tutar: {toplamTutar:N2} TL", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
                            var toplamTutarFrame = new Frame { Content = toplamTutarLabel, BorderColor = Colors.Black, Padding = 2, HasShadow = false };

                            Grid.SetRow(toplamTutarFrame, rowIndex);
                            // Index 7 is the last of the 8 columns, Tutar, so it has to change if
                            // columns are added or removed.
                            Grid.SetColumn(toplamTutarFrame, 7); // Tutar sütununa hizalamak için
                            RaporGrid.Children.Add(toplamTutarFrame);
                        }
                        else
                        {
                            // Reached for both a null list and an empty list, and the previous
                            // grid stays visible.
                            await DisplayAlert("Bilgi", "Belirtilen tarih aralığında teklif bulunamadı.", "Tamam");
                        }
                    }
                    else
                    {
                        // Non-success status codes get this generic message, and the response body
                        // is not read.
                        await DisplayAlert("Hata", "Teklif raporu alınamadı.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                // Request, timeout, Uri and JSON failures all end here as one alert with the
                // exception message.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

    }

}
