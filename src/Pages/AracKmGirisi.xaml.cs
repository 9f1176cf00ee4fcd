/*
 * Records a kilometre reading as a visit-style record for the signed-in user. On construction the
 * page shows the device's last known position on the map and the plate saved in preferences. On
 * save it checks the entered value and takes a fresh GPS fix. It then asks ApiService for the
 * highest stored reading, refuses a lower value, builds a ZiyaretModel and posts it to the API
 * address held in the local Settings table. A successful post opens RotaPage; every failure shows
 * an alert and keeps the page open.
 */
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Devices.Sensors;
using System;
using System.Text.Json;
using System.Text;
using System.Net.Http;
using MideTra.Models;
using MideTra.Services;

namespace MideTra.Pages
{
    public partial class AracKmGirisi : ContentPage
    {
        /// <summary>
        /// User name, licence number and company name from the caller; they go to ApiService, the
        /// query string and the licence header, and are passed on to RotaPage.
        /// </summary>
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _sirketAdi;
        public AracKmGirisi(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
        {
            InitializeComponent();
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            // LoadUserLocation is async void, so it keeps running after the constructor returns
            // and the map may be centred just after the page appears; LoadPlaka runs
            // synchronously.
            LoadUserLocation();
            LoadPlaka();
        }




        private async void LoadUserLocation()
        {
            try
            {
                // Uses the cached last fix rather than a new reading, so it returns quickly; if no
                // fix is cached the result is null and the map stays as it is with no alert.
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(
                        new Location(location.Latitude, location.Longitude), Distance.FromMiles(1)));

                    var pin = new Pin
                    {
                        Label = "Mevcut Konum",
                        Address = "Bulunduğunuz yer",
                        Type = PinType.Generic,
                        Location = new Location(location.Latitude, location.Longitude)
                    };

                    map.Pins.Add(pin);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Konum alınamadı.", "Tamam");
            }
        }

        private void LoadPlaka()
        {
            // Falls back to "Tanımsız" when nothing was ever stored under the "Plaka" key.
            var plaka = Preferences.Default.Get("Plaka", "Tanımsız");
            AracPlakaEntry.Text = "Plaka: " + plaka;
        }

        private async void OnSaveClicked(object sender, EventArgs e)
        {
            try
            {
                var aracKm = AracKMEntry.Text;

                if (string.IsNullOrEmpty(aracKm))
                {
                    await DisplayAlert("Hata", "Araç KM girilmelidir.", "Tamam");
                    return;
                }

                // A fresh high-accuracy fix with a 10 second timeout, taken before the server call
                // so that a missing GPS stops the save early; its coordinates go onto the record.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(10)));
                if (location == null)
                {
                    await DisplayAlert("Hata", "Konum bilgisi alınamadı. Lütfen GPS'i etkinleştiriniz.", "Tamam");
                    return;
                }

                

                // A null result means the last reading could not be fetched, and the save is
                // blocked rather than accepted unchecked.
                var maxAracKM = await ApiService.GetMAXAracKM(_kullaniciAdi, _lisansNumarasi, _sirketAdi);
                if (maxAracKM.HasValue)
                {
                    var lastKm = maxAracKM.Value;
                    if (int.TryParse(aracKm, out int newKm))
                    {
                        // Equal values pass: with a last reading of 15200, entering 15200 is
                        // saved, while 15150 is rejected and the alert shows 15200.
                        if (newKm < lastKm)
                        {
                            await DisplayAlert("Hata", $"Girdiğiniz KM değeri son kaydedilen KM'den küçük olamaz. Son KM: {lastKm}", "Tamam");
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
                    await DisplayAlert("Hata", "Son araç KM bilgisi alınamadı.", "Tamam");
                    return;
                }

                // Tarih, the start and end times and the record times all come from DateTime.Now.
                // The KM text is parsed again as float; it already passed int.TryParse, so a whole
                // number parses here too.
                ZiyaretModel yeniZiyaret = new ZiyaretModel
                {
                    Tarih = DateTime.Now,
                    MusteriKodu = Preferences.Default.Get("PlasiyerKodu", ""),
                    Unvan = Preferences.Default.Get("PlasiyerAdi", ""),
                    PlasiyerKodu = Preferences.Default.Get("PlasiyerKodu", ""),
                    BaslangicSaati = DateTime.Now,
                    BitisSaati = DateTime.Now,
                    KM = float.Parse(AracKMEntry.Text),
                    TamamlandiMi = false,
                    YetkiliIsmi = "-",
                    Aciklama = "Araç KM Girişi",
                    Aktarildi = false,
                    EvrakSeri = "KM", 
                    EvrakSira = "0",  
                    Tipi = "ARACKM",
                    EvrakTipi = "ARACKM",
                    Tutar = 0, 
                    Enlem = location.Latitude,
                    Boylam = location.Longitude,
                    ZiyaretAciklama = "Araç KM Girildi",
                    KayitEden = _kullaniciAdi,
                    KayitZamani = DateTime.Now,
                    Guncelleyen = _kullaniciAdi,
                    GuncellemeZamani = DateTime.Now
                };

                #region API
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

                    var jsonContent = new StringContent(JsonSerializer.Serialize(yeniZiyaret), Encoding.UTF8, "application/json");
                    // Each identifier is escaped, and a null one becomes an empty value, so the
                    // query string stays well formed. The path is resolved against BaseAddress, so
                    // any text after the last slash of ApiUrl is replaced.
                    var response = await client.PostAsync($"api/Ziyaret/KaydetZiyaret?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? "")}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? "")}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? "")}", jsonContent);

                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Başarılı", "Ziyaret kaydedildi.", "Tamam");
                        await Navigation.PushAsync(new RotaPage(_kullaniciAdi, _lisansNumarasi,"", _sirketAdi));
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Ziyaret kaydedilemedi. Lütfen tekrar deneyiniz.", "Tamam");
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Network, parsing and navigation failures all end here, and the exception message
                // is shown to the user.
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

     
    }
}
