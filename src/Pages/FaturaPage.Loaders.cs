/*
 * Loads the data an invoice page needs and puts it into its pickers, entries and labels. Some
 * values come from local preferences, some from the cached customer record `_musteriDetay`, and
 * the rest from HTTP GET calls to the API. `EvrakYukle` runs the loaders in a fixed order: first
 * it fills the picker item sources (special codes, payment types, currencies, depots), and only
 * then selects the customer's special code and currency in them. After that it loads lines,
 * totals, balance, location and locking. Most network loaders create their own `HttpClient` with a
 * 15-second timeout and send username, license number and company as escaped query values. They
 * catch their own exceptions and report them with an alert. The methods ending in `API` read the
 * special code, currency and balance from the server instead of from `_musteriDetay`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ZXing.Net.Maui;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using MideTra.Helpers;
using Map = Microsoft.Maui.Controls.Maps.Map;
using MideTra.Models;
using Microsoft.Maui.Maps;
using JsonSerializer = System.Text.Json.JsonSerializer;
using JsonException = System.Text.Json.JsonException;

namespace MideTra.Pages
{
    public partial class FaturaPage : TabbedPage
    {
        /// <summary>
        /// Turns price/VAT and discount editing on or off from two stored preferences. Each
        /// preference reads as false when it was never saved, so editing is off by default. The
        /// method awaits nothing, so it completes synchronously.
        /// </summary>
        private async Task KullaniciSatirYetkileri()
        {
            var mudahaleEdilebilirFiyat = Preferences.Default.Get("FiyataMudahale", false);
            var mudahaleEdilebilirIskonto = Preferences.Default.Get("IskontoMudahale", false);

            #region Fiyata Mudahale
            // `bool.Parse(x.ToString())` turns the bool into "True"/"False" and back, so this test
            // is simply `!mudahaleEdilebilirFiyat`. `KdvEntry` and `FiyatLabel` always share the
            // same enabled state.
            if (!bool.Parse(mudahaleEdilebilirFiyat.ToString()))
            {
                KdvEntry.IsEnabled = false;
                FiyatLabel.IsEnabled = false;
            }
            else
            {
                KdvEntry.IsEnabled = true;
                FiyatLabel.IsEnabled = true;
            }
            #endregion

            #region Iskonto Mudahale
            // All four discount fields follow the single `IskontoMudahale` flag together; none can
            // be enabled alone.
            if (!bool.Parse(mudahaleEdilebilirIskonto.ToString()))
            {
                Iskonto1.IsEnabled = false;
                Iskonto2.IsEnabled = false;
                Iskonto3.IsEnabled = false;
                Iskonto4.IsEnabled = false;
            }
            else
            {
                Iskonto1.IsEnabled = true;
                Iskonto2.IsEnabled = true;
                Iskonto3.IsEnabled = true;
                Iskonto4.IsEnabled = true;
            }
            #endregion
        }
        /// <summary>
        /// Runs the page's loaders one after another, awaiting each before the next starts. The
        /// order matters because later steps select values inside pickers that earlier steps fill.
        /// </summary>
        private async Task EvrakYukle()
        {
            try
            {
                #region Yukleme islemleri

                #region Ozel Kodlari Yukle
                // Picker sources are loaded first so that `LoadMusteriOzelKodu` and
                // `LoadMusteriDovizTuru` below have items to match their values against.
                await LoadOzelKodlar();
                #endregion

                #region Odeme Tiplerini Yukle
                await LoadOdemeTipleri();
                #endregion

                #region Doviz Tiplerini Yukle

                await LoadDovizTipleri();
                #endregion

                #region Depolari Yukle

                await LoadDepolarAsync();
                #endregion

                #region Musteri Ozel Kodu Yukle

                // Selects the customer's special code by value in `OzelKodPicker`. This relies on
                // `LoadOzelKodlar` having already set the code strings as items.
                await LoadMusteriOzelKodu();
                #endregion

                #region Musteri Doviz Turu Yukle

                // Selects the customer's currency by value in `DovizTipiPicker`. This relies on
                // `LoadDovizTipleri` having filled the currency names.
                await LoadMusteriDovizTuru();
                #endregion

                #region Satir Yukle

                await LoadSatirlarAsync();
                #endregion

                #region Toplamlari Yukle

                await LoadToplamlarAsync();
                #endregion

                #region Musteri Adının Altındaki Bakiyeyi Yukle


                // Shows the balance from the cached customer record, not from a server call.
                await LoadMusteriBakiye();
                #endregion

                #region Cari Kilitleme İşlemleri
                // The location is fetched and awaited before the header-locking step runs.
                await GetLocationAsync();
                await EvrakUstBilgiKiilitlemeIslemleri();
                #endregion

                // Picks the only currency again after all steps have run. If there is exactly one
                // currency option, it ends up selected regardless of what the customer-currency
                // step chose.
                if (DovizTipiPicker.Items.Count == 1)
                {
                    DovizTipiPicker.SelectedIndex = 0;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Reached only for exceptions that escape a step, and any such exception skips all
                // the remaining steps. Most loaders catch their own errors, so one failed request
                // usually does not stop the sequence.
                await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Gets the detail lines of the document identified by the series, number and customer
        /// shown on screen, plus the purchase/sale, document-type and normal/return fields. On
        /// success it replaces the contents of `EklenenSatirlar`; on a non-success status the
        /// existing lines stay as they are.
        /// </summary>
        private async Task LoadSatirlarAsync()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı

                var response = await httpClient.GetAsync($"{_apiUrl}/api/Fatura/GetEvrakDetay?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // A body of `null` gives an empty list, so the collection is still cleared
                    // rather than left with the old lines.
                    var satirlar = JsonConvert.DeserializeObject<List<FaturaDetayModel>>(jsonResponse) ?? new List<FaturaDetayModel>();

                    // `Clear` and the adds are queued to the main thread together, so the
                    // collection is rebuilt in one pass there.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        EklenenSatirlar.Clear();
                        foreach (var satir in satirlar)
                        {
                            EklenenSatirlar.Add(satir);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Satırlar yüklenemedi: {ex.Message}", "Tamam");
            }
        }


        private async Task LoadMusteriBakiye()
        {
            // `N2` gives two decimals with the current culture's separators. For example, 1234.5
            // shows as "Bakiye: 1,234.50 TL" under en-US and "Bakiye: 1.234,50 TL" under tr-TR.
            BakiyeLabel.Text = $"Bakiye: {_musteriDetay.BAKIYE:N2} TL";
        }

        /// <summary>
        /// Gets the balance from the server. The base URL comes from the first `Settings` row in
        /// the local database, and the license number is sent both as a header and in the query. If
        /// there is no row or its `ApiUrl` is empty, nothing happens and the label keeps its text.
        /// </summary>
        private async Task LoadMusteriBakiyeAPI()
        {

            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
            {
                using var httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(settings.ApiUrl); // API URL'si ayarlama
                httpClient.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                // The relative path is resolved against `BaseAddress` set above.
                var response = await httpClient.GetAsync($"api/Musteri/GetMusteriBakiye?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    // JsonSerializerOptions ile büyük/küçük harf duyarsız hale getirelim
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true // JSON property isimleriyle C# model isimlerini eşleştirecek
                    };

                    try
                    {
                        // JSON'u List<Dictionary<string, double>> olarak çözümleme
                        var resultList = JsonSerializer.Deserialize<List<Dictionary<string, double>>>(jsonResponse, options);

                        // With the example above, `bakiye` is 150.75 and the label reads "Bakiye:
                        // 150.75 TL" (with culture-specific separators).
                        if (resultList != null && resultList.Count > 0 && resultList[0].TryGetValue("BAKIYE", out var bakiye))
                        {
                            BakiyeLabel.Text = $"Bakiye: {bakiye:N2} TL";
                        }
                        else
                        {
                            // An empty array, or a first object without "BAKIYE", shows a question
                            // mark instead of a number.
                            BakiyeLabel.Text = "Bakiye: ? TL";
                        }
                    }
                    catch (JsonException ex)
                    {
                        await DisplayAlert("Hata", "Bakiye bilgisi çözümleme hatası. Gelen veriyi kontrol edin.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Müşteri bakiyesi alınamadı.", "Tamam");
                }
            }
        }
        
        /// <summary>
        /// Sets the document series from `SONUC` of the first element of a response like
        /// `[{"SONUC":"..."}]`. Whenever this fails, the entry falls back to "TAH-" followed by the
        /// username.
        /// </summary>
        private async Task LoadEvrakSeri()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı

                var response = await httpClient.GetAsync($"{_apiUrl}/api/Fatura/GetSonEvrakSeri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var jsonDoc = JsonDocument.Parse(jsonResponse); // JSON verisini ayrıştır
                    // An empty array or a missing `SONUC` throws. The catch then applies the
                    // fallback series.
                    EvrakSeriEntry.Text = jsonDoc.RootElement[0].GetProperty("SONUC").GetString();
                }
                else
                {
                    // The fallback is set here and set again in the catch, because the throw on
                    // the next line always lands there and also shows the alert.
                    EvrakSeriEntry.Text = "TAH-" + _kullaniciAdi;
                    throw new Exception("Evrak Serisi alınamadı.");
                }
            }
            catch (Exception ex)
            {

                EvrakSeriEntry.Text = "TAH-" + _kullaniciAdi;
                await DisplayAlert("Hata", $"Evrak Serisi yüklenemedi: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Sets the next document number for the series already in `EvrakSeriEntry`, so
        /// `LoadEvrakSeri` has to finish first. On any failure the entry keeps its old text.
        /// </summary>
        private async Task LoadEvrakSiraNo()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                var response = await httpClient.GetAsync($"{_apiUrl}/api/Fatura/GetSonEvrakSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var jsonDoc = JsonDocument.Parse(jsonResponse); // JSON verisini ayrıştır
                    // `SONUC` must be a JSON integer; a string value makes `GetInt64` throw. For
                    // example, a last number of 41 gives "42".
                    var increasedSiraNo = jsonDoc.RootElement[0].GetProperty("SONUC").GetInt64() + 1; // Evrak Sıra Nosunu bir artır
                    EvrakSiraEntry.Text = increasedSiraNo.ToString();
                }
                else
                {
                    throw new Exception("Evrak Sıra No alınamadı.");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Evrak Sıra No yüklenemedi: {ex.Message}", "Tamam");
            }
        }


        

        /// <summary>
        /// Fills `OdemeTipiPicker` with the `ADI` names of the payment types. It uses
        /// `System.Text.Json` with default options, so property matching is case-sensitive. A body
        /// of `null` makes `Select` throw, and that goes to the alert.
        /// </summary>
        private async Task LoadOdemeTipleri()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                var response = await httpClient.GetAsync($"{_apiUrl}/api/Tahsilat/GetOdemeTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var odemeTipiList = JsonSerializer.Deserialize<List<OdemeTipiModel>>(jsonResponse);
                    OdemeTipiPicker.ItemsSource = odemeTipiList.Select(o => o.ADI).ToList();

                }

                // This runs even after a non-success response, so a picker that already had items
                // still gets its first item selected.
                if (OdemeTipiPicker.Items.Count > 0)
                {
                    OdemeTipiPicker.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Ödeme Tipleri yüklenemedi: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Sends the same request as `LoadOdemeTipleri` but does not select a first item, so the
        /// current selection is left unset by this method.
        /// </summary>
        private async Task LoadOdemeTipleriEskiEvrak()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                var response = await httpClient.GetAsync($"{_apiUrl}/api/Tahsilat/GetOdemeTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var odemeTipiList = JsonSerializer.Deserialize<List<OdemeTipiModel>>(jsonResponse);
                    OdemeTipiPicker.ItemsSource = odemeTipiList.Select(o => o.ADI).ToList();

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Ödeme Tipleri yüklenemedi: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// The picker holds only the `KOD` strings. `LoadMusteriOzelKodu` and
        /// `LoadMusteriOzelKoduAPI` therefore select by plain string value.
        /// </summary>
        private async Task LoadOzelKodlar()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                var response = await httpClient.GetAsync($"{_apiUrl}/api/OzelKod/GetOzelKodlar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();

                    var ozelKodList = System.Text.Json.JsonSerializer.Deserialize<List<OzelKodModel>>(result);
                    OzelKodPicker.ItemsSource = ozelKodList.Select(o => o.KOD).ToList(); // Sadece "KOD" değerlerini alıyoruz


                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Ödeme Tipleri yüklenemedi: {ex.Message}", "Tamam");
            }
        }

        private async Task LoadMusteriOzelKodu()
        {
            // The customer's special code from the cached record is matched against the code
            // strings loaded by `LoadOzelKodlar`.
            OzelKodPicker.SelectedItem = _musteriDetay.OzelKodu;
        }

        /// <summary>
        /// Reads the customer's special code from the server: `SONUC` of the first array element,
        /// selected by value in `OzelKodPicker`. A non-success status leaves the selection
        /// unchanged.
        /// </summary>
        private async Task LoadMusteriOzelKoduAPI()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                var response = await httpClient.GetAsync($"{_apiUrl}/api/Musteri/GetMusteriOzelKodu?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    var jsonDoc = JsonDocument.Parse(jsonResponse);
                    // The selection is set on the main thread, using SONUC from the first element
                    // of the array, read here inside the try.
                    var ozelKod = jsonDoc.RootElement[0].GetProperty("SONUC").GetString();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OzelKodPicker.SelectedItem = ozelKod;

                    });

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Müşteri Özel Kodu yüklenemedi: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Fills `DovizTipiPicker` with the currency `ADI` names. It selects only when there is
        /// exactly one option; with two or more, the choice is left to the customer-currency step.
        /// </summary>
        private async Task LoadDovizTipleri()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                var response = await httpClient.GetAsync($"{_apiUrl}/api/Tahsilat/GetDovizTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var odemeTipiList = JsonSerializer.Deserialize<List<DovizTipiModel>>(jsonResponse);
                    DovizTipiPicker.ItemsSource = odemeTipiList.Select(d => d.ADI).ToList();
                }
                if (DovizTipiPicker != null && DovizTipiPicker.Items.Count == 1) // Eğer sadece 1 öğe varsa
                {
                    DovizTipiPicker.SelectedIndex = 0; // İlk öğeyi seçili hale getir
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Döviz Tipleri yüklenemedi: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Loads the units of one stock code into `BirimKoduPicker`. The items are `BirimModel`
        /// objects shown through their `BirimAdi` property, and the first one is selected.
        /// </summary>
        private async Task LoadStokBirimleri(string stokKodu)
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                var response = await httpClient.GetAsync($"{_apiUrl}/api/Stok/GetStokBirimleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}");

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var birimList = JsonSerializer.Deserialize<List<BirimModel>>(jsonResponse); // Birim listesini deserialize ediyoruz

                    // A null or empty list shows an information alert and leaves the picker's
                    // previous items and selection in place.
                    if (birimList != null && birimList.Any())
                    {
                        // Picker'a birimleri ekleyelim
                        BirimKoduPicker.ItemsSource = birimList;

                        // Picker'a göstereceğimiz alanı belirleyelim
                        BirimKoduPicker.ItemDisplayBinding = new Binding("BirimAdi");

                        // İlk birimi seçili olarak ayarlayalım (isteğe bağlı)
                        BirimKoduPicker.SelectedItem = birimList.FirstOrDefault();
                    }
                    else
                    {
                        await DisplayAlert("Bilgi", "Seçilen stok kodu için birim bilgisi bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Birim bilgileri alınamadı. Sunucuyu kontrol edin.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Birim yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
            }
        }





        private async Task LoadMusteriDovizTuru()
        {
            // The cached customer currency is matched against the names loaded by
            // `LoadDovizTipleri`.
            DovizTipiPicker.SelectedItem = _musteriDetay.DovizTuru;
        }

        /// <summary>
        /// Reads the customer's currency from the server in the same way as
        /// `LoadMusteriOzelKoduAPI`: `SONUC` of the first array element, selected by value on the
        /// main thread.
        /// </summary>
        private async Task LoadMusteriDovizTuruAPI()
        {
            try
            {
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(15); // 15 saniye bekleme ayarı
                var response = await httpClient.GetAsync($"{_apiUrl}/api/Musteri/GetMusteriDovizTuru?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    var jsonDoc = JsonDocument.Parse(jsonResponse);
                    // The selection is set on the main thread, using SONUC from the first element
                    // of the array, read here inside the try.
                    var dovizTuru = jsonDoc.RootElement[0].GetProperty("SONUC").GetString();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DovizTipiPicker.SelectedItem = dovizTuru;

                    });

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Müşteri Döviz Türü yüklenemedi: {ex.Message}", "Tamam");
            }
        }
    }
}
