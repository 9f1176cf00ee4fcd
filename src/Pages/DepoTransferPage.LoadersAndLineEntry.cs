/*
 * Loads the values a depot transfer needs from the web API and turns a user-entered or campaign
 * line into a DepoTransferKaydetRequest that is handed to KaydetDepoTransfer. The values are the
 * document series and next sequence number, the currency list, a stock's units, the customer's
 * currency, stock on hand, and campaign quantities on a document. Each loader builds its own
 * HttpClient and sends the user name, license number and company name as escaped query values. On
 * failure a loader shows a Turkish alert instead of throwing. The loaders write straight into page
 * controls, which later steps read back: the sequence lookup uses EvrakSeriEntry.Text,
 * customer-currency selection relies on the currency picker holding plain names, and EkleSatir
 * needs BirimKoduPicker filled with BirimModel items.
 */
using MideTra.Models;
using System.Data;
using System.Text;
using System.Net.Http.Json;
using Application = Microsoft.Maui.Controls.Application;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
namespace MideTra.Pages;

public partial class DepoTransferPage : TabbedPage
{
    /// <summary>
    /// Fills EvrakSeriEntry with the SONUC string from the first element of the returned JSON
    /// array. On any failure the entry falls back to "TAH-" followed by the user name, so the
    /// sequence lookup still has a series to send.
    /// </summary>
    private async Task LoadEvrakSeri()
    {
        try
        {
            using var handler = new HttpClientHandler();

            using var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(15);

            var response = await client.GetAsync($"{_apiUrl}/api/DepoTransfer/GetSonEvrakSeri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
            if (response.IsSuccessStatusCode)
            {
                var jsonResponse = await response.Content.ReadAsStringAsync();
                var jsonDoc = JsonDocument.Parse(jsonResponse);
                EvrakSeriEntry.Text = jsonDoc.RootElement[0].GetProperty("SONUC").GetString();
            }
            else
            {
                // Throwing after setting the fallback sends a non-success status into the same
                // catch, which shows the alert. The catch sets the fallback again because parse
                // errors or a missing SONUC reach it without passing this line.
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
    /// Reads the last sequence number for the current series and shows the next one, so a SONUC of
    /// 41 becomes "42". It reads EvrakSeriEntry.Text, so it must run after LoadEvrakSeri has filled
    /// the series. On failure the entry keeps whatever text it had and only an alert is shown.
    /// </summary>
    private async Task LoadEvrakSiraNo()
    {
        try
        {
            using var handler = new HttpClientHandler();

            using var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(15);

            var response = await client.GetAsync($"{_apiUrl}/api/DepoTransfer/GetSonEvrakSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}");
            if (response.IsSuccessStatusCode)
            {
                var jsonResponse = await response.Content.ReadAsStringAsync();
                var jsonDoc = JsonDocument.Parse(jsonResponse);
                // GetInt64 needs SONUC to be a JSON number; a string or null value throws and ends
                // in the catch's alert.
                EvrakSiraEntry.Text = (jsonDoc.RootElement[0].GetProperty("SONUC").GetInt64() + 1).ToString();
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
    /// Fills DovizTipiPicker with the ADI of each returned currency, so the picker items are plain
    /// strings and currency selection elsewhere matches by name.
    /// </summary>
    private async Task LoadDovizTipleri()
    {
        try
        {
            using var handler = new HttpClientHandler();

            using var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(15);


            var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetDovizTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");


            if (response.IsSuccessStatusCode)
            {

                var jsonResponse = await response.Content.ReadAsStringAsync();
                // If the body deserializes to null, the Select below throws and the catch shows
                // the alert.
                var dovizTipleri = System.Text.Json.JsonSerializer.Deserialize<List<DovizTipiModel>>(jsonResponse);

                // Picker'a sadece döviz adlarını ekle
                DovizTipiPicker.ItemsSource = dovizTipleri.Select(d => d.ADI).ToList();
            }
            // Yalnızca bir döviz türü varsa otomatik seçili yap
            if (DovizTipiPicker != null && DovizTipiPicker.Items.Count == 1)
            {
                // This auto-selection runs after the request whether or not it succeeded, so a
                // picker already holding exactly one item is also selected.
                DovizTipiPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Döviz Tipleri yüklenemedi: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// Asks the API for the units of one stock code and binds the BirimModel objects themselves to
    /// BirimKoduPicker, displayed by BirimAdi, with the first unit preselected. EkleSatir later
    /// casts SelectedItem back to BirimModel to read Pay and Payda, so the items must stay
    /// BirimModel. An empty list or a non-success status leaves the picker as it was and shows an
    /// alert.
    /// </summary>
    private async Task LoadStokBirimleri(string stokKodu)
    {
        try
        {
            using var handler = new HttpClientHandler();
            using var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(15);

            var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetStokBirimleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}");
            if (response.IsSuccessStatusCode)
            {
                string responseContent = await response.Content.ReadAsStringAsync();
                var birimListesi = JsonSerializer.Deserialize<List<BirimModel>>(responseContent);

                if (birimListesi != null && birimListesi.Any())
                {
                    BirimKoduPicker.ItemsSource = birimListesi;
                    BirimKoduPicker.ItemDisplayBinding = new Binding("BirimAdi");
                    BirimKoduPicker.SelectedItem = birimListesi.FirstOrDefault();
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

    /// <summary>
    /// Selects the customer's currency from _musteriDetay without a request. Because the picker
    /// items are the names set by LoadDovizTipleri, this only matches once that list is loaded.
    /// </summary>
    private async Task LoadMusteriDovizTuru()
    {

        DovizTipiPicker.SelectedItem = _musteriDetay.DovizTuru;
    }

    /// <summary>
    /// Makes the same selection as LoadMusteriDovizTuru, but with the currency fetched from the API
    /// for _musteriKodu. A non-success status shows nothing and leaves the current selection
    /// unchanged.
    /// </summary>
    private async Task LoadMusteriDovizTuruAPI()
    {

        try
        {
            using var handler = new HttpClientHandler();

            using var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(15);


            var response = await client.GetAsync($"{_apiUrl}/api/Musteri/GetMusteriDovizTuru?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}");

            if (response.IsSuccessStatusCode)
            {
                string jsonResponse = await response.Content.ReadAsStringAsync();
                var jsonDoc = JsonDocument.Parse(jsonResponse);
                // Read here, inside the try, so a reply without SONUC is reported by the catch.
                string dovizTuru = jsonDoc.RootElement[0].GetProperty("SONUC").GetString();

                // UI Thread yerine MainThread kullanımı
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The assignment is posted to the main thread, so the picker may change after
                    // this method's task has already completed.
                    DovizTipiPicker.SelectedItem = dovizTuru;
                });
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Müşteri Döviz Türü yüklenemedi: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// Returns the device position, trying the cached last-known fix first and only then asking for
    /// a fresh medium-accuracy fix with a 30-second timeout. On success the coordinates are stored
    /// in enlem and boylam, which both line builders copy into their requests. If the fresh request
    /// also returns null, reading Latitude throws and the general catch shows the message. Every
    /// failure path returns null and leaves the stored coordinates unchanged.
    /// </summary>
    private async Task<Location> GetLocationAsync()
    {
        try
        {
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location == null)
            {
                location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Medium,
                    Timeout = TimeSpan.FromSeconds(30)
                });
            }

            enlem = location.Latitude;
            boylam = location.Longitude;

            return location;
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            // Konum desteği yok
            await DisplayAlert("Hata", "Konum özelliği desteklenmiyor.", "Tamam");
        }
        catch (PermissionException permEx)
        {
            // Konum izni yok
            await DisplayAlert("Hata", "Konum izni reddedildi.", "Tamam");
        }
        catch (Exception ex)
        {
            // Diğer tüm hatalar
            await DisplayAlert("Hata", $"Konum alınamadı: {ex.Message}", "Tamam");
        }

        return null;
    }

    /// <summary>
    /// Returns the stock quantity for stokKodu in the source depot secilenDepoNo at the current
    /// local time. It returns 0 when the status is not successful, the body does not parse, or the
    /// call throws (the last case also shows an alert). EkleSatir compares this against the
    /// converted quantity, so any of these failures reads as zero stock.
    /// </summary>
    private async Task<double> GetDepodakiMiktar(string stokKodu)
    {
        double bakiyeDeger = 0;

        try
        {

            using var handler = new HttpClientHandler();

            using var client = new HttpClient(handler);

            // Unlike the other loaders, no 15-second timeout is set here, so HttpClient's default
            // timeout applies.
            var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetDepodakiMiktar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&depoKodu={secilenDepoNo}&tarih={DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");

            if (response.IsSuccessStatusCode)
            {

                // The body is read as a bare number. Dots become commas and are parsed with a
                // comma decimal separator, so "12.5" becomes "12,5" and parses as 12.5 regardless
                // of the device culture.
                var jsonResponse = await response.Content.ReadAsStringAsync();

                // JSON string'i double'a çevir
                if (double.TryParse(jsonResponse.Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out double result))
                {
                    bakiyeDeger = result;
                }
                else
                {
                    bakiyeDeger = 0; // Başarısız olursa varsayılan değer
                }
            }

        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Depodaki Miktar yüklenemedi: {ex.Message}", "Tamam");
        }

        return bakiyeDeger;
    }

    /// <summary>
    /// Validates the form and adds one transfer line; each failed check shows an alert and returns
    /// before anything is saved. The checks run in this order: source and target depot differ,
    /// quantity is numeric, a usable unit is selected, stock suffices unless negative stock is
    /// allowed, and sequence number, price and VAT rate are numeric. Only then is the request built
    /// and passed to KaydetDepoTransfer.
    /// </summary>
    private async void EkleSatir()
    {
        if (secilenDepoNo == secilenHedefDepoNo)
        {
            await DisplayAlert("Uyarı", $"Kaynak Depo ve Hedef Depo Aynı olamaz.", "Tamam");
            return;
        }

        // double.TryParse here uses the current culture, so the decimal separator the user types
        // must match the device settings.
        if (!double.TryParse(MiktarEntry.Text, out double eklenecekAnaBirimMiktar))
        {
            await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
            return;
        }
        // Requires the selected item to be a BirimModel with both Pay and Payda present; anything
        // else, including no selection, ends with the invalid-unit alert.
        if (BirimKoduPicker.SelectedItem is BirimModel secilenBirim && secilenBirim != null && secilenBirim.Pay.HasValue && secilenBirim.Payda.HasValue)
        {
            double Payda = secilenBirim.Payda.Value;
            double Pay = secilenBirim.Pay.Value;

            if (Pay == 0 || Payda == 0)
            {
                await DisplayAlert("Uyarı", $"Birim çevirme katsayıları geçersiz.", "Tamam");
                return;
            }

            // Converts the entered quantity with the unit's ratio: 2 entered with Pay 1 and Payda
            // 12 gives 2 * 12 / 1 = 24. The stock check and the saved Miktar both use the
            // converted amount, paired with StokAnaBirimi.Text as the unit code.
            eklenecekAnaBirimMiktar = eklenecekAnaBirimMiktar * Payda / Pay;
        }
        else
        {
            await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
            return;
        }

        // The NegatifSatis preference defaults to false, so the stock check runs unless the
        // preference has been set to true.
        bool negatifSatis = Microsoft.Maui.Storage.Preferences.Default.Get<bool>("NegatifSatis", false); ;
        if (!bool.Parse(negatifSatis.ToString()))
        {
            // The lookup uses the source depot; if it fails it returns 0, so any positive quantity
            // is then refused.
            double depodakiMiktar = await GetDepodakiMiktar(StokKoduLabel.Text);
            if (depodakiMiktar < eklenecekAnaBirimMiktar)
            {
                await DisplayAlert("Hata", $"Deponuzu Negatife düşürme yetkiniz bulunmamaktadır. Deponuzda " + depodakiMiktar.ToString() + " " + StokAnaBirimi.Text + " Kadar bulunmaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
        }

        // Price and VAT text are also parsed with the current culture, as the quantity is above.
        if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira) || !double.TryParse(FiyatLabel.Text, out double satirFiyati) || !double.TryParse(KdvEntry.Text, out double satirKdvOrani))
        {
            await DisplayAlert("Uyarı", "Evrak sıra, fiyat ve KDV sayı olmalıdır.", "Tamam");
            return;
        }
        // All discount rates are 0 here and the currency rate is fixed at 1. SiraNo is the count
        // of lines already saved (0 for the first line), and FisNo joins series and sequence with
        // a dash. NorveliaZaman is whole seconds since the Unix epoch in UTC, and DetayGuid and
        // MasterGuid are new GUIDs for every line.
        var depoTransferRequest = new DepoTransferKaydetRequest
        {
            StokKodu = StokKoduLabel.Text,
            Fiyat = satirFiyati,
            SatirKdvOrani = satirKdvOrani,
            Iskonto1 = 0,
            Iskonto2 = 0,
            Iskonto3 = 0,
            Iskonto4 = 0,
            IskontoM = 0,
            SatirIskontoToplami1 = 0,
            SatirIskontoToplami2 = 0,
            SatirIskontoToplami3 = 0,
            SatirIskontoToplami4 = 0,
            SatirIskontoToplamiM = 0,
            DepoKodu = secilenDepoNo,
            HedefDepoNo = secilenHedefDepoNo,
            Miktar = eklenecekAnaBirimMiktar,
            BirimKodu = StokAnaBirimi.Text,
            EvrakSeri = EvrakSeriEntry.Text,
            EvrakSira = evrakSira,
            EvrakTarihi = EvrakTarihiPicker.Date.Value,
            Teslimtarihi = TeslimTarihiPicker.Date.Value,
            OdemeTarihi = EvrakTarihiPicker.Date.Value,
            MusteriKodu = _musteriKodu,
            AdresSiraNo = Convert.ToInt32(_adresKodu),
            DovizTipi = DovizTipiPicker.SelectedItem?.ToString(),
            DovizKuru = 1,
            OzelKod = "",
            OdemeTipi = "ACIK",
            SiraNo = KaydedilenSatirlar.Count, // Sıra numarası
            FisNo = EvrakSeriEntry.Text + "-" + EvrakSiraEntry.Text,
            AlisSatisTipi = _alisSatisTipi,
            GirisCikisTipi = _girisCikisTipi,
            EvrakTipi = _evrakTipi,
            Aciklama = !string.IsNullOrEmpty(AciklamaEntry.Text) ? AciklamaEntry.Text : "Belirtilmedi",
            Enlem = enlem,
            Boylam = boylam,
            NormalIade = _normalIade,
            NorveliaZaman = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds,
            Kdv1 = 1,    // KDV oranları
            Kdv2 = 8,    // KDV oranları
            Kdv3 = 10,   // KDV oranları
            Kdv4 = 18,   // KDV oranları
            Kdv5 = 20,   // KDV oranları
                         // Master alanlar
            EvrakAltiIskontoOrani1 = 0,
            EvrakAltiIskontoToplami1 = 0,
            EvrakAltiIskontoOrani2 = 0,
            EvrakAltiIskontoToplami2 = 0,
            EvrakAltiIskontoOrani3 = 0,
            EvrakAltiIskontoToplami3 = 0,
            KalemAdedi = 1,
            KosulKodu = "",
            DetayGuid = Guid.NewGuid().ToString(),
            MasterGuid = Guid.NewGuid().ToString(),
            SirketAdi = _sirketAdi,
            KullaniciAdi = _kullaniciAdi,
            LisansNumarasi = _lisansNumarasi

        };


        // Toplamları hesapla
        depoTransferRequest.SatirToplami = depoTransferRequest.Miktar * depoTransferRequest.Fiyat;

        // İskonto hesaplamaları
        double iskonto1 = 0;
        double iskonto2 = 0;
        double iskonto3 = 0;
        double iskonto4 = 0;
        double iskontoM = 0;

        // Discounts cascade, each applying to what remains after the earlier ones. With
        // SatirToplami 100, Iskonto1 10 and Iskonto2 5, iskonto1 is 10 and iskonto2 is 90 * 5 /
        // 100 = 4.5. Since every rate is set to 0 above, all five stay 0 in this method.
        if (depoTransferRequest.Iskonto1 > 0)
        {
            iskonto1 = depoTransferRequest.SatirToplami * depoTransferRequest.Iskonto1 / 100;
        }
        if (depoTransferRequest.Iskonto2 > 0)
        {
            iskonto2 = (depoTransferRequest.SatirToplami - iskonto1) * depoTransferRequest.Iskonto2 / 100;
        }
        if (depoTransferRequest.Iskonto3 > 0)
        {
            iskonto3 = (depoTransferRequest.SatirToplami - iskonto1 - iskonto2) * depoTransferRequest.Iskonto3 / 100;
        }
        if (depoTransferRequest.Iskonto4 > 0)
        {
            iskonto4 = (depoTransferRequest.SatirToplami - iskonto1 - iskonto2 - iskonto3) * depoTransferRequest.Iskonto4 / 100;
        }
        if (depoTransferRequest.IskontoM > 0)
        {
            iskontoM = (depoTransferRequest.SatirToplami - iskonto1 - iskonto2 - iskonto3 - iskonto4) * depoTransferRequest.IskontoM / 100;
        }

        // KDV hesaplama
        double kdvToplami = 0;

        // VAT is taken on the line total net of all discounts. With Miktar 24, Fiyat 2.5 and rate
        // 20, the total is 60 and the VAT is 60 * 20 / 100 = 12.
        kdvToplami = (depoTransferRequest.SatirToplami - (iskonto1 + iskonto2 + iskonto3 + iskonto4 + iskontoM)) * depoTransferRequest.SatirKdvOrani / 100;
        depoTransferRequest.SatirKdvToplami = kdvToplami;

        // İskonto ve Vergi Toplamları
        depoTransferRequest.SatirIskontoToplami1 = iskonto1;
        depoTransferRequest.SatirIskontoToplami2 = iskonto2;
        depoTransferRequest.SatirIskontoToplami3 = iskonto3;
        depoTransferRequest.SatirIskontoToplami4 = iskonto4;
        depoTransferRequest.SatirIskontoToplamiM = iskontoM;

        // Because EkleSatir returns void, its callers continue without waiting for this save to
        // finish.
        await KaydetDepoTransfer(depoTransferRequest);
    }

    /// <summary>
    /// Adds a campaign gift line for kampanyaBilgisi.StokKoduHediye with the given quantity and the
    /// campaign's unit code. These are used as they are, without the unit conversion or stock check
    /// that EkleSatir applies. The campaign code goes into KosulKodu and its Iskonto into the first
    /// discount rate, while the other fields mirror EkleSatir.
    /// </summary>
    private async Task EkleSatirKampanya(KampanyaHediyeModel kampanyaBilgisi, double hediyeMiktar)
    {
        // Both branches of the price and VAT-rate choices give 0, so SatirToplami is 0 and every
        // discount and VAT total below is 0 whatever Iskonto1 is. long.Parse throws on non-numeric
        // sequence text, and with no catch here the exception reaches the caller.
        var depoTransferRequest = new DepoTransferKaydetRequest
        {
            StokKodu = kampanyaBilgisi.StokKoduHediye,
            Fiyat = kampanyaBilgisi.KampanyaTipi == "BEDELSIZ" ? 0 : 0,
            SatirKdvOrani = kampanyaBilgisi.KampanyaTipi == "BEDELSIZ" ? 0 : 0,
            Iskonto1 = kampanyaBilgisi.Iskonto,
            Iskonto2 = 0,
            Iskonto3 = 0,
            Iskonto4 = 0,
            IskontoM = 0,
            SatirIskontoToplami1 = 0,
            SatirIskontoToplami2 = 0,
            SatirIskontoToplami3 = 0,
            SatirIskontoToplami4 = 0,
            SatirIskontoToplamiM = 0,
            DepoKodu = secilenDepoNo,
            HedefDepoNo = secilenHedefDepoNo,
            Miktar = hediyeMiktar,
            BirimKodu = kampanyaBilgisi.BirimKoduKoduHediye,
            EvrakSeri = EvrakSeriEntry.Text,
            EvrakSira = long.Parse(EvrakSiraEntry.Text),
            EvrakTarihi = EvrakTarihiPicker.Date.Value,
            Teslimtarihi = TeslimTarihiPicker.Date.Value,
            OdemeTarihi = EvrakTarihiPicker.Date.Value,
            MusteriKodu = _musteriKodu,
            AdresSiraNo = Convert.ToInt32(_adresKodu),
            DovizTipi = DovizTipiPicker.SelectedItem?.ToString(),
            DovizKuru = 1,
            OzelKod = "",
            OdemeTipi = "ACIK",
            SiraNo = KaydedilenSatirlar.Count, // Sıra numarası
            FisNo = EvrakSeriEntry.Text + "-" + EvrakSiraEntry.Text,
            AlisSatisTipi = _alisSatisTipi,
            GirisCikisTipi = _girisCikisTipi,
            EvrakTipi = _evrakTipi,
            Aciklama = !string.IsNullOrEmpty(AciklamaEntry.Text) ? AciklamaEntry.Text : "Belirtilmedi",
            Enlem = enlem,
            Boylam = boylam,
            NormalIade = _normalIade,
            NorveliaZaman = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds,
            Kdv1 = 1,    // KDV oranları
            Kdv2 = 8,    // KDV oranları
            Kdv3 = 10,   // KDV oranları
            Kdv4 = 18,   // KDV oranları
            Kdv5 = 20,   // KDV oranları
                         // Master alanlar
            EvrakAltiIskontoOrani1 = 0,
            EvrakAltiIskontoToplami1 = 0,
            EvrakAltiIskontoOrani2 = 0,
            EvrakAltiIskontoToplami2 = 0,
            EvrakAltiIskontoOrani3 = 0,
            EvrakAltiIskontoToplami3 = 0,
            KalemAdedi = 1,
            KosulKodu = kampanyaBilgisi.KampanyaKodu,
            DetayGuid = Guid.NewGuid().ToString(),
            MasterGuid = Guid.NewGuid().ToString(),
            SirketAdi = _sirketAdi,
            KullaniciAdi = _kullaniciAdi,
            LisansNumarasi = _lisansNumarasi

        };


        // Toplamları hesapla
        depoTransferRequest.SatirToplami = depoTransferRequest.Miktar * depoTransferRequest.Fiyat;

        // İskonto hesaplamaları
        double iskonto1 = 0;
        double iskonto2 = 0;
        double iskonto3 = 0;
        double iskonto4 = 0;
        double iskontoM = 0;

        if (depoTransferRequest.Iskonto1 > 0)
        {
            iskonto1 = depoTransferRequest.SatirToplami * depoTransferRequest.Iskonto1 / 100;
        }
        if (depoTransferRequest.Iskonto2 > 0)
        {
            iskonto2 = (depoTransferRequest.SatirToplami - iskonto1) * depoTransferRequest.Iskonto2 / 100;
        }
        if (depoTransferRequest.Iskonto3 > 0)
        {
            iskonto3 = (depoTransferRequest.SatirToplami - iskonto1 - iskonto2) * depoTransferRequest.Iskonto3 / 100;
        }
        if (depoTransferRequest.Iskonto4 > 0)
        {
            iskonto4 = (depoTransferRequest.SatirToplami - iskonto1 - iskonto2 - iskonto3) * depoTransferRequest.Iskonto4 / 100;
        }
        if (depoTransferRequest.IskontoM > 0)
        {
            iskontoM = (depoTransferRequest.SatirToplami - iskonto1 - iskonto2 - iskonto3 - iskonto4) * depoTransferRequest.IskontoM / 100;
        }

        // KDV hesaplama
        double kdvToplami = 0;

        kdvToplami = (depoTransferRequest.SatirToplami - (iskonto1 + iskonto2 + iskonto3 + iskonto4 + iskontoM)) * depoTransferRequest.SatirKdvOrani / 100;
        depoTransferRequest.SatirKdvToplami = kdvToplami;

        // İskonto ve Vergi Toplamları
        depoTransferRequest.SatirIskontoToplami1 = iskonto1;
        depoTransferRequest.SatirIskontoToplami2 = iskonto2;
        depoTransferRequest.SatirIskontoToplami3 = iskonto3;
        depoTransferRequest.SatirIskontoToplami4 = iskonto4;
        depoTransferRequest.SatirIskontoToplamiM = iskontoM;

        // The line is saved through the same KaydetDepoTransfer path as normal lines, so SiraNo is
        // again the number of lines saved so far.
        await KaydetDepoTransfer(depoTransferRequest);
    }


    /// <summary>
    /// Asks the campaign endpoint for a quantity on the given document, filtered by type, document
    /// type, campaign, customer and stock code, and returns it as a double. Every miss gives 0: a
    /// non-success status, a body without "miktar", a value no branch can read, or an exception,
    /// which also shows an alert.
    /// </summary>
    private async Task<double> GetEvraktakiMiktarDepoTransferAsync(string evrakSeri, string evrakSira, string tipi, string evrakTipi, string kampanyaKodu, string musteriKodu, string stokKodu)
    {
        try
        {
            var handler = new HttpClientHandler();

            using var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(15);

            string url = $"{_apiUrl}/api/Kampanya/GetEvraktakiMiktarDepoTransfer?" +
                         $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}&kampanyaKodu={kampanyaKodu}&musteriKodu={musteriKodu}&stokKodu={stokKodu}";

            var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var jsonResponse = await response.Content.ReadAsStringAsync();
                // With object as the value type, System.Text.Json yields JsonElement values, so
                // the first branch below is the one that reads a numeric miktar. The double and
                // string branches take values already of those types.
                var resultObj = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonResponse, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                if (resultObj != null && resultObj.TryGetValue("miktar", out var miktarObj))
                {
                    // TryGetDouble requires the element to be a JSON number; a quoted number such
                    // as "3.5" makes it throw, which ends in the catch's alert and a 0 result.
                    if (miktarObj is JsonElement jsonElement && jsonElement.TryGetDouble(out double miktar))
                    {
                        return miktar; // ✅ Miktar başarıyla çözüldü
                    }
                    else if (miktarObj is double miktar1)
                    {
                        return miktar1;
                    }
                    else if (miktarObj is string miktarStr && double.TryParse(miktarStr, out double miktar2))
                    {
                        return miktar2;
                    }
                }
            }

        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Miktar verisi alınırken hata oluştu: {ex.Message}", "Tamam");
        }

        return 0; // Eğer veri yoksa 0 döndür
    }
}
