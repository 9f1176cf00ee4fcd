using System.Collections.ObjectModel;
using System.Text.Json;
using MideTra.Models;

namespace MideTra.Pages
{
    public partial class StokSecMiktarliPage : ContentPage
    {
        // API bilgileri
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

        private readonly HttpClient _httpClient;
        private const int _pageSize = 20;
        private int _currentPage = 1;
        /// <summary>
        /// "%" stands for "all items" when the search box is empty. The same default is applied
        /// again in LoadStokByKategori.
        /// </summary>
        private string _currentSearchTerm = "%";
        private bool _isLoading = false;
        private bool _isSearching = false;

        public ObservableCollection<StokModel> EklenenStoklar { get; set; }
        public ObservableCollection<StokModel> StokListesi { get; set; }

        // Stok seçildiğinde olayı tetikleyen event
        public event Action<StokModel> StokSecildi;

        public StokSecMiktarliPage(string lisansNumarasi, string kullaniciAdi, string sirketAdi, string musteriKodu,
                                   string dovizTipi, int depoNo, int tipi, string alisSatisTipi,
                                   string evrakTipi, string odemeTipi, string ozelKod)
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
            // The page is its own binding context, and ItemsSource is also set directly in code,
            // so the list shows even though StokListesi is a plain property with no change
            // notification.
            BindingContext = this;
            _httpClient = new HttpClient();
            StokListesi = new ObservableCollection<StokModel>();
            EklenenStoklar = new ObservableCollection<StokModel>();
            StokListView.ItemsSource = StokListesi;
        }

        private async void OnSearchButtonPressed(object sender, EventArgs e)
        {
            // A second press while a search is still running is ignored, so the list is not
            // cleared in the middle of a load.
            if (_isSearching) return;  // Zaten arama yapılıyorsa yeniden çağrılmasını engelle
            _isSearching = true;  // Arama devam ediyor

            string searchTerm = StokAramaBar.Text;

            // Eğer arama terimi boşsa, varsayılan olarak '%' kullanılacak
            _currentSearchTerm = string.IsNullOrEmpty(searchTerm) ? "%" : searchTerm;

            // Waits for a page load that is still in flight, so its items land before the list is
            // cleared.
            while (_isLoading) await Task.Delay(50);

            // Stok listesini temizle ve yeni veri yükle
            _currentPage = 1;  // Yeni arama yaparken her seferinde ilk sayfadan başlayalım
            // The list is cleared before the reload and the page number reset to 1, so results
            // from an earlier term never mix with the new ones.
            StokListesi.Clear();  // Eski arama sonuçlarını temizle

            // Yeni arama terimiyle verileri tekrar yükle
            await LoadData(_currentSearchTerm);

            _isSearching = false;  // Arama tamamlandı
        }

        private async Task LoadData(string searchTerm)
        {
            // Both the search button and the scroll threshold come through here. The flag keeps
            // two pages from loading at once, which would send the same page number twice.
            if (_isLoading) return; // Burada da kontrol edelim, çifte yüklemenin önüne geçelim
            _isLoading = true;

            // Stokları sayfalama bilgisi ile yükle
            await LoadStokByKategori(searchTerm);

            _isLoading = false;
        }

        private async Task LoadStokByKategori(string searchTerm)
        {
            try
            {
                // Eğer arama terimi boşsa, '%' kullanıyoruz
                if (string.IsNullOrEmpty(searchTerm))
                {
                    searchTerm = "%";
                }

                // API URL'si oluştur
                string url = $"{_apiUrl}/api/Stok/SearchStok?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&searchTerm={Uri.EscapeDataString(searchTerm)}&page={_currentPage}&pageSize={_pageSize}";

                // API isteği gönder
                var response = await _httpClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    // API'den dönen stok verisini al
                    var stokListesi = JsonSerializer.Deserialize<List<StokModel>>(await response.Content.ReadAsStringAsync());

                    // Eğer stok varsa, listeye ekleyelim
                    if (stokListesi != null && stokListesi.Count > 0)
                    {
                        foreach (var stok in stokListesi)
                        {


                            // Eğer stok daha önce eklenmediyse ekle
                            if (!StokListesi.Any(s => s.StokKodu == stok.StokKodu))
                            {
                                // StokResmi boş ise default resmi ata
                                if (string.IsNullOrEmpty(stok.StokResmi))
                                {
                                    // Items without an image get a fixed placeholder URL, so the
                                    // image cell never binds to an empty source.
                                    stok.StokResmi = "https://images.example/downloads/Android/noproduct.png";
                                }
                                // Price and stock are fetched one item at a time, awaited in turn,
                                // so a page of 20 new items costs 40 extra requests before the
                                // page is fully shown.
                                stok.Fiyat = await GetPrice(stok);
                                stok.DepodakiMiktar = await GetDepodakiMiktar(stok);  // Depodaki miktarı al
                                                                                      // UI'yi güncellemek için Dispatcher kullanıyoruz
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    StokListesi.Add(stok); // UI thread üzerinde güncelleme yapıyoruz
                                });
                            }
                        }

                        // Bir sonraki sayfa için sayfa numarasını artır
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
            double sonuc = 0.0;

            try
            {
                // The date is sent with the current local time, so the stock quantity reflects the
                // moment each item is loaded.
                var url = $"{_apiUrl}/api/Stok/GetDepodakiMiktar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stok.StokKodu}&depoKodu={_depoNo}&tarih={DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                var response = await _httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    // Dots are swapped for commas before parsing with a comma as the decimal
                    // separator, so the result does not depend on the device's culture. A body
                    // that fails to parse leaves the value at 0.
                    if (double.TryParse(responseData.Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out double miktar))
                    {
                        sonuc = miktar;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed request shows an alert for that item and returns 0, so a network fault
                // can raise one alert per item on the page.
                await DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
            }

            return sonuc;
        }

        private async Task<double> GetPrice(StokModel stok)
        {
            double sonuc = 0.0;

            try
            {
                // The alisSatisTipi parameter is filled from _tipi, not from _alisSatisTipi.
                var url = $"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stok.StokKodu}&birimKodu={stok.StokSeviyesiBirimi}&dovizTipi={_dovizTipi}&musteriKodu={_musteriKodu}&ozelKod={_ozelKod}&odemeTipi={_odemeTipi}&alisSatisTipi={_tipi}&depoKodu={_depoNo}";

                var response = await _httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    // A missing or unparsable price shows as 0.00 TL, the same as a real zero
                    // price.
                    if (double.TryParse(responseData.Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out double fiyat))
                    {
                        sonuc = fiyat; // Stoğun özel fiyatlarını al
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Fiyat bilgisi alınamadı: " + ex.Message, "Tamam");
            }

            return sonuc;
        }

        private async void OnStokSelected(object sender, SelectionChangedEventArgs e)
        {
            // With single selection, the first item of CurrentSelection is the one just tapped. A
            // cleared selection gives null and does nothing.
            var selectedStok = e.CurrentSelection.FirstOrDefault() as StokModel;
            if (selectedStok != null)
            {
                bool result = await DisplayAlert("Ürün Seçildi", $"{selectedStok.StokAdi} ürününü seçtiniz. Eklemek ister misiniz?", "Evet", "Hayır");
                // Subscribers are notified before the page is popped, so the calling screen
                // receives the item while this page is still on the stack.
                if (result)
                {
                    // Stok Seçildi olayını tetikliyoruz
                    StokSecildi?.Invoke(selectedStok);

                    // Sayfayı kapatıyoruz
                    await Navigation.PopAsync();
                }
            }
        }

        private void EkleSecilenStok(StokModel stok)
        {
            EklenenStoklar.Add(stok);
        }

        private async void OnRemainingItemsThresholdReached(object sender, EventArgs e)
        {
            // This check is repeated in LoadData. Keeping it here skips the call altogether while
            // a page is still loading.
            if (_isLoading) return;

            await LoadData(_currentSearchTerm);
        }
    }
}
