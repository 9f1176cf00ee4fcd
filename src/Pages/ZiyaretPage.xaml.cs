/*
 * Shows one customer's visit screen and records a visit. The constructor stores the session and
 * customer identifiers, then starts five loaders without waiting for them, so they run
 * concurrently and may finish in any order. The detail loader fills the labels and map pins, the
 * balance loader fills the balance label, the location loader centres the map on the device, the
 * plate loader reads a saved preference, and the code loader fills the description picker.
 * OnSaveClicked validates the odometer reading against the server's last value, captures a fresh
 * GPS fix, and posts a ZiyaretModel before navigating to RotaPage.
 */
using MideTra.Models;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using MideTra.Services;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Maui.Controls;

namespace MideTra.Pages;

public partial class Ziyaret : ContentPage
{
    private readonly string _kullaniciAdi;
    private readonly string _lisansNumarasi;
    private readonly string _sirketAdi;
    private readonly string _musteriKodu;
    private readonly string _unvan;
    /// <summary>
    /// Not readonly because LoadMusteriDetails replaces it with the address code returned by the
    /// server.
    /// </summary>
    private string _adresKodu;
    /// <summary>
    /// Read once from the static ApiSettingsPage.APIURL at construction. Only LoadOzelKodlar uses
    /// it; the other requests read the URL from the Settings table instead.
    /// </summary>
    private readonly string _apiUrl;
    public Ziyaret(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string musteriKodu, string unvan, string adresKodu)
    {
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _musteriKodu = musteriKodu;
        _unvan = unvan;
        _adresKodu = adresKodu;
        _apiUrl = ApiSettingsPage.APIURL;

        // InitializeComponent must run before the loaders, because each of them writes to controls
        // that it creates.
        InitializeComponent();
        // The async void loaders return at their first await, so construction finishes before any
        // data arrives. LoadMusteriDetails clears all pins when its response arrives, so a pin
        // that LoadUserLocation added earlier is removed, while one added later stays.
        LoadMusteriDetails();
        LoadMusteriBakiye();
        LoadUserLocation();
        LoadPlaka();
        LoadOzelKodlar();

    }

    /// <summary>
    /// Haversine great-circle distance on a sphere of radius 6,371,000 m; inputs are degrees and
    /// the result is metres. Example: from (0, 0) to (0, 1), dLon = 0.017453 rad and a =
    /// sin²(0.0087266) ≈ 7.615e-5. Then c ≈ 0.017453, giving about 111,195 m.
    /// </summary>
    public double CalculateDistance(double lat1, double lon1, double lat2, double lon2)
    {
        double dLat = DegreesToRadians(lat2 - lat1);
        double dLon = DegreesToRadians(lon2 - lon1);

        // The differences above were taken from the degree values, so only the absolute latitudes
        // are converted here; they feed the cosine terms.
        lat1 = DegreesToRadians(lat1);
        lat2 = DegreesToRadians(lat2);

        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Sin(dLon / 2) * Math.Sin(dLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);
        // atan2(√a, √(1−a)) gives the central angle; the formula keeps a within 0..1 for valid
        // coordinates.
        double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

        return 6371000 * c; // Mesafe metre cinsinden
    }

    private double DegreesToRadians(double degrees)
    {
        return degrees * (Math.PI / 180);
    }



    // Müşteri detaylarını almak için yeni bir API
    private async void LoadMusteriDetails()
    {
        try
        {
        // The base URL comes from the first row of the local Settings table. If no row exists or
        // its URL is empty, the method does nothing and shows no message.
        var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
        if (!string.IsNullOrEmpty(settings?.ApiUrl))
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);

                // The server answers with a list. Only its first element is used, and an empty
                // list leaves the labels unchanged without an alert.
                string apiUrl = $"api/Musteri/GetMusteriDetayByMusteriKoduAdresKodu?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}&adresKodu={_adresKodu}";
                var response = await client.GetAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets JSON keys such as "MUSTERIKODU" bind to
                    // MusteriKodu.
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    var detayList = JsonSerializer.Deserialize<List<MusteriDetayModel>>(json, options);
                    if (detayList != null && detayList.Count > 0)
                    {
                        var detay = detayList[0];
                        MusteriKoduLabel.Text = detay.MusteriKodu;
                        UnvanLabel.Text = detay.Unvan;
                        AdresLabel.Text = detay.Adres;
                        IlIlceLabel.Text = $"{detay.Il}/{detay.Ilce}";
                        // Overwrites the code passed to the constructor with the server's value
                        // for the rest of the page's life.
                        _adresKodu = detay.AdresKodu.ToString();

                        // Harita göster
                        MusteriMap.IsVisible = true;
                        // Clearing before adding keeps repeated loads from stacking customer pins.
                        MusteriMap.Pins.Clear(); // Eski iğneleri temizle

                        // Enlem and Boylam are nullable. A missing value produces the same alert
                        // as an out-of-range one.
                        if (detay.Enlem != null && detay.Boylam != null)
                        {
                            double latitude = (double)detay.Enlem;
                            double longitude = (double)detay.Boylam;

                            // Enlem ve boylam geçerli mi kontrol et
                            if (latitude >= -90 && latitude <= 90 && longitude >= -180 && longitude <= 180)
                            {
                                var position = new Location(latitude, longitude);

                                // Haritada gösterilecek iğne
                                var pin = new Pin
                                {
                                    Label = $"Müşteri Kodu: {detay.MusteriKodu}, Ünvan: {detay.Unvan}",
                                    Address = $"{detay.Adres}, {detay.Il}, {detay.Ilce}",
                                    Type = PinType.Place,
                                    Location = position
                                };

                                // İğneyi haritaya ekle
                                MusteriMap.Pins.Add(pin);

                                // Kullanıcının mevcut konumunu al
                                var userLocation = await Geolocation.GetLastKnownLocationAsync();
                                // GetLastKnownLocationAsync can return null when the device has no
                                // cached fix. In that case the distance label keeps its previous
                                // text and only the customer pin is shown.
                                if (userLocation != null)
                                {
                                    // Kullanıcı konumu iğnesi
                                    var userPin = new Pin
                                    {
                                        Label = "Mevcut Konumunuz",
                                        Type = PinType.Place,
                                        Location = new Location(userLocation.Latitude, userLocation.Longitude)
                                    };
                                    MusteriMap.Pins.Add(userPin);

                                    // Mesafeyi hesapla
                                    var distance = CalculateDistance(
                                        userLocation.Latitude, userLocation.Longitude,
                                        latitude, longitude);

                                    // F0 rounds to whole metres, for example 111195.4 becomes
                                    // "111195".
                                    MesafeLabel.Text = $"Mesafe: {distance:F0} metre";
                                }

                                // Harita merkezi ve zoom seviyesi
                                MusteriMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                                    position, Distance.FromKilometers(1)));
                            }
                            else
                            {
                                await DisplayAlert("Hata", "Geçersiz enlem veya boylam değeri.", "Tamam");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Hata", "Geçersiz enlem veya boylam değeri.", "Tamam");
                        }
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
            // Any exception from the database, the request, deserialization or the map ends here
            // with the same message as an unsuccessful HTTP status.
            await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
        }
    }



    // Müşteri bakiyesini almak için yeni bir API
    private async void LoadMusteriBakiye()
    {
        try
        {
        var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
        if (!string.IsNullOrEmpty(settings?.ApiUrl))
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                var apiUrl = $"api/Musteri/GetMusteriBakiye?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}";
                var response = await client.GetAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    try
                    {
                        // Each element is read as a string-to-double dictionary, so every value in
                        // the object must be a JSON number; any other value throws JsonException.
                        // PropertyNameCaseInsensitive does not apply to dictionary keys, so the
                        // lookup needs the exact key "BAKIYE".
                        var bakiyeList = JsonSerializer.Deserialize<List<Dictionary<string, double>>>(json, options);
                        if (bakiyeList != null && bakiyeList.Count > 0 && bakiyeList[0].TryGetValue("BAKIYE", out double bakiye))
                        {
                            // N2 uses the current culture's grouping and two decimals, for example
                            // 1234.5 shows as "1,234.50" under an English culture.
                            BakiyeLabel.Text = $"Bakiye: {bakiye:N2} TL";
                        }
                        else
                        {
                            // Shown when the list is empty or its first object has no BAKIYE key.
                            BakiyeLabel.Text = "Bakiye: ? TL";
                        }
                    }
                    catch (JsonException)
                    {
                        // The inner catch gives parse failures their own message; the return
                        // prevents the outer catch from also firing.
                        await DisplayAlert("Hata", "Bakiye bilgisi çözümleme hatası. Gelen veriyi kontrol edin.", "Tamam");
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Müşteri bakiyesi alınamadı.", "Tamam");
                }
            }
        }
        }
        catch (Exception)
        {
            await DisplayAlert("Hata", "Müşteri bakiyesi alınamadı.", "Tamam");
        }
    }

    private async void LoadUserLocation()
    {
        try
        {
            // A cached fix is used rather than a fresh reading, so this returns quickly but may be
            // stale or null. When it is null, nothing happens.
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location != null)
            {
                // Kullanıcının konumunu harita üzerinde gösterme
                MusteriMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Location(location.Latitude, location.Longitude),
                    Distance.FromMiles(1)));

                // LoadMusteriDetails also adds a pin for the same cached location, so both pins
                // can be present depending on completion order.
                var pin = new Pin
                {
                    Label = "Mevcut Konum",
                    Address = "Bulunduğunuz yer",
                    Type = PinType.Place,
                    Location = new Location(location.Latitude, location.Longitude)
                };

                MusteriMap.Pins.Add(pin);
            }
        }
        catch (Exception ex)
        {
            // Hata mesajı
            await DisplayAlert("Hata", "Konum alınamadı.", "Tamam");
        }
    }


    private void LoadPlaka()
    {
        // "Tanımsız" is shown when no plate has been stored under the "Plaka" preference key.
        string plaka = Preferences.Default.Get<string>("Plaka", "Tanımsız");
        AracPlakaEntry.Text = "Plaka: " + plaka;
    }

    // API'den Özel Kodları Açıklama Listesine Yükleme
    private async Task LoadOzelKodlar()
    {
        try
        {
            // The request is built as an absolute URL from _apiUrl, and unlike the other requests
            // it sends no LisansNumarasi header.
            var handler = new HttpClientHandler();

            using (var httpClient = new HttpClient(handler))
            {
                // Özel Kodları API'den almak için MODUL_KODU burada "ZİYARET" olarak filtreleniyor

                var response = await httpClient.GetAsync($"{_apiUrl}/api/OzelKod/GetOzelKodlarByModulKodu?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&modulKodu=ZIYARET");

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // No options are passed, so JSON property names must match OzelKodModel's
                    // names exactly in case. A JSON null body makes ozelKodlar null, so Select
                    // throws and the catch shows the message.
                    var ozelKodlar = JsonSerializer.Deserialize<List<OzelKodModel>>(json);

                    // Picker'daki Items'a Kod alanlarını ekliyoruz (Açıklama yerine)
                    AciklamaPicker.ItemsSource = ozelKodlar.Select(o => o.KOD).ToList();
                }

                // Picker'daki varsayılan seçimi ayarla
                if (AciklamaPicker.Items.Count > 0)
                {
                    AciklamaPicker.SelectedIndex = 0;  // Listede ilk öğe seçili olarak gösterilecek
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Ödeme Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: KM entered, GPS fix, server maximum KM,
    /// integer parse and not-below-maximum. Only then is the visit built and posted.
    /// </summary>
    private async void OnSaveClicked(object sender, EventArgs e)
    {
        try
        {
            string aracKm = AracKMEntry.Text;

            if (string.IsNullOrEmpty(aracKm))
            {
                await DisplayAlert("Hata", "Araç KM girilmelidir.", "Tamam");
                return;
            }

            // Requests a fresh high-accuracy fix with a 10-second timeout. The coordinates saved
            // with the visit come from here, not from the cached location shown on the map.
            var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(10)));

            if (location == null)
            {
                await DisplayAlert("Hata", "Konum bilgisi alınamadı. Lütfen GPS'i etkinleştiriniz.", "Tamam");
                return;
            }

            // A null result means the server gave no last reading, and saving is then blocked
            // entirely.
            var maxKM = await ApiService.GetMAXAracKM(_kullaniciAdi, _lisansNumarasi, _sirketAdi);

            if (maxKM.HasValue)
            {
                int maxKmValue = maxKM.Value;

                // Girilen KM değerini söz dizimi kontrolü yapıyoruz
                if (int.TryParse(aracKm, out int currentKM))
                {
                    // Equality is allowed. With a last KM of 15000, an entry of 15000 passes and
                    // 14999 is rejected.
                    if (currentKM < maxKmValue)
                    {
                        await DisplayAlert("Hata", $"Girdiğiniz KM değeri son kaydedilen KM'den küçük olamaz. Son KM: {maxKmValue}", "Tamam");
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Lütfen geçerli bir KM değeri giriniz.", "Tamam");
                    return;
                }
            }
            else
            {
                // API'den son araç KM bilgisi alınamadığında hata mesajı
                await DisplayAlert("Hata", "Son araç KM bilgisi alınamadı.", "Tamam");
                return;
            }

            // Each DateTime.Now is a separate call, so the timestamps can differ by a few ticks.
            // Start and end times are equal and TamamlandiMi is false, so the visit is saved as
            // just opened.
            var yeniZiyaret = new ZiyaretModel
            {
                Tarih = DateTime.Now,
                MusteriKodu = _musteriKodu,
                Unvan = _unvan,
                PlasiyerKodu = Preferences.Default.Get<string>("PlasiyerKodu", string.Empty),
                BaslangicSaati = DateTime.Now,
                BitisSaati = DateTime.Now,
                KM = float.Parse(AracKMEntry.Text),
                TamamlandiMi = false,
                YetkiliIsmi = "-",
                Aciklama = AciklamaPicker.SelectedItem?.ToString(),
                Aktarildi = false,
                EvrakSeri = Preferences.Default.Get<string>("PlasiyerKodu", string.Empty),
                EvrakSira = "0",
                Tipi = "MUSTERIZIYARET",
                EvrakTipi = "MUSTERIZIYARET",
                Tutar = 0,
                Enlem = location.Latitude,
                Boylam = location.Longitude,
                ZiyaretAciklama = AciklamaEntry.Text,
                KayitEden = _kullaniciAdi,
                KayitZamani = DateTime.Now,
                Guncelleyen = _kullaniciAdi,
                GuncellemeZamani = DateTime.Now
            };

            // Settings are checked only after the GPS and KM steps, so a missing URL is reported
            // last.
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);

                // Serialized with default options, so the JSON keys match ZiyaretModel's property
                // names exactly.
                var jsonContent = new StringContent(JsonSerializer.Serialize(yeniZiyaret), System.Text.Encoding.UTF8, "application/json");
                var response = await client.PostAsync($"api/Ziyaret/KaydetZiyaret?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", jsonContent);

                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Başarılı", "Ziyaret kaydedildi.", "Tamam");
                    // Pushes a new RotaPage with an empty third argument; this page remains on the
                    // navigation stack beneath it.
                    await Navigation.PushAsync(new RotaPage(_kullaniciAdi, _lisansNumarasi, "", _sirketAdi));

                }
                else
                {
                    await DisplayAlert("Hata", "Ziyaret kaydedilemedi. Lütfen tekrar deneyiniz.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            // Covers GPS permission or timeout failures, the KM service call, parsing and the HTTP
            // post, and shows the exception text to the user.
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
}
