/*
 * Plays back a user's visits between two chosen moments on a map. A click on the start button
 * fetches visit records from the API for the user, license and company given to the constructor. A
 * repeating timer then shows one visit per tick: it drops a pin, extends a blue polyline,
 * recenters the map and puts the visit at the top of a list. The same button pauses and resumes
 * through two shared flags, and the timer stops itself once the index passes the last visit.
 * ResetSimulation runs before each new run so that pins, path, list and index start empty.
 */
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Maps;
using MideTra.Pages;
using Microsoft.Maui.ApplicationModel;

namespace MideTra.Pages
{
    public partial class SimulationPage : ContentPage
    {
        /// <summary>
        /// Identity values from the constructor, sent as query parameters; a null value is sent as
        /// an empty string.
        /// </summary>
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _sirketAdi;

        /// <summary>
        /// Path drawn through the visited points in order; it is added to the map once in the
        /// constructor, and after that only its Geopath changes.
        /// </summary>
        private Polyline _polyline;
        /// <summary>
        /// Visits from the last fetch, in the order the API returned them; the timer walks through
        /// them by _currentIndex.
        /// </summary>
        private List<ZiyaretSimulationModel> _ziyaretler = new List<ZiyaretSimulationModel>();
        /// <summary>
        /// Index of the next visit to show; it equals the count once playback is done.
        /// </summary>
        private int _currentIndex = 0;
        private bool _isSimulationPaused = false;
        /// <summary>
        /// Visits already shown, newest first, bound to StoryList.
        /// </summary>
        private List<ZiyaretSimulationModel> _storyData;
        /// <summary>
        /// Together with _isSimulationPaused this gives three states: idle (running false),
        /// playing, and paused (both true).
        /// </summary>
        private bool _isSimulationRunning = false;

        public SimulationPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
        {
            InitializeComponent();
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;

            // Initialize Polyline
            _polyline = new Polyline
            {
                StrokeWidth = 3,
                StrokeColor = Colors.Blue
            };

            _storyData = new List<ZiyaretSimulationModel>();
            SimulationMap.MapElements.Add(_polyline);

            // Default olarak ilk hızı seç
            if (SpeedPicker.Items.Count > 0)
            {
                // Preselects the first speed so that a first click does not stop at the speed
                // check.
                SpeedPicker.SelectedIndex = 0;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void OnStartSimulationClicked(object sender, EventArgs e)
        {
            // Clicks cycle through the states: idle starts, playing pauses, paused resumes.
            // Resuming only clears the flag because the timer kept ticking.
            var startButton = (Button)sender;

            // Durumu kontrol ediyoruz
            if (_isSimulationRunning && _isSimulationPaused)
            {
                // Eğer daha önce durduruldu yazıyorsa, durumu değiştirip devam ettiriyoruz
                _isSimulationPaused = false;
                startButton.Text = "Simülasyonu Durdur"; // Düğmenin yazısını güncelliyoruz
                return; // Devam ettirmek için tekrar başlatma yapmaya gerek yok
            }

            // Eğer simülasyon devam ediyorsa durduruyoruz
            if (_isSimulationRunning && !_isSimulationPaused)
            {
                _isSimulationPaused = true;
                startButton.Text = "Simülasyonu Devam Ettir"; // Düğmeyi değiştiriyoruz
                return; // Simülasyonu durduruyoruz
            }

            // Eğer simülasyon yeniden başlatılacaksa:
            ResetSimulation(); // İlk durumu sıfırlıyoruz
            // Set before the awaits below; each early return puts it back to false.
            _isSimulationRunning = true;
            _isSimulationPaused = false;

            // Each date picker value is joined with its time picker's TimeSpan, so a date at
            // midnight plus 14:30 gives that day at 14:30.
            var startDateTime = StartDatePicker.Date.Value + StartTimePicker.Time.Value;
            var endDateTime = EndDatePicker.Date.Value + EndTimePicker.Time.Value;

            if (startDateTime >= endDateTime)
            {
                await DisplayAlert("Hata", "Başlangıç tarihi bitiş tarihinden önce olmalıdır.", "Tamam");
                _isSimulationRunning = false;
                return;
            }

            if (SpeedPicker.SelectedIndex < 0)
            {
                await DisplayAlert("Hata", "Lütfen bir hız seçin.", "Tamam");
                _isSimulationRunning = false;
                return;
            }

            // Picker text such as 2x becomes 2, and the timer interval later divides 1000 ms by
            // it.
            int speedMultiplier = int.Parse(SpeedPicker.SelectedItem.ToString().Replace("x", ""));

            // Veriyi alıyoruz ve simülasyonu başlatıyoruz
            await FetchZiyaretData(startDateTime, endDateTime);

            // Null covers a JSON body of null; an empty list also comes from a failed request,
            // because the fetch clears the list first.
            if (_ziyaretler == null || _ziyaretler.Count == 0)
            {
                await DisplayAlert("Hata", "Ziyaret verisi bulunamadı.", "Tamam");
                _isSimulationRunning = false;
                return;
            }

            // İlk noktaya odaklan
            var firstLocation = _ziyaretler[0];
            // Centers on the first visit at a 5 km radius before the first tick zooms in to 1 km.
            SimulationMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Location(firstLocation.Enlem, firstLocation.Boylam),
                Distance.FromKilometers(5)));

            StartSimulation(speedMultiplier);

            // Düğme yazısını güncelliyoruz
            startButton.Text = "Simülasyonu Durdur"; // Bu satır düğme yazısını günceller
        }

        private async Task FetchZiyaretData(DateTime startDateTime, DateTime endDateTime)
        {
            try
            {
                // Cleared first so that any failure below leaves an empty list rather than the
                // previous run's data.
                _ziyaretler = new List<ZiyaretSimulationModel>();

                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    client.BaseAddress = new Uri(ApiSettingsPage.APIURL);

                    // Dates are written to the second with a T separator and no time zone.
                    string url = $"/api/Ziyaret/GetZiyaretBetweenDates?" +
                                 $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                                 $"&baslangicTarihi={startDateTime:yyyy-MM-ddTHH:mm:ss}&bitisTarihi={endDateTime:yyyy-MM-ddTHH:mm:ss}";

                    HttpResponseMessage response = await client.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        string jsonResponse = await response.Content.ReadAsStringAsync();
                        // The body must be a JSON array of visits; a body of null yields null,
                        // which the caller checks.
                        _ziyaretler = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ZiyaretSimulationModel>>(jsonResponse);
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Ziyaret verileri alınamadı.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                // Network and parse errors are shown here and not rethrown, so the caller only
                // sees the state of the list.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        private void StartSimulation(int speedMultiplier)
        {
            // The interval is 1000 ms divided by the multiplier using integer division, so 2 gives
            // 500 ms and 3 gives 333 ms. The callback keeps the timer alive as long as it returns
            // true.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000 / speedMultiplier), () =>
            {
                // While paused, each tick does nothing but stay scheduled, so resuming continues
                // at the same index.
                if (_isSimulationPaused)
                {
                    return true;
                }

                if (_currentIndex >= _ziyaretler.Count)
                {
                    // The alert and the button reset run on the main thread, and returning false
                    // ends the timer.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Bilgi", "Simülasyon tamamlandı!", "Tamam");
                        _isSimulationRunning = false;
                        StartButton.Text = "Simülasyonu Başlat";
                    });
                    return false;
                }

                var ziyaretLocation = _ziyaretler[_currentIndex];
                UpdateMap(ziyaretLocation);
                // Inserted at the front so the list shows the latest visit first.
                _storyData.Insert(0, ziyaretLocation);
                UpdateStoryList();

                _currentIndex++;

                return true;
            });
        }

        private void RestartSimulation()
        {
            if (_currentIndex < _ziyaretler.Count)
            {
                var ziyaretLocation = _ziyaretler[_currentIndex];
                UpdateMap(ziyaretLocation);
            }
        }

        /// <summary>
        /// Each visit adds a pin and a polyline point, so the path links the visits in playback
        /// order; the map then zooms to a 1 km radius around the visit.
        /// </summary>
        private void UpdateMap(ZiyaretSimulationModel location)
        {
            var pin = new Pin
            {
                Label = $"Müşteri Kodu: {location.MusteriKodu}\nÜnvan: {location.Unvan}",
                Address = $"{location.Aciklama}\nEvrak Tipi: {location.EvrakTipi}",
                Location = new Location(location.Enlem, location.Boylam),
                Type = PinType.Place
            };

            SimulationMap.Pins.Add(pin);
            _polyline.Geopath.Add(new Location(location.Enlem, location.Boylam));

            SimulationMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Location(location.Enlem, location.Boylam),
                Distance.FromKilometers(1)));
        }

        /// <summary>
        /// Clears the index, pause flag, path, pins and list, and restores the button text; the
        /// running flag is left to the caller.
        /// </summary>
        private void ResetSimulation()
        {
            _currentIndex = 0;
            _isSimulationPaused = false;
            _polyline.Geopath.Clear();
            SimulationMap.Pins.Clear();
            _storyData.Clear();
            UpdateStoryList();
            StartButton.Text = "Simülasyonu Başlat";
        }

        private void UpdateStoryList()
        {
            // A List<T> raises no change events, so the source is set to null and back to make the
            // list redraw.
            StoryList.ItemsSource = null;
            StoryList.ItemsSource = _storyData;
        }
    }
}
