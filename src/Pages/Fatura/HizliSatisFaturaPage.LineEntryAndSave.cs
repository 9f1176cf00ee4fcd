/*
 * Builds and saves invoice lines for a quick-sales page, and refreshes the document state that
 * decides whether saving is allowed. EkleSatir reads the entered quantity and converts it with the
 * selected unit's Pay/Payda factors. It then fills a FaturaKaydetRequest, computes the line total,
 * the cascaded discounts (all zero here) and VAT, and hands the request to KaydetFatura.
 * KaydetFatura checks print count, permission, a re-entrancy flag, required fields and the
 * Aktarildi/Iptal flags, then POSTs through the shared _client and reruns the page refresh
 * sequence. LoadToplamlarAsync fills the totals, header fields and those gating flags from the
 * server's master record, so it must run before a save for the checks to see current state. The
 * other helpers each build their own short-lived HttpClient per call and fall back to 0 or an
 * alert on failure.
 */
using System.Text;
using System.Text.Json;
using MideTra.Models;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace MideTra.Pages.Fatura {
    public partial class HizliSatisFaturaPage : global::Microsoft.Maui.Controls.ContentPage {
        /// <summary>
        /// Fills BirimKoduPicker with the units the server returns for the stock code, shows them
        /// by BirimAdi and preselects the first. An empty list, a non-success status or an
        /// exception only raises an alert, and the picker keeps whatever it held before.
        /// </summary>
        private async Task LoadStokBirimleri(string stokKodu) {
            try
            {
                // Each call creates and disposes its own client and handler, separate from the
                // shared _client that KaydetFatura posts with.
                var handler = new HttpClientHandler();

                // HttpClient oluşturma
                using var client = new HttpClient(handler);
                // When the 15 seconds run out, GetAsync throws and the catch below shows the
                // message.
                client.Timeout = TimeSpan.FromSeconds(15);

                // API'den birim bilgisi alma
                string url = $"{_apiUrl}/api/Stok/GetStokBirimleri?" +
                             $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    // Uses System.Text.Json with default options here, so unlike the campaign
                    // calls further down, PropertyNameCaseInsensitive is not set.
                    var birimler = JsonSerializer.Deserialize<List<BirimModel>>(jsonResponse);

                    // Birim listesi var mı kontrol et
                    if (birimler != null && birimler.Any())
                    {
                        BirimKoduPicker.ItemsSource = birimler;
                        BirimKoduPicker.ItemDisplayBinding = new Binding("BirimAdi");
                        // The preselected unit matters: EkleSatir reads its Pay and Payda to
                        // convert the quantity, and it refuses the line when nothing is selected.
                        BirimKoduPicker.SelectedItem = birimler.FirstOrDefault();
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
        /// Tries the cached last known position first and requests a fresh medium-accuracy fix with
        /// a 30 second timeout only when none is cached. On success it stores the coordinates in
        /// enlem and boylam, which EkleSatir copies into every new line. On any failure it shows an
        /// alert and returns null, and both fields keep their earlier values.
        /// </summary>
        private async Task<Microsoft.Maui.Devices.Sensors.Location> GetLocationAsync()
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    var request = new GeolocationRequest
                    {
                        DesiredAccuracy = GeolocationAccuracy.Medium,
                        Timeout = TimeSpan.FromSeconds(30)
                    };
                    // If this also yields null, the property access below throws and the general
                    // catch reports it.
                    location = await Geolocation.GetLocationAsync(request);
                }

                // Konum bilgisine erişim
                enlem = location.Latitude;   // Enlem
                boylam = location.Longitude; // Boylam

                return location;
            }
            catch (FeatureNotSupportedException)
            {
                await DisplayAlert("Hata", "Konum özelliği desteklenmiyor.", "Tamam");
            }
            catch (PermissionException)
            {
                await DisplayAlert("Hata", "Konum izni reddedildi.", "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Konum alınamadı: {ex.Message}", "Tamam");
            }
            return null;
        }
        
        /// <summary>
        /// Asks the server for the stock quantity in the selected depot (secilenDepoNo) as of the
        /// current local time. It returns 0 on a non-success status or an unparsable body. On an
        /// exception it shows an alert and also returns 0.
        /// </summary>
        private async Task<double> GetDepodakiMiktar(string stokKodu)
        {
            double donenDeger = 0;  // Sonuç değişkeni

            try
            {
                var handler = new HttpClientHandler();

                // HttpClient oluşturma
                using var client = new HttpClient(handler);

                // API URL'si
                string url = $"{_apiUrl}/api/Stok/GetDepodakiMiktar?" +
                           $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}" +
                           $"&depoKodu={secilenDepoNo}&tarih={DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                // API'ye GET isteği gönder
                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    // Gelen yanıtı string olarak al
                    string yanit = await response.Content.ReadAsStringAsync();

                    // Noktaları virgüle çevirip double'a çevirme
                    if (double.TryParse(yanit.Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out var miktar))
                    {
                        donenDeger = miktar;
                    }
                    else
                    {
                        donenDeger = 0;
                    }
                }
                else
                {
                    donenDeger = 0;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
            }

            return donenDeger;  // Sonuç dönecek
        }
        
        /// <summary>
        /// An async void entry point, so the caller cannot await it or catch its exceptions. It
        /// turns the screen fields into one request and passes it to KaydetFatura, which owns
        /// validation, posting and the refresh afterwards.
        /// </summary>
        private async void EkleSatir()
        {
            // "MiktarEntry" alanından girilen miktarı alıyoruz
            if (!double.TryParse(MiktarEntry.Text, out var girilenMiktar))
            {
                await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
                return;
            }

            // Seçilen birimi alıyoruz
            if (BirimKoduPicker.SelectedItem is BirimModel secilenBirim)
            {
                // Null kontrolü: Pay ve Payda null değilse
                if (secilenBirim.Pay.HasValue && secilenBirim.Payda.HasValue)
                {
                    double payda = secilenBirim.Payda.Value;
                    double pay = secilenBirim.Pay.Value;

                    // Payda ve Pay sıfır olmamalı
                    if (pay != 0 && payda != 0)
                    {
                        // Converts to the main unit. For example, with Pay 1 and Payda 12, an
                        // entry of 2 becomes 2 * 12 / 1 = 24. This matches the request below,
                        // which sends BirimKodu from StokAnaBirimi rather than from the picker.
                        girilenMiktar = girilenMiktar * payda / pay;
                    }
                    else
                    {
                        await DisplayAlert("Uyarı", "Birim çevirme katsayıları geçersiz.", "Tamam");
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
                    return;
                }
            }
            else
            {
                await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
                return;
            }

            // All three fields must parse, and the first failure short-circuits to the warning.
            // After that the request takes SiraNo from the current count of KaydedilenSatirlar and
            // FisNo as series, dash, number. NorveliaZaman is whole Unix seconds in UTC, and every
            // line gets fresh DetayGuid and MasterGuid values. Currency is fixed to TL at rate 1.
            if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira) || !double.TryParse(FiyatLabel.Text, out double satirFiyati) || !double.TryParse(KdvEntry.Text, out double satirKdvOrani))
            {
                await DisplayAlert("Uyarı", "Evrak sıra, fiyat ve KDV sayı olmalıdır.", "Tamam");
                return;
            }
            //YENİ KAYIT OLUŞTURMA İŞLEMLERİ
            var newSatir = new FaturaKaydetRequest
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
                DepoKodu = secilenDepoNo,  // Değiştirilebilir
                Miktar = girilenMiktar,  // Miktar Entry'den alınacak
                BirimKodu = StokAnaBirimi.Text,
                EvrakSeri = EvrakSeriEntry.Text, // Değiştirilebilir
                EvrakSira = evrakSira, // Değiştirilebilir
                EvrakTarihi = BugunTarihi, // Değiştirilebilir
                Teslimtarihi = BugunTarihi, // Değiştirilebilir
                OdemeTarihi = BugunTarihi, // Değiştirilebilir
                MusteriKodu = _musteriKodu, // Parametre olarak alınıyor
                DovizTipi = "TL",
                DovizKuru = 1,
                OzelKod = "",
                OdemeTipi = "ACIK",
                SiraNo = KaydedilenSatirlar.Count,
                FisNo = EvrakSeriEntry.Text + "-" + EvrakSiraEntry.Text,
                AlisSatisTipi = _alisSatisTipi, // Parametre olarak alınıyor
                GirisCikisTipi = _girisCikisTipi, // Parametre olarak alınıyor
                EvrakTipi = _evrakTipi, // Parametre olarak alınıyor
                Aciklama = "",
                Enlem = enlem,  // Enlem değerini buraya ekledik
                Boylam = boylam, // Boylam değerini buraya ekledik
                NormalIade = _normalIade,
                NorveliaZaman = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds,
                Kdv1 = 1,
                Kdv2 = 8,
                Kdv3 = 10,
                Kdv4 = 18,
                Kdv5 = 20,
                EvrakAltiIskontoOrani1 = 0,
                EvrakAltiIskontoToplami1 = 0,
                EvrakAltiIskontoOrani2 = 0,
                EvrakAltiIskontoToplami2 = 0,
                EvrakAltiIskontoOrani3 = 0,
                EvrakAltiIskontoToplami3 = 0,
                KalemAdedi = 1,
                KosulKodu = "",
                DetayGuid = Guid.NewGuid().ToString(),  // Yeni bir GUID oluşturuluyor
                MasterGuid = Guid.NewGuid().ToString(),  // Yeni bir GUID oluşturuluyor
                SirketAdi = _sirketAdi,
                KullaniciAdi = _kullaniciAdi,
                LisansNumarasi = _lisansNumarasi
            };

            // **Satır Toplamı = Miktar * Fiyat**
            newSatir.SatirToplami = (newSatir.Miktar * newSatir.Fiyat);

            // **İskonto hesaplamaları**
            double iskonto1 = 0, iskonto2 = 0, iskonto3 = 0, iskonto4 = 0, iskontoM = 0;

            // The request sets every Iskonto percentage to 0, so none of these branches run and
            // all discount amounts stay 0. When they are set, each discount applies to what the
            // earlier ones left. For example, with a total of 1000, Iskonto1 at 10 takes 100, and
            // Iskonto2 at 5 then takes (1000 - 100) * 5 / 100 = 45.
            if (newSatir.Iskonto1 > 0)
            {
                iskonto1 = newSatir.SatirToplami * newSatir.Iskonto1 / 100;
            }
            if (newSatir.Iskonto2 > 0)
            {
                iskonto2 = (newSatir.SatirToplami - iskonto1) * newSatir.Iskonto2 / 100;
            }
            if (newSatir.Iskonto3 > 0)
            {
                iskonto3 = (newSatir.SatirToplami - iskonto1 - iskonto2) * newSatir.Iskonto3 / 100;
            }
            if (newSatir.Iskonto4 > 0)
            {
                iskonto4 = (newSatir.SatirToplami - iskonto1 - iskonto2 - iskonto3) * newSatir.Iskonto4 / 100;
            }
            if (newSatir.IskontoM > 0)
            {
                iskontoM = (newSatir.SatirToplami - iskonto1 - iskonto2 - iskonto3 - iskonto4) * newSatir.IskontoM / 100;
            }

            // **KDV Hesaplama**
            double toplamSatirIskontol = 0;
            double SatirKdvToplami = 0;

            // The combined discount is subtracted before VAT, so VAT is charged on the net amount.
            toplamSatirIskontol = iskonto1 + iskonto2 + iskonto3 + iskonto4 + iskontoM;

            // Example: Miktar 24 and Fiyat 10 give a SatirToplami of 240. With no discount and a
            // 20% rate, this gives 240 * 20 / 100 = 48.
            SatirKdvToplami = ((newSatir.SatirToplami - toplamSatirIskontol) * newSatir.SatirKdvOrani / 100);

            // SatirToplami itself stays the gross amount. Only the VAT and the per-level discount
            // totals are written back.
            newSatir.SatirKdvToplami = SatirKdvToplami;

            // Iskonto Toplamlarını Kaydediyoruz
            newSatir.SatirIskontoToplami1 = iskonto1;
            newSatir.SatirIskontoToplami2 = iskonto2;
            newSatir.SatirIskontoToplami3 = iskonto3;
            newSatir.SatirIskontoToplami4 = iskonto4;
            newSatir.SatirIskontoToplamiM = iskontoM;

            // Awaited so that KaydetFatura's own alerts, and its button re-enabling, finish inside
            // this call.
            await KaydetFatura(newSatir);
        }
        
        /// <summary>
        /// Queries the campaign endpoint for the quantity of a stock in the given document and
        /// reads the "miktar" key from the JSON object. It returns 0 when the call fails, the key
        /// is missing, or the value cannot be read as a number.
        /// </summary>
        private async Task<double> GetEvraktakiMiktarFaturaAsync(
                string evrakSeri,
                string evrakSira,
                string tipi,
                string evrakTipi,
                string kampanyaKodu,
                string musteriKodu,
                string stokKodu)
        {
            try
            {
                var handler = new HttpClientHandler();

                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);

                // API URL'si
                string url =
                    $"{_apiUrl}/api/Kampanya/GetEvraktakiMiktarFatura?" +
                    $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                    $"&evrakSeri={evrakSeri}&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}" +
                    $"&kampanyaKodu={kampanyaKodu}&musteriKodu={musteriKodu}&stokKodu={stokKodu}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    // Values in a Dictionary<string, object> from System.Text.Json arrive as
                    // JsonElement, so the first branch below is the one normally taken.
                    // PropertyNameCaseInsensitive does not change the dictionary's own key
                    // comparison, so the key must match "miktar" exactly.
                    var result = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonResponse, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    // 'miktar' bilgisini alırken JsonElement kontrolü yapıyoruz
                    if (result != null && result.TryGetValue("miktar", out var miktarObj))
                    {
                        // JsonElement kontrolü
                        if (miktarObj is JsonElement jsonMiktar)
                        {
                            // JsonElement ise GetDouble() ile double'a çekiyoruz
                            if (jsonMiktar.TryGetDouble(out var miktarValue))
                            {
                                return miktarValue;
                            }
                        }
                        else if (miktarObj is double miktarDouble)
                        {
                            // Zaten double ise direk return ediyoruz
                            return miktarDouble;
                        }
                        else if (miktarObj is string miktarString && double.TryParse(miktarString, out var miktarParsed))
                        {
                            // String ise parse edip return ediyoruz
                            return miktarParsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Miktar verisi alınırken hata oluştu: " + ex.Message, "Tamam");
            }

            // Hata durumunda veya 'miktar' alınamazsa 0 döndürüyoruz
            return 0;
        }

        /// <summary>
        /// Same request shape and parsing as GetEvraktakiMiktarFaturaAsync, but against the
        /// subtotal endpoint, reading the "araToplam" key, with 0 as the fallback.
        /// </summary>
        private async Task<double> GetEvraktakiAraToplamFaturaAsync(
                string evrakSeri,
                string evrakSira,
                string tipi,
                string evrakTipi,
                string kampanyaKodu,
                string musteriKodu,
                string stokKodu)
        {
            try
            {
                var handler = new HttpClientHandler();

                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);

                // API URL'si
                string url =
                    $"{_apiUrl}/api/Kampanya/GetEvraktakiAraToplamFatura?" +
                    $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                    $"&evrakSeri={evrakSeri}&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}" +
                    $"&kampanyaKodu={kampanyaKodu}&musteriKodu={musteriKodu}&stokKodu={stokKodu}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    var result = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonResponse, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    // 'araToplam' bilgisini alırken JsonElement kontrolü yapıyoruz
                    if (result != null && result.TryGetValue("araToplam", out var miktarObj))
                    {
                        // JsonElement kontrolü
                        if (miktarObj is JsonElement jsonMiktar)
                        {
                            // JsonElement ise GetDouble() ile double'a çekiyoruz
                            if (jsonMiktar.TryGetDouble(out var miktarValue))
                            {
                                return miktarValue;
                            }
                        }
                        else if (miktarObj is double miktarDouble)
                        {
                            // Zaten double ise direk return ediyoruz
                            return miktarDouble;
                        }
                        else if (miktarObj is string miktarString && double.TryParse(miktarString, out var miktarParsed))
                        {
                            // String ise parse edip return ediyoruz
                            return miktarParsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Miktar verisi alınırken hata oluştu: " + ex.Message, "Tamam");
            }

            // Hata durumunda veya 'araToplam' alınamazsa 0 döndürüyoruz
            return 0;
        }
        
        /// <summary>
        /// Gate and send for one line. Print count and permission come first, then a re-entrancy
        /// guard, then field and document-state checks; only after all of these does it POST to
        /// api/Fatura/EvrakKaydet through the shared _client.
        /// </summary>
        private async Task KaydetFatura(FaturaKaydetRequest request)
        {
            // The bool is turned into text and parsed back, which gives the same value that
            // Preferences returned.
            if (!bool.Parse(Preferences.Default.Get<bool>("FaturaDegistirme", false).ToString()) && YazdirmaSayisi > 0)
            {
                await DisplayAlert("Hata", "Fatura Değiştirme Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }


            // Any printed document stops here whether or not FaturaDegistirme is set. The check
            // above only decides which message a user without that setting sees.
            if (YazdirmaSayisi > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılan evrak değiştirilemez. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }

            // The flag is set only after the two early checks, so those returns never need to
            // clear it. It is set before the try, so every return inside the try passes through
            // the finally that clears it.
            if (_eklemeYapiliyor) return;
            _eklemeYapiliyor = true;

            ButtonSatirEkle.IsEnabled = false;

            try
            {
                if (string.IsNullOrEmpty(request.StokKodu)) 
                {
                    await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                    return;
                }

                // Only an exact zero is rejected. The cleared screen leaves MiktarEntry at "0", so
                // pressing add again without typing ends here.
                if (request.Miktar == 0) 
                {
                    await DisplayAlert("Hata", "Geçerli bir miktar girmelisiniz ve miktar 0 olamaz", "Tamam"); 
                    return;
                }

                if (string.IsNullOrEmpty(request.BirimKodu))
                {
                    await DisplayAlert("Hata", "Birim Seçmelisiniz", "Tamam");
                    return;
                }

                // Aktarildi and Iptal hold whatever LoadToplamlarAsync last read. If that call
                // never succeeded they are still their initial values.
                if (Aktarildi)
                {
                    await DisplayAlert("Hata", "Bu Evrak Aktarılmış. İşlem Yapılamaz", "Tamam");
                    return;
                }

                if (Iptal)
                {
                    await DisplayAlert("Hata", "Bu Evrak İptal Edilmiş. İşlem Yapılamaz", "Tamam");
                    return;
                }

                // HttpClient refuses a BaseAddress change once it has sent a request, so the
                // address is set only while it is still null. After that, the relative path below
                // resolves against it.
                if (_client.BaseAddress == null)
                {
                    _client.BaseAddress = new Uri(_apiUrl);
                }

                // Serialized with Newtonsoft, so the JSON property names follow the request's
                // members as Newtonsoft names them, not System.Text.Json's rules.
                var jsonContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                // POST isteği gönderiyoruz
                var response = await _client.PostAsync("api/Fatura/EvrakKaydet", jsonContent);

                // Eğer yanıt başarılıysa
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();

                    // Parsed as dynamic so Message and KeyFieldValue can be read without a
                    // response model. When they come back null, the ?? operators supply the
                    // fallbacks.
                    var jsonResponse = JsonConvert.DeserializeObject<dynamic>(responseString);

                    string mesaj = jsonResponse?.Message ?? "Fatura başarıyla kaydedildi.";

                    string keyFieldValue = jsonResponse?.KeyFieldValue ?? string.Empty;

                    // Ana sayfa yenileme işlemleri
                    await LoadSatirlarAsync();
                    // Runs only after a successful save. Totals reload after the lines and before
                    // EvrakUstBilgiKiilitlemeIslemleri, so that call sees the refreshed document
                    // state. Clearing the entry fields comes last, so a failed save leaves the
                    // typed values on screen.
                    await LoadToplamlarAsync();
                    await EvrakUstBilgiKiilitlemeIslemleri();
                    await EkranSatirGirisiTemizle();
                }
                else
                {
                    // Eğer başarısızsa, hata mesajını alıp gösteriyoruz
                    var errorResponse = await response.Content.ReadAsStringAsync();
                    // The raw response body is appended to the message as received.
                    await DisplayAlert("Hata", "Fatura kaydedilemedi: " + errorResponse, "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
            finally
            {
                // Runs for the validation returns inside the try as well, so the button never
                // stays disabled after a rejected line.
                _eklemeYapiliyor = false; // İşlem bitince butonu tekrar açıyoruz
                ButtonSatirEkle.IsEnabled = true;  // Butonu tekrar aktif ediyoruz
            }
        }
        
        /// <summary>
        /// Resets the line-entry area after a successful save. Price, VAT and quantity go back to
        /// "0" rather than empty, so they still parse in EkleSatir, and the zero quantity is then
        /// rejected in KaydetFatura.
        /// </summary>
        private async Task EkranSatirGirisiTemizle()
        {
            //EKRANI TEMİZLEME ALANI
            // TextBox'u (StokAramaBar) sıfırlıyoruz
            StokAramaBar.Text = "";

            // Resim source'unu sıfırlıyoruz
            StokImage.Source = "noproductmavi.png"; // NullImage'nin image'ini temsil eden bir string (veya image URL)

            // Label ve Entry'leri sıfırlıyoruz
            StokKoduLabel.Text = string.Empty; // Label
            StokAdiLabel.Text = string.Empty; // Label
            StokAciklamaLabel.Text = string.Empty; // Label
            FiyatLabel.Text = "0"; // Label (genelde sayısal bir değeri olur, bu durumda "0" yazılabilir)
            KdvEntry.Text = "0"; // Entry
            MiktarEntry.Text = "0"; // Entry

            // Barkod okuyucu kontrolü
            if (isBarkodOkuyucuKullaniyor == true)
            {
                // Returning focus to the search bar lets the next barcode scan go straight into
                // it.
                StokAramaBar.Focus();
            }
        }
        
        /// <summary>
        /// Totals load first so that EvrakUstBilgiKiilitlemeIslemleri runs on the master state just
        /// fetched.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadToplamlarAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
        }
        
        /// <summary>
        /// Reads the master record for the current series, number and customer, and copies its
        /// totals, header fields and the Aktarildi, Iptal and YazdirmaSayisi flags that
        /// KaydetFatura checks. A null body or non-success status resets everything to defaults:
        /// unlocked, unprinted, today's dates, TL and ACIK. An exception leaves every field as it
        /// was. The customer code here comes from _musteriDetay, while EkleSatir sends
        /// _musteriKodu.
        /// </summary>
        private async Task LoadToplamlarAsync()
        {
            try
            {
                var handler = new HttpClientHandler();

                // HttpClient oluşturma
                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);

                string url =
                    $"{_apiUrl}/api/Fatura/GetEvrakMaster?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}" +
                    $"&evrakSira={EvrakSiraEntry.Text}&musteriKodu={_musteriDetay.MusteriKodu}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // Newtonsoft matches property names case-insensitively by default, so the
                    // server's casing need not match FaturaMasterModel exactly.
                    var toplamlar = JsonConvert.DeserializeObject<FaturaMasterModel>(jsonResponse);

                    // Model null kontrolü
                    if (toplamlar != null)
                    {
                        // Nullable kontrolü ve değer atama
                        IskontosuzAraToplam = toplamlar.IskontosuzAraToplam ?? 0;
                        AraToplam = toplamlar.AraToplam ?? 0;
                        IskontoToplami = toplamlar.UrunIskontosuToplami ?? 0;
                        KDVToplami = toplamlar.KDVTutari ?? 0;
                        GenelToplam = toplamlar.GenelToplam ?? 0;
                        Aktarildi = toplamlar.Aktarildi ?? false;
                        Iptal = toplamlar.Iptal ?? false;
                        YazdirmaSayisi = toplamlar.YazdirmaSayisi ?? 0;
                        // Each missing date falls back to today, as the reset branches below do.
                        EvrakUstBilgiTarihi = toplamlar.Tarih ?? DateTime.Today;
                        EvrakUstBilgiTeslimTarihi = toplamlar.TeslimTarihi ?? DateTime.Today;
                        EvrakUstBilgiOdemeTarihi = toplamlar.OdemeTarihi ?? DateTime.Today;
                        EvrakUstBilgiDepoKodu = toplamlar.DepoKodu ?? "0"; 
                        EvrakUstBilgiDovizKodu = toplamlar.DovizKodu ?? "TL";
                        EvrakUstBilgiOdemeTipi = toplamlar.OdemeTipi ?? "ACIK";
                        EvrakUstBilgiOzelKodu = toplamlar.OzelKod ?? "0";
                    }
                    else
                    {
                        // Eğer model null gelirse tüm değerleri sıfırlıyoruz
                        IskontosuzAraToplam = 0;
                        AraToplam = 0;
                        IskontoToplami = 0;
                        KDVToplami = 0;
                        GenelToplam = 0;
                        Aktarildi = false;
                        Iptal = false;
                        YazdirmaSayisi = 0;
                        EvrakUstBilgiTarihi = DateTime.Today;
                        EvrakUstBilgiTeslimTarihi = DateTime.Today;
                        EvrakUstBilgiOdemeTarihi = DateTime.Today;
                        EvrakUstBilgiDepoKodu = "0";
                        EvrakUstBilgiDovizKodu = "TL";
                        EvrakUstBilgiOdemeTipi = "ACIK";
                        EvrakUstBilgiOzelKodu = "0";
                    }
                }
                else
                {
                    // Eğer API cevabı başarısızsa tüm değerleri sıfırlıyoruz
                    IskontosuzAraToplam = 0;
                    AraToplam = 0;
                    IskontoToplami = 0;
                    KDVToplami = 0;
                    GenelToplam = 0;
                    Aktarildi = false;
                    Iptal = false;
                    YazdirmaSayisi = 0;
                    EvrakUstBilgiTarihi = DateTime.Today;
                    EvrakUstBilgiTeslimTarihi = DateTime.Today;
                    EvrakUstBilgiOdemeTarihi = DateTime.Today;
                    EvrakUstBilgiDepoKodu = "0";
                    EvrakUstBilgiDovizKodu = "TL";
                    EvrakUstBilgiOdemeTipi = "ACIK";
                    EvrakUstBilgiOzelKodu = "0";
                }
            }
            catch (Exception ex)
            {
                // No reset happens here, so fields from the last successful load remain in effect.
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
        
        /// <summary>
        /// Shows a fixed message only; no navigation happens here.
        /// </summary>
        private async void ShowSatirDetay()
        {
            DisplayAlert("Detay", "Satır detayına gidecek.", "Tamam");
        }
        
        /// <summary>
        /// Runs the same three refresh calls, in the same order, as a successful save, but does not
        /// clear the entry fields.
        /// </summary>
        private async void SilSatir(StokSatirModel satir)
        {
            // Güncellenmiş listeyi tekrar yüklüyoruz
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
        }
    }
}
