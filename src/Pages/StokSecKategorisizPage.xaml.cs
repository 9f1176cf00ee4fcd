/*
 * Shows a searchable, paged list of stock items loaded from a web API and hands the item the user
 * confirms back to the caller. A search clears the list and starts again at page 1. Reaching the
 * scroll threshold loads the next page with the same search term. Each new item gets its price and
 * warehouse quantity from two more requests before it is shown. The `_isLoading` and
 * `_isSearching` flags and the stored `_loadTask` keep a search and a scroll load from changing
 * the list and the page number at the same time.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using MideTra.Models;
using Microsoft.Maui.Controls;
using System.Text.Json;
using System.Linq;
using System.Globalization;

namespace MideTra.Pages
{
    public partial class StokSecKategorisizPage : ContentPage
    {
        /// <summary>
        /// Values taken from the constructor. The first three are sent with every API request; the
        /// customer, currency, depot and similar values go into the price and quantity requests.
        /// </summary>
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _sirketAdi;
        private readonly string _apiUrl;
        private readonly string _musteriKodu;
        private readonly string _dovizTipi;
        private readonly int _depoNo;
        private readonly int _tipi;
        private readonly string _alisSatisTipi;
        private readonly string _evrakTipi;
        private readonly string _odemeTipi;
        private readonly string _ozelKod;

        /// <summary>
        /// One client per page instance, reused for every request the page makes.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// `EklenenStoklar` is filled only by `EkleSecilenStok`. `StokListesi` is the list view's
        /// item source.
        /// </summary>
        public ObservableCollection<StokModel> EklenenStoklar { get; set; }
        public ObservableCollection<StokModel> StokListesi { get; set; }

        /// <summary>
        /// Raised with the confirmed item just before the page closes.
        /// </summary>
        public event Action<StokModel> StokSecildi;

        /// <summary>
        /// `_currentPage` is the next page to request. `"%"` is the term sent when the search box
        /// is empty.
        /// </summary>
        private const int _pageSize = 20;
        private int _currentPage = 1;
        private string _currentSearchTerm = "%";
        private bool _isLoading = false;
        private bool _isSearching = false;
        private Task _loadTask = Task.CompletedTask;

        public StokSecKategorisizPage(string lisansNumarasi, string kullaniciAdi, string sirketAdi, string musteriKodu, string dovizTipi, int depoNo, int tipi, string alisSatisTipi, string evrakTipi, string odemeTipi, string ozelKod)
        {
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            // The API address is read once, at construction, so a later change to
            // `ApiSettingsPage.APIURL` does not reach a page that is already open.
            _apiUrl = ApiSettingsPage.APIURL;
            _musteriKodu = musteriKodu;
            _dovizTipi = dovizTipi;
            _tipi = tipi;
            _alisSatisTipi = alisSatisTipi;
            _evrakTipi = evrakTipi;
            _odemeTipi = odemeTipi;
            _ozelKod = ozelKod;
            

            _depoNo = depoNo;


            InitializeComponent();
            // Binding to the page itself lets the XAML bind to the collections declared above.
            BindingContext = this;

            _httpClient = new HttpClient();
            StokListesi = new ObservableCollection<StokModel>();
            EklenenStoklar = new ObservableCollection<StokModel>();
            StokListView.ItemsSource = StokListesi;
        }

        private async void OnSearchButtonPressed(object sender, EventArgs e)
        {
            // A second press while a search is still running is ignored.
            if (_isSearching) return;
            // The flag is set before waiting for a running scroll load, so that load finishes
            // before the list and page number are reset below.
            _isSearching = true;
            while (_isLoading) await _loadTask;

            string searchTerm = StokAramaBar.Text;
            _currentSearchTerm = string.IsNullOrEmpty(searchTerm) ? "%" : searchTerm;
            _currentPage = 1;
            StokListesi.Clear();

            await LoadData(_currentSearchTerm);
            _isSearching = false;
        }

        private async Task LoadData(string searchTerm)
        {
            // A call made while another load is running returns at once and loads nothing.
            if (_isLoading) return;
            _isLoading = true;

            await LoadStokByKategori(searchTerm);

            _isLoading = false;
        }

        private async Task LoadStokByKategori(string searchTerm)
        {
            try
            {
                // An empty term becomes `"%"` here too, so the search always sends a non-empty
                // term.
                if (string.IsNullOrEmpty(searchTerm))
                {
                    searchTerm = "%";
                }

                // The credentials and the search term are URL-escaped. The page number and page
                // size go in as they are.
                string url = $"{_apiUrl}/api/Stok/SearchStok?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&searchTerm={Uri.EscapeDataString(searchTerm)}&page={_currentPage}&pageSize={_pageSize}";
                var response = await _httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var stoklar = JsonSerializer.Deserialize<List<StokModel>>(json);

                    if (stoklar != null && stoklar.Count > 0)
                    {
                        foreach (var stok in stoklar)
                        {
                            // Items whose `StokKodu` is already in the list are skipped, so
                            // overlapping pages do not add duplicates.
                            if (!StokListesi.Any(s => s.StokKodu == stok.StokKodu))
                            {
                                if (string.IsNullOrEmpty(stok.StokResmi))
                                {
                                    stok.StokResmi = @"https://images.example/downloads/Android/noproduct.png";
                                }

                                // Price and quantity are fetched one item at a time before the
                                // item is added. A full page of 20 new items costs up to 40 extra
                                // requests, and items appear one by one as their data arrive.
                                stok.Fiyat = await GetPrice(stok);
                                stok.DepodakiMiktar = await GetDepodakiMiktar(stok);

                                // The bound collection is changed on the main thread because the
                                // list view observes it.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    StokListesi.Add(stok);
                                });
                            }
                        }

                        // The page number advances after any non-empty page, even if every item in
                        // it was a duplicate.
                        _currentPage++;
                    }
                    else if (_currentPage == 1)
                    {
                        // Only an empty first page means nothing was found; an empty later page is the end
                        // of the list reached while scrolling, and the page number stays where it is.
                        await DisplayAlert("Bilgi", "Yaptığınız arama sonucu bulunanamıştır.", "Tamam");
                    }
                }
                else
                {
                    // On a failed status or an exception, the page number is not advanced, so the
                    // next scroll retries the same page.
                    await DisplayAlert("Hata", "Stoklar yüklenemedi.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Stok yükleme hatası: " + ex.Message, "Tamam");
            }
        }

        private async Task<double> GetDepodakiMiktar(StokModel stok)
        {
            // Stays 0 when the request fails or the reply cannot be parsed.
            double depodakiMiktar = 0d;
            try
            {
                // The quantity is asked for at the device's current local time.
                string url = $"{_apiUrl}/api/Stok/GetDepodakiMiktar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stok.StokKodu}&depoKodu={_depoNo}&tarih={DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}";

                var response = await _httpClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // Dots are swapped for commas before parsing with a comma as the decimal
                    // separator: "12.5" becomes "12,5", which is read as 12.5. Unparsable text
                    // leaves the result at 0.
                    if (double.TryParse(json.Replace(".", ","), NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," }, out double result))
                    {
                        depodakiMiktar = result;
                    }
                }
            }
            catch (Exception ex)
            {
                // After the error is shown, 0 is returned, so the item is still added with no
                // quantity.
                await DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
            }
            return depodakiMiktar;
        }

        private async Task<double> GetPrice(StokModel stok)
        {
            double fiyat = 0d;
            try
            {
                // The `alisSatisTipi` query parameter is filled from the integer `_tipi`.
                string url = $"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stok.StokKodu}&birimKodu={stok.StokSeviyesiBirimi}&dovizTipi={_dovizTipi}&musteriKodu={_musteriKodu}&ozelKod={_ozelKod}&odemeTipi={_odemeTipi}&alisSatisTipi={_tipi}&depoKodu={_depoNo}";

                var response = await _httpClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // Parsed the same way as the quantity: `"1.234"` becomes `"1,234"` and is read
                    // as 1.234. A reply that fails to parse leaves the price at 0.
                    if (double.TryParse(json.Replace(".", ","), NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," }, out double result))
                    {
                        
                        fiyat = result;
                    }
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Fiyat bilgisi alınamadı: " + ex.Message, "Tamam");
            }
            return fiyat;
        }

        private async void OnStokSelected(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected object is used, and only if it is a `StokModel`.
            StokModel selectedStok = e.CurrentSelection.FirstOrDefault() as StokModel;
            if (selectedStok != null)
            {
                // If the user declines, the page stays open and nothing is raised.
                bool ekleMi = await DisplayAlert("Ürün Seçildi", $"{selectedStok.StokAdi} ürününü seçtiniz. Eklemek ister misiniz?", "Evet", "Hayır");
                if (ekleMi)
                {
                    StokSecildi?.Invoke(selectedStok);
                    // The page is popped after the event, so subscribers receive the item before
                    // the page leaves the navigation stack.
                    await Navigation.PopAsync();
                }
            }
        }

        private void EkleSecilenStok(StokModel stok)
        {
            // Adds to the secondary collection, which is not the list view's source.
            EklenenStoklar.Add(stok);
        }

        private async void OnRemainingItemsThresholdReached(object sender, EventArgs e)
        {
            // Threshold events that arrive while a load is running are dropped.
            if (_isLoading) return;
            // The task is stored so that a search started meanwhile can wait for it to finish.
            _loadTask = LoadData(_currentSearchTerm);
            await _loadTask;
        }
    }
}
