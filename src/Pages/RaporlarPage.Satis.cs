using MideTra.Models;
using MideTra.Services;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Controls;
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Threading.Tasks;
#if ANDROID
using Android.App;
using Android.Content;
#endif

namespace MideTra.Pages
{
    public partial class RaporlarPage : ContentPage
    {
        private async Task LoadSatisRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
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

                using var client = new HttpClient(handler)
                {
                    Timeout = TimeSpan.FromSeconds(30),
                    BaseAddress = new Uri(settings.ApiUrl)
                };

                // DefaultRequestHeaders kullan
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                var response = await client.GetAsync(
                    $"api/Rapor/GetFaturaRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}" +
                    $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}" +
                    $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();

                    // JSON parse ayarları
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true, // Büyük/küçük harf duyarlılığını kaldırır
                    };

                    List<FaturaMasterModel> evrakList = JsonSerializer.Deserialize<List<FaturaMasterModel>>(jsonString, options);

                    if (evrakList != null && evrakList.Count > 0)
                    {
                        // Grid'i temizle ve yeni içerik ekle
                        RaporGrid.Children.Clear();
                        RaporGrid.RowDefinitions.Clear();
                        RaporGrid.ColumnDefinitions.Clear();

                        double toplamTutar = 0; // Toplam tutarı saklamak için bir değişken

                        // Kolon tanımları 
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Müşteri Kodu
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star }); // Ünvan (Daha geniş alan için Star kullanıldı)
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tarih
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Seri
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Sıra
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tip
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tutar

                        // İlk satır (başlık)
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        // Başlık hücreleri
                        string[] headers = new string[] { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };
                        for (int i = 0; i < headers.Length; i++)
                        {
                            var headerLabel = new Label
                            {
                                Text = headers[i],
                                FontAttributes = FontAttributes.Bold
                            };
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

                        // Her evrak için satır ekle
                        int row = 1;
                        foreach (var evrak in evrakList)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            var elements = new View[]
                            {
                        new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" },
                        new Label { Text = evrak.Unvan ?? "Bilinmiyor" },
                        new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" },
                        new Label { Text = evrak.EvrakSeri ?? "-" },
                        new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" },
                        new Label { Text = evrak.Tipi ?? "-" },
                        new Label { Text = evrak.EvrakTipi ?? "-" },
                        new Label { Text = $"{evrak.GenelToplam ?? 0:N2} TL" }, // Türk Lirası formatı
                            };

                           
                            toplamTutar += evrak.GenelToplam ?? 0; // Genel toplam null ise 0 kullan

                            for (int col = 0; col < elements.Length; col++)
                            {
                                var cellFrame = new Frame
                                {
                                    Content = elements[col],
                                    BorderColor = Colors.Black,
                                    Padding = 2,
                                    HasShadow = false
                                };
                                Grid.SetRow(cellFrame, row);
                                Grid.SetColumn(cellFrame, col);
                                RaporGrid.Children.Add(cellFrame);
                            }
                            // Gruptaki tüm hücrelere dokunma olayı ekleme
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped += (sender, e) =>
                            {
                                OnFaturaTitleClick(evrak, evrakList);
                            };

                            foreach (var cell in elements)
                            {
                                cell.GestureRecognizers.Add(tapGestureRecognizer);
                            }

                            row++;
                        }
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        var toplamLabel = new Label
                        {
                            Text = $"Toplam Tutar: {toplamTutar:N2} TL",
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Colors.Green // Vurgulamak için farklı bir renk
                        };
                        var toplamFrame = new Frame
                        {
                            Content = toplamLabel,
                            BorderColor = Colors.Black,
                            Padding = 2,
                            HasShadow = false
                        };
                        Grid.SetRow(toplamFrame, row); 
                        Grid.SetColumn(toplamFrame, 7); 
                        RaporGrid.Children.Add(toplamFrame);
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
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        private async Task LoadSatisVeTahsilatRaporu(DateTime baslangicTarihi, DateTime bitisTarihi)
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

                using var client = new HttpClient(handler)
                {
                    Timeout = TimeSpan.FromSeconds(30),
                    BaseAddress = new Uri(settings.ApiUrl)
                };

                // DefaultRequestHeaders kullan
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                var response = await client.GetAsync(
                    $"api/Rapor/GetSatistahsilatRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}" +
                    $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}" +
                    $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();

                    // JSON parse ayarları
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true, // Büyük/küçük harf duyarlılığını kaldırır
                    };

                    List<TeklifMasterModel> evrakList = JsonSerializer.Deserialize<List<TeklifMasterModel>>(jsonString, options);

                    if (evrakList != null && evrakList.Count > 0)
                    {
                        // Grid'i temizle ve yeni içerik ekle
                        RaporGrid.Children.Clear();
                        RaporGrid.RowDefinitions.Clear();
                        RaporGrid.ColumnDefinitions.Clear();

                        double toplamTutar = 0; // Toplam tutarı saklamak için bir değişken

                        // Kolon tanımları 
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Müşteri Kodu
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star }); // Ünvan (Daha geniş alan için Star kullanıldı)
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tarih
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Seri
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Sıra
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tip
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Evrak Tipi
                        RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // Tutar

                        // İlk satır (başlık)
                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        // Başlık hücreleri
                        string[] headers = new string[] { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };
                        for (int i = 0; i < headers.Length; i++)
                        {
                            var headerLabel = new Label
                            {
                                Text = headers[i],
                                FontAttributes = FontAttributes.Bold
                            };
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

                        // Her evrak için satır ekle
                        int row = 1;
                        foreach (var evrak in evrakList)
                        {
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            var elements = new View[]
                            {
                        new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" },
                        new Label { Text = evrak.Unvan ?? "Bilinmiyor" },
                        new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" },
                        new Label { Text = evrak.EvrakSeri ?? "-" },
                        new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" },
                        new Label { Text = evrak.Tipi ?? "-" },
                        new Label { Text = evrak.EvrakTipi ?? "-" },
                        new Label { Text = $"{evrak.GenelToplam ?? 0:N2} TL" }, // Türk Lirası formatı
                            };

                            // Toplam tutarı hesapla
                            toplamTutar += evrak.GenelToplam ?? 0; // Genel toplam null ise 0 kullan

                            for (int col = 0; col < elements.Length; col++)
                            {
                                var cellFrame = new Frame
                                {
                                    Content = elements[col],
                                    BorderColor = Colors.Black,
                                    Padding = 2,
                                    HasShadow = false
                                };
                                Grid.SetRow(cellFrame, row);
                                Grid.SetColumn(cellFrame, col);
                                RaporGrid.Children.Add(cellFrame);
                            }
                            row++;
                        }

                        RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        var toplamLabel = new Label
                        {
                            Text = $"Toplam Tutar: {toplamTutar:N2} TL",
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Colors.Green // Vurgulamak için farklı bir renk
                        };
                        var toplamFrame = new Frame
                        {
                            Content = toplamLabel,
                            BorderColor = Colors.Black,
                            Padding = 2,
                            HasShadow = false
                        };
                        Grid.SetRow(toplamFrame, row); // Son satıra yerleştir
                        Grid.SetColumn(toplamFrame, 7); // Son sütuna yerleştir
                        RaporGrid.Children.Add(toplamFrame);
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
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }


        private async Task LoadMusteriDetails(string musteriKodu, string adresKodu)
        {
            try
            {
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler)) // handler burada kullanılıyor
                {
                    client.BaseAddress = new Uri(settings.ApiUrl); 
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    var response = await client.GetAsync($"api/Musteri/GetMusteriDetayByMusteriKoduAdresKodu?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={musteriKodu}&adresKodu={adresKodu}");
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonString = await response.Content.ReadAsStringAsync();

                        // JSON parse ayarları
                        var options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true, // Büyük/küçük harf duyarlılığını kaldırır
                        };

                        List<MusteriDetayModel> detayList = JsonSerializer.Deserialize<List<MusteriDetayModel>>(jsonString, options);

                        if (detayList != null && detayList.Count > 0)
                        {
                            _musteriDetayModel = detayList[0];
                        }
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
                    }
                }
            }
            }
            catch (Exception)
            {
                await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
            }
        }
    }
}
