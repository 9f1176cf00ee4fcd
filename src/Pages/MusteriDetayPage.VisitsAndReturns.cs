/*
 * Handles the customer detail page's buttons for return invoices and dispatch notes, quotes, visit
 * start and end records, coordinate saving, new stock cards and reminders. Each action first reads
 * permission flags and limits from Preferences. Document actions also require an odometer entry in
 * one opening mode, apply a distance rule against the page field musteriyeOlanMesafe, load the
 * customer details once into _musteriDetayModel and refuse stopped or inactive customers, then
 * push FaturaPage, IrsaliyePage or TeklifPage with fixed document-type strings. Coordinate and
 * visit handlers read the API base URL from the first Settings row in App.Database and post to it
 * with license and GPS tracking headers. Reminder handlers pass callbacks that add or replace
 * items in the shared Hatirlatmalar collection.
 */
using System.Net.Http.Json;
using MideTra.Models;
using System.Net.Http.Headers;
using Microsoft.Maui.Controls;
using System.Net.Http;
using System.Security.Policy;
using Microsoft.Maui.Devices.Sensors;
using System.Globalization;
using Microcharts;
using SkiaSharp;
using Microsoft.Maui.Graphics;
using ZXing.Net.Maui;
using System.Text.Json;
using System.Text;
using static Microsoft.Maui.Controls.Button;
using System;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp.Views.Maui;
using PdfSharpCore.Pdf.AcroForms;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Media;


namespace MideTra.Pages
{
	public partial class MusteriDetayPage : ContentPage
	{

        /// <summary>
        /// Starts a sales-return invoice. Its gates run in a fixed order: odometer entry, the
        /// "Satis" permission, the distance rule, then customer state. Any failed gate highlights
        /// the entry or shows an alert and returns before navigation.
        /// </summary>
        private async void OnSatisIadeFaturasiClicked(object sender, EventArgs e)
        {
            // AracKMEntry boşsa uyarı ver
            if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
            {
                // This check applies only in the "KM VE IRSALIYE TAKIP" opening mode. Only a null
                // Text blocks here, so an entry holding an empty string passes. The yellow
                // background and focus point the user at the missing odometer value.
                if (AracKMEntry.Text == null)
                {
                    AracKMEntry.BackgroundColor = Colors.Yellow;
                    AracKMEntry.Focus();
                    return;
                }
            }

            var satisYetki = Preferences.Default.Get("Satis", false);
            // Preferences.Get already returns a bool. ToString gives "True" or "False" and
            // bool.Parse turns it back into the same value, so this is a plain test of the stored
            // flag. The flag defaults to false when it was never set.
            if (bool.Parse(satisYetki.ToString()) == false)
            {
                await DisplayAlert("Hata", "Alış Iade Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            else
            {
                var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

                // A stored MesafeZorunlu of 1 turns the distance rule on. Any other number,
                // including the default 0, skips it.
                if (int.Parse(mesafeZorunlu.ToString()) == 1)
                {
                    var mesafe = Preferences.Default.Get("Mesafe", 0);

                    double mesafe1 = double.Parse(mesafe.ToString());

                    // The stored Mesafe is the allowed limit and musteriyeOlanMesafe is the page's
                    // current distance value; the action is blocked when the limit is smaller.
                    // Example: with Mesafe 200 and a distance of 350, 200 < 350, so the alert
                    // names 200 metres and returns. A distance of 150 passes, and so do equal
                    // values.
                    if (mesafe1 < musteriyeOlanMesafe)
                    {
                        await DisplayAlert("Hata", "Musteriye " + mesafe1 + " metre mesafede olmadan işlem yapamazsınız.", "Tamam");
                        return;
                    }
                }
                // Customer details are loaded lazily, and the flag is set after the load so later
                // clicks reuse _musteriDetayModel. The load must come first because the
                // SatisDursun and Aktif checks below read that model.
                if (!musteriDetayGosterildimi)
                {
                    await LoadMusteriDetails();
                    musteriDetayGosterildimi = true;
                }

                // SatisDursun marks a customer whose sales are stopped. Together with the inactive
                // check below, it blocks every document type opened from this page.
                if (_musteriDetayModel.SatisDursun == true)
                {
                    await DisplayAlert("Hata", "Musteri Satış Dursun olarak işaretlenmiş. işlem yapamazsınız.", "Tamam");
                    return;
                }

                if (_musteriDetayModel.Aktif == false)
                {
                    await DisplayAlert("Hata", "Musteri Aktif değil. işlem yapamazsınız.", "Tamam");
                    return;
                }
                var adresLabel = AdresLabel.Text;
                var ilIlceLabel = IlIlceLabel.Text;
                // These four strings tell FaturaPage which document to build: a sales invoice with
                // outgoing direction and return type. The customer model and the trailing true are
                // passed through unchanged.
                var evrakTuru = "SATIS";
                var islemTuru = "FATURA";
                var islemYonu = "CIKIS";
                var islemSekli = "IADE";

                var siparisListPage = new FaturaPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adresLabel, ilIlceLabel, evrakTuru, islemTuru, islemYonu, islemSekli, _musteriDetayModel, true);
                Navigation.PushAsync(siparisListPage);
            }

        }

        /// <summary>
        /// Opens a purchase-return dispatch note. It uses the same gate order as the sales return,
        /// but its permission comes from the "Irsaliye" flag.
        /// </summary>
        private async void OnAlisIadeIrsaliyesiClicked(object sender, EventArgs e)
        {
            // AracKMEntry boşsa uyarı ver
            if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
            {
                if (AracKMEntry.Text == null)
                {
                    AracKMEntry.BackgroundColor = Colors.Yellow;
                    AracKMEntry.Focus();
                    return;
                }
            }

            var satisYetki = Preferences.Default.Get("Irsaliye", false);
            if (bool.Parse(satisYetki.ToString()) == false)
            {
                await DisplayAlert("Hata", "Alış Iade Irsaliyesi Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            else
            {
                var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

                if (int.Parse(mesafeZorunlu.ToString()) == 1)
                {
                    var mesafe = Preferences.Default.Get("Mesafe", 0);

                    double mesafe1 = double.Parse(mesafe.ToString());

                    if (mesafe1 < musteriyeOlanMesafe)
                    {
                        await DisplayAlert("Hata", "Musteriye " + mesafe1 + " metre mesafede olmadan işlem yapamazsınız.", "Tamam");
                        return;
                    }
                }

                if (!musteriDetayGosterildimi)
                {
                    await LoadMusteriDetails();
                    musteriDetayGosterildimi = true;
                }



                if (_musteriDetayModel.SatisDursun == true)
                {
                    await DisplayAlert("Hata", "Musteri Satış Dursun olarak işaretlenmiş. işlem yapamazsınız.", "Tamam");
                    return;
                }

                if (_musteriDetayModel.Aktif == false)
                {
                    await DisplayAlert("Hata", "Musteri Aktif değil. işlem yapamazsınız.", "Tamam");
                    return;
                }

                var adresLabel = AdresLabel.Text;
                var ilIlceLabel = IlIlceLabel.Text;
                // This is the purchase side with incoming direction (GIRIS); the sales handlers
                // pass CIKIS instead.
                var evrakTuru = "ALIS";
                var islemTuru = "IRSALIYE";
                var islemYonu = "GIRIS";
                var islemSekli = "IADE";

                // IrsaliyePage receives the same argument list as FaturaPage, so only the four
                // strings above decide what kind of dispatch note it builds.
                var siparisListPage = new IrsaliyePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adresLabel, ilIlceLabel, evrakTuru, islemTuru, islemYonu, islemSekli, _musteriDetayModel, true);

                Navigation.PushAsync(siparisListPage);
            }


        }
        /// <summary>
        /// Opens a sales-return dispatch note. It shares the "Irsaliye" permission with the
        /// purchase-return handler and differs only in the document strings passed to IrsaliyePage.
        /// </summary>
        private async void OnSatisIadeIrsaliyesiClicked(object sender, EventArgs e)
        {
            // AracKMEntry boşsa uyarı ver
            if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
            {
                if (AracKMEntry.Text == null)
                {
                    AracKMEntry.BackgroundColor = Colors.Yellow;
                    AracKMEntry.Focus();
                    return;
                }
            }

            var satisYetki = Preferences.Default.Get("Irsaliye", false);
            if (bool.Parse(satisYetki.ToString()) == false)
            {
                await DisplayAlert("Hata", "Alış Iade Irsaliyesi Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            else
            {
                var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

                if (int.Parse(mesafeZorunlu.ToString()) == 1)
                {
                    var mesafe = Preferences.Default.Get("Mesafe", 0);

                    double mesafe1 = double.Parse(mesafe.ToString());

                    if (mesafe1 < musteriyeOlanMesafe)
                    {
                        await DisplayAlert("Hata", "Musteriye " + mesafe1 + " metre mesafede olmadan işlem yapamazsınız.", "Tamam");
                        return;
                    }
                }
                if (!musteriDetayGosterildimi)
                {
                    await LoadMusteriDetails();
                    musteriDetayGosterildimi = true;
                }

                if (_musteriDetayModel.SatisDursun == true)
                {
                    await DisplayAlert("Hata", "Musteri Satış Dursun olarak işaretlenmiş. işlem yapamazsınız.", "Tamam");
                    return;
                }

                if (_musteriDetayModel.Aktif == false)
                {
                    await DisplayAlert("Hata", "Musteri Aktif değil. işlem yapamazsınız.", "Tamam");
                    return;
                }

                var adresLabel = AdresLabel.Text;
                var ilIlceLabel = IlIlceLabel.Text;
                // SATIS and CIKIS combined with IADE select the sales-return variant of
                // IrsaliyePage.
                var evrakTuru = "SATIS";
                var islemTuru = "IRSALIYE";
                var islemYonu = "CIKIS";
                var islemSekli = "IADE";

                var siparisListPage = new IrsaliyePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adresLabel, ilIlceLabel, evrakTuru, islemTuru, islemYonu, islemSekli, _musteriDetayModel, true);
                Navigation.PushAsync(siparisListPage);
            }



        }

        /// <summary>
        /// Saves the device's position on the server as the coordinates for this customer and
        /// address code. It is gated only by the KoordinatGirebilir preference and has no distance
        /// or odometer check.
        /// </summary>
        private async void OnKoordinatKaydetClicked(object sender, EventArgs e)
        {

            // The preference is read as an int. The default 0 denies access, and any other value
            // allows it.
            var koordinatGirebilir = int.Parse(Preferences.Default.Get("KoordinatGirebilir", 0).ToString());
            if (koordinatGirebilir == 0)
            {
                await DisplayAlert("Koordinat", "Müşteriye Koordinat Tanımlama Yetkiniz bulunmamaktadır", "Tamam");

                return;
            }


            // Location lookup, URI building and the HTTP call share one try, so any of their
            // exceptions becomes a single alert showing its message.
            try
            {
            // En son bilinen konumu alıyoruz
            var userLocation = await Geolocation.GetLastKnownLocationAsync();

            // GetLastKnownLocationAsync returns a cached fix without starting a new reading. It
            // can be null, which leads to the "no valid location" alert, and it can be older than
            // the current position.
            if (userLocation != null)
            {
                // Kullanıcının en son bilinen konumu alındı
                double latitude = userLocation.Latitude;
                double longitude = userLocation.Longitude;



                // The Settings row's ApiUrl becomes the client's base address. If there is no row
                // or the URL is empty, the handler ends without a request and without an alert.
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();

                if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
                {
                    var apiUrl = settings.ApiUrl;

                    var handler = new HttpClientHandler();

                    using (var client = new HttpClient(handler))
                    {
                        // A malformed ApiUrl makes the Uri constructor throw, and the outer catch
                        // reports it.
                        client.BaseAddress = new Uri(apiUrl);
                        // The license number and GPS tracking code travel as request headers in
                        // addition to the query parameters.
                        client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                        client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                        // latitude ve longitude değerlerini string formatında almak
                        string lat = latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // Invariant culture keeps a dot as the decimal separator whatever the
                        // device culture. Under Turkish formatting 41.0082 would become "41,0082";
                        // here it is sent as "41.0082".
                        string lon = longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        // User, license and company are escaped, with an empty-string fallback for
                        // null. The body is null because all data travels in the query string.
                        // Only the status code is inspected.
                        var response = await client.PostAsync($"api/Musteri/KoordinatKaydet?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}&adresKodu={_adresKodu}&enlem={lat}&boylam={lon}", null);

                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Bilgi", "Koordinatlar başarıyla kaydedildi.", "Tamam");
                        }
                        else
                        {
                            await DisplayAlert("Hata", "Koordinatlar kaydedilemedi.", "Tamam");
                        }
                    }
                }
            }
            else
            {
                await DisplayAlert("Hata", "Geçerli bir konum bulunamadı.", "Tamam");
            }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Records the start of a visit. It checks the "Ziyaret" permission and the distance rule,
        /// takes a fresh GPS fix, then posts a ZIYARETBASLAT record to the visit endpoint.
        /// </summary>
        private async void OnZiyaretKaydetClicked(object sender, EventArgs e)
        {
            if (!bool.Parse(Preferences.Default.Get("Ziyaret", false).ToString()))
            {
                await DisplayAlert("Hata", "Ziyaret Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            else
            {
                var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

                if (int.Parse(mesafeZorunlu.ToString()) == 1)
                {
                    var mesafe = Preferences.Default.Get("Mesafe", 0);

                    double mesafe1 = double.Parse(mesafe.ToString());

                    if (mesafe1 < musteriyeOlanMesafe)
                    {
                        await DisplayAlert("Hata", "Musteriye " + mesafe1 + " metre mesafede olmadan işlem yapamazsınız.", "Tamam");
                        return;
                    }
                }
                // The try covers location, settings and HTTP. A timeout, a refused location
                // permission or a network error therefore ends in one alert.
                try
                {
                    // Kullanıcının konumunu almak
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
                    // Unlike the coordinate handler, this requests a new fix at medium accuracy
                    // with a 10-second timeout. A null result means no position was obtained, and
                    // no visit is sent.
                    if (location == null)
                    {
                        await DisplayAlert("Hata", "Konum bilgisi alınamadı. Lütfen GPS'i etkinleştiriniz.", "Tamam");
                        return;
                    }

                    // Yeni Ziyaret nesnesi oluşturuluyor
                    var yeniZiyaret = new ZiyaretModel
                    {
                        Tarih = DateTime.Now,
                        MusteriKodu = _musteriKodu,
                        Unvan = _unvan,
                        PlasiyerKodu = _kullaniciAdi,
                        BaslangicSaati = DateTime.Now,
                        BitisSaati = DateTime.Now,
                        KM = 0,
                        TamamlandiMi = true,
                        YetkiliIsmi = "-",
                        Aciklama = "Ziyaret Başladı",
                        Aktarildi = false,
                        EvrakSeri = "V",
                        EvrakSira = "0",
                        Tipi = "ZIYARETBASLAT",
                        EvrakTipi = "ZIYARETBASLAT",
                        Tutar = 0,
                        Enlem = location.Latitude,
                        Boylam = location.Longitude,
                        ZiyaretAciklama = "Ziyaretin Başladı",
                        KayitEden = _kullaniciAdi,
                        KayitZamani = DateTime.Now,
                        Guncelleyen = _kullaniciAdi,
                        GuncellemeZamani = DateTime.Now
                    };

                    // API üzerinden veri gönderme
                    var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();

                    // Missing settings produce an explicit alert and return before any HTTP client
                    // is built.
                    if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                    {
                        await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                        return;
                    }

                    var apiUrl = settings.ApiUrl;

                    var handler = new HttpClientHandler();

                    using (var client = new HttpClient(handler))
                    {
                        client.BaseAddress = new Uri(apiUrl);
                        client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                        client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                        // The start, end, record and update times all take DateTime.Now when the
                        // model is built, and KM and Tutar are 0 with TamamlandiMi true.
                        // System.Text.Json serializes the whole model into a UTF-8 JSON body. The
                        // query string carries only user, license and company, each escaped.
                        var content = new StringContent(JsonSerializer.Serialize(yeniZiyaret), Encoding.UTF8, "application/json");
                        var response = await client.PostAsync($"api/Ziyaret/KaydetZiyaret?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", content);

                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Başarılı", "Ziyaret kaydedildi.", "Tamam");
                        }
                        else
                        {
                            await DisplayAlert("Hata", "Ziyaret kaydedilemedi. Lütfen tekrar deneyiniz.", "Tamam");
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
                }
            }

        }
        /// <summary>
        /// Records the end of a visit. The flow is the same as the start handler, differing only in
        /// Tipi and EvrakTipi (ZIYARETBITIR) and the description texts. It posts to the same
        /// KaydetZiyaret endpoint, so only those fields distinguish the two records in the request.
        /// </summary>
        private async void OnZiyaretBitirKaydetClicked(object sender, EventArgs e)
        {
            if (!bool.Parse(Preferences.Default.Get("Ziyaret", false).ToString()))
            {
                await DisplayAlert("Hata", "Ziyaret Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            else
            {
                var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

                if (int.Parse(mesafeZorunlu.ToString()) == 1)
                {
                    var mesafe = Preferences.Default.Get("Mesafe", 0);

                    double mesafe1 = double.Parse(mesafe.ToString());

                    if (mesafe1 < musteriyeOlanMesafe)
                    {
                        await DisplayAlert("Hata", "Musteriye " + mesafe1 + " metre mesafede olmadan işlem yapamazsınız.", "Tamam");
                        return;
                    }
                }
                try
                {
                    // Kullanıcının konumunu almak
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
                    // Nothing here ties the end record to an earlier start record. It is sent
                    // whenever permission, distance and location succeed.
                    if (location == null)
                    {
                        await DisplayAlert("Hata", "Konum bilgisi alınamadı. Lütfen GPS'i etkinleştiriniz.", "Tamam");
                        return;
                    }

                    // Yeni Ziyaret nesnesi oluşturuluyor
                    var yeniZiyaret = new ZiyaretModel
                    {
                        Tarih = DateTime.Now,
                        MusteriKodu = _musteriKodu,
                        Unvan = _unvan,
                        PlasiyerKodu = _kullaniciAdi,
                        BaslangicSaati = DateTime.Now,
                        BitisSaati = DateTime.Now,
                        KM = 0,
                        TamamlandiMi = true,
                        YetkiliIsmi = "-",
                        Aciklama = "Ziyaret Bitti",
                        Aktarildi = false,
                        EvrakSeri = "V",
                        EvrakSira = "0",
                        Tipi = "ZIYARETBITIR",
                        EvrakTipi = "ZIYARETBITIR",
                        Tutar = 0,
                        Enlem = location.Latitude,
                        Boylam = location.Longitude,
                        ZiyaretAciklama = "Ziyaretin Bitti",
                        KayitEden = _kullaniciAdi,
                        KayitZamani = DateTime.Now,
                        Guncelleyen = _kullaniciAdi,
                        GuncellemeZamani = DateTime.Now
                    };

                    // API üzerinden veri gönderme
                    var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();

                    if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                    {
                        await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                        return;
                    }

                    var apiUrl = settings.ApiUrl;

                    var handler = new HttpClientHandler();

                    using (var client = new HttpClient(handler))
                    {
                        client.BaseAddress = new Uri(apiUrl);
                        client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                        client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                        var content = new StringContent(JsonSerializer.Serialize(yeniZiyaret), Encoding.UTF8, "application/json");
                        // This uses the same endpoint, headers and query parameters as the start
                        // record.
                        var response = await client.PostAsync($"api/Ziyaret/KaydetZiyaret?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", content);

                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Başarılı", "Ziyaret kaydedildi.", "Tamam");
                        }
                        else
                        {
                            await DisplayAlert("Hata", "Ziyaret kaydedilemedi. Lütfen tekrar deneyiniz.", "Tamam");
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
                }
            }

        }

        /// <summary>
        /// Opens a sales quote in TeklifPage after the same gates as the return documents, with
        /// permission taken from the "Teklif" flag.
        /// </summary>
        private async void OnTeklifVerClicked(object sender, EventArgs e)
        {

            // AracKMEntry boşsa uyarı ver
            if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
            {
                if (AracKMEntry.Text == null)
                {
                    AracKMEntry.BackgroundColor = Colors.Yellow;
                    AracKMEntry.Focus();
                    return;
                }
            }

            var satisYetki = Preferences.Default.Get("Teklif", false);
            if (bool.Parse(satisYetki.ToString()) == false)
            {
                await DisplayAlert("Hata", "Teklif Verme Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            else
            {
                var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

                if (int.Parse(mesafeZorunlu.ToString()) == 1)
                {
                    var mesafe = Preferences.Default.Get("Mesafe", 0);

                    double mesafe1 = double.Parse(mesafe.ToString());

                    if (mesafe1 < musteriyeOlanMesafe)
                    {
                        await DisplayAlert("Hata", "Musteriye " + mesafe1 + " metre mesafede olmadan işlem yapamazsınız.", "Tamam");
                        return;
                    }
                }
                if (!musteriDetayGosterildimi)
                {
                    await LoadMusteriDetails();
                    musteriDetayGosterildimi = true;
                }

                if (_musteriDetayModel.SatisDursun == true)
                {
                    await DisplayAlert("Hata", "Musteri Satış Dursun olarak işaretlenmiş. işlem yapamazsınız.", "Tamam");
                    return;
                }

                if (_musteriDetayModel.Aktif == false)
                {
                    await DisplayAlert("Hata", "Musteri Aktif değil. işlem yapamazsınız.", "Tamam");
                    return;
                }

                

           

                
                var adresLabel = AdresLabel.Text;
                var islemYonu = "CIKIS";
                var ilIlceLabel = IlIlceLabel.Text;
                var evrakTuru = "SATIS";
                // TEKLIF with NORMAL (not IADE) marks an ordinary outgoing sales quote.
                var islemTuru = "TEKLIF";
                var islemSekli = "NORMAL";

                var siparisListPage = new TeklifPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adresLabel, ilIlceLabel, evrakTuru, islemTuru, islemYonu, islemSekli, _musteriDetayModel, true);
                Navigation.PushAsync(siparisListPage);
            }



        }

        /// <summary>
        /// Opens the visit-entry page. It checks the "Ziyaret" permission and the distance rule,
        /// but neither the odometer entry nor the customer's stopped or active state.
        /// </summary>
        private async void OnZiyaretKaydiGirClicked(object sender, EventArgs e)
        {

            var satisYetki = Preferences.Default.Get("Ziyaret", false);
            if (bool.Parse(satisYetki.ToString()) == false)
            {
                await DisplayAlert("Hata", "Ziyaret Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            else
            {
                var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

                if (int.Parse(mesafeZorunlu.ToString()) == 1)
                {
                    var mesafe = Preferences.Default.Get("Mesafe", 0);

                    double mesafe1 = double.Parse(mesafe.ToString());

                    if (mesafe1 < musteriyeOlanMesafe)
                    {
                        await DisplayAlert("Hata", "Musteriye " + mesafe1 + " metre mesafede olmadan işlem yapamazsınız.", "Tamam");
                        return;
                    }
                }
                // Customer code and title come from the on-screen labels rather than the page
                // fields, so the Ziyaret page gets whatever those labels display at the moment of
                // the click.
                string musteriKodu = MusteriKoduLabel.Text;
                string unvan = UnvanLabel.Text;

                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();




                var ziyaretPage = new Ziyaret(_kullaniciAdi, _lisansNumarasi, _sirketAdi, musteriKodu, unvan, _adresKodu);

                await Navigation.PushAsync(ziyaretPage);
            }


        }

        /// <summary>
        /// Opens the new stock card page, gated only by the "YeniStok" flag. No customer data is
        /// passed, only user, license and company.
        /// </summary>
        private async void OnYeniStokKartiClicked(object sender, EventArgs e)
        {
            var satisYetki = Preferences.Default.Get("YeniStok", false);
            if (bool.Parse(satisYetki.ToString()) == false)
            {
                await DisplayAlert("Hata", "Yeni Stok Kartı Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");

            }
            else
                await Navigation.PushAsync(new Stok.YeniStokPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi));
        }
        /// <summary>
        /// Toggles the details panel. Details are fetched only when the panel becomes visible while
        /// the shown flag is still false, so hiding the panel never triggers a load.
        /// </summary>
        private async void OnMusteriDetayButtonClicked(object sender, EventArgs e)
        {
            MusteriDetayMenu.IsVisible = !MusteriDetayMenu.IsVisible;

            if (MusteriDetayMenu.IsVisible && !musteriDetayGosterildimi)
            {
                await LoadMusteriDetails();
            }
        }

        /// <summary>
        /// Creates a reminder for this customer. Details are loaded first when the flag is false,
        /// because the customer code is read from _musteriDetayModel.
        /// </summary>
        private async void OnNewHatirlatmaClicked(object sender, EventArgs e)
        {
            if (!musteriDetayGosterildimi)
            {
                await LoadMusteriDetails();
            }

            string musteriKodu = _musteriDetayModel.MusteriKodu;
            // A fresh empty HatirlatmaModel is passed with false in the slot where the edit
            // handler passes true. The callback appends the saved reminder to Hatirlatmalar.
            var hatirlatmaDetailPage = new HatirlatmaDetailPage(new HatirlatmaModel(), false, (updatedHatirlatma) =>
            {
                Hatirlatmalar.Add(updatedHatirlatma);
            }, _kullaniciAdi, _lisansNumarasi, _sirketAdi, musteriKodu);

            await Navigation.PushAsync(hatirlatmaDetailPage);
        }

        /// <summary>
        /// The reminder to edit comes from the tapped button's CommandParameter. If the sender is
        /// not a Button or the parameter is not a HatirlatmaModel, hatirlatma is null and nothing
        /// happens.
        /// </summary>
        private async void OnEditHatirlatmaClicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var hatirlatma = button?.CommandParameter as HatirlatmaModel;

            if (hatirlatma != null)
            {
                var hatirlatmaDetailPage = new HatirlatmaDetailPage(hatirlatma, true, (updatedHatirlatma) =>
                {
                    // IndexOf finds the original object using the model's default equality, and
                    // the updated reminder replaces it at that index so the list keeps its order.
                    // This relies on the original still being in Hatirlatmalar when the callback
                    // runs.
                    var index = Hatirlatmalar.IndexOf(hatirlatma);
                    Hatirlatmalar[index] = updatedHatirlatma;
                }, _kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu);

                await Navigation.PushAsync(hatirlatmaDetailPage);
            }
        }
    }
}
