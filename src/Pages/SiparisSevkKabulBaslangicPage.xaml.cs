/*
 * Shows a date-range report of order documents for either receiving or dispatch, and lets the user
 * pick one row to start a dispatch. The data comes from a web API whose base address is read from
 * the first Settings row in the local database. The report button maps the picker choice to a type
 * code and calls LoadSiparisRaporu, which rebuilds RaporGrid with a header row, one bordered row
 * per document and a final total. Tapping a row asks for confirmation and loads the customer
 * detail for that document's customer and address through LoadMusteriDetails into the shared
 * _musteriDetayModel field. It then asks whether an invoice or a waybill is wanted and opens
 * SiparisSevkPage with that choice.
 */
using MideTra.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using System.Net;
using System.Text.Json;
using static System.Net.WebRequestMethods;
using static System.Runtime.InteropServices.JavaScript.JSType;
using static System.Net.Mime.MediaTypeNames;
using MideTra.Services;

namespace MideTra.Pages
{
    public partial class SiparisSevkKabulBaslangicPage : ContentPage
    {

        /// <summary>
        /// Identity values passed in by the constructor; the license number and tracking code are
        /// sent as request headers, and the user, license and company values as query parameters,
        /// on both API calls made here.
        /// </summary>
        private string _lisansNumarasi;
        private string _gpsTakipKodu;
        private string _kullaniciAdi;
        private string _sirketAdi;
        /// <summary>
        /// Customer detail for the most recently tapped row; LoadMusteriDetails resets it to null
        /// and fills it only when the API returns at least one entry, and the tap handler reads it
        /// right after that call.
        /// </summary>
        private MusteriDetayModel _musteriDetayModel;

        /// <summary>
        /// Only stores the four values; nothing is fetched until the report button is pressed.
        /// </summary>
        public SiparisSevkKabulBaslangicPage(string lisansNumarasi, string gpsTakipKodu,string kullaniciAdi, string sirketAdi)
        {
            InitializeComponent();
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = gpsTakipKodu;
            _kullaniciAdi = kullaniciAdi;
            _sirketAdi = sirketAdi;
        }

        /// <summary>
        /// Reads both picked dates, then turns the report type into the API code: Kabul becomes
        /// ALIS and Sevk becomes SATIS; any other selected text falls through and nothing is
        /// loaded.
        /// </summary>
        private async void OnRaporlaButtonClicked(object sender, EventArgs e)
        {
            DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
            DateTime bitisTarihi = BitisTarihiPicker.Date.Value;

            string raporTipi = RaporTipiPicker.SelectedItem?.ToString();

            // SelectedItem is null when nothing has been picked, so the null-conditional call
            // yields null here instead of throwing.
            if (raporTipi == null)
            {
                await DisplayAlert("Hata", "Lütfen bir rapor tipi seçiniz.", "Tamam");
                return;
            }

            if (raporTipi == "Kabul")
            {
                await LoadSiparisRaporu(baslangicTarihi, bitisTarihi, "ALIS");
            }

            else if (raporTipi == "Sevk")
            {
                await LoadSiparisRaporu(baslangicTarihi, bitisTarihi, "SATIS");
            }

        }


        /// <summary>
        /// Fetches the customer detail for one customer code and address code and keeps only the
        /// first list element in _musteriDetayModel. Missing settings or an empty list leave the
        /// field null without any message, and a non-success status shows an alert and also leaves
        /// it null. Network and JSON exceptions are not caught here and reach the caller.
        /// </summary>
        private async Task LoadMusteriDetails(string musteriKodu, string adresKodu)
        {
            // Cleared first so a result from an earlier tap can never be mistaken for this one.
            _musteriDetayModel = null;

            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();

            if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
            {
                HttpClientHandler clientHandler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    client.BaseAddress = new Uri(settings.ApiUrl);
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);
                    // The three identity values are escaped and a null becomes an empty string;
                    // the customer and address codes are inserted as given.
                    var response = await client.GetAsync($"api/Musteri/GetMusteriDetayByMusteriKoduAdresKodu?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={musteriKodu}&adresKodu={adresKodu}");

                    if (response.IsSuccessStatusCode)
                    {
                        string responseData = await response.Content.ReadAsStringAsync();

                        // Case-insensitive matching lets camelCase JSON properties bind to the
                        // PascalCase model properties.
                        var options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        };
                        var musteriDetaylari = JsonSerializer.Deserialize<List<MusteriDetayModel>>(responseData, options);

                        if (musteriDetaylari != null && musteriDetaylari.Count > 0)
                        {
                            _musteriDetayModel = musteriDetaylari[0];
                            return;
                        }

                    }
                    else
                    {
                        await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
                    }
                }
            }
        }

        /// <summary>
        /// Loads the order report for a date range and a type code (ALIS or SATIS) and draws it
        /// into RaporGrid. Any exception in the request, parsing or layout is caught at the end and
        /// shown as an alert, so the awaiting caller never sees it fail.
        /// </summary>
        private async Task LoadSiparisRaporu(DateTime baslangicTarihi, DateTime bitisTarihi, string alisSatisTipi)
        {
            try
            {

                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();

                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                HttpClientHandler clientHandler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    client.Timeout = TimeSpan.FromSeconds(30); // 30 saniye zaman aşımı
                    client.BaseAddress = new Uri(settings.ApiUrl);
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // The start date is sent with time 00:00:00 and the end date with 23:59:00, so
                    // picking the same day for both covers that day up to its last minute.
                    var response = await client.GetAsync(
                        $"api/Rapor/GetSiparisRaporuSiparisSevk?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}" +
                        $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}" +
                        $"&kullaniciAdi=" + _kullaniciAdi +
                        $"&lisansNumarasi=" + _lisansNumarasi +
                        $"&sirketAdi=" + _sirketAdi +
                        $"&tipi=" + alisSatisTipi);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseData = await response.Content.ReadAsStringAsync();

                        var options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        };
                        var evrakList = JsonSerializer.Deserialize<List<SiparisMasterModel>>(responseData, options);

                        // The grid is cleared only when records arrived; a failed request or an
                        // empty result leaves the previous report on screen.
                        if (evrakList != null && evrakList.Count > 0)
                        {
                            RaporGrid.Children.Clear();
                            RaporGrid.RowDefinitions.Clear();
                            RaporGrid.ColumnDefinitions.Clear();

                            // Toplam tutarı hesaplamak için bir değişken
                            double toplamTutar = 0;

                            // Sütun başlıkları
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            // Eight columns matching the eight headers below; only the second, the
                            // title, is Star, so it takes the width left after the auto-sized
                            // columns.
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                            // Row 0 holds the headers, so document rows start at index 1.
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            var headers = new[] { "Müşteri Kodu", "Ünvan", "Tarih", "Evrak Seri", "Evrak Sıra", "Tipi", "Evrak Tipi", "Tutar" };
                            for (int i = 0; i < headers.Length; i++)
                            {
                                var headerLabel = new Label { Text = headers[i], FontAttributes = FontAttributes.Bold };
                                var headerFrame = new Frame
                                {
                                    Content = headerLabel,
                                    BorderColor = Colors.Black,
                                    Padding = new Thickness(2),
                                    HasShadow = false
                                };
                                Grid.SetRow(headerFrame, 0);
                                Grid.SetColumn(headerFrame, i);
                                RaporGrid.Children.Add(headerFrame);
                            }

                            // rowIndex advances only after a row is completely built, and after
                            // the loop it points at the first free row, where the total is placed.
                            int rowIndex = 1;
                            foreach (var evrak in evrakList)
                            {
                                // A failure on one document shows an alert and the loop continues
                                // with the next one instead of dropping the whole report.
                                try
                                {
                                    RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                                    var musteriKoduLabel = new Label { Text = evrak.MusteriKodu ?? "Bilinmiyor" };
                                    var unvanLabel = new Label { Text = evrak.Unvan ?? "Bilinmiyor" };
                                    var tarihLabel = new Label { Text = evrak.Tarih?.ToString("dd.MM.yyyy") ?? "Tarih Yok" };
                                    var evrakSeriLabel = new Label { Text = evrak.EvrakSeri ?? "-" };
                                    var evrakSiraLabel = new Label { Text = evrak.EvrakSira?.ToString() ?? "Yok" };
                                    var tipiLabel = new Label { Text = evrak.Tipi ?? "-" };
                                    var evrakTipiLabel = new Label { Text = evrak.EvrakTipi ?? "-" };
                                    // A null GenelToplam is shown as 0, formatted with two
                                    // decimals in the current culture.
                                    var tutarLabel = new Label { Text = $"{evrak.GenelToplam.GetValueOrDefault():N2} TL" };

                                    // Toplam tutarı hesaplama
                                    toplamTutar += evrak.GenelToplam ?? 0;  // Eğer tutar null ise 0 olarak eklenir

                                    // The order of this array sets each value's column and must
                                    // stay in step with the headers array above.
                                    var labels = new View[] { musteriKoduLabel, unvanLabel, tarihLabel, evrakSeriLabel, evrakSiraLabel, tipiLabel, evrakTipiLabel, tutarLabel };
                                    for (int col = 0; col < labels.Length; col++)
                                    {
                                        var frame = new Frame
                                        {
                                            Content = labels[col],
                                            BorderColor = Colors.Black,
                                            Padding = new Thickness(2),
                                            HasShadow = false
                                        };
                                        Grid.SetRow(frame, rowIndex);
                                        Grid.SetColumn(frame, col);
                                        RaporGrid.Children.Add(frame);
                                    }

                                    // One recognizer is shared by the eight labels of this row, so
                                    // a tap on any of the row's text opens the dispatch flow for
                                    // this same evrak, which the lambda captures separately for
                                    // each loop iteration.
                                    var tapGestureRecognizer = new TapGestureRecognizer();
                                    tapGestureRecognizer.Tapped += async (s, e) =>
                                    {
                                        var answer = await DisplayAlert("Sevk İşlemi", "Seçili Siparişi Sevk Etmek ister misiniz?", "Evet", "Hayır");

                                        if (answer)
                                        {
                                            var adres = evrak;
                                            // A missing address number is sent as "0"; for example
                                            // AdresNo null gives adresNo "0", while 3 gives "3".
                                            var adresNo = adres?.AdresNo?.ToString() ?? "0";

                                            // Exceptions from the detail request are treated like
                                            // a missing result, so both end in the same error
                                            // alert below.
                                            try
                                            {
                                                await LoadMusteriDetails(evrak.MusteriKodu,adresNo);
                                            }
                                            catch (Exception)
                                            {
                                                _musteriDetayModel = null;
                                            }

                                            if (_musteriDetayModel == null)
                                            {
                                                await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
                                                return;
                                            }

                                            // DisplayAlert returns true for the accept button, so
                                            // choosing Fatura gives FATURA and choosing İrsaliye
                                            // gives IRSALIYE.
                                            var fatura = await DisplayAlert("Sevk İşlemi", "Seçili sipariş için Fatura mı İrsaliye mi düzenlemek istersiniz?", "Fatura", "İrsaliye");

                                            string siparisSevkKabul ="";

                                            if (fatura)
                                            {
                                                siparisSevkKabul= "FATURA";
                                            }
                                            
                                            else
                                            {
                                                siparisSevkKabul = "IRSALIYE";
                                            }


                                            // The new page gets the tapped order, the customer
                                            // detail loaded just above and the chosen document
                                            // kind, and is pushed onto this page's navigation
                                            // stack.
                                            await Navigation.PushAsync(new SiparisSevkPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, evrak, _musteriDetayModel, false, siparisSevkKabul));
                                        }
                                    };

                                    // The recognizer is attached to the labels, not to their
                                    // frames, so only the labels' own area inside each cell
                                    // responds to taps.
                                    foreach (var label in labels)
                                    {
                                        label.GestureRecognizers.Add(tapGestureRecognizer);
                                    }

                                    rowIndex++;  // Bir sonraki satıra geçmek
                                }
                                catch (Exception ex)
                                {
                                    await DisplayAlert("Hata", $"Evrak işleme sırasında bir hata oluştu: {ex.Message}", "Tamam");
                                }
                            }

                            // Toplam tutarı gösteren satır
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            // Example: amounts of 100.5, null and 20 add up to 120.5, shown as
                            // 120.50 TL in a culture that uses a dot as decimal separator.
                            var toplamTutarLabel = new Label
                            {
                                Text = $"Toplam Tutar: {toplamTutar:N2} TL",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Colors.Green
                            };
                            var toplamFrame = new Frame
                            {
                                Content = toplamTutarLabel,
                                BorderColor = Colors.Black,
                                Padding = new Thickness(2),
                                HasShadow = false
                            };

                            Grid.SetRow(toplamFrame, rowIndex);
                            // Column 7 is the Tutar column, so the total sits directly under the
                            // per-document amounts.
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
                        await DisplayAlert("Hata", "Sipariş raporu alınamadı.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from settings lookup, the request, JSON parsing and grid
                // building alike, and shows the exception message to the user.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }
    }
}
