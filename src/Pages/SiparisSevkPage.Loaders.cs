/*
 * Loads the customer balance, document series and sequence number, payment types, special codes,
 * currency, stock units, warehouse stock quantity and device location for the order shipment page
 * from a remote HTTP API, writing results straight into the page's labels, entries and pickers.
 * EvrakUstBilgiMusteriBilgileriniYenile runs the customer-related loaders in a fixed order:
 * locally held values from _musteriDetay are applied first, then API results overwrite them. The
 * picker lists are loaded before a value is selected in them, and the series is loaded before the
 * sequence number that depends on it. The loaders share the connection fields _apiUrl,
 * _kullaniciAdi, _lisansNumarasi and _sirketAdi, and they report failures with alerts instead of
 * throwing, so each field keeps its earlier or fallback value.
 */
using MideTra.Models;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using SQLite;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Media;
using ZXing.Net.Maui;


namespace MideTra.Pages;


public partial class SiparisSevkPage : TabbedPage
{
    /// <summary>
    /// Refreshes every customer-dependent header field, awaiting each loader in turn so a later
    /// step can rely on the controls an earlier one filled.
    /// </summary>
    private async Task EvrakUstBilgiMusteriBilgileriniYenile()
    {
        // Every local loader below dereferences _musteriDetay, so without this guard
        // LoadMusteriBakiye would throw a NullReferenceException.
        if (_musteriDetay == null)
        {
            return;
        }

        // The delegate is queued rather than run inline, so it returns at once; it shows the local
        // balance and blanks both document fields, so a failed sequence-number request leaves the
        // sequence field empty.
        Device.BeginInvokeOnMainThread(() =>
        {
            BakiyeLabel.Text = $"Bakiye: {_musteriDetay.BAKIYE:N2} TL";
            EvrakSeriEntry.Text = "";
            EvrakSiraEntry.Text = "";
        });

        // The local balance is shown first; the API call overwrites it only on a successful,
        // parseable response, so with no ApiUrl configured the local value stays.
        await LoadMusteriBakiye();
        await LoadMusteriBakiyeAPI();

        // Both calls hit the same endpoint; the second replaces the picker's ItemsSource with a
        // fresh list but does not set a selection itself.
        await LoadOdemeTipleri();
        await LoadOdemeTipleriEskiEvrak();

        // The code list must be loaded before SelectedItem is set, because a picker selection by
        // value only matches an item already in its ItemsSource.
        await LoadOzelKodlar();
        await LoadMusteriOzelKodu();
        await LoadMusteriOzelKoduAPI();

        // Döviz tipini ayrı ayrı yükle
        await LoadDovizTipleri();
        // Same order as the special codes: list first, then the local customer currency, then the
        // API value.
        await LoadMusteriDovizTuru();
        await LoadMusteriDovizTuruAPI();

        // The series must be filled before the sequence number, because LoadEvrakSiraNo sends
        // EvrakSeriEntry.Text as its evrakSeri query value.
        await LoadEvrakSeri();
        await LoadEvrakSiraNo();      

    }


    /// <summary>
    /// Formats with N2 under the current culture, so a balance of 1234.5 shows as "Bakiye: 1,234.50
    /// TL" in en-US or "Bakiye: 1.234,50 TL" in tr-TR.
    /// </summary>
    private async Task LoadMusteriBakiye()
    {
        BakiyeLabel.Text = $"Bakiye: {_musteriDetay.BAKIYE:N2} TL";
    }


    private async Task LoadMusteriBakiyeAPI()
    {
        // Unlike the other loaders, this one reads its base URL from the first Settings row in the
        // local SQLite database rather than from _apiUrl.
        var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
        if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
        {
            try
            {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))// Use your API base URL
            {
                // The relative request path is resolved against this base address by standard Uri
                // rules, so a base without a trailing slash loses its last path segment.
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye              
                var response = await client.GetAsync($"api/Musteri/GetMusteriBakiye?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}");
                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };
                    try
                    {
                        // Expects an array of objects whose values are all numbers;
                        // PropertyNameCaseInsensitive does not affect dictionary keys, so the
                        // lookup needs the exact key "BAKIYE". A response such as [{"BAKIYE":
                        // 250.5}] shows 250.50, and any non-numeric value in the object raises
                        // JsonException.
                        var bakiyeListesi = JsonSerializer.Deserialize<List<Dictionary<string, double>>>(json, options);
                        if (bakiyeListesi != null && bakiyeListesi.Count > 0 && bakiyeListesi[0].TryGetValue("BAKIYE", out double bakiyeDouble))
                        {
                            BakiyeLabel.Text = $"Bakiye: {bakiyeDouble:N2} TL";
                        }
                        else
                        {
                            // Reached for an empty array or when the first object has no BAKIYE
                            // key.
                            BakiyeLabel.Text = "Bakiye: ? TL";
                        }
                    }
                    catch (JsonException)
                    {
                        // Parse errors get their own message here; network failures and timeouts
                        // fall through to the outer catch instead.
                        await DisplayAlert("Hata", "Bakiye bilgisi çözümleme hatası. Gelen veriyi kontrol edin.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Müşteri bakiyesi alınamadı.", "Tamam");
                }
            }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Müşteri bakiyesi alınamadı: " + ex.Message, "Tamam");
            }
        }
    }
    /// <summary>
    /// Reads the last document series from the first element's SONUC string. If the request fails
    /// for any reason, the entry falls back to "TAH-" plus the user name, for example "TAH-u1", or
    /// just "TAH-" when the name is null.
    /// </summary>
    private async Task LoadEvrakSeri()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye
                var response = await client.GetAsync($"{_apiUrl}/api/Fatura/GetSonEvrakSeri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonDoc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                    // An empty array or a non-array root throws here and is handled by the catch,
                    // which applies the same fallback series.
                    EvrakSeriEntry.Text = jsonDoc.RootElement[0].GetProperty("SONUC").GetString();
                    return;
                }
                // The fallback is set before the throw so the entry is filled even though the
                // catch sets it again and shows the alert.
                EvrakSeriEntry.Text = "TAH-" + _kullaniciAdi;
                throw new Exception("Evrak Serisi alınamadı.");              
            }
        }
        catch (Exception ex)
        {
            EvrakSeriEntry.Text = "TAH-" + _kullaniciAdi;
            await DisplayAlert("Hata", "Evrak Serisi yüklenemedi: " + ex.Message, "Tamam"); 
        }
    }

    /// <summary>
    /// Proposes the next sequence number for the series currently in EvrakSeriEntry; on failure the
    /// entry keeps whatever it held, normally the blank set by the refresh.
    /// </summary>
    private async Task LoadEvrakSiraNo()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye
                    var response = await client.GetAsync($"{_apiUrl}/api/Fatura/GetSonEvrakSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonDoc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                    // SONUC must be a JSON integer: a value of 41 yields "42", while a quoted "41"
                    // makes GetInt64 throw and ends in the alert.
                    EvrakSiraEntry.Text = (jsonDoc.RootElement[0].GetProperty("SONUC").GetInt64()+1).ToString();
                    return;
                }
                // Throwing sends a non-success status into the same alert path as network and
                // parse errors.
                throw new Exception("Evrak Sıra No alınamadı.");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Evrak Sıra No yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Deserializes with default options, so property-name matching against OdemeTipiModel is
    /// case-sensitive; a JSON null body makes odemeTipler null and Select throws into the alert.
    /// </summary>
    private async Task LoadOdemeTipleri()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetOdemeTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var odemeTipler = JsonSerializer.Deserialize<List<OdemeTipiModel>>(json);
                    OdemeTipiPicker.ItemsSource = odemeTipler.Select(o => o.ADI).ToList();
                }
                // Runs even after a failed response, so the first item of any previously loaded
                // list becomes selected; with no items nothing is selected.
                if (OdemeTipiPicker.Items.Count > 0)
                {
                    OdemeTipiPicker.SelectedIndex = 0;
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Ödeme Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Same request and list as LoadOdemeTipleri, but it leaves the selection alone.
    /// </summary>
    private async Task LoadOdemeTipleriEskiEvrak()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetOdemeTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var odemeTipler = JsonSerializer.Deserialize<List<OdemeTipiModel>>(json);
                    OdemeTipiPicker.ItemsSource = odemeTipler.Select(o => o.ADI).ToList();
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Ödeme Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }



    /// <summary>
    /// Fills the special-code picker with only the KOD strings, so later selections compare plain
    /// strings.
    /// </summary>
    private async Task LoadOzelKodlar()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye
                var response = await client.GetAsync($"{_apiUrl}/api/OzelKod/GetOzelKodlar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var ozelKodlar = JsonSerializer.Deserialize<List<OzelKodModel>>(json);
                    OzelKodPicker.ItemsSource = ozelKodlar.Select(o => o.KOD).ToList();
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Ödeme Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Applies the locally known special code; if that string is not among the loaded KOD values,
    /// the picker shows no selection.
    /// </summary>
    private async Task LoadMusteriOzelKodu()
    {
        OzelKodPicker.SelectedItem = _musteriDetay.OzelKodu;
    }

    private async Task LoadMusteriOzelKoduAPI()
    {
        try

        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye                    
                    var response = await client.GetAsync($"{_apiUrl}/api/Musteri/GetMusteriOzelKodu?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var jsonDoc = JsonDocument.Parse(json);
                    // Reading SONUC happens before the delegate is posted, inside the try. A missing
                    // property or an empty array therefore throws here and reaches the
                    // catch below.
                    var ozelKod = jsonDoc.RootElement[0].GetProperty("SONUC").GetString();
                    // Posted without waiting, so this method can return before the picker actually
                    // changes.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OzelKodPicker.SelectedItem = ozelKod;
                    });
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Müşteri Özel Kodu yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Loads currency names as plain strings so LoadMusteriDovizTuru can select one by value.
    /// </summary>
    private async Task LoadDovizTipleri()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetDovizTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var dovizTipleri = JsonSerializer.Deserialize<List<DovizTipiModel>>(json);
                    DovizTipiPicker.ItemsSource = dovizTipleri.Select(d => d.ADI).ToList();
                }
            }
            // A single currency is selected automatically; with several, the choice is left to the
            // customer's currency set next.
            if (DovizTipiPicker != null && DovizTipiPicker.Items.Count == 1)
            {
                DovizTipiPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Döviz Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Unlike the string lists, the picker holds whole BirimModel objects, shows their BirimAdi
    /// property through the binding and preselects the first unit. An empty result only shows an
    /// info alert and leaves the previous units in place.
    /// </summary>
    private async Task LoadStokBirimleri(string stokKodu)
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye
                // API'den stok birimlerini al
                var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetStokBirimleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}");
                if (response.IsSuccessStatusCode)
                {
                    // JSON'dan gelen veriyi BirimModel'e çevir
                    var json = await response.Content.ReadAsStringAsync();
                    var result = JsonSerializer.Deserialize<List<BirimModel>>(json);
                    if (result != null && result.Any())
                    {
                        BirimKoduPicker.ItemsSource = result;
                        BirimKoduPicker.ItemDisplayBinding = new Binding("BirimAdi");
                        BirimKoduPicker.SelectedItem = result.FirstOrDefault();
                        return;
                    }
                    await DisplayAlert("Bilgi", "Seçilen stok kodu için birim bilgisi bulunamadı.", "Tamam");
                    return;
                }
                await DisplayAlert("Hata", "Birim bilgileri alınamadı. Sunucuyu kontrol edin.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Birim yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Local currency selection; it is replaced by the API value when that request succeeds.
    /// </summary>
    private async Task LoadMusteriDovizTuru()
    {
        DovizTipiPicker.SelectedItem = _musteriDetay.DovizTuru;
    }

    /// <summary>
    /// Like LoadMusteriOzelKoduAPI, the SONUC value is read before the delegate is posted, so parse
    /// errors there reach this catch.
    /// </summary>
    private async Task LoadMusteriDovizTuruAPI()
    {
        try

        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // Zaman aşımı 15 saniye
                var response = await client.GetAsync($"{_apiUrl}/api/Musteri/GetMusteriDovizTuru?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var jsonDoc = JsonDocument.Parse(json);
                    var dovizTuru = jsonDoc.RootElement[0].GetProperty("SONUC").GetString();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DovizTipiPicker.SelectedItem=dovizTuru;
                    });
                }

            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Müşteri Döviz Türü yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Tries the cached position first and requests a fresh one with medium accuracy and a
    /// 30-second limit only when none is cached. On success it also stores latitude and longitude
    /// in enlem and boylam; on any failure it shows an alert and returns null.
    /// </summary>
    private async Task<Location> GetLocationAsync()
    {
        try
        {
            // Son bilinen konum bilgisini alma
            Location location = await Geolocation.GetLastKnownLocationAsync();
            if (location == null)
            {
                // Geolocation alınamıyorsa, GPS’den alınmaya çalışılıyor
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(30));
                location = await Geolocation.GetLocationAsync(request);
            }
            // If the fresh request also yields null, reading Latitude throws here and ends in the
            // general catch.
            enlem = location.Latitude;
            boylam = location.Longitude;

            return location;
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            await DisplayAlert("Hata", "Konum özelliği desteklenmiyor.", "Tamam");
        }
        catch (PermissionException pEx)
        {
            await DisplayAlert("Hata", "Konum izni reddedildi.", "Tamam");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Konum alınamadı: " + ex.Message, "Tamam");
        }
        return null;
    }

    /// <summary>
    /// Returns the quantity of a stock item in the warehouse held in secilenDepoNo at the current
    /// time, or 0 when the request fails, the body does not parse or an exception occurs.
    /// </summary>
    private async Task<double> GetDepodakiMiktar(string stokKodu)
    {
        double sonuc = 0;
        try
        {
            var handler = new HttpClientHandler();
            // No timeout is set here, so HttpClient's default of 100 seconds applies instead of
            // the 15 seconds used elsewhere.
            using (var client = new HttpClient(handler))
            {
                var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetDepodakiMiktar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&depoKodu={secilenDepoNo}&tarih={DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                if (response.IsSuccessStatusCode)
                {
                    var sonucStr = await response.Content.ReadAsStringAsync();
                    // Turns the decimal point into a comma before parsing with a comma as the
                    // decimal separator, e.g. "12.5" becomes "12,5", which parses as 12.5 under
                    // any device culture.
                    sonucStr = sonucStr.Replace(".", ",");
                    // Parsing without AllowThousands means "1,234.5" becomes "1,234,5" and fails,
                    // giving 0; a JSON-quoted number also fails because the raw body is parsed as
                    // is.
                    if (double.TryParse(sonucStr, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," }, out double v))
                    {
                        sonuc = v;
                    }
                    else
                    {
                        sonuc = 0;
                    }
                }
                else
                {
                    sonuc = 0;
                }             
            }
        }
        catch (Exception ex)
        {
            // After the alert the method still returns sonuc, which stays 0 unless the exception
            // came after it was set.
            await DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
        }
        return sonuc;
    }
}
