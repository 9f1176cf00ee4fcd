using MideTra.Models;
using System.Net.Http.Json;
using System.Text.Json;
using System.Net.Http.Headers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;
using Color = Microsoft.Maui.Graphics.Color;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.Primitives;
using SQLite;
using Newtonsoft.Json;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Layouts;
using System.Linq;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microcharts; // Microcharts kütüphanesi
using SkiaSharp;
using MideTra.Platforms.Android;
#if ANDROID
using Application = Microsoft.Maui.Controls.Application;
using static Microsoft.Maui.ApplicationModel.Permissions;
#endif


namespace MideTra.Pages;

public partial class RaporlarPage : ContentPage
{
    private async Task LoadAlisIadeRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
    {
        try
        {
            Settings settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            var handler = new HttpClientHandler();

            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(30); // Süre 30 saniyeye çýkarýldý
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // API URL'si
                var response = await client.GetAsync(
                    $"api/Rapor/GetAlisIadeFaturaRaporu?" +
                    $"baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}" +
                    $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}" +
                    $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                    $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                    $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    var evrakList = System.Text.Json.JsonSerializer.Deserialize<List<FaturaMasterModel>>(responseContent, options);

                    if (evrakList != null && evrakList.Count > 0)
                    {
                        RaporGrid.Children.Clear();
                        RaporGrid.RowDefinitions.Clear();
                        RaporGrid.ColumnDefinitions.Clear();

                        double genelToplam = 0;

                        // Baþlýk satýrý oluþturma
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Müţteri Kodu
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star }); // Ünvan (geniţ alan)
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tarih
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Seri
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Sýra
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tutar

                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        string[] headers = { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };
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

                        // Veri satýrlarý
                        int row = 1;
                        foreach (var evrak in evrakList)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            var cariKodLabel = new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" };
                            var cariUnvanLabel = new Label { Text = evrak.Unvan ?? "Bilinmiyor" };
                            var tarihLabel = new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" };
                            var evrakSeriLabel = new Label { Text = evrak.EvrakSeri ?? "-" };
                            var evrakSiraLabel = new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" };
                            var tipiLabel = new Label { Text = evrak.Tipi ?? "-" };
                            var evrakTipiLabel = new Label { Text = evrak.EvrakTipi ?? "-" };
                            var tutarLabel = new Label { Text = $"{evrak.GenelToplam.GetValueOrDefault():N2} TL" };

                            genelToplam += evrak.GenelToplam ?? 0;

                            var cells = new[] { cariKodLabel, cariUnvanLabel, tarihLabel, evrakSeriLabel, evrakSiraLabel, tipiLabel, evrakTipiLabel, tutarLabel };

                            for (int i = 0; i < cells.Length; i++)
                            {
                                var cellFrame = new Frame
                                {
                                    Content = cells[i],
                                    BorderColor = Colors.Black,
                                    Padding = 2,
                                    HasShadow = false
                                };
                                Grid.SetRow(cellFrame, row);
                                Grid.SetColumn(cellFrame, i);
                                RaporGrid.Children.Add(cellFrame);
                            }

                            var tapGesture = new TapGestureRecognizer();
                            tapGesture.Tapped += async (s, e) =>
                            {
                                try
                                {
                                    OnFaturaTitleClick(evrak, evrakList);
                                }
                                catch (Exception ex)
                                {
                                    await DisplayAlert("Mesaj", ex.Message, "Tamam");
                                }
                            };
                            foreach (var cell in cells)
                            {
                                cell.GestureRecognizers.Add(tapGesture);
                            }

                            row++;
                        }

                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        var totalLabel = new Label { Text = $"Toplam Tutar: {genelToplam:N2} TL", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
                        var totalFrame = new Frame
                        {
                            Content = totalLabel,
                            BorderColor = Colors.Black,
                            Padding = 2,
                            HasShadow = false
                        };
                        Grid.SetRow(totalFrame, row);
                        Grid.SetColumn(totalFrame, 7);
                        RaporGrid.Children.Add(totalFrame);
                    }
                    else
                    {
                        await DisplayAlert("Bilgi", "Belirtilen tarih aralığında teklif bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Teklif raporu alınamadı.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    private async Task LoadSatisIadeRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
    {
        try
        {
            Settings settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            var handler = new HttpClientHandler();

            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(30); // Süre 30 saniyeye çýkarýldý
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // API URL'si
                var response = await client.GetAsync(
                    $"api/Rapor/GetSatisIadeFaturaRaporu?" +
                    $"baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}" +
                    $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}" +
                    $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                    $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                    $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    var evrakList = System.Text.Json.JsonSerializer.Deserialize<List<FaturaMasterModel>>(responseContent, options);

                    if (evrakList != null && evrakList.Count > 0)
                    {
                        RaporGrid.Children.Clear();
                        RaporGrid.RowDefinitions.Clear();
                        RaporGrid.ColumnDefinitions.Clear();

                        double genelToplam = 0;

                        // Baţlýk satýrý oluţturma
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Müţteri Kodu
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star }); // Ünvan (geniţ alan)
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tarih
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Seri
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Sýra
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tutar

                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        string[] headers = { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };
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

                        // Veri satýrlarý
                        int row = 1;
                        foreach (var evrak in evrakList)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            var cariKodLabel = new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" };
                            var cariUnvanLabel = new Label { Text = evrak.Unvan ?? "Bilinmiyor" };
                            var tarihLabel = new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" };
                            var evrakSeriLabel = new Label { Text = evrak.EvrakSeri ?? "-" };
                            var evrakSiraLabel = new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" };
                            var tipiLabel = new Label { Text = evrak.Tipi ?? "-" };
                            var evrakTipiLabel = new Label { Text = evrak.EvrakTipi ?? "-" };
                            var tutarLabel = new Label { Text = $"{evrak.GenelToplam.GetValueOrDefault():N2} TL" };

                            genelToplam += evrak.GenelToplam ?? 0;

                            var cells = new[] { cariKodLabel, cariUnvanLabel, tarihLabel, evrakSeriLabel, evrakSiraLabel, tipiLabel, evrakTipiLabel, tutarLabel };
                            for (int i = 0; i < cells.Length; i++)
                            {
                                var cellFrame = new Frame
                                {
                                    Content = cells[i],
                                    BorderColor = Colors.Black,
                                    Padding = 2,
                                    HasShadow = false
                                };
                                Grid.SetRow(cellFrame, row);
                                Grid.SetColumn(cellFrame, i);
                                RaporGrid.Children.Add(cellFrame);
                            }

                            var tapGesture = new TapGestureRecognizer();
                            tapGesture.Tapped += async (s, e) =>
                            {
                                try
                                {
                                    OnFaturaTitleClick(evrak, evrakList);

                                }
                                catch (Exception ex)
                                {
                                    await DisplayAlert("Mesaj", ex.Message, "Tamam");
                                }
                            };
                            foreach (var cell in cells)
                            {
                                cell.GestureRecognizers.Add(tapGesture);
                            }

                            row++;
                        }

                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        var totalLabel = new Label { Text = $"Toplam Tutar: {genelToplam:N2} TL", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
                        var totalFrame = new Frame
                        {
                            Content = totalLabel,
                            BorderColor = Colors.Black,
                            Padding = 2,
                            HasShadow = false
                        };
                        Grid.SetRow(totalFrame, row);
                        Grid.SetColumn(totalFrame, 7);
                        RaporGrid.Children.Add(totalFrame);
                    }
                    else
                    {
                        await DisplayAlert("Bilgi", "Belirtilen tarih aralığında teklif bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Teklif raporu alınamadı.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
}
