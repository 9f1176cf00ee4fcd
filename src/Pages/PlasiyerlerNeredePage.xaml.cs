/*
 * Shows the positions returned by the Plasiyer endpoint at ApiSettingsPage.APIURL as map pins. On
 * construction it fetches the list and filters it by the "Yonetici" preference. A value of 1 shows
 * every entry that has coordinates; any other value shows only the entry whose PlasiyerKodu equals
 * the user name. Tapping a pin opens an alert with its details. After loading, the map is
 * recentred on the middle of all pins.
 */
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Devices.Sensors;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using MideTra.Models;
using System.Collections.Generic;
using System.Linq;

namespace MideTra.Pages
{
    public partial class PlasiyerlerNeredePage : ContentPage
    {
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _sirketAdi;
        public PlasiyerlerNeredePage(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
        {
            InitializeComponent();
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            // LoadPlasiyerKonumlari is async void, so the request completes after the constructor
            // returns, and its failures are reported through its own alerts.
            LoadPlasiyerKonumlari();
        }


        private async void LoadPlasiyerKonumlari()
        {
            try
            {
                // Read once before the request; a missing key counts as 0, which gives the
                // single-entry view.
                int yonetici = Preferences.Get("Yonetici", 0);
                var handler = new HttpClientHandler();

                using (HttpClient httpClient = new HttpClient(handler))
                {
                    httpClient.BaseAddress = new Uri(ApiSettingsPage.APIURL);
                    var requestUri = $"api/Plasiyer/GetPlasiyerlerNerede?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
                    var response = await httpClient.GetAsync(requestUri);

                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        List<PlasiyerKonumModel> konumlar = JsonConvert.DeserializeObject<List<PlasiyerKonumModel>>(jsonResponse);

                        // Pins from an earlier load are removed, so the empty check below reflects
                        // only this response.
                        PlasiyerHarita.Pins.Clear();

                        if (yonetici == 1)
                        {
                            foreach (var konum in konumlar)
                            {
                                // Entries missing either coordinate are skipped, so the "?? 0"
                                // fallbacks in the call below never take effect.
                                if (konum.Enlem == null || konum.Boylam == null) continue;
                                AddPinToMap(konum.PlasiyerAdi, konum.PlasiyerKodu, konum.Enlem ?? 0, konum.Boylam ?? 0, konum.MusteriKodu, konum.Unvan);
                            }
                        }
                        else
                        {
                            // Only the first entry whose PlasiyerKodu exactly matches the user
                            // name is used, and the match is case-sensitive.
                            var plasiyerKonum = konumlar.FirstOrDefault(p => p.PlasiyerKodu == _kullaniciAdi);
                            if (plasiyerKonum != null && plasiyerKonum.Enlem != null && plasiyerKonum.Boylam != null)
                            {
                                AddPinToMap(plasiyerKonum.PlasiyerAdi, plasiyerKonum.PlasiyerKodu, plasiyerKonum.Enlem ?? 0, plasiyerKonum.Boylam ?? 0, plasiyerKonum.MusteriKodu, plasiyerKonum.Unvan);
                            }
                        }

                        if (PlasiyerHarita.Pins.Count == 0)
                        {
                            await DisplayAlert("Bilgi", "Gösterilecek konum bulunamadı.", "Tamam");
                        }

                        // Tüm pinleri ortalayacak şekilde haritayı ayarla
                        AdjustMapToPins();
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Plasiyer konumları alınamadı.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        private void AddPinToMap(string adi, string kodu, double enlem, double boylam, string musteriKodu, string unvan)
        {
            var pin = new Pin
            {
                Label = $"Plasiyer Kodu: {kodu}",
                Address = $"Adı: {adi}",
                Type = PinType.Generic,
                Location = new Location(enlem, boylam)
            };

            // The handler captures this pin's own values, so each pin shows its own code, name,
            // customer code and title. Hiding the info window leaves the alert as the only popup.
            pin.MarkerClicked += async (s, e) =>
            {
                e.HideInfoWindow = true; // Default info window'ı gizle
                await DisplayAlert("Detaylar",
                    $"Plasiyer Kodu: {kodu}\n" +
                    $"Adı: {adi}\n" +
                    $"Müşteri Kodu: {musteriKodu}\n" +
                    $"Ünvan: {unvan}",
                    "Tamam");
            };
         
            PlasiyerHarita.Pins.Add(pin);
            // Each added pin moves the map to a 5 km area around itself, so with several pins the
            // last one wins until AdjustMapToPins overrides it.
            PlasiyerHarita.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Location(enlem, boylam), Distance.FromKilometers(5)));
        }
        /// <summary>
        /// Centres the map on the midpoint of the pins' bounding box with a fixed 20 km radius,
        /// however far apart the pins are. For example, pins at latitudes 40.0 and 41.0 and
        /// longitudes 29.0 and 30.0 give a centre of 40.5, 29.5. With no pins it returns early and
        /// the map keeps its position.
        /// </summary>
        private void AdjustMapToPins()
        {
            if (PlasiyerHarita.Pins.Count == 0) return;

            var latitudes = PlasiyerHarita.Pins.Select(p => p.Location.Latitude);
            var longitudes = PlasiyerHarita.Pins.Select(p => p.Location.Longitude);

            var minLat = latitudes.Min();
            var maxLat = latitudes.Max();
            var minLon = longitudes.Min();
            var maxLon = longitudes.Max();

            var centerLat = (minLat + maxLat) / 2;
            var centerLon = (minLon + maxLon) / 2;

            PlasiyerHarita.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Location(centerLat, centerLon),
                Distance.FromKilometers(20)));
        }

    }
}
