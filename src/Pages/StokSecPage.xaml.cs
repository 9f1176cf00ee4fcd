/*
 * Lets the user find a stock item by search text and a three-level category chain, then hands the
 * confirmed item to whoever subscribed to StokSecildi. The constructor stores session and document
 * values, binds the empty collections to the list and pickers, and starts loading top-level
 * categories. Each category choice loads the next level into its collection and enables the next
 * picker. A third-level choice or a non-empty search runs SearchStokByKategori, which picks an
 * endpoint from the category codes that are present. Every returned item then gets a price and a
 * warehouse quantity from separate requests before it is added to the list on the main thread.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using MideTra.Models;
using Microsoft.Maui.Controls;
using System.Net.Http;

namespace MideTra.Pages
{
    public partial class StokSecPage : ContentPage
    {
        /// <summary>
        /// Values fixed at construction; user name, license number and company name are sent with
        /// every request, with null sent as an empty string, and several of the others feed only
        /// the price and quantity queries.
        /// </summary>
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _sirketAdi;
        private readonly string _musteriKodu;
        private readonly string _dovizTipi;
        private readonly int _depoNo;
        private readonly int _tipi;
        private readonly string _alisSatisTipi;
        private readonly string _evrakTipi;
        private readonly string _odemeTipi;
        private readonly string _ozelKod;
        /// <summary>
        /// Shared by the category and search requests; GetPrice and GetDepodakiMiktar build their
        /// own client per call instead.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Copied once from ApiSettingsPage.APIURL in the constructor, so a later change to that
        /// setting does not reach a page that is already open.
        /// </summary>
        private readonly string _apiUrl;
        /// <summary>
        /// Filled only through EkleSecilenStok; nothing in this page reads it.
        /// </summary>
        public ObservableCollection<StokModel> EklenenStoklar { get; set; }
        /// <summary>
        /// Search results bound to StokListView; emptied at the start of each successful search and
        /// then refilled item by item as lookups finish.
        /// </summary>
        public ObservableCollection<StokModel> StokListesi { get; set; }
        /// <summary>
        /// Each category collection is bound to its picker once and afterwards refilled in place
        /// with Clear and Add, so the picker keeps following the same instance.
        /// </summary>
        public ObservableCollection<KategoriModel> KategoriListesi { get; set; }
        public ObservableCollection<AltKategoriModel1> AltKategori1Listesi { get; set; }
        public ObservableCollection<AltKategoriModel2> AltKategori2Listesi { get; set; }

        /// <summary>
        /// Raised with the confirmed item just before the page is popped, so a handler must be
        /// attached before the user can select anything.
        /// </summary>
        public event Action<StokModel> StokSecildi;

        public StokSecPage(string lisansNumarasi, string kullaniciAdi, string sirketAdi, string musteriKodu, string dovizTipi, int depoNo,int tipi,string alisSatisTipi,string evrakTipi,string odemeTipi, string ozelKod)
        {
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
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
            // The list and pickers get their sources assigned directly below, so this fresh
            // StokModel is not where they read their items from.
            BindingContext = new StokModel();
            _httpClient = new HttpClient();
            StokListesi = new ObservableCollection<StokModel>();
            EklenenStoklar = new ObservableCollection<StokModel>();
            KategoriListesi = new ObservableCollection<KategoriModel>();
            AltKategori1Listesi = new ObservableCollection<AltKategoriModel1>();
            AltKategori2Listesi = new ObservableCollection<AltKategoriModel2>();

            // The collections must exist before these assignments, which is why they are created
            // first.
            StokListView.ItemsSource = StokListesi;
            KategoriSpinner.ItemsSource = KategoriListesi;
            AltKategori1Spinner.ItemsSource = AltKategori1Listesi;
            AltKategori2Spinner.ItemsSource = AltKategori2Listesi;

            // Started without awaiting, so the constructor returns while categories are still
            // loading; failures show up only as alerts raised inside the method.
            LoadKategoriListesi();
        }
        
        /// <summary>
        /// Fetches the top-level categories for the current user, license and company and copies
        /// them into KategoriListesi; a non-success status or any exception shows an alert and
        /// leaves the list as it was.
        /// </summary>
        private async Task LoadKategoriListesi()
        {
            try
            {
                var response = await _httpClient.GetAsync($"{_apiUrl}/api/Stok/GetKategoriler?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var kategoriler = JsonSerializer.Deserialize<List<KategoriModel>>(content);

                    // Cleared only after a successful reply, so a failed reload keeps the previous
                    // categories visible.
                    KategoriListesi.Clear();
                    foreach (var kategori in kategoriler)
                    {
                        KategoriListesi.Add(kategori);
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Kategoriler yüklenemedi.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Kategori yükleme hatası: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Loads the first sub-level for the chosen category code and enables its picker only after
        /// that load has returned, even if it failed.
        /// </summary>
        private async void OnKategoriChanged(object sender, EventArgs e)
        {
            var selectedKategori = KategoriSpinner.SelectedItem as KategoriModel;
            if (selectedKategori != null)
            {
                await LoadAltKategori1Listesi(selectedKategori.KategoriKodu);
                AltKategori1Spinner.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same pattern one level down: the chosen first sub-level code drives the second sub-level
        /// load.
        /// </summary>
        private async void OnAltKategori1Changed(object sender, EventArgs e)
        {
            var selectedAltKategori1 = AltKategori1Spinner.SelectedItem as AltKategoriModel1;
            if (selectedAltKategori1 != null)
            {
                await LoadAltKategori2Listesi(selectedAltKategori1.KategoriKodu);
                AltKategori2Spinner.IsEnabled = true;
            }
        }

        /// <summary>
        /// Only a third-level choice starts a search; the search text may be null here, which
        /// SearchStokByKategori turns into "%".
        /// </summary>
        private async void OnAltKategori2Changed(object sender, EventArgs e)
        {
            var selectedKategori = KategoriSpinner.SelectedItem as KategoriModel;
            var selectedAltKategori1 = AltKategori1Spinner.SelectedItem as AltKategoriModel1;
            var selectedAltKategori2 = AltKategori2Spinner.SelectedItem as AltKategoriModel2;
            if (selectedAltKategori2 != null)
            {
                // An unselected first or second picker passes null, which picks the less
                // filtered endpoint.
                await SearchStokByKategori(StokAramaBar.Text, selectedKategori?.KategoriKodu, selectedAltKategori1?.KategoriKodu, selectedAltKategori2.KategoriKodu);
            }
        }
        /// <summary>
        /// Picks one of four search endpoints from which category codes are non-null, deserializes
        /// the items, and enriches each one with price and quantity before showing it. For example,
        /// anaKategori "A" with both sub-levels null calls SearchStokByKategori2 with
        /// anaKategori=A, while all three set calls SearchStokByKategori with all three codes.
        /// </summary>
        private async Task SearchStokByKategori(string searchTerm, string anaKategori, string altKategori1, string altKategori2)
        {
            try
            {
                // A null term becomes "%", so a category-only search still sends a search term.
                searchTerm ??= "%";

                HttpResponseMessage response;

                // No category at all uses the plain SearchStok endpoint.
                if (anaKategori == null && altKategori1 == null && altKategori2 == null)
                {
                    response = await _httpClient.GetAsync($"{_apiUrl}/api/Stok/SearchStok?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&searchTerm={searchTerm}");
                }
                else if (anaKategori != null && altKategori1 == null && altKategori2 == null)
                {
                    response = await _httpClient.GetAsync($"{_apiUrl}/api/Stok/SearchStokByKategori2?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&searchTerm={searchTerm}&anaKategori={anaKategori}");
                }
                else if (anaKategori != null && altKategori1 != null && altKategori2 == null)
                {
                    response = await _httpClient.GetAsync($"{_apiUrl}/api/Stok/SearchStokByKategori1?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&searchTerm={searchTerm}&anaKategori={anaKategori}&altKategori1={altKategori1}");
                }
                else if (anaKategori != null && altKategori1 != null && altKategori2 != null)
                {
                    response = await _httpClient.GetAsync($"{_apiUrl}/api/Stok/SearchStokByKategori?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&searchTerm={searchTerm}&anaKategori={anaKategori}&altKategori1={altKategori1}&altKategori2={altKategori2}");
                }
                else
                {
                    response = await _httpClient.GetAsync($"{_apiUrl}/api/Stok/SearchStok?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&searchTerm={searchTerm}");
                }

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var stoklarList = JsonSerializer.Deserialize<List<StokModel>>(content);

                    // The list empties before any enrichment finishes, so rows reappear gradually
                    // as their lookups complete.
                    StokListesi.Clear();

                    // One task per item; inside a task the price request finishes before the
                    // quantity request starts, but items run concurrently, so rows are added in
                    // completion order rather than in the server's order.
                    var tasks = stoklarList.Select(async stok =>
                    {
                        // A null or empty image reference is replaced with a fixed default product
                        // image address so every row has something to show.
                        if (stok.StokResmi == null || stok.StokResmi == "")
                        {
                            stok.StokResmi = "https://www.vendor.example/downloads/Android/noproduct.png";
                        }
                        // Both lookups return 0 on failure, so a row with price or quantity 0 may
                        // mean either a real zero or a failed request.
                        stok.Fiyat = await GetPrice(stok);
                        stok.DepodakiMiktar = await GetDepodakiMiktar(stok);
                        // The add is queued to the main thread because the collection is bound to
                        // the list view; WhenAll below therefore finishes once the adds are
                        // queued, not necessarily once the rows are on screen.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            StokListesi.Add(stok);
                        });
                    }).ToList();

                    await Task.WhenAll(tasks);
                }
                else
                {
                    await DisplayAlert("Hata", "Stoklar yüklenemedi.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Stok arama hatası: " + ex.Message, "Tamam");
            }
        }

         /// <summary>
         /// Asks the server for the quantity of one stock code in warehouse _depoNo as of the
         /// device's current local time and returns it as a double. A non-success status or an
         /// unparseable body gives 0. An exception shows an alert and also returns 0, so with many
         /// items a network outage can raise one alert per item.
         /// </summary>
         private async Task<double> GetDepodakiMiktar(StokModel stok)
        {
            double sonuc = 0;
            try
            {
                // A new handler and client are made for each call and disposed when the using
                // block ends, independent of _httpClient.
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetDepodakiMiktar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stok.StokKodu}&depoKodu={_depoNo}&tarih={DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // The reply is parsed with the invariant culture, so "12.5" reads as
                        // 12.5 on any device; unparseable or non-success replies give 0.
                        if (double.TryParse(content, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                        {
                            sonuc = result;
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
                await DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
            }

            return sonuc;
        }

        /// <summary>
        /// Asks the server for one item's price using its stock code and unit together with the
        /// currency, customer, special code, payment type and warehouse given to the constructor;
        /// _tipi is sent under the alisSatisTipi name. Failures return 0 exactly as in
        /// GetDepodakiMiktar, and an exception also shows an alert.
        /// </summary>
        private async Task<double> GetPrice(StokModel stok)
        {
            double sonuc = 0;
            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stok.StokKodu}&birimKodu={stok.StokSeviyesiBirimi}&dovizTipi={_dovizTipi}&musteriKodu={_musteriKodu}&ozelKod={_ozelKod}&odemeTipi={_odemeTipi}&alisSatisTipi={_tipi}&depoKodu={_depoNo}");

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // Same decimal handling as the quantity: "99.90" is parsed with the
                        // invariant culture, and failure yields a price of 0.
                        if (double.TryParse(content, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                        {
                            sonuc = result;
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
                await DisplayAlert("Hata", "Fiyat bilgisi alınamadı: " + ex.Message, "Tamam");
            }

            return sonuc;
        }

        /// <summary>
        /// Takes the first selected item and asks for confirmation; on "Evet" it raises StokSecildi
        /// and then pops the page, while on "Hayır" the page stays open with nothing raised.
        /// </summary>
        private async void OnStokSelected(object sender, SelectionChangedEventArgs e)
        {
            var selectedStok = e.CurrentSelection.FirstOrDefault() as StokModel;
            if (selectedStok != null)
            {
                var answer = await DisplayAlert("Ürün Seçildi", selectedStok.StokAdi + " ürününü seçtiniz. Eklemek ister misiniz?", "Evet", "Hayır");
                if (answer)
                {
                    // The event is raised before navigating back, so subscribers handle the item
                    // while this page is still on the stack.
                    StokSecildi?.Invoke(selectedStok);
                    await Navigation.PopAsync();
                }
            }
        }
        /// <summary>
        /// Appends without checking for duplicates, so adding the same item twice stores it twice.
        /// </summary>
        private void EkleSecilenStok(StokModel stok)
        {
            EklenenStoklar.Add(stok);
        }

        
        /// <summary>
        /// Loads the first sub-level for a top-level category code into AltKategori1Listesi; the
        /// collection is replaced only on success, and failures show an alert.
        /// </summary>
        private async Task LoadAltKategori1Listesi(string kategoriKodu)
        {
            try
            {
                var response = await _httpClient.GetAsync($"{_apiUrl}/api/Stok/GetAltKategoriler1?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&anaKategoriKodu={kategoriKodu}");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var altKategori1Listesi = JsonSerializer.Deserialize<List<AltKategoriModel1>>(content);

                    AltKategori1Listesi.Clear();
                    foreach (var kategori in altKategori1Listesi)
                    {
                        AltKategori1Listesi.Add(kategori);
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Alt Kategoriler 1 yüklenemedi.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Alt Kategoriler 1 yükleme hatası: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Loads the second sub-level for a first sub-level code into AltKategori2Listesi,
        /// replacing it only on success; failures show an alert.
        /// </summary>
        private async Task LoadAltKategori2Listesi(string altKategoriKodu1)
        {
            try
            {
                var response = await _httpClient.GetAsync($"{_apiUrl}/api/Stok/GetAltKategoriler2?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&altKategoriKodu1={altKategoriKodu1}");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var altKategori2Listesi = JsonSerializer.Deserialize<List<AltKategoriModel2>>(content);

                    AltKategori2Listesi.Clear();
                    foreach (var kategori in altKategori2Listesi)
                    {
                        AltKategori2Listesi.Add(kategori);
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Alt Kategoriler 2 yüklenemedi.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Alt Kategoriler 2 yükleme hatası: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Null or empty text does nothing here, unlike the third-level picker path, which searches
        /// with "%" when the text is missing.
        /// </summary>
        private async void OnSearchButtonPressed(object sender, EventArgs e)
        {
            var searchTerm = StokAramaBar.Text;
            if (!string.IsNullOrEmpty(searchTerm))
            {
                // An unselected picker passes null, which picks the less filtered endpoint.
                await SearchStokByKategori(searchTerm, (KategoriSpinner.SelectedItem as KategoriModel)?.KategoriKodu, (AltKategori1Spinner.SelectedItem as AltKategoriModel1)?.KategoriKodu, (AltKategori2Spinner.SelectedItem as AltKategoriModel2)?.KategoriKodu);
            }
        }
    }
}
